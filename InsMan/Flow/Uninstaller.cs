/*
 * Removes registered product installs: for a given ProductShape it deletes uninstall info, the
 * registered install directory, product records, installer data, shortcuts and the app path.
 * Uninstall applies this to the IxnerenDrive product, DeleteAscloud to AsCloud with its own
 * executable name, and AllUninstall to every ProductShape value before unregistering the installer
 * directory once no CPU product is left.
 */
using InsMan.Cmn;

namespace InsMan.Flow
{
    public static class Uninstaller
    {
        public static bool Uninstall()
        {
            Log.InitUserInfo(LogType.Uninstall);

            if (DeleteProductInfo(ProductShape.IxnerenDrive, Installer.programFileName) == false)
            {
                return false;
            }

            Log.InstallStep($"{Config.GetProductName(ProductShape.IxnerenDrive)}のアンインストールの完了");
            return true;
        }

        public static bool DeleteAscloud()
        {
            // Called at the end of Installer's finishing step to remove AsCloud after the new
            // product is set up.
            return DeleteProductInfo(ProductShape.AsCloud, programFileName: "as-cloud.exe");
        }

        public static bool DeleteProductInfo(ProductShape uninstallProductShape, string programFileName)
        {
            // Each call resets log user info for an uninstall, including each pass of
            // AllUninstall's loop.
            Log.InitUserInfo(LogType.Uninstall);

            var ver = Config.GetInstallerVer();

            Log.InstallStep($"{Config.GetProductName(uninstallProductShape)}のアンインストールの開始：インストーラー本体のバージョン：{ver}");

            // The directory is read before its registration is removed below, then used for the
            // product records, installer data and desktop shortcut path.
            Config.ReadInstallTargetDir(out var installdir, uninstallProductShape);

            WinCtrl.UnRegUninstallInfo(uninstallProductShape);
            Config.UnregInstallTargetDir(uninstallProductShape);

            var unInstallTarget = new InstallProduct()
            {
                ProductIdShape = uninstallProductShape,
            };
            Config.DeleteInstalledProductInfo(installdir, unInstallTarget);
            Config.DeleteInstallerData(installdir, uninstallProductShape);

            //ショートカット
            var cloudpname = Config.GetProductName(uninstallProductShape);
            var aspname = Config.GetProductName(ProductShape.As);
            var nenpinavipname = Config.GetProductName(ProductShape.Nenpinavi);

            WinCtrl.UnRegDesktopShortcut(System.IO.Path.Combine(installdir, programFileName), cloudpname);
            // Start-menu entries are removed from all three places EndInstallProc can create them:
            // top level, under As, and under Nenpinavi.
            WinCtrl.UnRegStartMenu("", cloudpname);
            WinCtrl.UnRegStartMenu(aspname, cloudpname);
            WinCtrl.UnRegStartMenu(nenpinavipname, cloudpname);

            //アプリケーションパス
            Config.UnRegAppPaths(programFileName);

            // Always returns true; none of the steps above are checked for failure.
            return true;
        }

        public static void AllUninstall()
        {
            // Runs for every enum value, including Non and CpuInfo, always with the IxnerenDrive
            // program file name.
            foreach (ProductShape productShape in System.Enum.GetValues(typeof(ProductShape)))
            {
                _ = DeleteProductInfo(productShape, Installer.programFileName);
            }

            // The installer directory registration is kept while any CPU product remains
            // installed.
            if (Install.InstalledCPUProductExists() == false)
            {
                Config.UnregInstallerDir();
            }
        }

    }
}
