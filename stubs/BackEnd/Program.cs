// Stand-in for the project's back end on port 7193, one small program for both services:
// - the image service, a working replacement: stores the uploaded previews under a folder of this
//   machine, by the server paths the code uses, hands them back as base64 and deletes a
//   generation's preview;
// - the sign-in service, a plain stand-in: keeps accounts in memory, and a login answers with the
//   account's user id and the local database's name, port, user and password, taken from this
//   program's own settings (DB_NAME, DB_PORT, DB_USER, DB_PASSWORD).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackEnd
{
    public static class Program
    {
        private const string ServerRoot = "/home/www/AutoSitePlan/Database/";
        private static readonly Dictionary<string, (int UserId, string Password, string Name, string Company)> accounts = new Dictionary<string, (int, string, string, string)>();
        private static string storage;

        public static void Main(string[] args)
        {
            string port = Environment.GetEnvironmentVariable("BACKEND_PORT") ?? "7193";
            storage = Path.GetFullPath(Environment.GetEnvironmentVariable("BACKEND_STORAGE") ?? "backend-storage");
            var listener = new HttpListener();
            listener.Prefixes.Add("http://+:" + port + "/");
            listener.Start();
            Console.WriteLine("back end on port " + port + ", files under " + storage);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Reply(context, 500, new { result = false, info = e.Message });
                }
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            byte[] body;
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            switch (request.Url.AbsolutePath)
            {
                case "/UploadBuildingPrototypePreview":
                    Upload(context, body, "楼型预览图");
                    break;
                case "/UploadGenerationPreview":
                    Upload(context, body, "方案预览图");
                    break;
                case "/GetBitmap":
                    {
                        var json = JObject.Parse(Encoding.UTF8.GetString(body));
                        string file = LocalPath((string)json["filePath"]);
                        if (file == null || !File.Exists(file))
                            Reply(context, 404, new { result = false, info = "没有这张图片" });
                        else
                            Reply(context, 200, new { bitmap = new[] { Convert.ToBase64String(File.ReadAllBytes(file)) } });
                        break;
                    }
                case "/DeleteGenBitmap":
                    {
                        var json = JObject.Parse(Encoding.UTF8.GetString(body));
                        string folder = Folder(Debug((string)json["debug"]), "方案预览图", (string)json["project_info"]);
                        string file = Path.Combine(LocalPath(folder), (string)json["filePath"] + ".png");
                        bool deleted = File.Exists(file);
                        if (deleted) File.Delete(file);
                        Reply(context, 200, new { result = deleted, info = folder + (string)json["filePath"] + ".png" });
                        break;
                    }
                case "/register":
                    {
                        var json = JObject.Parse(Encoding.UTF8.GetString(body));
                        string email = (string)json["email"];
                        if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty((string)json["password"]))
                            Reply(context, 200, new { result = false, info = "邮箱和密码不能为空" });
                        else if (accounts.ContainsKey(email))
                            Reply(context, 200, new { result = false, info = "该邮箱已注册" });
                        else
                        {
                            accounts[email] = (accounts.Count + 1, (string)json["password"], (string)json["name"], (string)json["company"]);
                            Reply(context, 200, new { result = true, info = "注册成功" });
                        }
                        break;
                    }
                case "/login":
                    {
                        var json = JObject.Parse(Encoding.UTF8.GetString(body));
                        string email = (string)json["email"];
                        if (email == null || !accounts.TryGetValue(email, out var account))
                            Reply(context, 200, new { result = false, info = "用户不存在" });
                        else if (account.Password != (string)json["password"])
                            Reply(context, 200, new { result = false, info = "密码错误" });
                        else
                            Reply(context, 200, new
                            {
                                result = true,
                                info = "登录成功",
                                user_id = account.UserId,
                                database = Environment.GetEnvironmentVariable("DB_NAME") ?? "autoplanning",
                                database_port = uint.Parse(Environment.GetEnvironmentVariable("DB_PORT") ?? "3306"),
                                database_user_id = Environment.GetEnvironmentVariable("DB_USER") ?? "planner",
                                database_password = Environment.GetEnvironmentVariable("DB_PASSWORD") ?? "planner",
                            });
                        break;
                    }
                default:
                    Reply(context, 404, new { result = false, info = "no such service" });
                    break;
            }
        }

        /// <summary>Stores the form's "file" part and answers with its server path.</summary>
        private static void Upload(HttpListenerContext context, byte[] body, string kind)
        {
            var request = context.Request;
            string boundary = request.ContentType?.Split(';').Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("boundary="))?.Substring(9).Trim('"');
            var part = boundary == null ? null : FilePart(body, boundary);
            if (part == null)
            {
                Reply(context, 400, new { result = false, info = "没有图片" });
                return;
            }
            string projectInfo = WebUtility.UrlDecode(request.Headers["X-Custom-ProjectInfo"] ?? string.Empty);
            // Previews are filed by project: one that names no project is refused.
            if (projectInfo.Trim('(', ')').Length == 0)
            {
                Reply(context, 200, new { result = false, info = "没有项目信息" });
                return;
            }
            string serverPath = Folder(Debug(request.Headers["X-Custom-Debug"]), kind, projectInfo) + Path.GetFileName(part.Value.FileName);
            string file = LocalPath(serverPath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, part.Value.Content);
            Reply(context, 200, new { result = true, info = serverPath });
        }

        private static bool Debug(string value)
        {
            return bool.TryParse(value, out bool debug) && debug;
        }

        private static string Folder(bool debug, string kind, string projectInfo)
        {
            return ServerRoot + (debug ? "测试" : "生产") + "/" + kind + "/" + projectInfo + "/";
        }

        /// <summary>Where a server path lies in this machine's storage; null outside the server root.</summary>
        private static string LocalPath(string serverPath)
        {
            if (serverPath == null || !serverPath.StartsWith(ServerRoot) || serverPath.Contains("..")) return null;
            return Path.Combine(storage, serverPath.Substring(ServerRoot.Length));
        }

        private static (string FileName, byte[] Content)? FilePart(byte[] body, string boundary)
        {
            byte[] marker = Encoding.ASCII.GetBytes("--" + boundary);
            var starts = new List<int>();
            for (int i = IndexOf(body, marker, 0); i >= 0; i = IndexOf(body, marker, i + marker.Length)) starts.Add(i);
            for (int k = 0; k + 1 < starts.Count; k++)
            {
                int headerStart = starts[k] + marker.Length + 2;
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headerStart);
                if (headerEnd < 0 || headerEnd > starts[k + 1]) continue;
                string headers = Encoding.UTF8.GetString(body, headerStart, headerEnd - headerStart);
                string disposition = headers.Split('\n').FirstOrDefault(h => h.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase)) ?? string.Empty;
                if (!disposition.Contains("name=file") && !disposition.Contains("name=\"file\"")) continue;
                string fileName = disposition.Split(';').Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("filename="))?.Substring(9).Trim('"', '\r') ?? "file.png";
                int contentStart = headerEnd + 4, contentEnd = starts[k + 1] - 2;
                return (fileName, body.Skip(contentStart).Take(contentEnd - contentStart).ToArray());
            }
            return null;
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

        private static void Reply(HttpListenerContext context, int status, object content)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(content));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
