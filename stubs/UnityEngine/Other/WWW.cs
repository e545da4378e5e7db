// Stand-in for the Unity engine: WWW and WWWForm (real HTTP on a background thread, file:// and plain paths from disk).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    // One request, run on its own background thread; the main thread polls done.
    internal class HttpJob
    {
        public volatile bool done;
        public long code;
        public string statusText;
        public byte[] data;
        public string error;

        public static HttpJob Start(string method, string url, byte[] body, IDictionary<string, string> headers, int timeoutSeconds)
        {
            var job = new HttpJob();
            var thread = new Thread(() => job.Run(method, url, body, headers, timeoutSeconds)) { IsBackground = true };
            thread.Start();
            return job;
        }

        void Run(string method, string url, byte[] body, IDictionary<string, string> headers, int timeoutSeconds)
        {
            try
            {
                if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) || !url.Contains("://")) ReadFile(url);
                else Request(method, url, body, headers, timeoutSeconds);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            done = true;
        }

        void ReadFile(string url)
        {
            var path = url;
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                path = Uri.UnescapeDataString(url.Substring(5));
                while (path.StartsWith("//")) path = path.Substring(1);
                if (path.Length > 2 && path[0] == '/' && path[2] == ':') path = path.Substring(1);
            }
            if (!File.Exists(path))
            {
                error = "Couldn't open file " + path;
                return;
            }
            data = File.ReadAllBytes(path);
            code = 200;
        }

        void Request(string method, string url, byte[] body, IDictionary<string, string> headers, int timeoutSeconds)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = method;
            req.ServicePoint.Expect100Continue = false;
            if (req.RequestUri.IsLoopback) req.Proxy = null;
            req.Timeout = req.ReadWriteTimeout = timeoutSeconds > 0 ? timeoutSeconds * 1000 : Timeout.Infinite;
            if (headers != null)
                foreach (var kv in headers)
                {
                    if (string.Equals(kv.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) req.ContentType = kv.Value;
                    else if (string.Equals(kv.Key, "User-Agent", StringComparison.OrdinalIgnoreCase)) req.UserAgent = kv.Value;
                    else if (string.Equals(kv.Key, "Accept", StringComparison.OrdinalIgnoreCase)) req.Accept = kv.Value;
                    else req.Headers[kv.Key] = kv.Value;
                }
            HttpWebResponse resp;
            try
            {
                if (body != null)
                {
                    req.ContentLength = body.Length;
                    using (var s = req.GetRequestStream()) s.Write(body, 0, body.Length);
                }
                resp = (HttpWebResponse)req.GetResponse();
            }
            catch (WebException e)
            {
                resp = e.Response as HttpWebResponse;
                if (resp == null)
                {
                    error = e.Status == WebExceptionStatus.NameResolutionFailure ? "Cannot resolve destination host"
                        : e.Status == WebExceptionStatus.ConnectFailure ? "Cannot connect to destination host"
                        : e.Status == WebExceptionStatus.Timeout ? "Request timeout" : e.Message;
                    return;
                }
            }
            using (resp)
            using (var s = resp.GetResponseStream())
            using (var ms = new MemoryStream())
            {
                var buffer = new byte[16384];
                int n;
                while ((n = s.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, n);
                }
                data = ms.ToArray();
                code = (long)resp.StatusCode;
                statusText = resp.StatusDescription;
            }
            if (code < 200 || code >= 300) error = code + " " + statusText;
        }

        public static string Text(byte[] data)
        {
            if (data == null) return "";
            int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(data, skip, data.Length - skip);
        }
    }

    public class WWW : CustomYieldInstruction
    {
        readonly HttpJob job;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            if (postData != null && headers == null)
                headers = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
            job = HttpJob.Start(postData == null ? "GET" : "POST", url, postData, headers, 0);
        }

        public bool isDone => job.done;
        public override bool keepWaiting => !job.done;
        public string error => job.done ? job.error : null;
        public byte[] bytes => job.done ? job.data ?? new byte[0] : null;
        public string text => job.done ? HttpJob.Text(job.data) : null;

        /// <summary>
        /// The request keeps running after Dispose; Unity aborts it.
        /// </summary>
        public void Dispose() { }

        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(2, 2);
                if (job.done) tex.LoadImage(job.data);
                return tex;
            }
        }
    }

    public class WWWForm
    {
        class Part { public string name, fileName, mimeType; public byte[] data; }

        readonly List<Part> parts = new List<Part>();
        readonly string boundary = "----UnityForm" + Guid.NewGuid().ToString("N");
        bool containsFiles;

        public void AddBinaryData(string fieldName, byte[] contents) => AddBinaryData(fieldName, contents, null, null);

        public void AddBinaryData(string fieldName, byte[] contents, string fileName) => AddBinaryData(fieldName, contents, fileName, null);

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            bool png = contents != null && contents.Length >= 8 && contents[0] == 0x89 && contents[1] == (byte)'P' && contents[2] == (byte)'N' && contents[3] == (byte)'G';
            parts.Add(new Part { name = fieldName, data = contents ?? new byte[0], fileName = fileName ?? fieldName + ".dat", mimeType = mimeType ?? (png ? "image/png" : "application/octet-stream") });
            containsFiles = true;
        }

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            { "Content-Type", containsFiles ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded" }
        };

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                if (!containsFiles)
                {
                    var sb = new StringBuilder();
                    foreach (var p in parts)
                    {
                        if (sb.Length > 0) sb.Append('&');
                        sb.Append(Uri.EscapeDataString(p.name)).Append('=').Append(Uri.EscapeDataString(Encoding.UTF8.GetString(p.data)));
                    }
                    return Encoding.UTF8.GetBytes(sb.ToString());
                }
                foreach (var p in parts)
                {
                    var head = "--" + boundary + "\r\nContent-Type: " + p.mimeType + "\r\nContent-Disposition: form-data; name=\"" + p.name + "\""
                        + (p.fileName != null ? "; filename=\"" + p.fileName + "\"" : "") + "\r\n\r\n";
                    var hb = Encoding.UTF8.GetBytes(head);
                    ms.Write(hb, 0, hb.Length);
                    ms.Write(p.data, 0, p.data.Length);
                    ms.Write(new byte[] { 13, 10 }, 0, 2);
                }
                var tail = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
                ms.Write(tail, 0, tail.Length);
                return ms.ToArray();
            }
        }
    }
}
