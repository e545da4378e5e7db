// Stand-in for the Unity engine: UnityEngine.Networking (UnityWebRequest over real HTTP, download and certificate handlers).
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        internal override bool IsDone() => webRequest.isDone;
    }

    public class DownloadHandler
    {
        internal byte[] m_Data;
        public string text => m_Data == null ? null : HttpJob.Text(m_Data);
        public bool isDone { get; internal set; }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UploadHandler
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        public string contentType { get; set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public class CertificateHandler
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;
    }

    public class UnityWebRequest
    {
        HttpJob job;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer() };
            r.uploadHandler = new UploadHandlerRaw(formData.data) { contentType = formData.headers["Content-Type"] };
            return r;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var h = new Dictionary<string, string>();
            if (uploadHandler != null && uploadHandler.contentType != null && !h.ContainsKey("Content-Type")) h["Content-Type"] = uploadHandler.contentType;
            job = HttpJob.Start(method, url, uploadHandler?.data, h, timeout);
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        public bool isDone
        {
            get
            {
                if (job == null || !job.done) return false;
                if (downloadHandler != null && !downloadHandler.isDone)
                {
                    downloadHandler.m_Data = job.data;
                    downloadHandler.isDone = true;
                }
                return true;
            }
        }

        public string error => !isDone || job.error == null ? null : job.code != 0 ? "HTTP/1.1 " + job.error : job.error;

        /// <summary>
        /// Does nothing in this stub; Unity's Dispose frees the request's native memory and, by
        /// default, its upload and download handlers.
        /// </summary>
        public void Dispose() { }

    }
}
