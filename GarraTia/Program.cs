/*
 * Runs at WPF startup as an update checker that ends the process with an exit code rather than
 * leaving a main window open. After the login check there are two modes. If the command line
 * carries an update product id and process id, it shows the update page. Otherwise it reads an
 * install or notify path and product id, then works through a chain of checks: stored skip date,
 * Windows build, proxy, then the downloaded update list filtered by license and installed
 * versions. If the user accepts the dialog, it launches the installer module and sends it the
 * update list over a pipe. The stored next-check date is the shared state: dialogs and the
 * no-update path write it through Config, and SkipUpdate reads it on the next run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;

using System.Windows;
using System.Windows.Controls;

namespace GarraTia
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Exit codes: Fail when not logged in, after update-page mode, on skip or with no update;
        /// Update on an unsupported OS, a proxy failure or unusable arguments; Start (0 for
        /// IxnerenDrive) once the installer has been launched.
        /// </summary>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // Set process-wide before any network work, so the license lookup and update download
            // later in startup use TLS 1.2.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 	;

            // アプリケーションの起動パラメータ取得
            Dictionary<string, string> commandLine = InsMan.Cmn.Config.ParseCommandLine
                         (Enum.GetNames(typeof(InsMan.CommandKey)), e.Args);

            // デバックモード確認
            InsMan.Cmn.Config.CheckDebugMode(commandLine);

            // Without stored login info neither mode runs; GetLicenseInfo later loads these same
            // credentials to fetch licenses.
            if (!InsMan.Cmn.WebLi.LoginUserInfoExists())
            {
                // ログイン未登録
                Environment.Exit((int)InsMan.ExitCode.Fail);
                Shutdown();
                return;
            }
            
            int productId;
            int processId;

            // Update-page mode takes precedence and needs both ids to parse. When StartUpdater
            // launches this same executable (the non-admin case) with the
            // UpdateProductId/UpdateProcessId keys, the new process lands here.
            if (GetProgramUpdateInfo(out productId, out processId, commandLine))
            {
            
                // The parsed int is cast straight to ProductShape; the result of Update is not
                // used, and the run always ends with Fail.
                Update((InsMan.ProductShape)productId, processId);
                
                System.Environment.Exit((int)InsMan.ExitCode.Fail);
                Shutdown();
                return;
            }

            string installedRootDir;
            int    id;
            string notifyPath;
            
            // Check mode needs a parsable id plus a non-empty path or NotifyPath; otherwise
            // control falls through to the error exit at the end.
            if (GetStartUpInfo(out installedRootDir, out id, out notifyPath, commandLine))
            {

                // Runs before any UI or network work, so an offline setting or a future next-check
                // date ends the run cheaply.
                if (SkipUpdate(installedRootDir, (InsMan.ProductShape)id, notifyPath))
                {
                    // スキップ
                    System.Environment.Exit((int)InsMan.ExitCode.Fail);
                    Shutdown();
                    return;
                }
                // The accent is set only in check mode, before the first dialog opens.
                InitThemeColor();

                // With explicit shutdown, closing a modal dialog does not end the application, so
                // the dialogs shown in sequence below can open and close and the run ends only
                // through the Exit calls.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;

                // True only when updates exist and the Windows build is old; by then the
                // end-of-support dialog has already been shown.
                if ( CheckWinOsVer(installedRootDir, (InsMan.ProductShape)id, notifyPath))
                {
                    System.Environment.Exit((int)InsMan.ExitCode.Update);
                    Shutdown();
                    return;
                }

                // プロキシの確認
                if (!WebBkAccess.Proxy.Check())
                {
                    System.Environment.Exit((int)InsMan.ExitCode.Update);
                    Shutdown();
                    return;
                }

                // アップデート情報のチェック
                if (CheckUpdate(installedRootDir, (InsMan.ProductShape)id, notifyPath))
                {
                    // アップデート起動
                    Console.Write("close");
                    // MakeExitCode maps IxnerenDrive to 0 and every other product to the Start
                    // value.
                    System.Environment.Exit(
                            MakeExitCode((InsMan.ProductShape)id, InsMan.ExitCode.Start));
                    Shutdown();
                }
                else
                {
                    // 更新なしで終了
                    System.Environment.Exit((int)InsMan.ExitCode.Fail);
                    Shutdown();
                }
            }
	    	
	        // エラーで終了
            Console.Write("error");
            // Reached when GetStartUpInfo finds no usable id or path.
            System.Environment.Exit((int)InsMan.ExitCode.Update);
            Shutdown();
	                
        }
        /// <summary>
        /// IxnerenDrive always yields 0; any other product yields the numeric value of code.
        /// </summary>
        private int MakeExitCode(InsMan.ProductShape id, InsMan.ExitCode code)
        {
            return (id == InsMan.ProductShape.IxnerenDrive) ? 0 : (int) code;
        }
        // インストール済みかチェック

        private bool IsInstalled(string path, InsMan.ProductShape productShape)
        {
            string existDir;
            // With no recorded install directory for the product, the answer is false without
            // comparing paths.
            if (!InsMan.Cmn.Config.ReadInstallTargetDir(out existDir, productShape))
            {
                return false;
            }

            return InsMan.Cmn.File.IsSameDir(path, existDir);
        }


        // アップデート確認ダイアログ
        private static bool DispUpdateDlg(
                        bool adminiUpdate,
                        InsMan.ProductShape productShape,
                        string updateVerInfo,
                        List<InsMan.InstallProduct> updateList)
        {

            // Same frameless, centered styling as the other dialogs; AdminiUpdateMode tells the
            // window whether the update needs elevation.
            UpdateWindow ui = new UpdateWindow
            {
                AdminiUpdateMode = adminiUpdate,
                ShowTitleBar = false,
                TitleCharacterCasing = CharacterCasing.Normal,
                BorderThickness = new Thickness(1),
                BorderBrush = System.Windows.Media.Brushes.LightSlateGray,
                ShowMinButton = false,
                ShowMaxRestoreButton = false,
                WindowTransitionsEnabled = false,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                productShape = productShape,
                VerInfo = updateVerInfo,
                updateList = updateList,
            };

            // Blocks until the window closes; a null or false result is treated as declining.
            bool? result = ui.ShowDialog();

            // The skip checkbox is read whatever the result. If the user ticks it and accepts, the
            // 7-day date is saved first and then removed by the acceptance branch below, so
            // acceptance wins.
            bool? skip = ui.CheckNextSkipFlg();
            if (skip == true)
            {
                SetNextSkipUpdateFlg();
            }
            bool retResult = (result.HasValue) ? result.Value : false;

            // アップデート許可なら、日付管理ファイル削除
            if (retResult == true)
            {
                // Accepting removes the stored next-check date, so SkipUpdate will not hold back
                // the next run.
                InsMan.Cmn.Config.RemoveNextCheckDayInfo();
            }

            return retResult;
        }

        // 通知
        private static bool DispNotifyDlg(
                         InsMan.ProductShape productShape,
                         string updateVerInfo,
                         List<InsMan.InstallProduct> updateList)
        {

            NotificationWindow ui = new NotificationWindow
            {
                ShowTitleBar = false,
                TitleCharacterCasing = CharacterCasing.Normal,
                BorderThickness = new Thickness(1),
                BorderBrush = System.Windows.Media.Brushes.LightSlateGray,
                ShowMinButton = false,
                ShowMaxRestoreButton = false,
                WindowTransitionsEnabled = false,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                productShape = productShape,
                VerInfo = updateVerInfo,
                updateList = updateList,
            };

            // The return value is inverted relative to the dialog. A confirmed close records any
            // skip choice and returns false. Any other close writes "break" and returns true,
            // which CheckUpdate hands back to App_Startup as if an update had started.
            bool? result = ui.ShowDialog();
            if (result == true)
            {

                bool? skip = ui.CheckNextSkipFlg();
                if (skip == true)
                {
                    SetNextSkipUpdateFlg();
                }
                return false;
            }
            else
            {
                Console.Write("break");
                return true;
            }
        }

        // サポート終了OSの通知
        private static bool DispEndSupportOSDlg(
                                bool adminiUpdate,
                                InsMan.ProductShape productShape, 
                                string updateVerInfo,
                                List<InsMan.InstallProduct> updateList)
        {

            EndSupportOSWindow ui = new EndSupportOSWindow
            {
                AdminiUpdateMode = adminiUpdate,
                ShowTitleBar = false,
                TitleCharacterCasing = CharacterCasing.Normal,
                BorderThickness = new Thickness(1),
                BorderBrush = System.Windows.Media.Brushes.LightSlateGray,
                ShowMinButton = false,
                ShowMaxRestoreButton = false,
                WindowTransitionsEnabled = false,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                productShape = productShape,
                VerInfo = updateVerInfo,
                updateList = updateList,
            };

            // The dialog result is ignored and false is always returned; CheckWinOsVer does not
            // use the return value either.
            ui.ShowDialog();

            return false;
        }

        // 物件管理（クラウド版）のみインストールされているかチェック
        private static bool IsInstalledBukkenKanriCloudOnly()
        {
            // 物件管理（クラウド版）はインストールされている
            string bukkenKanriCloudDir;
            // True only when the cloud product is registered and its startup file exists, and
            // IxnerenDrive is not both registered and present.
            if (!InsMan.Cmn.Config.ReadInstallTargetDir(out bukkenKanriCloudDir, InsMan.ProductShape.AsCloud))
            {
                return false;
            }
            if (!File.Exists(InsMan.Cmn.Config.StartupAppFilePath(bukkenKanriCloudDir,
                                                         InsMan.ProductShape.AsCloud)))
            {
                return false;
            }

            // マドリックドライブ表示のみはインストールされていない
            string madoricDriveDir;
            // The && short-circuits, so the startup file path is built only when a directory was
            // read.
            if (InsMan.Cmn.Config.ReadInstallTargetDir(out madoricDriveDir, InsMan.ProductShape.IxnerenDrive) &&
                File.Exists(InsMan.Cmn.Config.StartupAppFilePath(madoricDriveDir,
                                                             InsMan.ProductShape.IxnerenDrive)))
            {
                return false;
            }

            return true;
        }


        // メジャーバージョンアップ通知
        private static bool DispMajorUpdateDlg(
                                bool adminiUpdate,
                                InsMan.ProductShape productShape,
                                string updateVerText,
                                string installedVerText,
                                List<InsMan.InstallProduct> updateProductList, 
                                InsMan.LiInfo updateLicenseInfo,
                                string updateRootDir)
        {

            UpdateWindowMajor ui = new UpdateWindowMajor
            {
                AdminiUpdateMode = adminiUpdate,
                ShowTitleBar = false,
                TitleCharacterCasing = CharacterCasing.Normal,
                BorderThickness = new Thickness(1),
                BorderBrush = System.Windows.Media.Brushes.LightSlateGray,
                ShowMinButton = false,
                ShowMaxRestoreButton = false,
                WindowTransitionsEnabled = false,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                productShape = productShape,
                updateVerText = updateVerText,
                installedVerText = installedVerText, 
                updateList        = updateProductList,
                licenseInfo      = updateLicenseInfo,
                easyInstallDrive = updateRootDir,
            };

            // Same shape as DispUpdateDlg, but the window also receives the raw version texts, the
            // license and the target directory.
            bool? result = ui.ShowDialog();

            // アップデート許可なら、クラウド版の警告を表示
            if (result == true)
            {
		        // After acceptance, the cloud-version warning page must also be confirmed. If it
		        // is not, this returns false at once, so no skip date is saved and the next-check
		        // date is kept.
		        if ( InsMan.Cmn.Install.DispAsCloudVersionWarningPage(productShape,  updateProductList) != true )
                {
                    return false;
                }

            }

            // Reached after a confirmed warning or any non-accepting close; a ticked skip box then
            // pushes the next check out by 7 days.
            bool? skip = ui.CheckNextSkipFlg();
            if (skip == true)
            {
                SetNextSkipUpdateFlg();
            }

            bool retResult = (result.HasValue) ? result.Value : false;

            // アップデート許可なら、日付管理ファイル削除
            if (retResult == true)
            {
                // As in DispUpdateDlg, acceptance removes the next-check date after any skip date
                // was saved.
                InsMan.Cmn.Config.RemoveNextCheckDayInfo();
            }

            return retResult;
        }

        //
        // ライセンス情報の取得
        //
        private static InsMan.LiInfo GetLicenseInfo(InsMan.ProductShape productShape, string installedDir)
        {

            // ユーザー情報を取得

            string email;
            string password;
            string key;

            // Each failure in this chain returns null, which makes GetUpdateProductList and
            // AddUpdateProductList return false.
            if (!InsMan.Cmn.WebLi.LoadLoginUserInfo(out email, out password, out key))
            {
                // ユーザー情報の取得に失敗
                return null;
            }

            // ライセンス情報取得の認証（メールアドレス、パスワード）
            List<InsMan.LiInfo> licenseInfoList = InsMan.Cmn.WebLi.GetAllInfo(email, password);
            // GetAllInfo returns the account's licenses; GetInstalledLicense then picks the one
            // that belongs to this product and install directory.
            if (licenseInfoList == null)
            {
                // ライセンス情報の取得に失敗
                return null;
            }


            return InsMan.Cmn.Config.GetInstalledLicense(productShape,
                                                          licenseInfoList, installedDir);
        }


		/// <summary>
		/// Builds the "installed → new" version line for the dialogs, using only the product's main
		/// data shape. It also returns the raw installed and update version strings through the out
		/// parameters. Any missing piece gives an empty line.
		/// </summary>
		private static string MakeUpdateVerInfo(
                                out string updateVerText, 
                                out string installedVerText, 
                                List<InsMan.InstallProduct> installedProductList,
		                        List<InsMan.InstallProduct> updateProductList, 
                                InsMan.ProductShape productShape)
        {

            updateVerText = string.Empty;
            installedVerText = string.Empty;

            // Only entries whose DataIdShape equals the main program's data shape are considered,
            // in both lists.
            InsMan.DataShape mainProductData = InsMan.Cmn.Config.GetMainProgramDataShape(productShape);

			InsMan.InstallProduct installedProduct = installedProductList.Find(p => 
					p.DataIdShape == mainProductData);
			if (installedProduct == null)
			{
				return string.Empty;
			}

			// The installed version comes from the first data entry of the installed main product.
			InsMan.Data installedMainProductData = installedProduct.dataList.FirstOrDefault();
			if (installedMainProductData == null)
			{
				return string.Empty;
			}

			// installedVerText keeps the raw string; the displayed line uses the
			// RemoveArchitecture form.
			installedVerText = installedMainProductData.installVer;

			InsMan.InstallProduct updateProduct = updateProductList.Find(p =>
				p.DataIdShape == mainProductData);
		    string installedVer;

			// No main-program entry in the update list means only data is updating. Both sides of
			// the arrow then show the installed version (for example "Ver3.0 → 3.0（データ）"), and
			// updateVerText stays empty.
			if (updateProduct == null)
			{
			    installedVer = InsMan.Cmn.Install.RemoveArchitecture(installedMainProductData.installVer);	
				return string.Format("Ver{0} → {0}（データ）", installedVer);
			}

			if (updateProduct.dataList == null)
			{
				return string.Empty;
			}

			// This sorts the list inside updateProductList in place, so the order that
			// StartUpdater later sends over the pipe is the sorted one.
			updateProduct.dataList.Sort(InsMan.Cmn.Config.SortData());

			// The entry last in SortData order supplies the new version.
			InsMan.Data updateData = updateProduct.dataList.LastOrDefault();

			if (updateData == null)
			{
				return string.Empty;
			}

			updateVerText = updateData.installVer;

			installedVer = InsMan.Cmn.Install.RemoveArchitecture(installedMainProductData.installVer);	
			string updateVer = InsMan.Cmn.Install.RemoveArchitecture(updateData.installVer);
            
            return
				String.Format("Ver{0} → {1}（基本）",
					installedVer, 
					updateVer
				);
        }

		/// <summary>
		/// Downloads and filters the update list for one product. On false, the outs keep the empty
		/// strings and null list set at the top; on true, the list has at least one product with
		/// data.
		/// </summary>
		private static bool  GetUpdateProductList(out List<InsMan.InstallProduct> updateProductList, 
							out string updateVerInfo,
							out string updateVerText,
							out string installedVerText,
							string updateRootDir, InsMan.ProductShape productShape)
        {

            updateVerInfo = string.Empty;
            updateVerText = string.Empty;
            installedVerText = string.Empty;
            updateProductList = null;

            // Without a license nothing is downloaded; the same license later stamps every
            // product's licenseId.
            InsMan.LiInfo installedLicenseInfo = GetLicenseInfo(productShape, updateRootDir);
            if (installedLicenseInfo == null)
			{
                // ライセンス情報取得に失敗
                return false;
            }

            List<InsMan.InstallProduct> installedProductList;
            // The installed list is both sent with the download request and used to drop data that
            // is already installed.
            InsMan.Cmn.Config.LoadInstalledProductInfo(out installedProductList, updateRootDir, productShape, true);  


            InsMan.Cmn.InstallProductConfig installProductConfig = new InsMan.Cmn.InstallProductConfig();

            // 更新情報をダウンロードする
            string updateListJson = installProductConfig.DownloadUpdateConfig(installedProductList);
				
			// A null or empty download means no update.
			if (string.IsNullOrEmpty(updateListJson))
			{
				return false;
			}

			// そこから、変換する

            List<InsMan.InstallProduct> updateInfo = InsMan.Cmn.Json.ToInstallProductList(updateListJson);
            if (updateInfo == null)
			{
				// 更新情報の変換に失敗
				return false;
			}

            // Each downloaded product is tied to this install directory and product, then its data
            // is cut to what the license covers and what is not yet installed.
            for (int i = 0; i < updateInfo.Count(); i++)
            {
                InsMan.InstallProduct product = updateInfo[i];

                // インストール済み情報追加
                product.installTargetDir = updateRootDir;
                product.ProductIdShape = productShape;

                var data = product.dataList;

                InsMan.Cmn.Config.RemoveNonLicenseData(ref data, installedLicenseInfo, product.DataIdShape);
                InsMan.Cmn.Config.RemoveInstalledData(ref data, product.DataIdShape, installedProductList);

				product.dataList = data;
				product.licenseId = installedLicenseInfo.LicenseId;

            }

            // アップデート向けのリストを作成

            updateProductList = updateInfo;


			// バージョンアップしているかチェック
            updateProductList.RemoveAll(product =>
                product.dataList == null ||
                !(product.dataList.Count > 0));

			// True only when something remains; the version line is built from the filtered list.
			if (0 < updateProductList.Count())
			{
		        updateVerInfo = MakeUpdateVerInfo(out updateVerText, out installedVerText, installedProductList, updateProductList, productShape);
				return true;	
			}

			return false;
		}


		/// <summary>
		/// Merges a second product's updates into an existing list and appends its version line
		/// after a newline. The caller's list variable is replaced through ref with the
		/// deduplicated list.
		/// </summary>
		private static bool AddUpdateProductList(
							ref List<InsMan.InstallProduct> updateProductList, 
							ref string updateVerInfo,
							string updateRootDir, InsMan.ProductShape productShape)

        {
			// 物件管理Cの情報を追加する

			string updateVerTextDmy = string.Empty;            
			// The dummy texts discard this product's raw version strings, so the major-update
			// dialog keeps the first product's texts.
			string installedVerTextDmy = string.Empty;         

			// The size is taken before merging so growth can be detected. Example: the list holds
			// A and B and the download brings A' and C. After the merge and GroupBy it holds A, B
			// and C, 3 > 2 gives true. If only A' came, it stays A and B and gives false.
			int oldUpdateCount = updateProductList.Count();


            InsMan.LiInfo installedLicenseInfo = GetLicenseInfo(productShape, updateRootDir);
            if (installedLicenseInfo == null)
			{
                // ライセンス情報取得に失敗
                return false;
            }

            List<InsMan.InstallProduct> installedProductList;
            InsMan.Cmn.Config.LoadInstalledProductInfo(out installedProductList, updateRootDir, productShape, true);  


            InsMan.Cmn.InstallProductConfig installProductConfig = new InsMan.Cmn.InstallProductConfig();

            // 更新情報をダウンロードする
            string updateListJson = installProductConfig.DownloadUpdateConfig(installedProductList);
				
			if (string.IsNullOrEmpty(updateListJson))
			{
				return false;
			}

			// そこから、変換する

            List<InsMan.InstallProduct> updateInfo = InsMan.Cmn.Json.ToInstallProductList(updateListJson);
            if (updateInfo == null)
			{
				// 更新情報の変換に失敗
				return false;
			}

            for (int i = 0; i < updateInfo.Count(); i++)
            {
                InsMan.InstallProduct product = updateInfo[i];

                // インストール済み情報追加
                product.installTargetDir = updateRootDir;
                product.ProductIdShape = productShape;

                var data = product.dataList;

                InsMan.Cmn.Config.RemoveNonLicenseData(ref data, installedLicenseInfo, product.DataIdShape);
                InsMan.Cmn.Config.RemoveInstalledData(ref data, product.DataIdShape, installedProductList);

				product.dataList = data;
				product.licenseId = installedLicenseInfo.LicenseId;

            }

            // アップデート向けのリストを作成

            updateProductList.AddRange(updateInfo);

            updateProductList.RemoveAll(product =>
                product.dataList == null ||
                !(product.dataList.Count > 0));

            // GroupBy keeps the first entry per DataIdShape. Entries already in the list precede
            // the appended ones, so they win over downloaded duplicates; when both products are
            // the same, nothing new survives.
            updateProductList = updateProductList
                .GroupBy(p => p.DataIdShape)
                .Select(g => g.First())
                .ToList();


			// バージョンアップしているかチェック
			if (oldUpdateCount < updateProductList.Count())
			{
		        updateVerInfo = 
		        	updateVerInfo + 
		        	"\n" + 
		        	MakeUpdateVerInfo(out updateVerTextDmy, out installedVerTextDmy, installedProductList, updateProductList, productShape);
				return true;	
			}

			return false;
		}


        
        /// <summary>
        /// True if any path of any data of any product needs admin rights. This decides the runas
        /// launch and the installer module path.
        /// </summary>
        private static bool AdminiUpdateExists(List<InsMan.InstallProduct> updateProductList)
        {
            return updateProductList.Exists(product =>
                product.dataList.Exists(data =>
                    data.dataPath.Exists(path =>
                        path.IsAdmini)));
        }

        /// <summary>
        /// True if any remaining data entry is flagged as a major version update.
        /// </summary>
        private static bool IsMajorUpdateExists(List<InsMan.InstallProduct> updateProductList)
        {
            return updateProductList.Exists(product =>
                product.dataList.Exists(data => 
                                        data.majorVerUpdate));
        }

        /// <summary>
        /// When notifyPath is set it replaces the install directory, as in CheckUpdate and
        /// SkipUpdate.
        /// </summary>
        private static bool CheckWinOsVer(string updateRootDir, InsMan.ProductShape productShape, string notifyPath)
        {
            if (!string.IsNullOrEmpty(notifyPath))
            {
                updateRootDir = notifyPath;
            }

            bool endSupportOs =false;

            // A build of 9600 or below counts as unsupported (for example 9600 gives true and
            // 10240 gives false). The download still runs on any build, and its list is discarded
            // unless the dialog is shown.
            if ( InsMan.Cmn.WinCtrl.GetWindowsBuildVersion() <= 9600)
            {
                endSupportOs = true;
            }

            List<InsMan.InstallProduct> updateProductList;
            string updateVerInfo;

            string updateVerText;
            string installedVerText;

            if (GetUpdateProductList(out updateProductList, out updateVerInfo, out updateVerText, out installedVerText, updateRootDir, productShape))
            {
                // An old OS with no pending update returns false, and startup continues to the
                // proxy and update checks.
                if (endSupportOs )
		        {
		        	DispEndSupportOSDlg(AdminiUpdateExists(updateProductList), productShape, updateVerInfo, updateProductList);
		        	return true;
		        }
            }
            
            return false;
        }

        private static bool CheckUpdate(string updateRootDir, InsMan.ProductShape productShape, string notifyPath)
        {

            // In notify mode only the notification dialog is shown. There is no As merge, no
            // updater launch and no 1-day flag.
            bool notify = !string.IsNullOrEmpty(notifyPath);

            if (notify)
            {
                updateRootDir = notifyPath;
            }

            List<InsMan.InstallProduct> updateProductList;
            string updateVerInfo;

            string updateVerText;
            string installedVerText;

            if (GetUpdateProductList(out updateProductList, out updateVerInfo, out updateVerText, out installedVerText, updateRootDir, productShape))
            {
                if (notify)
                {
		            return DispNotifyDlg(productShape, updateVerInfo, updateProductList);
                }

                // ASの置いてあるディレクトリの検索
                string asInstallDir;
                // The return value is not checked, so asInstallDir is whatever
                // ReadInstallTargetDir leaves in it. The merge result is ignored, and
                // updateProductList and updateVerInfo change only when the As download adds
                // entries.
                InsMan.Cmn.Config.ReadInstallTargetDir(out asInstallDir, InsMan.ProductShape.As);
                AddUpdateProductList(ref updateProductList, ref updateVerInfo, asInstallDir, InsMan.ProductShape.As);

				// Computed over the merged list, so an admin-only As entry makes the whole launch
				// elevated.
				bool adminiUpdate     = AdminiUpdateExists(updateProductList);

                // IxnerenDrive never gets the major-update dialog.
                bool needMajorUpdate = (productShape != InsMan.ProductShape.IxnerenDrive) &&
                                IsMajorUpdateExists(updateProductList);

                // The license is fetched again here for the major dialog; a null result is passed
                // on as is.
                InsMan.LiInfo license = GetLicenseInfo(productShape, updateRootDir);

                bool dispResult;
				if ( needMajorUpdate)
				{
                    dispResult = DispMajorUpdateDlg(
                                    adminiUpdate,
							        productShape,
							        updateVerText,
							        installedVerText,
							        updateProductList,
							        license,
							        updateRootDir                    
                               );

				}
				else
				{
                    dispResult = DispUpdateDlg(adminiUpdate, productShape, updateVerInfo, updateProductList);
				}

	            // The && short-circuits, so the updater starts only after acceptance; a failed
	            // launch also gives false and the Fail exit.
	            if (dispResult && StartUpdater(updateProductList, productShape, adminiUpdate, updateRootDir))
	            {
	                return true;
	            }
	            return false;
            }
            // Reached when there is no update or the license or download failed. The next check is
            // then held back for one day.
            Set1DaySkipUpdateFlg();
            return false;

        }





        // 日付更新、アップデートスキップ
        private static bool SkipUpdate(string installRootDir, InsMan.ProductShape productShape,string notifyPath)
        {
            // When NotifyPath was given, the skip state is read from that directory instead.
            if (!string.IsNullOrEmpty(notifyPath))
            {
                installRootDir = notifyPath;
            }

            InsMan.UpdateInfo info;
            // Without stored info or with no next-check date, the check runs; an Offline setting
            // always skips.
            if (!InsMan.Cmn.Config.LoadUpdateInfo(out info, installRootDir, productShape))
            {
                return false;
            }

            if (info == null)
            {
                return false;
            }

            if (info.netType == InsMan.NetConnectionType.Offline)
            {
                return true;
            }

            DateTime today = DateTime.Now;

            if (info.nextCheckDay == null)
            {
                return false;
            }

            // Skips while now is before the stored day. For example, SetNextSkipUpdateFlg at time
            // T stores T+7 days, and any run before that returns true.
            return (today < info.nextCheckDay);
        }

        // 日付更新、７日後にアップデート
        private static void SetNextSkipUpdateFlg()
        {
            // SaveNextCheckDay takes no directory, unlike LoadUpdateInfo.
            InsMan.Cmn.Config.SaveNextCheckDay(DateTime.Now.AddDays(7));
        }

        // 日付更新、１日後にアップデート
        private static void Set1DaySkipUpdateFlg()
        {
            InsMan.Cmn.Config.SaveNextCheckDay(DateTime.Now.AddDays(1));
        }


        /// <summary>
        /// Keeps only update products that match an installed product by dataId and still have data
        /// newer than that product's last installed version. Products with no match or no installed
        /// data are dropped.
        /// </summary>
        private static void ReduceInstalledProject(ref List<InsMan.InstallProduct> updateInfoList, List<InsMan.InstallProduct> installedProductList)
        {
            List<InsMan.InstallProduct> keptUpdateInfoList = new List<InsMan.InstallProduct>();
            foreach (InsMan.InstallProduct updateInfo in updateInfoList)
            {
                InsMan.InstallProduct installedInfo=installedProductList.Find(i => i.dataId == updateInfo.dataId);
                if (installedInfo == null)
                {
                    continue;
                }

                InsMan.Data installedData = installedInfo.dataList.LastOrDefault();
                if (installedData==null)
                {
                    continue;
                }

                // The data list of each examined update product is trimmed in place, even when the
                // product ends up dropped.
                updateInfo.dataList.RemoveAll(i => !InsMan.Cmn.Config.IsNewVer(i.installVer, installedData.installVer));
                if (0 < updateInfo.dataList.Count())
                {
                    keptUpdateInfoList.Add(updateInfo);
                }
            }

            // The list is cleared and refilled rather than reassigned, so the caller's list object
            // keeps its identity.
            updateInfoList.Clear();
            updateInfoList.AddRange(keptUpdateInfoList);
        }
   
        private void InitThemeColor()
        {
            // Keeps the detected base theme (Item1) and swaps only the accent.
            var theme = MahApps.Metro.ThemeManager.DetectAppStyle(Application.Current);
            MahApps.Metro.ThemeManager.ChangeAppStyle(Application.Current, MahApps.Metro.ThemeManager.GetAccent("Crimson"), theme.Item1);
        }

	    // 起動するアップデートモジュールのパス

	    private static string GetUpdateModuleFilePath(bool adminiUpdate)
	    {

	        // Admin updates run the installer module from the recorded installer directory;
	        // otherwise this executable relaunches itself. An empty result makes StartUpdater
	        // return false.
	        if (adminiUpdate)
	        {
	            string installerDir;
	
              if (!InsMan.Cmn.Config.ReadInstallerDir(out installerDir))
	            {
                   return string.Empty;
	            }

	           return Path.Combine(installerDir,InsMan.Cmn.Config.InstallerModuleName());

	        }
	        else
	        {
	           return System.Reflection.Assembly.GetExecutingAssembly().Location;
	        }
	    }
	    

    // installerが新しい起動パラメータに対応したバージョンかチェック
    private static bool IsRenewalVer(string installerExeFilePath)
    {
     	// 決めうちでバージョンを入力しているので、バージョンアップする度に修正しないといけない
     	try
        {
            // Any failure reading the file version counts as not renewed, which selects the older
            // argument keys.
            return InsMan.Cmn.Config.IsNewVer(System.Diagnostics.FileVersionInfo.GetVersionInfo(installerExeFilePath).FileVersion, "1.00.007");
        }
        catch
        {
            return false;
        }
    }


    // installerが差し替えの必要なバージョン(2.00.007以前)であるかチェック

    private static bool IsUpdateInstallerVer(string installerExeFilePath)
    {
     	// 決めうちでバージョンを入力しているので、バージョンアップする度に修正しないといけない
     	try
        {
            // The IsNewVer result against 2.00.007 is negated. A read failure gives false, which
            // means no replacement.
            bool bRet = InsMan.Cmn.Config.IsNewVer(System.Diagnostics.FileVersionInfo.GetVersionInfo(installerExeFilePath).FileVersion, "2.00.007");
            return !bRet;
        }
        catch
        {
            return false;
        }
    }


	    /// <summary>
	    /// The order matters: resolve the module path, replace an outdated installer from the
	    /// embedded resource, pick the argument keys by version, start the process, then send the
	    /// update list over the pipe.
	    /// </summary>
	    private static bool StartUpdater(
	                          List<InsMan.InstallProduct> updateInfoList, 
	                          InsMan.ProductShape productShape,
	                          bool adminiUpdate, string updateRootDir)
	    {
	     	// An empty path (installer directory not found) ends here with false.
	     	string installerExeFilePath = GetUpdateModuleFilePath( adminiUpdate );
	     
	        if (string.IsNullOrEmpty(installerExeFilePath))
	        {
	        	return false;
	        }
	        
	        
	        // installerが新しい起動パラメータに対応しているか
	        bool bVer = IsRenewalVer(installerExeFilePath);
		    
		    // 差し替えの必要なinstallerなら、同梱のモジュールで置き換える
        if ( IsUpdateInstallerVer(installerExeFilePath) )
        {
				// The old file is deleted first so that the embedded copy is written to the same
				// path, and the version is checked again afterward.
				InsMan.Cmn.File.DeleteFile(installerExeFilePath);
				
				// モジュールファイルを書き出し
				InsMan.Cmn.ResourceExtractor.ExtractResourceToFile(
				  		"InsMan.Resource.c_installer.exe",
				  		installerExeFilePath);

				// こんどはそれでバージョンチェック
        		bVer = IsRenewalVer(installerExeFilePath);
        }

         	
	        InsMan.CommandKey productIdKey;    
	        InsMan.CommandKey processIdKey;  
	        // Newer installers take UpdateProductId/UpdateProcessId, the keys GetProgramUpdateInfo
	        // reads; older ones take ProductId/OldVer_WithUpdateMode.
	        if (bVer)
	        {
	       		productIdKey = InsMan.CommandKey.UpdateProductId;
	       		processIdKey = InsMan.CommandKey.UpdateProcessId;
	        }
	        else
	        {
	       		productIdKey = InsMan.CommandKey.ProductId;
	        	processIdKey = InsMan.CommandKey.OldVer_WithUpdateMode;
	        }
	        

	
	        // アップデーター起動
	        ProcessStartInfo info = new ProcessStartInfo
	        {
	            UseShellExecute = true,
	
	            FileName = installerExeFilePath,
	            Arguments = string.Format("/{0} {1} /{2} {3}", 
	                        Enum.GetName(typeof(InsMan.CommandKey), productIdKey),
	                        (int)productShape,
	                        Enum.GetName(typeof(InsMan.CommandKey), processIdKey),
	                        Process.GetCurrentProcess().Id
                    )
	        };
	        // The runas verb needs UseShellExecute, which is set above, and requests elevation. If
	        // (int)productShape were 2 and the process id 1234, the arguments would read
	        // "/UpdateProductId 2 /UpdateProcessId 1234".
	        if (adminiUpdate)
	        {
	            info.Verb = "runas";
	        }

	       
	        try
	        {
	            // Only Win32Exception is caught, for example when the elevation prompt is
	            // cancelled; other exceptions propagate.
	            Process.Start(info);
	

	            // The list is sent only after the process has started. A send failure still
	            // returns true, so App_Startup takes the Start exit.
	            if (!InsMan.Cmn.Pipe.PostUpdateInfo(updateInfoList))
	            {
	                    // アップデート情報の送信に失敗したときは、物件管理の場合に警告表示して、アップデートを再度行う。
	                    if ((InsMan.ProductShape.As == productShape) || (InsMan.ProductShape.Nenpinavi == productShape))
	                    {
	                        if (InsMan.Cmn.MessageBox.Show("更新が正常に実行できませんでした。このメッセージを閉じた後に表示する「各種ツール」の「プログラム更新」を実行して、プログラムの更新を行ってください。") == MessageBoxResult.OK)
	                        {
                         		// For As and Nenpinavi, after OK the tool launcher under EXES is
                         		// started with its own folder as the working directory, if the
                         		// file exists.
                         		string toolStartPath = Path.Combine(updateRootDir, "EXES","ToolStart.exe");
	                            
	                            if (File.Exists(toolStartPath))
	                            {
	                                 Directory.SetCurrentDirectory(Path.GetDirectoryName(toolStartPath));
	                                 Process.Start(toolStartPath);
	                            }
	                        }
	                    }
	                    else
	                    {
	                    	InsMan.Cmn.MessageBox.Show("更新が正常に実行できませんでした。");
	                    }	                  
	            }

	        }
	        catch (System.ComponentModel.Win32Exception ex)
	        {
	            InsMan.Cmn.Log.InstallStep("「ユーザーアカウント制御」ダイアログでキャンセル：" + ex.Message, true);
	            return false;
	        }

	        return true;
        }

    
        /// <summary>
        /// Entry point of update-page mode. It logs the start with the product name and installer
        /// version, then shows the Update page at 480×600 with the product and the calling module's
        /// process id.
        /// </summary>
        public static bool Update(InsMan.ProductShape productShape, int update_ProcessId)
	    {
	    	
            InsMan.Cmn.Log.InitUserInfo(InsMan.LogType.Update);

	    	//ログ生成
		    string version = InsMan.Cmn.Config.GetInstallerVer();
 
            InsMan.Cmn.Log.InstallStep(
            			string.Format( "{0}起動時の差分更新の開始(管理者権限無し実行)：アップデーター本体のバージョン：{1}",
				            						InsMan.Cmn.Config.GetProductName(productShape), version), 
            			false);
	      	

        if ( !InsMan.Cmn.Install.ShowPage(new InsMan.InsPage.Update { UpdateProductShape = productShape, UpdateModuleProcessId = update_ProcessId}, 480, 600))
        {
            return false;
        }

        return true;
	    }

        /**************************************************************************************/
        /*! @brief         起動時のインストールパス、プロダクトIDの取得
         *   @return        取得できたか
         *   @param[out]    installPath     インストールパス
         *   @param[out]    productId       プロダクトID
         *   @param[out]    notifyPath       通知用パス
         *   @param[in]      commandLine     起動パラメータ
		 ***************************************************************************************/
		private bool GetStartUpInfo(out string installPath, out int productId, out string notifyPath, Dictionary<string, string> commandLine)
        {
	        // The outs get defaults first so every early return leaves defined values.
	        notifyPath = string.Empty;
	        productId = 0;
	        
            // A missing or non-numeric id fails the whole lookup, even when a path is present.
            if (!int.TryParse(commandLine[Enum.GetName(typeof(InsMan.CommandKey), InsMan.CommandKey.id)], out productId))
            {
		        installPath = string.Empty;
		        return false;  
            }

			installPath = commandLine[Enum.GetName(typeof(InsMan.CommandKey), InsMan.CommandKey.path)];
			if (!string.IsNullOrEmpty(installPath))
			{
		        // The quote is trimmed before the separator. For example, C:\Prog\" becomes
		        // C:\Prog\ and then C:\Prog; in the other order the trailing quote would block the
		        // separator trim.
		        installPath = installPath.TrimEnd(new[]{'"'});
		        installPath = installPath.TrimEnd(new[]{Path.DirectorySeparatorChar});
            } 

			notifyPath = commandLine[Enum.GetName(typeof(InsMan.CommandKey), InsMan.CommandKey.NotifyPath)];
			if (!string.IsNullOrEmpty(notifyPath))
			{
		        notifyPath = notifyPath.TrimEnd(new[]{'"'});
		        notifyPath = notifyPath.TrimEnd(new[]{Path.DirectorySeparatorChar});
            }
            
            // Either path is enough; callers replace installPath with notifyPath when the latter
            // is set.
            return (!string.IsNullOrEmpty(installPath) || !string.IsNullOrEmpty(notifyPath));

        }




        /**************************************************************************************/
        /*! @brief         差分更新起動時のプロダクトID、プロセスIDの取得
         *   @return        取得できたか
         *   @param[out]    productId       プロダクトID
         *   @param[out]    processId       プロセスID
         *   @param[in]      commandLine     起動パラメータ
		 ***************************************************************************************/
        private bool  GetProgramUpdateInfo(out int productId, out int processId, Dictionary<string, string> commandLine)
        {
			productId = 0;
			processId = 0;
			
			string strProductId = (commandLine[Enum.GetName(typeof(InsMan.CommandKey), InsMan.CommandKey.UpdateProductId)]);
			string strProcessId = (commandLine[Enum.GetName(typeof(InsMan.CommandKey), InsMan.CommandKey.UpdateProcessId)]);
			
			int parsedProductId;
			int parsedProcessId;
			// Both values must parse. For example, "5" with "abc" gives false and both outs stay
			// 0.
			if (int.TryParse(strProductId, out parsedProductId) && int.TryParse(strProcessId, out parsedProcessId) )
            {
				productId = parsedProductId;
				processId = parsedProcessId;
	            return true;
            } 


			return false;
        }
    }

    
}
