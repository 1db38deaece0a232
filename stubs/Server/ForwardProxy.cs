// Stand-in for an HTTP proxy that asks for a user name and password (Basic): the proxy that
// WebBkAccess's Proxy.Check meets on a network whose system proxy (here: http_proxy) needs them.
// A request without the credentials of <data folder>/proxy.json ({"user":…,"password":…}) gets
// 407 with a Proxy-Authenticate header; an accepted one is passed on to this stand-in server,
// which plays every host of the suite, and its answer is handed back.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public class ForwardProxy
    {
        private readonly Server server;
        private readonly TcpListener listener;

        public ForwardProxy(Server server, int port)
        {
            this.server = server;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => Serve(client));
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var head = new StringBuilder();
                // Unlike a general HTTP proxy, this one serves one request per connection and has
                // no CONNECT tunnelling: every request, whatever its method, is forwarded as plain
                // HTTP.
                while (!head.ToString().EndsWith("\r\n\r\n"))
                {
                    var b = stream.ReadByte();
                    if (b < 0)
                    {
                        return;
                    }
                    head.Append((char)b);
                }
                var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                var requestLine = lines[0].Split(' ');
                var headers = new WebHeaderCollection();
                for (var i = 1; i < lines.Length; i++)
                {
                    headers.Add(lines[i]);
                }
                Console.WriteLine("proxy {0} {1}", requestLine[0], requestLine[1]);
                if (!Authorized(headers["Proxy-Authorization"]))
                {
                    Write(stream, "407 Proxy Authentication Required", "Proxy-Authenticate: Basic realm=\"stand-in proxy\"\r\n", new byte[0]);
                    return;
                }
                // Only a Content-Length body is read; a chunked request body, which an HTTP/1.1
                // proxy must accept, is not.
                var body = new byte[int.Parse(headers["Content-Length"] ?? "0")];
                for (int read = 0, count = 1; read < body.Length && count > 0; read += count)
                {
                    count = stream.Read(body, read, body.Length - read);
                }
                Forward(stream, requestLine[0], new Uri(requestLine[1]), headers, body);
            }
        }

        private bool Authorized(string authorization)
        {
            var path = Path.Combine(server.DataDir, "proxy.json");
            if (authorization == null || !authorization.StartsWith("Basic ") || !File.Exists(path))
            {
                return false;
            }
            var account = JObject.Parse(File.ReadAllText(path));
            var given = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6)));
            return given == account["user"] + ":" + account["password"];
        }

        // Passes on the web service's bearer token, and hands back the file name of a download.
        private void Forward(Stream stream, string method, Uri uri, WebHeaderCollection headers, byte[] body)
        {
            var request = (HttpWebRequest)WebRequest.Create(server.BaseUrl + uri.PathAndQuery);
            request.Method = method;
            request.Proxy = null;
            // A general proxy passes on every end-to-end header; this one passes on only
            // Authorization and, with a body, Content-Type.
            if (headers["Authorization"] != null)
            {
                request.Headers["Authorization"] = headers["Authorization"];
            }
            if (body.Length > 0)
            {
                request.ContentType = headers["Content-Type"];
                using (var requestStream = request.GetRequestStream())
                {
                    requestStream.Write(body, 0, body.Length);
                }
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
            using (var content = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(content);
                var disposition = response.Headers["Content-Disposition"];
                Write(stream, (int)response.StatusCode + " " + response.StatusDescription, "Content-Type: " + response.ContentType + "\r\n" + (disposition == null ? "" : "Content-Disposition: " + disposition + "\r\n"), content.ToArray());
            }
        }

        private static void Write(Stream stream, string status, string headers, byte[] body)
        {
            var head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\n" + headers + "Content-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }
    }
}
