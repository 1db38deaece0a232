/*
 * Runs a fresh install or an update of the product shown as ProductShape.IxnerenDrive through a
 * chain of modal pages, then does the finishing registration. Install picks the path: a non-empty
 * update directory goes to AutoUpdate and its ResourceUpdate page, and otherwise InstallerStart
 * walks the notes, licence, agreement and product-list pages, stopping with false as soon as any
 * ShowPage returns false. Before the product-list page, the version read from installed product
 * records chooses New, Repair or Update mode. Both paths attach EndInstallProc to the last page's
 * OnEndInstall event, and ServerMaintenanceCheck separately reports whether the server has stopped
 * installs.
 */
using System.Linq;
using InsMan.Cmn;
namespace InsMan.Flow
{
    public static class Installer
    {
        /// <summary>
        /// サーバーメンテナンス確認
        /// </summary>
        /// <returns></returns>
        public static bool ServerMaintenanceCheck()
        {
            // Returns true only when not in debug mode, maintenance info was downloaded, and it
            // has installStop set; every other case lets the install go on.
            if (Config.DebugMode)
            {
                return false;
            }

            var info = InsMan.Cmn.Install.DownloadMaintenanceInfo();
            if (info == null)
            {
                return false;
            }

            if (info.installStop == false)
            {
                return false;
            }

            // The stop message is shown before the final debug check, so the user sees it even
            // when debug mode then lets the install continue.
            MessageBox.Show(info.stopMsg);

            // Debug mode is read again here; if it is on by now, the method returns false and the
            // install is not blocked.
            Config.CheckDebugMode();

            if (Config.DebugMode)
            {
                return false;
            }

            Log.InstallStep("サーバーメンテナンス中の情報を取得したため中断", endFlag: false);
            return true;
        }

        /// <summary>
        /// File name of the main executable; EndInstallProc joins it to the install directory, and
        /// Uninstaller reuses it to remove the shortcut and app path.
        /// </summary>
        public static string programFileName { get; set; } = "IxnerenDrive.exe";


        /// <summary>
        /// インストール済みのクラウド製品情報の読み込み
        /// </summary>
        /// <param name="loadList"></param>
        private static bool LoadInstalledCloudProductInfo(out System.Collections.Generic.List<InstallProduct> loadList)
        {
            // Return values are discarded here, so a product with no registered directory still
            // goes through the load step with whatever directory value was set.
            _ = Config.ReadInstallTargetDir(out string asCloudTargetDir, ProductShape.AsCloud);

            _ = Config.LoadInstalledProductInfo(out System.Collections.Generic.List<InstallProduct> asCloudLoadList, asCloudTargetDir, ProductShape.AsCloud, true);

            _ = Config.ReadInstallTargetDir(out string ixnerenDriveTargetDir, ProductShape.IxnerenDrive);

            _ = Config.LoadInstalledProductInfo(out System.Collections.Generic.List<InstallProduct> ixnerenDriveLoadList, ixnerenDriveTargetDir, ProductShape.IxnerenDrive, true);

            // AsCloud records come first, then IxnerenDrive records; the method always returns
            // true.
            loadList = new System.Collections.Generic.List<InstallProduct>();

            loadList.AddRange(asCloudLoadList);
            loadList.AddRange(ixnerenDriveLoadList);

            return true;
        }

        /// <summary>
        /// 入っている製品がすべて同じ製品っぽかったらバージョン取ってくる
        /// </summary>
        private static bool IsInstalledAsCloud(out string installver)
        {
            // Stays null on every early return, and InstallerStart reads only this out value, not
            // the bool.
            installver = null;

            _ = LoadInstalledCloudProductInfo(out var loadList);

            var asMainProductDataShape = Config.GetMainProgramDataShape(ProductShape.IxnerenDrive);

            // Only the record whose DataIdShape matches the IxnerenDrive main program counts; its
            // first data entry holds the installed version.
            var asCloudMainInfo = loadList.Find((load) => { return load.DataIdShape == asMainProductDataShape; });

            if (asCloudMainInfo == null)
            {
                //asのデータはインストールしてない。
                return false;
            }

            // Only the first data entry is read; an empty dataList gives null and counts as not
            // installed.
            var targetData = asCloudMainInfo.dataList.FirstOrDefault();
            if (targetData == null)
            {
                return false;
            }

            installver = targetData.installVer;

            // True only for a non-empty version string, e.g. a found record with installVer ""
            // returns false.
            return string.IsNullOrEmpty(installver) == false;
        }

