using System;
using System.Collections.Generic;
using LordeTra.Phone;

namespace LordeTra
{
    // The table's helper apps. The phone demo video app keeps the camera images under videoPath and
    // sends files to the local file server, one batch whenever HttpManager is free.
    public class PQAppManager : SingletonClass<PQAppManager>
    {
        public class DemoVideoApp
        {
            public string videoPath = Environment.CurrentDirectory + "/LordeTraExt/SmartTable";
            public List<string> pendingFiles = new List<string>();

            public void UploadFile(string fullPath)
            {
                pendingFiles.Add(fullPath);
            }
        }

        public DemoVideoApp pciPhoneDemoVideoApp = new DemoVideoApp();

        void Update()
        {
            List<string> files = pciPhoneDemoVideoApp.pendingFiles;
            if (files.Count > 0 && HttpManager.me != null && !HttpManager.me.uploading)
            {
                HttpManager.me.Upload(files.ToArray(), "camera");
                files.Clear();
            }
        }
    }
}
