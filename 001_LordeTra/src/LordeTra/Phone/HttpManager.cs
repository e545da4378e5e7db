/*
 * Uploads files to an HTTP file server, deletes files from it, lists a server's files, downloads
 * textures by id and posts screenshots, all as coroutines on one MonoBehaviour reached through a
 * static instance set in Awake. A batch starts in Upload, which refuses new calls while one is
 * running and then fetches the local server's file list. PreCheckFileList checks that list against
 * the file limit and hands the batch to Upload_T, which sends each entry in turn through upload.
 * The batch's files, serial number, callback and server count are kept in shared fields, so only
 * one batch can run at a time. isUploading is cleared when a batch ends or fails. Servers are
 * chosen by phone id and by whether the localization is Chinese.
 */
using UnityEngine;
using LitJson;
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine.Networking;

namespace LordeTra.Phone
{
    public class HttpManager : MonoBehaviour
    {
        #region BypassCertificate
        public class BypassCertificate : CertificateHandler
        {
            protected override bool ValidateCertificate(byte[] certificateData)
            {
                return true;
            }
        }
        #endregion

        /// <summary>
        /// Holds the instance assigned in Awake and stays null until some HttpManager has woken.
        /// </summary>
        static HttpManager m_Me;
        public static HttpManager me { get { return m_Me; } }

        /// <summary>
        /// Set by Upload once Check passes, and cleared when the precheck fails or is over the
        /// limit, or when Upload_T reports completion. While it is set, Check rejects new batches.
        /// </summary>
        private bool isUploading = false; // 是否正处于上传
        public bool uploading { get { return isUploading; } }

        /// <summary>
        /// Mode of the current batch, copied from Upload's argument: true uploads files and false
        /// deletes them.
        /// </summary>
        private bool isUpload = true;

        bool uploadingOneFile;
        /// <summary>
        /// 104857600 = 100 * 1024 * 1024 bytes, which is the 100M limit named in the video toast
        /// text.
        /// </summary>
        private const long maxUploadLength = 104857600L; // 视频上传限制长度
        /// <summary>
        /// Compared against the number of entries in the server's file list during the precheck,
        /// not against the size of the new batch.
        /// </summary>
        private const int maxUploadFileCount = 20; // 最大上传文件数

        /// <summary>
        /// URLs on port 3391 take list, upload and delete commands. The *Inter* variant is used
        /// when the app is not foreign and the *Outer* variant when it is.
        /// </summary>
        public static string remoteInterHttpUrl = "https://storage-a.example:3391/fileServer/";
        public static string remoteOuterHttpUrl = "https://storage-b.example:3391/fileServer/";
        public const string localHttpUrl = "http://127.0.0.1:3391/fileServer/";

        /// <summary>
        /// URLs on port 3393 are read from when files are downloaded (CreateSprites, GetUrlById),
        /// as opposed to the command URLs above.
        /// </summary>
        public static string remoteInterReadUrl = "https://storage-a.example:3393/";
        public static string remoteOuterReadUrl = "https://storage-b.example:3393/";
        public const string localreadUrl = "http://127.0.0.1:3393/";

        /// <summary>
        /// Set in Awake to false only for the CH localization type and to true for every other
        /// type; it chooses between the outer and inter remote URLs.
        /// </summary>
        private bool m_isForeign = false;
        public bool isForeign { get { return m_isForeign; } }

        /// <summary>
        /// When false, Upload_T reports success without checking the server count, and NetManager
        /// neither creates nor uses its second, remote socket.
        /// </summary>
        public bool needUpdateRemote = true; //是否需要维护远端程序
        #region 背景图片上传拓展

        private string[] upload_Files; // 上传的文件集合
        private string upload_serialNum; // 触显框序列号 
        /// <summary>
        /// Callback for the current batch. It can fire many times per batch: once per file result,
        /// and once more with true and an empty string at the end.
        /// </summary>
        private Action<bool, string> upload_Image;

        /// <summary>
        /// Incremented once per successful precheck. Upload_T reports final success only when it is
        /// at least 1, unless needUpdateRemote is false.
        /// </summary>
        private int curUploadServerCount; // 服务器访问计数

        /// <summary>
        /// Reference point for upload file names, which are the milliseconds elapsed since this
        /// date.
        /// </summary>
        private DateTime startTime;
        #endregion

