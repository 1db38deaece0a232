// Stand-in, not the real services: one small HTTP server on 127.0.0.1 that plays the servers the
// suite talks to (the web service that api_domain names, the installer data server that
// InsMan.Cmn.Config.ServerApi names, and the licence server, which refuses every licence
// request). It keeps what it is sent in the data folder it is given and answers from that.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public class Server : IDisposable
    {
        /// <summary>
        /// Each handler answers the requests of its own server and returns false for the others.
        /// </summary>
        private static readonly Func<Server, HttpListenerContext, bool>[] Handlers =
        {
            InstallerData.Handle,
            Licence.Handle,
            WebService.Handle,
        };

        private readonly HttpListener listener = new HttpListener();

        public string DataDir { get; }
        public int Port { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port;

        public Server(string dataDir, int port)
        {
            DataDir = Path.GetFullPath(dataDir);
            Port = port;
            Directory.CreateDirectory(DataDir);
            listener.Prefixes.Add(BaseUrl + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve(HttpListenerContext context)
        {
            try
            {
                Console.WriteLine("{0} {1}", context.Request.HttpMethod, context.Request.Url.PathAndQuery);
                if (!Array.Exists(Handlers, handler => handler(this, context)))
                {
                    WriteText(context, 404, "not found");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                WriteText(context, 500, e.Message);
            }
            finally
            {
                context.Response.Close();
            }
        }

        /// <summary>
        /// A path inside the data folder, its folders created.
        /// </summary>
        public string DataPath(params string[] parts)
        {
            var path = Path.Combine(DataDir, Path.Combine(parts));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        public static string ReadText(HttpListenerContext context)
        {
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        public static void WriteBytes(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        public static void WriteText(HttpListenerContext context, int status, string text)
        {
            WriteBytes(context, status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }

        public static void WriteJson(HttpListenerContext context, JToken json, int status = 200)
        {
            WriteBytes(context, status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json.ToString()));
        }
    }
}
