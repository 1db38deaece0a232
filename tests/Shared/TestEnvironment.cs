using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TestShared
{
    /// <summary>
    /// Shared by the test projects (linked into each): temporary folders, a free loopback port, a
    /// registry of the test process's own and the built CheckInstall.exe run under mono with it.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string RegistryPath;

        static TestEnvironment()
        {
            // Mono's registry reads this before its first use in this process.
            RegistryPath = NewFolder();
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryPath);
        }

        public static string NewFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "suite-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string RunCheckInstall(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CheckInstall.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = new UTF8Encoding(false),
            };
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = RegistryPath;
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
