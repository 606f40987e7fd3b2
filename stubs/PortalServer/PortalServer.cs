// Stand-in for the sydeTro portal service, written for local runs and tests.
// Every answer comes from the data folder (users.json, products/, attachments/, media/)
// and from the tokens held in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace sydeTro.PortalServer
{
    public class PortalServer
    {
        private class User
        {
            public string Username { get; set; }
            public string Password { get; set; }
            public List<int> Portals { get; set; } = new List<int>();
        }

        private class PortalData
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public List<string> Products { get; set; } = new List<string>();
        }

        private class UsersFile
        {
            public List<User> Users { get; set; } = new List<User>();
            public List<PortalData> Portals { get; set; } = new List<PortalData>();
        }

        private readonly string dataFolder;
        private readonly UsersFile data;
        private readonly ConcurrentDictionary<string, User> tokens = new ConcurrentDictionary<string, User>();
        private HttpListener listener;
        private Thread thread;

        public PortalServer(int port, string dataFolder)
        {
            this.dataFolder = dataFolder;
            BaseUrl = "http://localhost:" + port + "/";
            data = JsonConvert.DeserializeObject<UsersFile>(File.ReadAllText(Path.Combine(dataFolder, "users.json")));
        }

        public string BaseUrl { get; }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            var current = listener;
            thread = new Thread(() => Listen(current)) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            if (listener == null)
                return;
            listener.Close();
            thread.Join(2000);
            listener = null;
            thread = null;
        }

        private void Listen(HttpListener current)
        {
            while (current.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = current.GetContext();
                }
                catch (Exception)
                {
                    // The listener was closed by Stop.
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                Route(context);
            }
            catch (Exception ex)
            {
                try
                {
                    Send(context, 500, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(ex.Message));
                }
                catch (Exception)
                {
                    // The response was already sent or closed (e.g. the listener answered 411 itself).
                }
            }
        }

        private void Route(HttpListenerContext context)
        {
            var request = context.Request;
            var parts = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToArray();
            var method = request.HttpMethod;
            User user = null;
            var token = request.Headers["x-auth-token"];
            if (token != null)
                tokens.TryGetValue(token, out user);

            if (method == "POST" && parts.Length == 1 && parts[0] == "login")
            {
                Login(context);
                return;
            }
            if (method == "GET" && parts.Length == 2 && parts[0] == "media")
            {
                SendFile(context, Path.Combine(dataFolder, "media"), parts[1]);
                return;
            }
            bool known = (method == "POST" && parts.Length == 1 && parts[0] == "logout")
                || (method == "GET" && parts.Length == 1 && parts[0] == "portals")
                || (method == "GET" && parts.Length == 2 && parts[0] == "attachments")
                || (method == "GET" && (parts.Length == 2 || parts.Length == 3) && parts[0] == "portal");
            if (!known)
            {
                Send(context, 404, null, null);
                return;
            }
            if (user == null)
            {
                Send(context, 401, null, null);
                return;
            }

            if (parts[0] == "logout")
            {
                tokens.TryRemove(token, out _);
                Send(context, 200, null, null);
            }
            else if (parts[0] == "portals")
            {
                var list = new JArray(UserPortals(user).Select(p => new JObject
                {
                    ["id"] = p.Id,
                    ["name"] = p.Name,
                    ["url"] = BaseUrl + "portal/" + p.Id + "/"
                }));
                SendText(context, 200, "application/json; charset=utf-8", list.ToString(Formatting.None));
            }
            else if (parts[0] == "attachments")
            {
                SendFile(context, Path.Combine(dataFolder, "attachments"), parts[1]);
            }
            else
            {
                var portal = UserPortals(user).FirstOrDefault(p => p.Id.ToString() == parts[1]);
                if (portal == null)
                    Send(context, 404, null, null);
                else if (parts.Length == 2)
                    SendPortalPage(context, portal);
                else
                    SendExport(context, portal, parts[2]);
            }
        }

        private IEnumerable<PortalData> UserPortals(User user)
        {
            return user.Portals.Select(id => data.Portals.FirstOrDefault(p => p.Id == id)).Where(p => p != null);
        }

        private void Login(HttpListenerContext context)
        {
            JObject body;
            try
            {
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = JObject.Parse(reader.ReadToEnd());
            }
            catch (JsonException)
            {
                Send(context, 400, null, null);
                return;
            }
            var username = (string)body["username"];
            var password = (string)body["password"];
            var user = data.Users.FirstOrDefault(u => u.Username == username);
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password)
                || body["ismanual"] == null || user == null)
            {
                Send(context, 400, null, null);
                return;
            }
            if (user.Password != password)
            {
                Send(context, 401, null, null);
                return;
            }
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = user;
            SendText(context, 201, "application/json; charset=utf-8", new JObject { ["token"] = token }.ToString(Formatting.None));
        }

        private void SendPortalPage(HttpListenerContext context, PortalData portal)
        {
            var html = new StringBuilder();
            var title = WebUtility.HtmlEncode("Portail " + portal.Name);
            html.Append("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>").Append(title)
                .Append("</title></head><body>\n<h1>").Append(title).Append("</h1>\n<ul>\n");
            foreach (var product in portal.Products)
            {
                html.Append("<li><a href=\"/portal/").Append(portal.Id).Append("/Export-Produit-")
                    .Append(WebUtility.HtmlEncode(product)).Append(".html\">").Append(WebUtility.HtmlEncode(product))
                    .Append("</a></li>\n");
            }
            html.Append("</ul>\n</body></html>\n");
            SendText(context, 200, "text/html; charset=utf-8", html.ToString());
        }

        private void SendExport(HttpListenerContext context, PortalData portal, string page)
        {
            const string prefix = "Export-Produit-", suffix = ".html";
            var productId = page.StartsWith(prefix) && page.EndsWith(suffix)
                ? page.Substring(prefix.Length, page.Length - prefix.Length - suffix.Length)
                : null;
            var file = Path.Combine(dataFolder, "products", productId + ".xml");
            if (productId == null || !portal.Products.Contains(productId) || !File.Exists(file))
            {
                Send(context, 404, null, null);
                return;
            }
            context.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + productId + ".xml\"");
            SendText(context, 200, "application/xml", File.ReadAllText(file).Replace("{server}", BaseUrl));
        }

        private void SendFile(HttpListenerContext context, string folder, string name)
        {
            var file = Path.Combine(folder, name);
            if (Path.GetFileName(name) != name || !File.Exists(file))
            {
                Send(context, 404, null, null);
                return;
            }
            var type = Path.GetExtension(name).ToLowerInvariant() == ".png" ? "image/png" : "application/octet-stream";
            Send(context, 200, type, File.ReadAllBytes(file));
        }

        private static void SendText(HttpListenerContext context, int status, string contentType, string text)
        {
            Send(context, status, contentType, new UTF8Encoding(false).GetBytes(text));
        }

        private static void Send(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            var response = context.Response;
            response.StatusCode = status;
            if (contentType != null)
                response.ContentType = contentType;
            body = body ?? new byte[0];
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string folder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            var server = new PortalServer(port, folder);
            server.Start();
            Console.WriteLine("Serveur de portails (stand-in) sur " + server.BaseUrl + " - Entrée ou Ctrl+C pour arrêter");

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            // Without a console (stdin at end of file) only Ctrl+C or a kill stops the server.
            new Thread(() => { if (Console.ReadLine() != null) stop.Set(); }) { IsBackground = true }.Start();
            stop.WaitOne();
            server.Stop();
        }
    }
}