        #region 上传类
        /// <summary>
        /// Bundles one batch so it can be passed as an object to Upload_T.
        /// </summary>
        private class UpLoadFileClass
        {
            public string[] files; // 上传的文件
            public string serialNum; // 触摸框
            public string format; // 文件格式
            public string url; // 服务器
            public bool isUpload; //是否为上传动作 false 为删除
        }

        private class State
        {
            public CultureInfo Result { get; set; }
        }
        #endregion

        #region base
        /// <summary>
        /// Must run before anything reads me or isForeign, because both are set only here.
        /// </summary>
        void Awake()
        {
            startTime = new DateTime(2019, 9, 1);
            m_Me = this;

            if (PQLocalizationMgr._Instance.localizationType == LocalizationType.CH)
            {
                m_isForeign = false;
            }
            else
            {
                m_isForeign = true;
            }
        }

        #endregion

        #region http 访问

        #region 图片管理及上传

        public void Upload(string[] files, string serialNum = "2", Action<bool, string> callback = null, bool m_isUpload = true)
        {
            // The running callback is saved first and the new one installed, so that Check reports
            // a rejection to the new caller. If a batch is already running, the saved callback is
            // put back.
            Action<bool, string> running = upload_Image;
            this.upload_Image = callback;
            if (Check(files, serialNum))
            {
                isUploading = true;
                curUploadServerCount = 0;
                uploadingOneFile = false;
                isUpload = m_isUpload;
                upload_Files = files;
                upload_serialNum = serialNum;

                #region 初始化文件列表


                // The precheck always queries the local server. The URL passed back to
                // PreCheckFileList is also the URL the batch is then sent to.
                StartCoroutine(GetPicList(localHttpUrl, m_isUpload, string.Format("{0}_table", serialNum), PreCheckFileList));
                #endregion
            }
            else if (isUploading)
            {
                this.upload_Image = running; // the running upload keeps its callback
            }
        }

        /// <summary>
        /// 获取文件预检
        /// </summary>
        /// <param name="state"></param>
        /// <param name="ret"></param>
        void PreCheckFileList(bool state, string ret, string url, bool isUpload)
        {
            // ret is the server's JSON list. Text of two characters or fewer (for example "[]" or
            // "{}") is treated as an empty list and is not parsed.
            if (state)
            {
                if (string.IsNullOrEmpty(ret) || ret.Length <= 2)
                {
                }
                else
                {
                    var jsonData = JsonMapper.ToObject<JsonData>(ret);
                    // The limit only blocks uploads, and only when a callback is registered.
                    // Deletes go ahead whatever the count. For example, 21 listed files with an
                    // upload ends the batch with a "precheck|" failure.
                    if (jsonData.Count > maxUploadFileCount && isUpload && upload_Image != null)
                    {
                        upload_Image(false, "precheck|The number of uploaded files exceeds the maximum limit.");
                        isUploading = false;
                        return;
                    }
                }

                curUploadServerCount += 1;

                UpLoadFileClass temp = new UpLoadFileClass();
                temp.files = upload_Files;
                temp.serialNum = upload_serialNum;
                temp.url = url;
                temp.isUpload = isUpload;
                UploadFileList(temp);
            }
            else
            {
                // A failed list request ends the batch without sending any file.
                isUploading = false;
                if (upload_Image != null) upload_Image(false, "precheck|Failed to get the file list.");
            }
        }

        void UploadFileList(object fileClass)
        {
            StartCoroutine(Upload_T(fileClass));
        }