        /// <summary>
        /// 会社名の登録とライセンスの更新
        /// </summary>
        public static bool RegistAPICompanyInfo(string id, string password, string companyName)
        {
            Log.InstallStep("初期会社名登録開始");

            // Sends a PUT with a JSON body built from the log account id and password plus the
            // company name.
            var registCompanyInfoAPI = new System.Uri(Config.ServerApi(WebAPI.AsCloudRegistCompanyInfo));

            var web = new WebClientProxy
            {
                Encoding = System.Text.Encoding.UTF8
            };
            // The content type is set before the call so the server reads the UTF-8 body as JSON.
            web.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";

            try
            {
                var registCompanyInfoPostData = Json.MakeRegistCompanyInfoPostData(id, password, companyName);

                _ = web.UploadString(registCompanyInfoAPI, "PUT", registCompanyInfoPostData);

                return true;
            }
            catch (System.Exception e)
            {
                // Any exception from building or sending the data is logged with the API URI and
                // turned into false rather than thrown.
                Log.InstallStep(registCompanyInfoAPI + "のアクセス失敗：" + e.Message, endFlag: true);

                return false;
            }
            finally
            {
                // Runs on success and on failure, so the client is disposed and the end step is
                // logged once either way.
                web.Dispose();
                Log.InstallStep("初期会社名登録終了", endFlag: true);
            }

        }

        /// <summary>
        /// インストール終了時の処理
        /// </summary>
        /// <param name="installdir"></param>
        /// <returns></returns>
        private async static System.Threading.Tasks.Task EndInstallProc(string installdir)
        {
            // The whole finishing sequence runs on a thread-pool task, and the page's handler
            // awaits it.
            await System.Threading.Tasks.Task.Run(() =>
            {
                // With installdir "D", the executable path becomes "D\IxnerenDrive.exe" for the
                // shortcuts and app path below.
                var exefile = System.IO.Path.Combine(installdir, programFileName);

                var productName = Config.GetProductName(ProductShape.IxnerenDrive);

                // The start-menu entry goes under the As product folder when its install directory
                // is registered, else under Nenpinavi, else it is a standalone install that gets a
                // desktop shortcut and a top-level start-menu entry.
                if (Config.ReadInstallTargetDir(out _, ProductShape.As))
                {
                    WinCtrl.RegStartMenu(Config.GetProductName(ProductShape.As), productName, exefile, "");
                }
                else if (Config.ReadInstallTargetDir(out _, ProductShape.Nenpinavi))
                {
                    WinCtrl.RegStartMenu(Config.GetProductName(ProductShape.Nenpinavi), productName, exefile, "");
                }
                else
                {//スタンドアローンさん
                 //デスクトップのショートカット作成
                    WinCtrl.RegDesktopShortcut(exefile, productName, "", 0);
                    //スタートメニューのショートカット作成
                    WinCtrl.RegStartMenu("", productName, exefile, "");
                }

                //会社名をサーバーに登録
                var logDataInfo = Log.GetLogDataInfo();

                CPUInfo.Load(out _, out _, out _, out var companyName, out _);
                // The result is ignored, so a failed company-name registration does not stop the
                // remaining steps.
                _ = RegistAPICompanyInfo(logDataInfo.Id, logDataInfo.Pass, companyName);

                //アプリケーションパス
                Config.RegAppPaths(programFileName, exefile);

                // 製品の更新(GarraTia)が起動するインストーラー本体を置く
                Config.RegInstallerDir(System.IO.Path.Combine(installdir, "Installer"));

                // Removes the AsCloud product records, uninstall info and shortcuts as the last
                // step, after the new product is registered.
                _ = Uninstaller.DeleteAscloud();
            });
        }

        /// <summary>
        /// 自動アップデートモード
        /// </summary>
        /// <param name="updateDir"></param>
        /// <param name="updateProcessId"></param>
        /// <param name="installDataList"></param>
        /// <returns></returns>
        public static bool AutoUpdate(string updateDir, int updateProcessId, System.Collections.Generic.List<Data> installDataList)
        {
            Log.InstallStep("差分インストールの開始");

            // The page gets the update directory, the data to install and the process id passed in
            // by the caller.
            var resourceUpdate = new InsMan.InsPage.ResourceUpdate
            {
                InstallTargetDir = updateDir,
                InstallDataList = installDataList,
                UpdateProcessId = updateProcessId,
            };
            // The page awaits the handler's task, so 完了 is enabled only once EndInstallProc has
            // finished.
            resourceUpdate.OnEndInstall += new InsPage.ResourceUpdate.EndInstallHandler(async (string installdir) =>
            {
                await EndInstallProc(installdir);
            });

            // Returns the page's ShowPage result unchanged.
            if (InsMan.Cmn.Install.ShowPage(resourceUpdate, 480, 600) == false)
            {
                return false;
            }
            return true;
        }



