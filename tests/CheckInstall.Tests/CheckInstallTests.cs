/*
 * Runs the built CheckInstall tool against a registry App Paths key and an install folder set up
 * per test, and checks the single line it prints. The expected line is "folder|version", which
 * shrinks to "folder|" when the data file is missing or does not decode, and to an empty line when
 * the key is missing. Given the argument IsRunningCGBK, the tool prints "run" only while a process
 * named CGBK exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using TestShared;
using Xunit;

namespace CheckInstall.Tests
{
    /// <summary>
    /// Runs the built CheckInstall.exe under mono, as its callers do, with a registry of its own.
    /// </summary>
    public class CheckInstallTests : IDisposable
    {
        /// <summary>
        /// The key the tool looks up; each test writes it itself, and Dispose removes it so no
        /// later test sees it.
        /// </summary>
        private const string AppPathsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\A's.EXE";
        private readonly string installDir = TestEnvironment.NewFolder();

        public void Dispose()
        {
            // The false argument lets tests that never registered the key dispose without an
            // exception.
            Registry.LocalMachine.DeleteSubKeyTree(AppPathsKey, false);
            Directory.Delete(installDir, true);
        }

        private void RegisterInstallDir()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(AppPathsKey))
            {
                // The default value holds the program path and "Path" holds the folder; the
                // expected output is this folder.
                key.SetValue("", Path.Combine(installDir, "A's.exe"));
                key.SetValue("Path", installDir);
            }
        }

        [Fact]
        public void PrintsInstallFolderAndVersionOfFirstProgramRecord()
        {
            RegisterInstallDir();
            // Written as the installer writes it.
            Config.SaveObjLoadRecords(installDir, new[] { new[] { "2", "9.99", "データ", "x", "y" }, new[] { "1", "5.10", "本体", "x", "y" }, new[] { "3", "6.00", "本体", "x", "y" } });

            // 5.10 is neither the first record (9.99) nor the highest version (6.00), so the
            // choice rests on the records' other fields.
            Assert.Equal(installDir + "|5.10", TestEnvironment.RunCheckInstall());
        }

        [Fact]
        public void PrintsRunOnlyWhileCgbkRuns()
        {
            Assert.Equal("", TestEnvironment.RunCheckInstall("IsRunningCGBK"));

            var cgbk = Path.Combine(installDir, "CGBK");
            // A copy of sleep named CGBK gives a real process with that name, without needing the
            // real program.
            File.Copy("/bin/sleep", cgbk);
            using (var chmod = Process.Start("chmod", "+x \"" + cgbk + "\""))
            {
                // Waiting makes sure the file is executable before it is started.
                chmod.WaitForExit();
            }
            // Sleeping for 30 seconds keeps the process alive while the tool checks.
            using (var process = Process.Start(cgbk, "30"))
            {
                try
                {
                    Assert.Equal("run", TestEnvironment.RunCheckInstall("IsRunningCGBK"));
                }
                finally
                {
                    // Killing it in finally keeps the sleeper from outliving a failed assertion.
                    process.Kill();
                }
            }
        }

        [Fact]
        public void MissingKeyOrUnreadableDataLeaveTheVersionOut()
        {
            // With no key there is no folder to print, so even the separator is left out.
            Assert.Equal("", TestEnvironment.RunCheckInstall());

            RegisterInstallDir();
            Assert.Equal(installDir + "|", TestEnvironment.RunCheckInstall());

            Directory.CreateDirectory(Path.Combine(installDir, "EXES"));
            File.WriteAllText(Path.Combine(installDir, "EXES", "ObjLoad.dat"), "not base64 at all");
            // A data file that is not base64 does not make the tool fail; it only leaves the
            // version empty.
            Assert.Equal(installDir + "|", TestEnvironment.RunCheckInstall());
        }
    }
}