        /// <summary>
        /// Rejects a call while a batch runs, or when the list is null or empty. The reason goes to
        /// the callback with a "precheck|" prefix.
        /// </summary>
        bool Check(string[] files, string serialNum)
        {
            if (isUploading)
            {
                Debug.Log("precheck|The file is being uploaded, please wait.");
                if (upload_Image != null) upload_Image(false, "precheck|The file is being uploaded, please wait.");
                return false;
            }

            if (files == null || files.Length == 0)
            {
                Debug.Log("precheck|Please select the correct file.");
                if (upload_Image != null) upload_Image(false, "precheck|Please select the correct file.");
                isUploading = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Single-path variant: it only logs its rejections and never calls the callback.
        /// </summary>
        bool Check(string file, string serialNum)
        {
            if (isUploading)
            {
                Debug.Log("正在上传，请稍后。。。");
                return false;
            }

            if (string.IsNullOrEmpty(file))
            {
                Debug.Log("上传文件出错");
                return false;
            }

            return true;
        }


        /// <summary>
        /// Entries are processed one at a time: each upload coroutine finishes before the next
        /// begins. Because i is incremented at the top of the loop, continue skips an empty entry
        /// and still reaches the loop test. files[0] is read before that test, so this relies on
        /// Check having refused empty arrays.
        /// </summary>
        IEnumerator Upload_T(object o_files)
        {
            // 1. 得到文件列表
            UpLoadFileClass fileClass = (UpLoadFileClass)o_files;
            string[] files = fileClass.files;
            string serialNum = fileClass.serialNum;

            int i = -1;
            #region 循环上传文件
            do
            {
                i += 1;
                if (string.IsNullOrEmpty(files[i]))
                {
                    continue;
                }
                Debug.Log("开始上传" + files[i]);
                yield return StartCoroutine(upload(files[i], fileClass.isUpload, serialNum, fileClass.url));
            }
            while (i < files.Length - 1);
            #endregion
            // The final success callback comes after all per-file callbacks. It is sent even when
            // some files were over a limit or failed.
            if (curUploadServerCount >= 1 || !needUpdateRemote)
            {
                Debug.Log("上传结束");
                isUploading = false;
                if (upload_Image != null) upload_Image(true, string.Empty);
            }
        }


        /// <summary>
        /// In upload mode, an entry splitting into exactly two parts is sent as a video plus
        /// thumbnail, and only when url is the local server. Any other entry is sent as one picture
        /// of at most 5 * 1024 * 1024 = 5242880 bytes. An oversized file gets a localized failure
        /// callback, and a toast for local URLs, and no request is made. In delete mode, the paths
        /// are posted as JSON.
        /// </summary>
        IEnumerator upload(string filePath, bool isUpload, string serialNum, string url)
        {
            if (isUpload)
            {
                WWWForm form = new WWWForm();
                string[] files = filePath.Split('|');
                bool hasUploadFile = false;
                if (files != null && files.Length == 2)
                {
                    if (url.StartsWith(localHttpUrl))
                    {
                        //如果超出了视频的限制大小，那么就直接将此文件过滤掉并且提示操作者
                        //如果是视频文件
                        byte[] fileBuffer = System.IO.File.ReadAllBytes(files[0]);
                        if (fileBuffer.LongLength <= maxUploadLength)
                        {
                            hasUploadFile = true;
                            //正常上传文件
                            string tempFileName = DateTime.Now.Subtract(startTime).TotalMilliseconds.ToString("0000");
                            form.AddBinaryData("video", fileBuffer, tempFileName + Path.GetExtension(files[0]));
                            byte[] thumbnailBuffer = System.IO.File.ReadAllBytes(files[1]);
                            form.AddBinaryData("thumbnail", thumbnailBuffer, tempFileName + ".png");
                        }
                        else
                        {
                            string fileName = System.IO.Path.GetFileName(files[0]);
                            if (upload_Image != null) upload_Image(false, string.Format("{0} {1}", fileName, PQLocalizationMgr._Instance.GetText("超出100M的限制")));
                            InputManager._Instance.SetOneMessageToToast(AlertManager.AlertType.Weak, string.Format("{0} {1}", fileName, PQLocalizationMgr._Instance.GetText("超出100M的限制")), string.Empty);
                        }
                    }
                }
                else
                {
                    #region 图片文件进行本地化
                    byte[] fileBuffer = System.IO.File.ReadAllBytes(filePath);
                    if (fileBuffer.LongLength <= 5 * 1024 * 1024)
                    {
                        hasUploadFile = true;
                        #region 上传图片
                        string tempFileName = DateTime.Now.Subtract(startTime).TotalMilliseconds.ToString("0000") + System.IO.Path.GetExtension(filePath);

                        form.AddBinaryData("picture", fileBuffer, tempFileName);

                        #endregion
                    }
                    else
                    {
                        string fileName = System.IO.Path.GetFileName(filePath);
                        if (upload_Image != null) upload_Image(false, string.Format("{0} {1}", fileName, PQLocalizationMgr._Instance.GetText("超出5M的限制")));
                        if (url.StartsWith(localHttpUrl))
                        {
                            InputManager._Instance.SetOneMessageToToast(AlertManager.AlertType.Weak, string.Format("{0} {1}", fileName, PQLocalizationMgr._Instance.GetText("超出5M的限制")), string.Empty);
                        }
                    }
                    #endregion
                }
                if (hasUploadFile)
                {
                    string op = "uploadFile_";
                    UnityWebRequest www = UnityWebRequest.Post(url + op + serialNum, form);
                    yield return www.SendWebRequest();
                    if (www.isDone)
                    {
                        if (string.IsNullOrEmpty(www.error))
                        {
                            if (upload_Image != null) upload_Image(true, filePath + "File upload succeeded");
                        }
                        else
                        {
                            if (upload_Image != null) upload_Image(false, filePath + " File upload error " + www.error);
                        }
                    }
                    www.Dispose();
                }
            }
            else
            {
                string op = "delFile_" + serialNum;
                //该处处于同一个文件夹下，所以我们进行同时删除的时候需要按照路径进行处理
                string[] files = filePath.Split('|');
                LitJson.JsonData cmd = new LitJson.JsonData();
                // "a.png|b.png" becomes {"del0":"a.png","del1":"b.png"}, while a single path
                // becomes {"del":"a.png"}.
                if (files.Length > 1)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        cmd["del" + i] = files[i];
                    }
                }
                else
                {
                    cmd["del"] = filePath;
                }
                // Giving WWW a body makes it a POST to url + "delFile_" + serialNum.
                WWW www = new WWW(url + op, System.Text.Encoding.UTF8.GetBytes(cmd.ToJson()));
                yield return www;

                // 3. 服务器访问成功
                yield return www;
                if (www.isDone)
                {
                    if (string.IsNullOrEmpty(www.error))
                    {
                        if (upload_Image != null) upload_Image(true, filePath + " Successfully deleted");
                    }
                    else
                    {
                        if (upload_Image != null) upload_Image(false, filePath + " File deletion error");
                    }
                }
                www.Dispose();
            }
        }

