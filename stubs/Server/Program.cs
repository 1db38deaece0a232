// Start of the stand-in server: Server.exe <data folder> <port>
using System;
using System.Threading;

namespace StubServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[1], out var port))
            {
                Console.Error.WriteLine("usage: Server.exe <data folder> <port>");
                return 2;
            }
            var server = new Server(args[0], port);
            server.Start();
            Console.WriteLine("listening on {0}, data in {1}", server.BaseUrl, server.DataDir);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
