/*
 * Stand-in for the cloud drive's REST API (v1.0 paths) and its OAuth 2.0 sign-in service, which
 * can't be reached from here. It listens on a loopback port and keeps the drive in a local folder:
 * items and listings come from that folder, uploaded bytes land in it. Item ids are the
 * base64url of the path below the folder, and "root" for the folder itself. As a plain sign-in
 * stand-in it accepts any authorization code or refresh token; the drive calls need an access
 * token that it issued.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

using Newtonsoft.Json.Linq;

namespace DriveServer
{
    /// <summary>
    /// Serves the drive's sign-in and REST calls from a loopback HttpListener and reads items from
    /// a local folder. Each request callback first re-arms BeginGetContext. It then routes the raw
    /// path to the sign-in, upload or item handlers and turns any thrown exception into a 500 JSON
    /// error. Issued access tokens and open upload sessions stay in two concurrent dictionaries for
    /// the life of the process, so none ever expires, unlike the real service, whose tokens and
    /// upload URLs lapse.
    /// </summary>
    public sealed class DriveServer : IDisposable
    {
        public DriveServer(int port, string driveFolder, bool business)
        {
            _root = Path.GetFullPath(driveFolder);
            _business = business;
            BaseUrl = $"http://127.0.0.1:{port}";
            Directory.CreateDirectory(_root);
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            _listener.BeginGetContext(HandleRequest, null);
        }

        public string BaseUrl { get; }

        public void Dispose() => _listener.Close();

        private void HandleRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
                _listener.BeginGetContext(HandleRequest, null);
            }
            catch (Exception ex) when (ex is ObjectDisposedException || ex is HttpListenerException)
            {
                return;
            }
            var response = context.Response;
            try
            {
                Answer(context.Request, response);
            }
            catch (Exception ex)
            {
                Send(response, 500, Error("generalException", ex.Message));
            }
            response.Close();
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string rawPath = request.RawUrl.Split('?')[0];
            string method = request.HttpMethod;
            var query = HttpUtility.ParseQueryString(request.Url.Query);

            if (rawPath == "/common/oauth2/v2.0/authorize")
            {
                // Redirects at once with a new code and ignores client_id, scope and
                // response_type, whereas the real authorize endpoint first shows a sign-in page.
                string redirect = query["redirect_uri"] + "?code=" + Guid.NewGuid().ToString("N");
                if (query["state"] != null)
                    redirect += "&state=" + Uri.EscapeDataString(query["state"]);
                response.Redirect(redirect);
                return;
            }
            if (rawPath == "/common/oauth2/v2.0/token" && method == "POST")
            {
                var form = HttpUtility.ParseQueryString(ReadBody(request));
                string grant = form["grant_type"];
                // No other form field such as client_id or redirect_uri is checked here, unlike
                // the real token endpoint, which rejects a request without a valid client_id.
                if (!(grant == "authorization_code" && !string.IsNullOrEmpty(form["code"]))
                    && !(grant == "refresh_token" && !string.IsNullOrEmpty(form["refresh_token"])))
                {
                    Send(response, 400, new JObject { ["error"] = "invalid_grant" });
                    return;
                }
                string accessToken = Guid.NewGuid().ToString("N");
                _accessTokens[accessToken] = true;
                Send(response, 200, new JObject
                {
                    ["token_type"] = "Bearer",
                    ["access_token"] = accessToken,
                    ["refresh_token"] = Guid.NewGuid().ToString("N"),
                    ["expires_in"] = 3600
                });
                return;
            }
            if (rawPath.StartsWith(UploadPath))
            {
                AnswerUpload(request, response, rawPath.Substring(UploadPath.Length));
                return;
            }

            string auth = request.Headers["Authorization"] ?? string.Empty;
            if (!auth.StartsWith("Bearer ") || !_accessTokens.ContainsKey(auth.Substring(7)))
            {
                Send(response, 401, Error("InvalidAuthenticationToken", "Access token is missing or invalid."));
                return;
            }

            if (rawPath == "/v1.0/me" && method == "GET")
                Send(response, 200, new JObject { ["userPrincipalName"] = UserEmail, ["mail"] = UserEmail });
            else if (rawPath == "/v1.0/me/drive" && method == "GET")
                Send(response, 200, new JObject { ["id"] = "drive", ["driveType"] = _business ? "business" : "personal" });
            else if (rawPath == "/v1.0/me/drive/root" && method == "GET")
                Send(response, 200, Item(_root));
            else if (rawPath.StartsWith(ItemsPath))
                AnswerItem(request, response, method, rawPath.Substring(ItemsPath.Length));
            else
                Send(response, 404, Error("itemNotFound", "No such resource: " + rawPath));
        }

        private void AnswerItem(HttpListenerRequest request, HttpListenerResponse response, string method, string rest)
        {
            // {id}, {id}/children, {id}/content, {id}/createLink, {id}:/{name} or
            // {id}:/{name}:/createUploadSession
            string id, action = string.Empty, childName = null;
            int colon = rest.IndexOf(":/", StringComparison.Ordinal);
            if (colon >= 0)
            {
                id = rest.Substring(0, colon);
                childName = rest.Substring(colon + 2);
                if (childName.EndsWith(":/createUploadSession"))
                {
                    childName = childName.Substring(0, childName.Length - ":/createUploadSession".Length);
                    action = "createUploadSession";
                }
                childName = Uri.UnescapeDataString(childName);
            }
            else
            {
                string[] parts = rest.Split('/');
                id = parts[0];
                action = parts.Length > 1 ? parts[1] : string.Empty;
            }

            string path = PathOf(Uri.UnescapeDataString(id));
            if (path == null || !(File.Exists(path) || Directory.Exists(path)))
            {
                Send(response, 404, Error("itemNotFound", "Item not found: " + id));
                return;
            }
            if (childName != null && action == string.Empty && method == "GET")
            {
                string child = Path.Combine(path, childName);
                if (File.Exists(child) || Directory.Exists(child))
                    Send(response, 200, Item(child));
                else
                    Send(response, 404, Error("itemNotFound", "Item not found: " + childName));
            }
            else if (action == "createUploadSession" && method == "POST" && Directory.Exists(path))
            {
                string sessionId = Guid.NewGuid().ToString("N");
                _sessions[sessionId] = new UploadSession { Target = Path.Combine(path, childName), Temp = Path.GetTempFileName() };
                Send(response, 200, new JObject
                {
                    ["uploadUrl"] = BaseUrl + UploadPath + sessionId,
                    ["expirationDateTime"] = DateTime.UtcNow.AddDays(1).ToString("o")
                });
            }
            else if (action == string.Empty && method == "GET")
                Send(response, 200, Item(path));
            else if (action == "children" && method == "GET" && Directory.Exists(path))
                Send(response, 200, new JObject { ["value"] = new JArray(Directory.GetFileSystemEntries(path).OrderBy(p => p).Select(Item)) });
            else if (action == "content" && method == "GET" && File.Exists(path))
            {
                // Streams the file's bytes in this response, whereas the real content call answers
                // with a 302 redirect to a separate download URL.
                response.ContentType = "application/octet-stream";
                using (var file = File.OpenRead(path))
                {
                    response.ContentLength64 = file.Length;
                    file.CopyTo(response.OutputStream);
                }
            }
            else if (action == "createLink" && method == "POST")
            {
                var body = JObject.Parse(ReadBody(request));
                Send(response, 201, new JObject
                {
                    ["id"] = Guid.NewGuid().ToString("N"),
                    ["link"] = new JObject
                    {
                        ["type"] = body["type"],
                        ["scope"] = body["scope"],
                        ["webUrl"] = BaseUrl + "/share/" + IdOf(path)
                    }
                });
            }
            else
                Send(response, 400, Error("invalidRequest", method + " " + action + " is not supported on " + id));
        }

        private void AnswerUpload(HttpListenerRequest request, HttpListenerResponse response, string sessionId)
        {
            if (!_sessions.TryGetValue(sessionId, out var session))
            {
                Send(response, 404, Error("itemNotFound", "No such upload session."));
                return;
            }
            if (request.HttpMethod == "DELETE")
            {
                _sessions.TryRemove(sessionId, out _);
                File.Delete(session.Temp);
                response.StatusCode = 204;
                return;
            }
            // Content-Range: bytes {from}-{to}/{total}; each chunk must start where the last ended.
            string[] range = (request.Headers["Content-Range"] ?? string.Empty).Replace("bytes ", string.Empty).Split('-', '/');
            // Chunk sizes are not checked against a multiple of 320 KiB, which the real service
            // requires for every chunk but the last.
            if (request.HttpMethod != "PUT" || range.Length != 3
                || !long.TryParse(range[0], out long from) || !long.TryParse(range[1], out long to) || !long.TryParse(range[2], out long total)
                || from != session.Received || to < from || to >= total)
            {
                Send(response, 416, Error("invalidRange", "Expected bytes " + session.Received + "- of the file."));
                return;
            }
            using (var temp = new FileStream(session.Temp, FileMode.Append))
                request.InputStream.CopyTo(temp);
            session.Received = new FileInfo(session.Temp).Length;
            if (session.Received != to + 1)
            {
                Send(response, 400, Error("invalidRequest", "The body does not fill the range."));
                return;
            }
            if (session.Received < total)
            {
                Send(response, 202, new JObject { ["nextExpectedRanges"] = new JArray(session.Received + "-") });
                return;
            }
            _sessions.TryRemove(sessionId, out _);
            File.Delete(session.Target);
            File.Move(session.Temp, session.Target);
            Send(response, 201, Item(session.Target));
        }

        private JObject Item(string path)
        {
            var item = new JObject
            {
                ["id"] = IdOf(path),
                ["name"] = path == _root ? "root" : Path.GetFileName(path),
                ["webUrl"] = BaseUrl + "/drive/" + Uri.EscapeDataString(RelativePath(path))
            };
            if (path != _root)
                item["parentReference"] = new JObject { ["id"] = IdOf(Path.GetDirectoryName(path)) };
            if (Directory.Exists(path))
            {
                item["size"] = 0;
                item["folder"] = new JObject { ["childCount"] = Directory.GetFileSystemEntries(path).Length };
            }
            else
            {
                item["size"] = new FileInfo(path).Length;
                item["file"] = new JObject();
            }
            return item;
        }

        private string RelativePath(string path) => path == _root ? string.Empty : path.Substring(_root.Length + 1).Replace('\\', '/');

        private string IdOf(string path)
        {
            if (path == _root)
                return "root";
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(RelativePath(path))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private string PathOf(string id)
        {
            if (id == "root")
                return _root;
            try
            {
                string base64 = id.Replace('-', '+').Replace('_', '/');
                base64 += new string('=', (4 - base64.Length % 4) % 4);
                string relative = Encoding.UTF8.GetString(Convert.FromBase64String(base64));
                string path = Path.GetFullPath(Path.Combine(_root, relative));
                return path.StartsWith(_root + Path.DirectorySeparatorChar) ? path : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private static JObject Error(string code, string message)
        {
            return new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } };
        }

        private static void Send(HttpListenerResponse response, int status, JObject body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: mono DriveServer.exe PORT DRIVE-FOLDER [--business]");
                Environment.Exit(2);
            }
            var server = new DriveServer(int.Parse(args[0]), args[1], args.Contains("--business"));
            Console.WriteLine("Drive server at " + server.BaseUrl + ", drive in " + Path.GetFullPath(args[1]));
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        private sealed class UploadSession
        {
            public string Target;
            public string Temp;
            public long Received;
        }

        private const string UserEmail = "user@drive.invalid";
        private const string ItemsPath = "/v1.0/me/drive/items/";
        private const string UploadPath = "/upload/";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _root;
        private readonly bool _business;
        private readonly ConcurrentDictionary<string, bool> _accessTokens = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, UploadSession> _sessions = new ConcurrentDictionary<string, UploadSession>();
    }
}
