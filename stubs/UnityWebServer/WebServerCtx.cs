// Stand-in for UnityWebServer: the Wi-Fi upload server, an HttpListener that saves multipart uploads under persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;

namespace UnityWebServer
{
    public class WebServerCtx : MonoBehaviour
    {
        private const string PortVariable = "WIFI_UPLOAD_PORT";
        private const string UploadDirName = "WifiUpload";

        public string listen_ip = "127.0.0.1";
        public int port = 8080;

        // Raised on the listener's thread: uploaded file name -> saved path.
        public event Action<Dictionary<string, string>> onWifiPostFileEventThread;

        private HttpListener _listener;
        private Thread _thread;
        private string _uploadDir;
        private bool _started;

        private void Start()
        {
            _started = true;
            StartServer();
        }

        private void OnEnable()
        {
            if (_started)
                StartServer();
        }

        private void StartServer()
        {
            if (_listener != null)
                return;
            var setting = Environment.GetEnvironmentVariable(PortVariable);
            if (!string.IsNullOrEmpty(setting) && int.TryParse(setting, out var p))
                port = p;
            _uploadDir = Path.Combine(Application.persistentDataPath, UploadDirName);
            Directory.CreateDirectory(_uploadDir);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://" + listen_ip + ":" + port + "/");
            try
            {
                listener.Start();
            }
            catch (Exception e)
            {
                Debug.LogError("web server cannot listen on " + listen_ip + ":" + port + ": " + e.Message);
                return;
            }
            _listener = listener;
            _thread = new Thread(() => Serve(listener)) { IsBackground = true, Name = "WebServerCtx" };
            _thread.Start();
            Debug.Log("web server listening on http://" + listen_ip + ":" + port + "/");
        }

        private void OnDisable()
        {
            StopServer();
        }

        private void OnDestroy()
        {
            StopServer();
        }

        private void OnApplicationQuit()
        {
            StopServer();
        }

        private void StopServer()
        {
            var listener = _listener;
            _listener = null;
            if (listener == null)
                return;
            try
            {
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
            _thread?.Join(1000);
            _thread = null;
        }

        private void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(ctx);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    try
                    {
                        Reply(ctx, 500, "text/plain", e.Message);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            if (req.HttpMethod == "GET" && req.Url.AbsolutePath == "/")
            {
                Reply(ctx, 200, "text/html; charset=utf-8",
                    "<!DOCTYPE html><html><body><form method=\"post\" action=\"/\" enctype=\"multipart/form-data\">" +
                    "<input type=\"file\" name=\"file\" multiple> <input type=\"submit\" value=\"Upload\"></form></body></html>");
                return;
            }
            if (req.HttpMethod != "POST")
            {
                Reply(ctx, 404, "text/plain", "not found");
                return;
            }
            var boundary = Boundary(req.ContentType);
            if (boundary == null)
            {
                Reply(ctx, 400, "text/plain", "multipart/form-data expected");
                return;
            }
            byte[] body;
            using (var ms = new MemoryStream())
            {
                req.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            var saved = new Dictionary<string, string>();
            foreach (var (name, start, length) in Parts(body, boundary))
            {
                var path = Path.Combine(_uploadDir, name);
                using (var fs = File.Create(path))
                    fs.Write(body, start, length);
                saved[name] = path;
            }
            if (saved.Count == 0)
            {
                Reply(ctx, 400, "text/plain", "no file in the upload");
                return;
            }
            onWifiPostFileEventThread?.Invoke(saved);
            Reply(ctx, 200, "text/plain; charset=utf-8", "uploaded: " + string.Join(", ", saved.Keys));
        }

        private static void Reply(HttpListenerContext ctx, int status, string type, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.OutputStream.Close();
        }

        private static string Boundary(string contentType)
        {
            if (contentType == null || !contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                return null;
            foreach (var p in contentType.Split(';'))
            {
                var kv = p.Trim();
                if (kv.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                    return kv.Substring(9).Trim('"');
            }
            return null;
        }

        // The file parts of a multipart body: the file name (without any folder) and where its bytes lie.
        private static IEnumerable<(string, int, int)> Parts(byte[] body, string boundary)
        {
            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var next = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            var headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            var pos = IndexOf(body, delimiter, 0);
            while (pos >= 0)
            {
                pos += delimiter.Length;
                if (pos + 1 < body.Length && body[pos] == '-' && body[pos + 1] == '-')
                    yield break;
                var headersAt = pos + 2;
                var end = IndexOf(body, headerEnd, headersAt);
                if (end < 0)
                    yield break;
                var headers = Encoding.UTF8.GetString(body, headersAt, end - headersAt);
                var start = end + headerEnd.Length;
                var stop = IndexOf(body, next, start);
                if (stop < 0)
                    yield break;
                var name = FileName(headers);
                if (!string.IsNullOrEmpty(name))
                    yield return (name, start, stop - start);
                pos = stop + 2;
            }
        }

        // The Content-Disposition's filename* (RFC 5987) or filename, quoted or not, RFC 2047-encoded or not.
        private static string FileName(string headers)
        {
            foreach (var line in headers.Split("\r\n"))
            {
                if (!line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
                    continue;
                string plain = null, extended = null;
                foreach (var param in Params(line.Substring(20)))
                {
                    var eq = param.IndexOf('=');
                    if (eq < 0)
                        continue;
                    var key = param.Substring(0, eq).Trim().ToLowerInvariant();
                    var value = param.Substring(eq + 1).Trim();
                    if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                        value = value.Substring(1, value.Length - 2).Replace("\\\"", "\"");
                    if (key == "filename")
                        plain = value;
                    else if (key == "filename*" && value.IndexOf("''", StringComparison.Ordinal) is var q && q >= 0)
                        extended = Uri.UnescapeDataString(value.Substring(q + 2));
                }
                var name = extended ?? Rfc2047(plain);
                if (string.IsNullOrEmpty(name))
                    return null;
                name = Path.GetFileName(name.Replace('\\', '/'));
                return name == "." || name == ".." ? null : name;
            }
            return null;
        }

        private static IEnumerable<string> Params(string value)
        {
            var start = 0;
            var quoted = false;
            for (var i = 0; i < value.Length; i++)
            {
                if (value[i] == '"')
                    quoted = !quoted;
                else if (value[i] == ';' && !quoted)
                {
                    yield return value.Substring(start, i - start);
                    start = i + 1;
                }
            }
            yield return value.Substring(start);
        }

        private static string Rfc2047(string value)
        {
            if (value == null || !value.StartsWith("=?") || !value.EndsWith("?="))
                return value;
            var parts = value.Substring(2, value.Length - 4).Split('?');
            if (parts.Length != 3)
                return value;
            try
            {
                var encoding = Encoding.GetEncoding(parts[0]);
                if (parts[1].Equals("B", StringComparison.OrdinalIgnoreCase))
                    return encoding.GetString(Convert.FromBase64String(parts[2]));
                var bytes = new List<byte>();
                var text = parts[2].Replace('_', ' ');
                for (var i = 0; i < text.Length; i++)
                {
                    if (text[i] == '=' && i + 2 < text.Length)
                    {
                        bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
                        i += 2;
                    }
                    else
                        bytes.Add((byte)text[i]);
                }
                return encoding.GetString(bytes.ToArray());
            }
            catch (Exception)
            {
                return value;
            }
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            return from > data.Length ? -1 : data.AsSpan(from).IndexOf(pattern) is var i && i >= 0 ? from + i : -1;
        }
    }
}
