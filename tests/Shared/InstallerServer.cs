using System.IO;
using System.IO.Compression;
using System.Net;

namespace TestShared
{
    /// <summary>
    /// Shared by the InsMan and GarraTia tests: the stand-in server on a free loopback port, with
    /// InsMan.Cmn's server settings pointed at it, and what a test puts on its installer routes.
    /// </summary>
    internal static class InstallerServer
    {
        public static readonly StubServer.Server Server = Start();

        private static StubServer.Server Start()
        {
            var server = new StubServer.Server(TestEnvironment.NewFolder(), TestEnvironment.FreePort());
            server.Start();
            InsMan.Cmn.Config.InstallerServer = server.BaseUrl + "/installer/";
            InsMan.Cmn.Config.LicenseServer = server.BaseUrl + "/WebLicense/WebLicense/";
            return server;
        }

        public static void Put(string route, byte[] body)
        {
            using (var web = new WebClient())
            {
                web.UploadData(Server.BaseUrl + "/installer/" + route, "PUT", body);
            }
        }

        public static byte[] Zip(string name, string text)
        {
            using (var stream = new MemoryStream())
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
                using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                {
                    writer.Write(text);
                }
                return stream.ToArray();
            }
        }
    }
}
