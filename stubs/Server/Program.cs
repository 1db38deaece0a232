// Start of the stand-in server: Server.exe <data folder> <port> [<proxy port>]
using System;
using System.Threading;

namespace StubServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var proxyPort = 0;
            if (args.Length < 2 || args.Length > 3 || !int.TryParse(args[1], out var port) || (args.Length == 3 && !int.TryParse(args[2], out proxyPort)))
            {
                Console.Error.WriteLine("usage: Server.exe <data folder> <port> [<proxy port>]");
                return 2;
            }
            var server = new Server(args[0], port);
            server.Start();
            Console.WriteLine("listening on {0}, data in {1}", server.BaseUrl, server.DataDir);
            if (proxyPort != 0)
            {
                new ForwardProxy(server, proxyPort).Start();
                Console.WriteLine("proxy on http://127.0.0.1:{0}", proxyPort);
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
