using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using InsMan;
using InsMan.Cmn;
using Microsoft.Win32;
using Newtonsoft.Json;
using TestShared;
using Xunit;
using File = System.IO.File;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarraTia.Tests
{
    /// <summary>
    /// The update check and the update page under mono, through the InsMan.Cmn
    /// members GarraTia's App calls in its order (App itself is a WPF type that mono cannot load),
    /// with a registry of their own and the stand-in server on a free loopback port.
    /// </summary>
    public class GarraTiaTests : IDisposable
    {
        private static readonly StubServer.Server Server = InstallerServer.Server;
        private readonly string installDir = TestEnvironment.NewFolder();

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
            Directory.Delete(installDir, true);
        }

        private static InstallProduct Product(DataShape dataShape, params string[] versions)
        {
            var product = new InstallProduct { ProductIdShape = ProductShape.As, DataIdShape = dataShape, licenseId = "L-1" };
            product.dataList.AddRange(versions.Select(version => new Data { installVer = version }));
            return product;
        }

        private static string Versions(List<Data> dataList)
        {
            return dataList == null ? "null" : string.Join(",", dataList.Select(data => data.installVer));
        }

        [Fact]
        public void RefusedLicenceGivesNoUpdateAndTheNextCheckADayOn()
        {
            // No stored login: App_Startup ends before any check.
            Assert.False(WebLi.LoginUserInfoExists());

            // The account the installer's licence page keeps.
            CPUInfo.Save("user@example.jp", "pass", new LiInfo { LicenseId = "L-1" });
            WebLi.LoadLoginUserInfo(out var email, out var password, out _);
            Config.SaveInstalledProductInfo(installDir, Product(DataShape.As_Program, "5.10_x64"));

            // SkipUpdate: no date file yet, so the check goes on.
            Assert.True(Config.LoadUpdateInfo(out var info, installDir, ProductShape.As));
            Assert.Null(info);

            // GetLicenseInfo: the licence server refuses, so no licence and no update list.
            Assert.Null(WebLi.GetAllInfo(email, password));

            // Set1DaySkipUpdateFlg: the next check a day on, which SkipUpdate then honours.
            Config.SaveNextCheckDay(DateTime.Now.AddDays(1));
            Assert.True(Config.LoadUpdateInfo(out info, installDir, ProductShape.As));
            Assert.InRange(info.nextCheckDay.Value, DateTime.Now.AddHours(23), DateTime.Now.AddDays(1));
            Assert.Equal(NetConnectionType.Online, info.netType);
        }

        [Fact]
        public async Task BehindTheGateTheUpdateListKeepsLicensedNewerData()
        {
            Config.SaveInstalledProductInfo(installDir, Product(DataShape.As_Program, "5.10_x64"));
            Config.SaveInstalledProductInfo(installDir, Product(DataShape.As_Tx_Lixil, "1.0"));
            var program = Product(DataShape.As_Program, "5.9_x64", "5.20_x64", "5.10_x64");
            program.dataList[1].dataPath.Add(new DataPath { localPath = "as.zip", IsAdmini = true });
            InstallerServer.Put("Update", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new[]
            {
                program, Product(DataShape.As_Tx_Lixil, "1.1"), Product(DataShape.As_Tx_Noda, "1.0"),
            })));
            InstallerServer.Put("Module/as.zip", InstallerServer.Zip("EXES/as.txt", "5.20"));

            // The licence that GetAllInfo would give, picked by the licence id the install recorded.
            var licence = new LiInfo { LicenseId = "L-1", DataShapes = { DataShape.As_Program } };
            Assert.Same(licence, Config.GetInstalledLicense(ProductShape.As, new List<LiInfo> { new LiInfo { LicenseId = "L-2" }, licence }, installDir));
            Assert.Null(Config.GetInstalledLicense(ProductShape.As, new List<LiInfo> { new LiInfo { LicenseId = "L-2" } }, installDir));

            // GetUpdateProductList: the update list for the installed data.
            Config.LoadInstalledProductInfo(out var installedProductList, installDir, ProductShape.As, true);
            var updateInfo = Json.ToInstallProductList(new InstallProductConfig().DownloadUpdateConfig(installedProductList));
            // Unlicensed data goes whole; installed versions and older ones go.
            var data = updateInfo[1].dataList;
            Config.RemoveNonLicenseData(ref data, licence, DataShape.As_Tx_Lixil);
            Assert.Null(data);
            data = updateInfo[0].dataList;
            Config.RemoveNonLicenseData(ref data, licence, DataShape.As_Program);
            Config.RemoveInstalledData(ref data, DataShape.As_Program, installedProductList);
            Assert.Equal("5.20_x64", Versions(data));
            Assert.True(data.Single().dataPath.Single().IsAdmini);

            // MakeUpdateVerInfo's pieces: the update version is the last in SortData's order, shown without its architecture.
            program.dataList.Sort(Config.SortData());
            Assert.Equal("5.9_x64,5.10_x64,5.20_x64", Versions(program.dataList));
            Assert.Equal("5.20", Install.RemoveArchitecture(program.dataList.Last().installVer));

            // The update dialog's free-space check sizes the server's archive against the install drive.
            var updateList = updateInfo.Take(1).ToList();
            updateList[0].installTargetDir = installDir;
            Assert.Equal("", (await Install.CheckUpdateInstallFreeSpaceTaskAsync(updateList, ProductShape.As, InstallMode.Update)).ToString());
            updateList[0].dataList[0].dataPath[0].localPath = "missing.zip";
            Assert.Contains("missing.zip", (await Install.CheckUpdateInstallFreeSpaceTaskAsync(updateList, ProductShape.As, InstallMode.Update)).ToString());
        }

        [Fact]
        public void SkipUpdateFollowsTheDateFileAndTheOfflineMark()
        {
            var path = Path.Combine(installDir, "UpdateInfo_As.json");

            // An offline product keeps its mark when a date is saved.
            File.WriteAllText(path, "{\"netType\":1}");
            Config.LoadUpdateInfo(out var info, installDir, ProductShape.As);
            Assert.Equal(NetConnectionType.Offline, info.netType);
            Assert.Null(info.nextCheckDay);
            Config.SaveNextCheckDay(DateTime.Now.AddDays(1));
            Config.LoadUpdateInfo(out info, installDir, ProductShape.As);
            Assert.Equal(NetConnectionType.Offline, info.netType);

            // Each product has its own file; accepting an update removes it; an unreadable one stops SkipUpdate's check.
            Assert.True(Config.LoadUpdateInfo(out info, installDir, ProductShape.Nenpinavi));
            Assert.Null(info);
            Config.LoadUpdateInfo(out info, installDir, ProductShape.As);
            Config.RemoveNextCheckDayInfo();
            Assert.False(File.Exists(path));
            File.WriteAllText(path, "{");
            Assert.False(Config.LoadUpdateInfo(out info, installDir, ProductShape.As));
        }

        [Fact]
        public async Task UpdatePageReceivesTheListOverThePipeAndInstallsIt()
        {
            Config.SaveInstalledProductInfo(installDir, Product(DataShape.As_Program, "5.10_x64"));
            InstallerServer.Put("Module/as.zip", InstallerServer.Zip("EXES/as.txt", "5.20"));
            InstallerServer.Put("Module/as30.zip", InstallerServer.Zip("EXES/as.txt", "5.30"));
            var program = Product(DataShape.As_Program, "5.30_x64", "5.20_x64");
            program.installTargetDir = installDir;
            program.dataList[0].dataPath.Add(new DataPath { localPath = "as30.zip", IsAdmini = true });
            program.dataList[1].dataPath.Add(new DataPath { localPath = "as.zip", IsAdmini = true });
            var updateList = new List<InstallProduct> { program };

            // StartUpdater posts under its own process id, which it gives the page as UpdateProcessId.
            var post = Task.Run(() => Pipe.PostUpdateInfo(updateList));
            var received = Pipe.ReceiveUpdateInfo(Process.GetCurrentProcess().Id);
            Assert.True(await post);
            Assert.Equal(JsonConvert.SerializeObject(updateList), JsonConvert.SerializeObject(received));

            // The page's install step: the versions in order, the newest recorded.
            Assert.True(Install.InstallProductList(received));
            Assert.Equal("5.30", File.ReadAllText(Path.Combine(installDir, "EXES", "as.txt")));
            Config.LoadInstalledProductInfo(out var installed, installDir, ProductShape.As, true);
            Assert.Equal("As_Program 5.30_x64 L-1", string.Join(";", installed.Select(p => $"{p.DataIdShape} {Versions(p.dataList)} {p.licenseId}")));
            Assert.True(Config.ReadInstallTargetDir(out var targetDir, ProductShape.As));
            Assert.Equal(installDir, targetDir);
            // The installer's uninstall removes its own product only, so it gives the updated product no uninstall entry.
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\As"));
        }
    }
}
