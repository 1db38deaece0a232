/*
 * Shared install steps. ShowPage runs a wizard page modally, MakeInstallList builds the product
 * list, and InstallProductList with ExtractData unpacks archives from embedded resources or the
 * server's Module API. Other helpers check free space, maintenance, PR contents and logos.
 * Archives are unpacked in version order so the newest files remain, and every step goes to Log,
 * whose end step sends the collected steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using Newtonsoft.Json;

namespace InsMan.Cmn
{
    public static class Install
    {
        /// <summary>
        /// ページを窓に出す。ページが NextPage を呼んだ(最後まで進んだ)ら true、ClosePage か窓を閉じたら false
        /// </summary>
        public static bool ShowPage(InsPage.InsPageBase page, double width, double height)
        {
            // Captured by the NextPage callback; it stays false when the user closes the window or
            // the page calls ClosePage.
            var pageEnd = false;
            var window = new System.Windows.Window
            {
                Title = "インストーラー",
                Content = page,
                Width = width,
                Height = height,
                ResizeMode = System.Windows.ResizeMode.NoResize,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
            };
            page.NextPage = () => { pageEnd = true; window.Close(); };
            page.ClosePage = () => window.Close();
            // ShowDialog blocks until the window closes, so pageEnd is final by the time it is
            // read.
            _ = window.ShowDialog();
            return pageEnd;
        }

        /// <summary>
        /// サーバーメンテナンス情報。取れなければ null
        /// </summary>
        public static MaintenanceInfo DownloadMaintenanceInfo()
        {
            try
            {
                using (var web = new WebClientProxy { Encoding = System.Text.Encoding.UTF8 })
                {
                    // Any network or JSON failure gives null, so callers must check before using
                    // the result.
                    return JsonConvert.DeserializeObject<MaintenanceInfo>(web.DownloadString(Config.ServerApi(WebAPI.Maintenance)));
                }
            }
            catch (Exception e) when (e is WebException || e is JsonException)
            {
                Log.InstallStep("メンテナンス情報の取得失敗：" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// サーバーが勧める追加のデータ(PR)。取れなければ空
        /// </summary>
        public static List<InstallProduct> DownloadPRContents()
        {
            try
            {
                using (var web = new WebClientProxy { Encoding = System.Text.Encoding.UTF8 })
                {
                    // ToInstallProductList returns null on unreadable JSON, and that null is
                    // mapped to an empty list, the same as a download failure.
                    return Json.ToInstallProductList(web.DownloadString(Config.ServerApi(WebAPI.PRInfo))) ?? new List<InstallProduct>();
                }
            }
            catch (WebException e)
            {
                Log.InstallStep("PR情報の取得失敗：" + e.Message);
                return new List<InstallProduct>();
            }
        }

        /// <summary>
        /// 登録されている製品(CpuInfo 以外)があるか
        /// </summary>
        public static bool InstalledCPUProductExists()
        {
            // Non and CpuInfo are skipped; the result is true as soon as one other product has a
            // registered install folder.
            return Enum.GetValues(typeof(ProductShape)).Cast<ProductShape>()
                .Any(productShape => productShape != ProductShape.Non && productShape != ProductShape.CpuInfo && Config.ReadInstallTargetDir(out _, productShape));
        }

        /// <summary>
        /// installdir へ入れるこの製品(IxnerenDrive)の一覧: 本体のデータと選ばれたPR。ライセンスIDは会社情報から
        /// </summary>
        public static List<InstallProduct> MakeInstallList(string installdir, List<Data> installDataList, List<InstallProduct> prContentsList)
        {
            // Without a CpuInfo key licenseId is empty, and every item then carries the empty id.
            CPUInfo.Load(out _, out var licenseId, out _, out _, out _);
            var installList = new List<InstallProduct>
            {
                new InstallProduct
                {
                    // The first item is the main program entry, which InstallProductList uses to
                    // register the folder and the uninstall info.
                    DataIdShape = Config.GetMainProgramDataShape(ProductShape.IxnerenDrive),
                    dataList = installDataList,
                    prItemText = Config.GetProductName(ProductShape.IxnerenDrive),
                },
            };
            installList.AddRange(prContentsList);
            // The PR items are the caller's own objects and are changed in place, so the caller's
            // prContentsList sees the new product, folder and license id.
            foreach (var product in installList)
            {
                product.ProductIdShape = ProductShape.IxnerenDrive;
                product.installTargetDir = installdir;
                product.licenseId = licenseId;
            }
            return installList;
        }

        /// <summary>
        /// データを展開して記録する。本体のプログラムを入れた製品はインストール先を、Uninstaller.Uninstall が消すこの製品(IxnerenDrive)ならアンインストール情報も登録
        /// </summary>
        public static bool InstallProductList(List<InstallProduct> installList)
        {
            try
            {
                foreach (var product in installList)
                {
                    Log.InstallStep($"{product.prItemText}のインストール：{product.installTargetDir}");
                    // 古い版から展開する(最後が入った版)
                    product.dataList.Sort(Config.SortData());
                    foreach (var dataPath in product.dataList.SelectMany(data => data.dataPath))
                    {
                        // Each archive overwrites the files of the one before it, so the files of
                        // the last archive are the ones that remain.
                        ExtractData(dataPath.localPath, product.installTargetDir);
                    }
                    Config.SaveInstalledProductInfo(product.installTargetDir, product);

                    // Only the main program item registers the folder; PR items are extracted and
                    // recorded but not registered.
                    if (product.DataIdShape == Config.GetMainProgramDataShape(product.ProductIdShape))
                    {
                        Config.RegInstallTargetDir(product.ProductIdShape, product.installTargetDir);
                        if (product.ProductIdShape == ProductShape.IxnerenDrive)
                        {
                            // The version recorded is that of the last data after sorting, which
                            // is the newest, or empty when dataList is empty.
                            WinCtrl.RegUninstallInfo(product.ProductIdShape, product.installTargetDir, product.dataList.LastOrDefault()?.installVer ?? string.Empty);
                        }
                    }
                }
                // endFlag sends every step collected so far to the log server.
                Log.InstallStep("インストール完了", endFlag: true);
                return true;
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is WebException || e is UnauthorizedAccessException)
            {
                // A failure stops the loop. Products already extracted stay on disk and
                // registered, and this failure step also sends the log.
                Log.InstallStep("インストール失敗：" + e.Message, endFlag: true);
                return false;
            }
        }

        /// <summary>
        /// zip を展開(上書き)。localPath はこのインストーラーの埋め込みリソース名、なければサーバーの Module にあるファイル名
        /// </summary>
        internal static void ExtractData(string localPath, string installdir)
        {
            // Embedded archives are used first; only names missing from this assembly are fetched
            // from the server.
            var stream = typeof(Install).Assembly.GetManifestResourceStream(localPath);
            if (stream == null)
            {
                using (var web = new WebClientProxy())
                {
                    // The whole archive is downloaded into memory before unpacking starts.
                    stream = new MemoryStream(web.DownloadData(ModuleUri(localPath)));
                }
            }
            // Disposing the archive also disposes the stream it was given, including the embedded
            // resource stream.
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                // Entries with an empty Name are folder entries, so they are skipped and folders
                // are created from each file's path instead.
                foreach (var entry in archive.Entries.Where(entry => entry.Name != string.Empty))
                {
                    var path = Path.Combine(installdir, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (var source = entry.Open())
                    using (var target = System.IO.File.Create(path))
                    {
                        // File.Create truncates an existing file, so extraction always overwrites.
                        source.CopyTo(target);
                    }
                }
            }
        }

        private static string ModuleUri(string localPath)
        {
            // The name is escaped as a single path segment, so "a b.zip" becomes "a%20b.zip".
            return Config.ServerApi(WebAPI.Module) + "/" + Uri.EscapeDataString(localPath);
        }

        /// <summary>
        /// アーカイブの大きさ(埋め込みリソースか、サーバーの Module の答えの Content-Length)
        /// </summary>
        private static long DataSize(string localPath)
        {
            // Uses the same lookup order as ExtractData, so the size matches the archive that
            // would actually be unpacked.
            using (var stream = typeof(Install).Assembly.GetManifestResourceStream(localPath))
            {
                if (stream != null)
                {
                    return stream.Length;
                }
            }
            using (var web = new WebClientProxy())
            using (web.OpenRead(ModuleUri(localPath)))
            {
                // The response is opened only to read its headers; the body is disposed without
                // being read.
                return long.Parse(web.ResponseHeaders[HttpResponseHeader.ContentLength]);
            }
        }

        /// <summary>
        /// 更新するデータを入れるドライブの空きを確かめる。足りないドライブごとの知らせ(足りていれば空)
        /// </summary>
        public static System.Threading.Tasks.Task<System.Text.StringBuilder> CheckUpdateInstallFreeSpaceTaskAsync(List<InstallProduct> updateList, ProductShape productShape, InstallMode installMode)
        {
            return System.Threading.Tasks.Task.Run(() =>
            {
                var msg = new System.Text.StringBuilder();
                // Products are grouped by the root of their full install path, so several folders
                // on one drive are summed and checked against that drive's free space once.
                foreach (var drive in updateList.GroupBy(product => Path.GetPathRoot(Path.GetFullPath(product.installTargetDir))))
                {
                    try
                    {
                        var needSize = drive.SelectMany(product => product.dataList).SelectMany(data => data.dataPath).Sum(dataPath => DataSize(dataPath.localPath));
                        var freeSize = new DriveInfo(drive.Key).AvailableFreeSpace;
                        if (freeSize < needSize)
                        {
                            // The needed size is the whole MB count plus one, and free space is
                            // truncated. For example, 1,500,000 bytes needed shows 2MB, and
                            // 1,048,575 bytes free shows 0MB.
                            msg.AppendLine($"{drive.Key}の空き容量が足りません。（必要：{needSize / 1048576 + 1}MB、空き：{freeSize / 1048576}MB）");
                        }
                    }
                    catch (WebException e)
                    {
                        // A size lookup failure is reported for that drive, and the remaining
                        // drives are still checked.
                        msg.AppendLine($"更新データの大きさを確かめられません：{e.Response?.ResponseUri}：{e.Message}");
                    }
                }
                // The result is logged and returned; an empty builder means every drive has room.
                Log.InstallStep($"{Config.GetProductName(productShape)}の空き容量確認({installMode})：{(msg.Length == 0 ? "OK" : msg.ToString())}");
                return msg;
            });
        }

        /// <summary>
        /// 物件管理（クラウド版）が入っていれば、製品の更新に合わせてクラウド版も更新するよう知らせるページを出す。
        /// 進めば(入っていなければ) true
        /// </summary>
        public static bool DispAsCloudVersionWarningPage(ProductShape productShape, List<InstallProduct> updateList)
        {
            // When AsCloud is not installed, no page is shown and the flow continues.
            if (Config.ReadInstallTargetDir(out _, ProductShape.AsCloud) == false)
            {
                return true;
            }
            // The target version is the last data of the main program entry; a missing entry or an
            // empty dataList gives an empty version.
            var updateVer = updateList.Find(product => product.DataIdShape == Config.GetMainProgramDataShape(productShape))?.dataList.LastOrDefault()?.installVer;
            return ShowPage(new InsPage.AsCloudVersionWarning { ProductShape = productShape, UpdateVer = RemoveArchitecture(updateVer ?? string.Empty) }, 480, 300);
        }

        /// <summary>
        /// 製品のロゴ(埋め込みリソース InsMan.Resource.Logo.製品.png、Non は会社のロゴ)。ないときは null
        /// </summary>
        public static System.Windows.Media.ImageSource GetLogoImage(ProductShape productShape)
        {
            using (var stream = typeof(Install).Assembly.GetManifestResourceStream($"InsMan.Resource.Logo.{productShape}.png"))
            {
                if (stream == null)
                {
                    return null;
                }
                var image = new System.Windows.Media.Imaging.BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the image still works after the
                // using block disposes the stream.
                image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                // Freezing makes the image read-only and usable from other threads.
                image.Freeze();
                return image;
            }
        }

        /// <summary>
        /// 版からアーキテクチャを外す("5.10_x64" なら "5.10")
        /// </summary>
        public static string RemoveArchitecture(string ver)
        {
            // Only a suffix at the very end is removed: "5.10_x86" gives "5.10", while "5.10_arm"
            // is unchanged.
            return System.Text.RegularExpressions.Regex.Replace(ver, "_(x64|x86)$", string.Empty);
        }

        /// <summary>
        /// プロセスの終了を待つ(もうなければすぐ戻る)
        /// </summary>
        public static void WaitProcessEnd(int processId)
        {
            try
            {
                // GetProcessById throws ArgumentException when no process has that id, and that
                // case is treated as already ended.
                using (var process = System.Diagnostics.Process.GetProcessById(processId))
                {
                    process.WaitForExit();
                }
            }
            catch (ArgumentException)
            {
            }
        }
    }
}
