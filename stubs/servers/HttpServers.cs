// Stand-in for the table's HTTP file server (upload/list/delete API on :3391) and its static read server (nginx on :3393).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LitJson;

namespace StubServers
{
    public abstract class HttpServer
    {
        private readonly HttpListener listener = new HttpListener();
        protected readonly string imgRoot;

        // appDir: the app's working directory; files live in <appDir>/nginx/html/img
        protected HttpServer(string appDir, string host, int port, string path)
        {
            imgRoot = Path.Combine(appDir ?? Environment.CurrentDirectory, "nginx", "html", "img");
            listener.Prefixes.Add("http://" + host + ":" + port + path);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            try
            {
                Handle(ctx.Request, ctx.Response);
            }
            catch (Exception e)
            {
                Reply(ctx.Response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
            }
            finally
            {
                ctx.Response.Close();
            }
        }

        protected abstract void Handle(HttpListenerRequest req, HttpListenerResponse res);

        protected static void Reply(HttpListenerResponse res, int status, string type, byte[] body)
        {
            res.StatusCode = status;
            res.ContentType = type;
            res.ContentLength64 = body.Length;
            res.OutputStream.Write(body, 0, body.Length);
        }

        protected static void Reply(HttpListenerResponse res, int status, string text)
        {
            Reply(res, status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }
    }

    // http://<host>:<port>/fileServer/: getPicList_<table>_table[_<imei>], uploadFile_<table>, delFile_<table>
    public class FileServer : HttpServer
    {
        private static readonly string[] videoExts = { ".mp4", ".mov", ".avi" };

        public FileServer(string appDir = null, int port = 3391, string host = "127.0.0.1")
            : base(appDir, host, port, "/fileServer/")
        {
        }

        protected override void Handle(HttpListenerRequest req, HttpListenerResponse res)
        {
            string op = Uri.UnescapeDataString(req.Url.AbsolutePath).Substring("/fileServer/".Length);
            Match list = Regex.Match(op, "^getPicList_([^_/]+)_table(_.*)?$");
            Match upload = Regex.Match(op, "^uploadFile_([^_/]+)$");
            Match del = Regex.Match(op, "^delFile_([^_/]+)$");
            if (req.HttpMethod == "GET" && list.Success)
                Reply(res, 200, List(Path.Combine(imgRoot, list.Groups[1].Value)));
            else if (req.HttpMethod == "POST" && upload.Success)
                Reply(res, 200, Upload(Path.Combine(imgRoot, upload.Groups[1].Value), req));
            else if (req.HttpMethod == "POST" && del.Success)
                Reply(res, 200, Delete(Path.Combine(imgRoot, del.Groups[1].Value), req));
            else
                Reply(res, 404, "{\"result\":\"unknown request\"}");
        }

        private static bool IsVideo(string name)
        {
            return Array.IndexOf(videoExts, Path.GetExtension(name).ToLowerInvariant()) >= 0;
        }

        // A video and the .png of the same name (its thumbnail) are one entry: name = thumbnail, videoName = video.
        private static string List(string dir)
        {
            string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];
            var names = new List<string>();
            foreach (string f in files) names.Add(Path.GetFileName(f));
            names.Sort(StringComparer.Ordinal);
            var thumbs = new HashSet<string>();
            foreach (string n in names)
                if (IsVideo(n) && names.Contains(Path.GetFileNameWithoutExtension(n) + ".png"))
                    thumbs.Add(Path.GetFileNameWithoutExtension(n) + ".png");
            var root = new JsonData();
            var ids = new HashSet<int>();
            int k = 0;
            foreach (string n in names)
            {
                if (thumbs.Contains(n)) continue;
                string thumb = Path.GetFileNameWithoutExtension(n) + ".png";
                var entry = new JsonData();
                entry["name"] = IsVideo(n) && thumbs.Contains(thumb) ? thumb : n;
                int id = StableId((string)entry["name"]);
                while (!ids.Add(id)) id = (id + 1) & 0x7fffffff;
                entry["id"] = id;
                if (IsVideo(n)) entry["videoName"] = n;
                root[(k++).ToString()] = entry;
            }
            return k == 0 ? "{\"result\":\"no file\"}" : root.ToJson();
        }

        // The same name always gets the same id (FNV-1a, 31 bits).
        private static int StableId(string name)
        {
            uint h = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(name)) h = (h ^ b) * 16777619;
            return (int)(h & 0x7fffffff);
        }

