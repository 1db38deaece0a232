using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using InsMan.Cmn;
using InsMan.Flow;
using Microsoft.Win32;
using TestShared;
using Xunit;
using File = System.IO.File;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InsMan.Tests
{
    /// <summary>
    /// The installer's flows under mono, behind its pages (WPF does not run here), with a registry of
    /// their own and the stand-in server on a free loopback port.
    /// </summary>
    public class InsManTests : IDisposable
    {
        private const string AppPathsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";
        private static readonly StubServer.Server Server = InstallerServer.Server;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh folder.
        /// </summary>
        private readonly string installDir = TestEnvironment.NewFolder();

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
            // The AllUninstall test has already deleted the folder, so deleting it unconditionally
            // would throw.
            if (Directory.Exists(installDir))
            {
                Directory.Delete(installDir, true);
            }
            // programFileName is static and one test changes it, so it is put back for the tests
            // that follow.
            Installer.programFileName = "IxnerenDrive.exe";
        }

        /// <summary>
        /// The data list that Installer.Install gives the pages.
        /// </summary>
        private static List<Data> InstallerDataList(params string[] modules)
        {
            var data = new Data { installVer = Config.GetInstallerVer() };
            // The archive is chosen by the machine's bitness, matching what the installer offers.
            data.dataPath.Add(new DataPath { localPath = Environment.Is64BitOperatingSystem ? "InsMan.Data.AsCloudData_x64.zip" : "InsMan.Data.AsCloudData_x86.zip" });
            data.dataPath.AddRange(modules.Select(module => new DataPath { localPath = module }));
            return new List<Data> { data };
        }

        private static InstallProduct Record(ProductShape productShape, DataShape dataShape, string version)
        {
            var product = new InstallProduct { ProductIdShape = productShape, DataIdShape = dataShape };
            product.dataList.Add(new Data { installVer = version });
            return product;
        }

        private static T CallPrivate<T>(string name, object[] args)
        {
            // Invoke writes out and ref results back into args, which is how IsInstalledAsCloud's
            // found version is read.
            return (T)typeof(Installer).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public async Task NewInstallBehindTheLicenceGateRecordsWhatCheckInstallReads()
        {
            // The gate: the licence server refuses, so no licence and no support mode.
            Assert.False(WebLi.CheckLicense("user@example.jp", "pass", out _));
            // With no licence on record, the support-mode check leaves debug mode off.
            Config.CheckSupportMode();
            Assert.Null(WebLi.License);
            Assert.False(Config.DebugMode);

            // Behind the gate: what LicenceCheck keeps once a licence is confirmed.
            CPUInfo.Save("user@example.jp", "pass", new LiInfo { LicenseId = "L-1", CompanyName = "テスト工務店" });
            Log.InitUserInfo(LogType.Install);
            InstallerServer.Put("Module/pt.zip", InstallerServer.Zip("PT/pt.txt", "pt"));
            // A single PR item, with data id 33 and version 1.0, points at the pt.zip archive put
            // just above.
            InstallerServer.Put("PRInfo", Encoding.UTF8.GetBytes("[{\"dataId\":33,\"prItemText\":\"PT\",\"dataList\":[{\"installVer\":\"1.0\",\"dataPath\":[{\"localPath\":\"pt.zip\"}]}]}]"));

            // CpuProductList's install step with every PR content ticked, then the end steps.
            var installList = Install.MakeInstallList(installDir, InstallerDataList(), Install.DownloadPRContents());
            Assert.True(Install.InstallProductList(installList));
            // Switching the name makes EndInstallProc register the App Paths entry that
            // CheckInstall looks up.
            Installer.programFileName = "A's.EXE"; // the App Paths key CheckInstall reads
            await CallPrivate<Task>("EndInstallProc", new object[] { installDir });

            Assert.True(File.Exists(Path.Combine(installDir, "PT", "pt.txt")));
            Assert.True(Config.LoadInstalledProductInfo(out var installed, installDir, ProductShape.IxnerenDrive, true));
            // The program record carries the installer's own version, and the PR item is recorded
            // as As_Pt_Speed; both carry the saved licence id L-1.
            Assert.Equal(new[] { "AsCloud_Program 2.01.000 L-1", "As_Pt_Speed 1.0 L-1" },
                installed.Select(p => $"{p.DataIdShape} {p.dataList.Single().installVer} {p.licenseId}"));
            Assert.True(Config.ReadInstallTargetDir(out var targetDir, ProductShape.IxnerenDrive));
            Assert.Equal(installDir, targetDir);
            using (var key = Registry.LocalMachine.OpenSubKey(AppPathsKey + "A's.EXE"))
            {
                Assert.Equal(Path.Combine(installDir, "A's.EXE"), key.GetValue(""));
                Assert.Equal(installDir, key.GetValue("Path"));
            }
            // The installer module that GarraTia's elevated update starts, in the folder it reads.
            Assert.True(Config.ReadInstallerDir(out var installerDir));
            // The module placed for later updates must be a byte-for-byte copy of the running
            // InsMan assembly.
            Assert.Equal(File.ReadAllBytes(typeof(Installer).Assembly.Location), File.ReadAllBytes(Path.Combine(installerDir, Config.InstallerModuleName())));
            Assert.True(File.Exists(Path.Combine(installerDir, "Newtonsoft.Json.dll")) && File.Exists(Path.Combine(installerDir, "CheckInstall.exe")));
            // The server stores company details in a file named after the account's email.
            var company = File.ReadAllText(Path.Combine(Server.DataDir, "installer", "company", "user@example.jp.json"));
            Assert.Contains("テスト工務店", company);
        }

        [Fact]
        public async Task ResourceUpdateInstallsOverTheExistingInstall()
        {
            // The account an earlier install kept, which the start of the update logs and registers under.
            CPUInfo.Save("update@example.jp", "pass", new LiInfo { LicenseId = "L-2", CompanyName = "更新工務店" });
            Log.InitUserInfo(LogType.AutoUpdate);
            // The records from the earlier install start at 1.00.000 and 1.0.
            Config.SaveInstalledProductInfo(installDir, Record(ProductShape.IxnerenDrive, DataShape.AsCloud_Program, "1.00.000"));
            Config.SaveInstalledProductInfo(installDir, Record(ProductShape.IxnerenDrive, DataShape.As_Pt_Speed, "1.0"));
            Directory.CreateDirectory(Path.Combine(installDir, "EXES"));
            File.WriteAllText(Path.Combine(installDir, "EXES", "notes.txt"), "old");
            InstallerServer.Put("Module/update.zip", InstallerServer.Zip("EXES/notes.txt", "new"));

            // An empty PR list means only the installer's own data and update.zip are installed.
            var installList = Install.MakeInstallList(installDir, InstallerDataList("update.zip"), new List<InstallProduct>());
            Assert.True(Install.InstallProductList(installList));
            await CallPrivate<Task>("EndInstallProc", new object[] { installDir });

            Assert.Contains("更新工務店", File.ReadAllText(Path.Combine(Server.DataDir, "installer", "company", "update@example.jp.json")));
            // The archive overwrites the existing file rather than skipping it.
            Assert.Equal("new", File.ReadAllText(Path.Combine(installDir, "EXES", "notes.txt")));
            Config.LoadInstalledProductInfo(out var installed, installDir, ProductShape.IxnerenDrive, true);
            // Only the program record moves up to the installer's version; the PR record stays at
            // 1.0.
            Assert.Equal(new[] { "AsCloud_Program 2.01.000", "As_Pt_Speed 1.0" },
                installed.Select(p => $"{p.DataIdShape} {p.dataList.Single().installVer}"));
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\IxnerenDrive"))
            {
                Assert.Equal("2.01.000", key.GetValue("DisplayVersion"));
                Assert.Equal(installDir, key.GetValue("InstallLocation"));
            }
        }

        [Fact]
        public void AnUpdateKeepsItsRecordsPlace()
        {
            // The Nenpinavi record sits between two saves of As_Program in the same folder.
            Config.RegAppPaths("A's.EXE", Path.Combine(installDir, "A's.EXE"));
            Config.SaveInstalledProductInfo(installDir, Record(ProductShape.As, DataShape.As_Program, "5.10"));
            Config.SaveInstalledProductInfo(installDir, Record(ProductShape.Nenpinavi, DataShape.Nenpinavi_Program, "2.0"));
            Config.SaveInstalledProductInfo(installDir, Record(ProductShape.As, DataShape.As_Program, "5.20"));
            // CheckInstall prints 5.20, so the second save took the place of the 5.10 record.
            Assert.Equal(installDir + "|5.20", TestEnvironment.RunCheckInstall());
        }

        [Fact]
        public void UninstallRemovesThisProductAndAllUninstallTheRest()
        {
            Assert.True(Install.InstallProductList(Install.MakeInstallList(installDir, InstallerDataList(), new List<InstallProduct>())));
            // As is registered in the same folder, so a single uninstall must leave the folder in
            // place.
            Config.RegAppPaths(Installer.programFileName, Path.Combine(installDir, Installer.programFileName));
            Config.SaveInstalledProductInfo(installDir, Record(ProductShape.As, DataShape.As_Program, "5.10"));
            Config.RegInstallTargetDir(ProductShape.As, installDir);
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\InsMan"))
            {
                // A value that AllUninstall is expected to clear.
                key.SetValue("InstallerDir", "/opt/installer");
            }

            Assert.True(Uninstaller.Uninstall());

            // This product's keys and records are gone; the folder stays for As's record.
            Assert.False(Config.ReadInstallTargetDir(out _, ProductShape.IxnerenDrive));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\IxnerenDrive"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(AppPathsKey + "IxnerenDrive.exe"));
            Assert.False(Config.LoadInstalledProductInfo(out _, installDir, ProductShape.IxnerenDrive, true));
            Assert.True(Config.LoadInstalledProductInfo(out _, installDir, ProductShape.As, true));
            // The As product still counts as installed after this product is removed.
            Assert.True(Install.InstalledCPUProductExists());

            // This removes the remaining product, the shared folder and the installer-folder
            // value.
            Uninstaller.AllUninstall();

            Assert.False(Directory.Exists(installDir));
            Assert.False(Config.ReadInstallTargetDir(out _, ProductShape.As));
            Assert.False(Install.InstalledCPUProductExists());
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\InsMan"))
            {
                Assert.Null(key.GetValue("InstallerDir"));
            }
        }

        [Fact]
        public void InstalledVersionChoosesRepairUpdateOrStop()
        {
            var newversion = Config.GetInstallerVer();
            // With nothing registered, no installed version is found.
            Assert.False(CallPrivate<bool>("IsInstalledAsCloud", new object[] { null }));

            // The older product's folder and this product's folder are both looked at.
            Config.RegInstallTargetDir(ProductShape.AsCloud, installDir);
            // The earlier product's registered folder is searched as well, and its record gives
            // 2.00.007.
            Config.SaveInstalledProductInfo(installDir, Record(ProductShape.AsCloud, DataShape.AsCloud_Program, "2.00.007"));
            var args = new object[] { null };
            Assert.True(CallPrivate<bool>("IsInstalledAsCloud", args));
            Assert.Equal("2.00.007", args[0]);
            Assert.True(Config.IsSameVer(newversion, "2.01.000"));
            Assert.True(Config.IsNewVer(newversion, "2.00.007"));
            // The three comparisons cover the cases the test name gives: the same version
            // (2.01.000), an older version (2.00.007), and 2.1.1, which counts as neither the same
            // nor older.
            Assert.False(Config.IsSameVer(newversion, "2.1.1") || Config.IsNewVer(newversion, "2.1.1"));
        }
    }
}