        /// <summary>
        /// Sends a GET to url + "getPicList_" + relativePath and passes success, the response text,
        /// the same url and isUpload to the callback. On error the text is empty.
        /// </summary>
        IEnumerator GetPicList(string url, bool isUpload, string relativePath, Action<bool, string, string, bool> get_PicList = null)
        {
            string path = string.Format("{0}getPicList_{1}", url, relativePath);
            UnityWebRequest get = UnityWebRequest.Get(path);
            yield return get.SendWebRequest();
            if (get.isDone)
            {
                if (!string.IsNullOrEmpty(get.error))
                {
                    Debug.Log(string.Format("获取文件列表失败： {0}   ip:{1}", get.error, path));
                    if (get_PicList != null) get_PicList(false, string.Empty, url, isUpload);
                }
                else
                {
                    Debug.Log(string.Format("获取文件列表成功： {0}    ip:{1}", get.downloadHandler.text, path));
                    if (get_PicList != null) get_PicList(true, get.downloadHandler.text, url, isUpload);
                }
            }
            get.Dispose();
        }


        /// <summary>
        /// Phone ids below 5000 query the local server and all others query the remote one. For
        /// example, relativePath "x" with imei "abc" requests getPicList_x_table_abc. isUpload is
        /// always false on this path.
        /// </summary>
        public void GetPicList(int phoneId, string relativePath, string imei, Action<bool, string, string, bool> callback = null)
        {
            string url;
            if (phoneId < 5000)
            {
                url = localHttpUrl;
            }
            else
            {
                if (isForeign)
                {
                    url = remoteOuterHttpUrl;
                }
                else
                {
                    url = remoteInterHttpUrl;
                }
            }
            StartCoroutine(GetPicList(url, false, string.Format("{0}_table_{1}", relativePath, imei), callback));
        }