        // multipart/form-data: picture, video, thumbnail are stored under their file names; screenshot as screenshot/screenshot.jpg.
        // A name already in use gets a suffix (a_1.png), the same for all files of one request that share it (video and thumbnail).
        private static string Upload(string dir, HttpListenerRequest req)
        {
            byte[] body = ReadAll(req.InputStream);
            Match m = Regex.Match(req.ContentType ?? "", "boundary=\"?([^\";]+)\"?");
            if (!m.Success) return "{\"result\":\"no multipart body\"}";
            byte[] sep = Encoding.ASCII.GetBytes("--" + m.Groups[1].Value);
            string suffix = null;
            int stored = 0;
            int pos = IndexOf(body, sep, 0);
            while (pos >= 0)
            {
                int start = pos + sep.Length;
                int next = IndexOf(body, sep, start);
                if (next < 0) break;
                int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                if (headEnd > 0 && headEnd < next)
                {
                    string head = Encoding.UTF8.GetString(body, start, headEnd - start);
                    string field = Regex.Match(head, "\\bname=\"([^\"]*)\"").Groups[1].Value;
                    string file = Path.GetFileName(Regex.Match(head, "filename=\"([^\"]*)\"").Groups[1].Value);
                    int dataStart = headEnd + 4, dataEnd = next - 2; // CRLF before the boundary
                    string target = null;
                    if (field == "screenshot") target = Path.Combine(dir, "screenshot", "screenshot.jpg");
                    else if ((field == "picture" || field == "video" || field == "thumbnail") && file.Length > 0)
                    {
                        string stem = Path.GetFileNameWithoutExtension(file);
                        if (suffix == null)
                        {
                            suffix = "";
                            for (int n = 1; Directory.Exists(dir) && Directory.GetFiles(dir, stem + suffix + ".*").Length > 0; n++) suffix = "_" + n;
                        }
                        target = Path.Combine(dir, stem + suffix + Path.GetExtension(file));
                    }
                    if (target != null && dataEnd >= dataStart)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        using (var fs = File.Create(target)) fs.Write(body, dataStart, dataEnd - dataStart);
                        stored++;
                    }
                }
                pos = next;
            }
            return "{\"result\":\"ok\",\"stored\":" + stored + "}";
        }

        // JSON body {"del":"name"} or {"del0":"a","del1":"b",...}; a thumbnail takes its video with it
        private static string Delete(string dir, HttpListenerRequest req)
        {
            JsonData cmd = JsonMapper.ToObject(Encoding.UTF8.GetString(ReadAll(req.InputStream)));
            int deleted = 0;
            foreach (string key in cmd.Keys)
            {
                if (!Regex.IsMatch(key, "^del[0-9]*$")) continue;
                string name = Path.GetFileName((string)cmd[key]);
                var doomed = new List<string> { name };
                if (!IsVideo(name))
                    foreach (string ext in videoExts) doomed.Add(Path.GetFileNameWithoutExtension(name) + ext);
                foreach (string n in doomed)
                {
                    string path = Path.Combine(dir, n);
                    if (File.Exists(path)) { File.Delete(path); deleted++; }
                }
            }
            return "{\"result\":\"ok\",\"deleted\":" + deleted + "}";
        }

        private static byte[] ReadAll(Stream s)
        {
            using (var ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }

    // http://<host>:<port>/<path>: the files under <appDir>/nginx/html/img
    public class ReadServer : HttpServer
    {
        public ReadServer(string appDir = null, int port = 3393, string host = "127.0.0.1")
            : base(appDir, host, port, "/")
        {
        }

        protected override void Handle(HttpListenerRequest req, HttpListenerResponse res)
        {
            string path = Path.Combine(imgRoot, Uri.UnescapeDataString(req.Url.AbsolutePath).TrimStart('/'));
            if (!File.Exists(path))
            {
                Reply(res, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                return;
            }
            string ext = Path.GetExtension(path).ToLowerInvariant();
            // Only .png, .jpg/.jpeg and .mp4 get their own type here; nginx with its standard
            // mime.types also names others, such as .mov and .avi, which this stub sends as
            // application/octet-stream.
            string type = ext == ".png" ? "image/png" : ext == ".jpg" || ext == ".jpeg" ? "image/jpeg" : ext == ".mp4" ? "video/mp4" : "application/octet-stream";
            Reply(res, 200, type, File.ReadAllBytes(path));
        }
    }
}