        /// <summary>
        /// インストーラー開始
        /// </summary>
        /// <param name="embeddedData"></param>
        /// <param name="installDataList"></param>
        /// <returns></returns>
        public static bool InstallerStart(EmbeddedData embeddedData, System.Collections.Generic.List<Data> installDataList)
        {
            Log.InstallStep("新規インストールの開始");

            // Debug mode is re-read after each page so a mode switched on during a page affects
            // the steps after it.
            Config.CheckDebugMode();

            // Stays New unless an installed version is found below.
            InstallMode mode = InstallMode.New;

            //0.スタートノート
            if (InsMan.Cmn.Install.ShowPage(new InsMan.InsPage.StartNotes(), 480, 600)
                == false)
            {
                return false;
            }
            Config.CheckDebugMode();

            //1.ライセンス確認
            if (InsMan.Cmn.Install.ShowPage(new InsMan.InsPage.LicenceCheck()
            {
                EmbeddedAccountInfo = embeddedData,
            }, 480, 600)
                == false)
            {
                return false;
            }
            Config.CheckDebugMode();
            // Support mode is checked only after the licence page.
            Config.CheckSupportMode();

            //2.規約確認
            if (InsMan.Cmn.Install.ShowPage(new InsMan.InsPage.Agreement(), 480, 600) == false)
            {
                return false;
            }
            Config.CheckDebugMode();

            // installVer is null when nothing matching is installed, which skips the version
            // branch and keeps New mode.
            _ = IsInstalledAsCloud(out var installVer);

            if (string.IsNullOrEmpty(installVer) == false)
            {
                var newversion = Config.GetInstallerVer();
                // Equal versions give Repair, a newer installer gives Update, and an older
                // installer ends the install unless debug mode is on, in which case mode stays
                // New.
                if (Config.IsSameVer(installVer, newversion))
                {
                    // Repair mode: the installed version equals the installer's own version.
                    mode = InstallMode.Repair;
                    Log.InstallStep("同Verがインストール済みなため修復モード開始");
                }
                else if (Config.IsNewVer(newversion, installVer))
                {
                    // Update mode: IsNewVer reports the installer's version as newer than the
                    // installed one.
                    mode = InstallMode.Update;
                    Log.InstallStep("旧Verがインストール済みなためアップデートモード開始");
                }
                else if (Config.DebugMode == false)
                {
                    // The installed product is newer than this installer, so the user is told and
                    // the flow returns false.
                    Log.InstallStep("より新しいバージョンの製品がインストール済みなため終了");
                    System.Windows.MessageBox.Show("より新しいバージョンの製品がインストールされています。");
                    return false;
                }
            }

            //3.インストール内容
            var cpuProductList = new InsMan.InsPage.CpuProductList()
            {
                Mode = mode,
                InstallDataList = installDataList,
                InstalledVer = installVer,
            };
            // The product-list page awaits this handler, so EndInstallProc finishes before the
            // page moves on.
            cpuProductList.OnEndInstall += new InsPage.CpuProductList.EndInstallHandler(async (string installdir) =>
            {
                await EndInstallProc(installdir);
            });

            if (InsMan.Cmn.Install.ShowPage(cpuProductList, 480, 600) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// インストール手続き
        /// </summary>
        /// <returns></returns>
        public static bool Install(EmbeddedData embeddedData, string updateDir, int updateProcessId)
        {
            var installWindowResult = false;

            var installDataList = new System.Collections.Generic.List<Data>
            {
                new Data()
                {
                    // A single data entry whose embedded zip resource name is chosen by OS
                    // bitness, e.g. a 64-bit OS gets the _x64 archive; its version is the
                    // installer's own.
                    dataPath = new System.Collections.Generic.List<DataPath>()
                    {
                        new DataPath() { localPath = System.Environment.Is64BitOperatingSystem? "InsMan.Data.AsCloudData_x64.zip" : "InsMan.Data.AsCloudData_x86.zip", }
                    },
                    installVer = Config.GetInstallerVer(),
                }
            };

            // A non-empty updateDir means an update-only launch, and embeddedData is then unused.
            if (string.IsNullOrEmpty(updateDir) == false)
            {//アップデート専用起動
                installWindowResult = AutoUpdate(updateDir, updateProcessId, installDataList);
            }
            else
            {//通常のインストール起動
                installWindowResult = InstallerStart(embeddedData, installDataList);
            }

            // Waits for pending log posts on both paths before returning the page result.
            Log.WaitPostEnd();

            return installWindowResult;
        }
    }
}