        void WriteProfile(string key, string str)
        {
            PlayerPrefs.SetString(key, str);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Returns true only when a stored value exists and matches str after both are parsed and
        /// re-serialized by LitJson, so spacing differences between the texts don't count.
        /// Otherwise it stores str and returns false, which includes the first call for a key. A
        /// stored value that is not valid JSON makes parsing throw.
        /// </summary>
        public bool CheckOrWriteProfile(string key, string str)
        {
            string temp = PlayerPrefs.GetString(key);
            if (string.IsNullOrEmpty(temp))
            {
                WriteProfile(key, str);
                return false;
            }

            JsonData jsonData = JsonMapper.ToObject<JsonData>(temp);
            JsonData jsonData_Cur = JsonMapper.ToObject<JsonData>(str);

            if (jsonData.ToJson() == jsonData_Cur.ToJson())
            {
                return true;
            }

            WriteProfile(key, str);
            return false;
        }

        #region 通过数据创建精灵
        IEnumerator CreateSprites(string data, Action<PQIntTex2DDictionary> callback, string serialNum = "2")
        {
            #region Serlize handle sprite idx
            // Defers the work by one frame.
            yield return null;

            string url = (isForeign ? HttpManager.remoteOuterReadUrl : HttpManager.remoteInterReadUrl) + serialNum;
            PQIntTex2DDictionary sprites = new PQIntTex2DDictionary();
            JsonData jsons = JsonMapper.ToObject<JsonData>(data);

            foreach (string key in jsons.Keys)
            {
                JsonData json = jsons[key];

                #region 文件请求
                string path = url + "/" + json["name"];
                WWW request = new WWW(path);
                yield return request;

                if (request.isDone && string.IsNullOrEmpty(request.error))
                {
                    int key_int = (int)json["id"];
                    sprites.Add(key_int, request.texture);
                    request.Dispose();
                }
                else
                {
                    Debug.Log("读取文件出错    ：" + path + "    " + request.error);
                    request.Dispose();
                    continue;
                }
                #endregion
            }

            if (callback != null) callback(sprites);
            #endregion
        }

        public void createSpritesFromWeb(string str, Action<PQIntTex2DDictionary> callback, string serialNum = "2")
        {
            // Null or empty input starts nothing, so the callback is never called.
            if (string.IsNullOrEmpty(str)) return;
            StartCoroutine(CreateSprites(str, callback, serialNum));
        }
        #endregion
        #endregion


        /// <summary>
        /// Uses the same threshold as GetPicList: below 5000 is local. It returns the base read URL
        /// without any serial number.
        /// </summary>
        public string GetUrlById(int phoneid)
        {
            if (phoneid < 5000)
            {
                return localreadUrl;
            }
            else
            {
                if (isForeign)
                {
                    return remoteOuterReadUrl;
                }
                else
                {
                    return remoteInterReadUrl;
                }
            }
        }

        /// <summary>
        /// Waits for the end of the frame so the frame is fully rendered before ReadPixels. It then
        /// scales the capture to 1080x607, encodes it as JPG, frees the texture and posts it to the
        /// remote server's uploadFile_&lt;tableId&gt;. The callback must be non-null.
        /// </summary>
        IEnumerator UploadScreenShot(Action<bool, string> callback)
        {
            yield return new WaitForEndOfFrame();

            var width = Screen.width;
            var height = Screen.height;
            var tex = new Texture2D(width, height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            tex.Apply();

            TextureScale.Bilinear(tex, 1080, 607);
            var bytes = tex.EncodeToJPG();
            UnityEngine.Object.Destroy(tex);
            if (bytes != null)
            {
                WWWForm form = new WWWForm();
                form.AddBinaryData("screenshot", bytes);
                UnityWebRequest request;
                if (!isForeign)
                {
                    request = UnityWebRequest.Post(HttpManager.remoteInterHttpUrl + "uploadFile_"+ NetManager.me.tableId, form);
                }
                else
                {
                    request = UnityWebRequest.Post(HttpManager.remoteOuterHttpUrl + "uploadFile_"+ NetManager.me.tableId, form);
                }
                yield return request.SendWebRequest();
                if (request.isDone && string.IsNullOrEmpty(request.error))
                {
                    callback(true, "ok");
                }
                else
                {
                    callback(false, request.error);
                }
                request.Dispose();
            }
        }

        public void StartScreenShot(Action<bool, string> callback)
        {
            StartCoroutine(UploadScreenShot(callback));
        }

        #endregion
    }
}
