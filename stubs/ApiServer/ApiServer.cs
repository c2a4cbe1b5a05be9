// Stand-in for the launcher's web API and download server. POST /api/launcher answers with
// launcher.json, POST /api/register keeps accounts in accounts.json, GET /files/… serves the
// files/ folder (patches, crc files, banners, news). All of them lie beside the program.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public sealed class ApiServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string root;
        private readonly object accountsLock = new object();

        public ApiServer(int port, string root)
        {
            this.root = root;
            listener.Prefixes.Add($"http://localhost:{port}/");
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            using (var server = new ApiServer(port, AppDomain.CurrentDomain.BaseDirectory))
            {
                server.Start();
                Console.WriteLine($"API stand-in listening on http://localhost:{port}/ (Ctrl+C stops it)");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            listener.Start();
            Task.Run(ServeAsync);
        }

        public void Dispose() => listener.Close();

        private async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string method = context.Request.HttpMethod;
            string file = Path.Combine(root, Uri.UnescapeDataString(path.TrimStart('/')));
            HttpListenerResponse response = context.Response;
            try
            {
                if (method == "POST" && path == "/api/launcher")
                    Reply(response, 200, "application/json", File.ReadAllBytes(Path.Combine(root, "launcher.json")));
                else if (method == "POST" && path == "/api/register")
                    Reply(response, 200, "application/json", Encoding.UTF8.GetBytes(Register(ReadBody(context.Request)).ToString()));
                else if (method == "GET" && path.StartsWith("/files/") && File.Exists(file))
                    Reply(response, 200, "application/octet-stream", File.ReadAllBytes(file));
                else
                    Reply(response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
            }
            catch (Exception ex)
            {
                Reply(response, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
            }
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private static void Reply(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        /// <summary>Adds {user, pass, email} to accounts.json unless a field is missing or the user is taken.</summary>
        private JObject Register(string body)
        {
            JObject account;
            try
            {
                account = JObject.Parse(body);
            }
            catch (Exception)
            {
                return Answer(false, "The request is not valid JSON.");
            }

            foreach (string field in new[] { "user", "pass", "email" })
                if (string.IsNullOrEmpty((string)account[field]))
                    return Answer(false, $"The field '{field}' is missing.");

            string user = (string)account["user"];
            lock (accountsLock)
            {
                string file = Path.Combine(root, "accounts.json");
                JObject accounts = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
                if (accounts[user] != null)
                    return Answer(false, $"The user '{user}' is already taken.");
                accounts[user] = new JObject { ["pass"] = account["pass"], ["email"] = account["email"] };
                File.WriteAllText(file, accounts.ToString());
            }
            return Answer(true, $"The account '{user}' was created.");
        }

        private static JObject Answer(bool status, string msg) => new JObject { ["status"] = status, ["msg"] = msg };
    }
}
