using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace CheckInstall.Tests
{
    /// <summary>
    /// Runs the built CheckInstall.exe under mono, as its callers do, with a registry of its own.
    /// </summary>
    public class CheckInstallTests : IDisposable
    {
        private const string AppPathsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\A's.EXE";
        private static readonly string RegistryPath = NewFolder();
        private static readonly Encoding ShiftJis = Encoding.GetEncoding("shift_jis");
        private readonly string installDir = NewFolder();

        static CheckInstallTests()
        {
            // Mono's registry reads this before its first use in this process.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryPath);
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(AppPathsKey, false);
            Directory.Delete(installDir, true);
        }

        private static string NewFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "checkinstall-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        private static string Run(params string[] args)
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

        private void RegisterInstallDir()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(AppPathsKey))
            {
                key.SetValue("", Path.Combine(installDir, "A's.exe"));
                key.SetValue("Path", installDir);
            }
        }

        private void WriteObjLoad(string plainText)
        {
            // Encrypted as the installer writes it.
            WriteObjLoadText(Config.EnCrypt(plainText));
        }

        private void WriteObjLoadText(string text)
        {
            Directory.CreateDirectory(Path.Combine(installDir, "EXES"));
            File.WriteAllText(Path.Combine(installDir, "EXES", "ObjLoad.dat"), text, ShiftJis);
        }

        [Fact]
        public void PrintsInstallFolderAndVersionOfFirstProgramRecord()
        {
            RegisterInstallDir();
            WriteObjLoad("2|9.99|データ|x|y\r\n1|5.10|本体|x|y\r\n3|6.00|本体|x|y\r\n");

            Assert.Equal(installDir + "|5.10", Run());
        }

        [Fact]
        public void PrintsRunOnlyWhileCgbkRuns()
        {
            Assert.Equal("", Run("IsRunningCGBK"));

            var cgbk = Path.Combine(installDir, "CGBK");
            File.Copy("/bin/sleep", cgbk);
            using (var chmod = Process.Start("chmod", "+x \"" + cgbk + "\""))
            {
                chmod.WaitForExit();
            }
            using (var process = Process.Start(cgbk, "30"))
            {
                try
                {
                    Assert.Equal("run", Run("IsRunningCGBK"));
                }
                finally
                {
                    process.Kill();
                }
            }
        }

        [Fact]
        public void MissingKeyOrUnreadableDataLeaveTheVersionOut()
        {
            Assert.Equal("", Run());

            RegisterInstallDir();
            Assert.Equal(installDir + "|", Run());

            WriteObjLoadText("not base64 at all");
            Assert.Equal(installDir + "|", Run());
        }
    }
}
