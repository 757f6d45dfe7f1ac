// Stand-in for the PAO library web server (the API BibliotekManager calls, the uploads folder of
// .pao scores and their -150x150.png thumbnails) and the soundfont download folder read by
// DownloadSoundfontsModal. Serves on 127.0.0.1 from a folder holding library/, soundfonts/ and
// accounts.txt (user:password lines).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace WelteRixServer
{
    public class LibraryServer
    {
        private string folder;
        private int port;
        private HttpListener listener;
        private Dictionary<string, string> tokens = new Dictionary<string, string>();
        private HashSet<string> paidUsers = new HashSet<string>();

        public LibraryServer(string folder, int port = 0)
        {
            this.folder = folder;
            this.port = port;
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Server <folder> [port]");
                Environment.Exit(2);
            }
            LibraryServer server = new LibraryServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 0);
            server.start();
            Console.WriteLine("export WELTERIX_LIBRARY_URL=" + server.getLibraryURL());
            Console.WriteLine("export WELTERIX_FILES_URL=" + server.getFilesURL());
            Console.WriteLine("export WELTERIX_SOUNDFONTS_URL=" + server.getSoundfontsURL());
            Thread.Sleep(Timeout.Infinite);
        }

        /** Starts listening (on a free loopback port when none was given) and answers in the background. */
        public void start()
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(serve);
        }

        public void stop()
        {
            listener.Close();
        }

        public string getLibraryURL() { return "http://127.0.0.1:" + port + "/api/"; }

        public string getFilesURL() { return "http://127.0.0.1:" + port + "/uploads/"; }

        public string getSoundfontsURL() { return "http://127.0.0.1:" + port + "/soundfonts/"; }

        /** Makes the user's membership active; the only way check_subscription answers "true". */
        public void setPaid(string user)
        {
            lock (paidUsers) paidUsers.Add(user);
        }

        private async Task serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    answer(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("server: " + e.Message);
                }
                context.Response.Close();
            }
        }

        private void answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            HttpListenerResponse response = context.Response;
            if (path == "/api/")
            {
                send(response, "application/json", Encoding.UTF8.GetBytes(JsonSerializer.Serialize(apiAnswer(context.Request.QueryString))));
                return;
            }
            string name = Path.GetFileName(Uri.UnescapeDataString(path));
            if (path.StartsWith("/soundfonts/") && name == "list.html")
            {
                StringBuilder list = new StringBuilder();
                foreach (string sf in fileNames("soundfonts").Where(n => n != "list.html"))
                    list.Append(sf).Append("<br>\n");
                send(response, "text/html", Encoding.UTF8.GetBytes(list.ToString()));
                return;
            }
            string sub = path.StartsWith("/uploads/") ? "library" : path.StartsWith("/soundfonts/") ? "soundfonts" : null;
            string file = sub == null ? null : Path.Combine(folder, sub, name);
            if (file == null || name == "" || !File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }
            send(response, name.EndsWith(".png") ? "image/png" : "application/octet-stream", File.ReadAllBytes(file));
        }

        private object apiAnswer(System.Collections.Specialized.NameValueCollection q)
        {
            switch (q["op"])
            {
                case "get-token":
                    string account = q["user"] + ":" + q["pass"];
                    string accounts = Path.Combine(folder, "accounts.txt");
                    if (q["user"] == null || !File.Exists(accounts) || !File.ReadAllLines(accounts).Contains(account))
                        return error("EAccessDenied");
                    string token = Guid.NewGuid().ToString("N");
                    lock (tokens) tokens[token] = q["user"];
                    return new { status = "OK", result = new { token = token } };
                case "get-song-list":
                    lock (tokens)
                        if (q["token"] == null || !tokens.ContainsKey(q["token"]))
                            return error("EInvalidToken");
                    return new { status = "OK", result = scores("").Select(n => new { id = n, title = n.Substring(0, n.Length - 4), md5sum = Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(Path.Combine(folder, "library", n)))) }) };
                case "get-files":
                    int page, perPage;
                    if (!int.TryParse(q["page"], out page) || !int.TryParse(q["scoresPerPage"], out perPage) || page < 0 || perPage < 1)
                        return error("EBadRequest");
                    List<string> found = scores(q["query"] ?? "");
                    return new { status = "OK", result = found.Skip(page * perPage).Take(perPage), scoresTotal = found.Count };
                case "check_subscription":
                    lock (paidUsers)
                        return new { status = "OK", result = paidUsers.Contains(q["user"] ?? "") ? "true" : "false" };
            }
            return error("EUnknownOp");
        }

        private static object error(string code)
        {
            return new { status = "ERROR", result = new { code = code } };
        }

        /** The .pao scores of library/ whose names hold the query (any case), in name order; pages count from 0. */
        private List<string> scores(string query)
        {
            return fileNames("library").Where(n => n.EndsWith(".pao") && n.Contains(query, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private List<string> fileNames(string sub)
        {
            string dir = Path.Combine(folder, sub);
            if (!Directory.Exists(dir))
                return new List<string>();
            return Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToList();
        }

        private static void send(HttpListenerResponse response, string type, byte[] body)
        {
            response.ContentType = type;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
