/*
 * Static helpers for the installer. They record install folders under an HKLM key per product,
 * register App Paths entries, and compare version strings by their numbers. They turn the
 * install-record file's five-field records into InstallProduct groups and write them back, and
 * drop candidate Data lists that the license or the installed version rules out. They also keep
 * one per-product update-info JSON file: LoadUpdateInfo must run first, because SaveNextCheckDay
 * and RemoveNextCheckDayInfo reuse the path and object it stores in static fields. DebugMode is
 * turned on by any of three checks and is never turned off here.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace InsMan.Cmn
{
    public static class Config
    {
        /// <summary>
        /// インストール先などを記録するキー(HKLM)。製品ごとにサブキー
        /// </summary>
        internal const string RegRoot = @"SOFTWARE\InsMan";
        /// <summary>
        /// The program file name is appended straight to this prefix, so the trailing backslash is
        /// what makes it a subkey path.
        /// </summary>
        private const string AppPathsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";

        /// <summary>
        /// インストーラーのデータサーバー(appSettings の InstallerServer)
        /// </summary>
        public static string InstallerServer { get; set; } = System.Configuration.ConfigurationManager.AppSettings["InstallerServer"] ?? "https://installdata.example/installer/";

        /// <summary>
        /// ライセンスサーバー(appSettings の LicenseServer)
        /// </summary>
        public static string LicenseServer { get; set; } = System.Configuration.ConfigurationManager.AppSettings["LicenseServer"] ?? "https://license.dalmelia.jp/WebLicense/WebLicense/";

        /// <summary>
        /// Only the three Check methods set this, and only ever to true, so once on it stays on for
        /// the process.
        /// </summary>
        public static bool DebugMode { get; private set; }

        /// <summary>
        /// プログラムのフォルダに debug_install_path.ini が置かれていればデバッグモード
        /// </summary>
        public static void CheckDebugMode()
        {
            // Testing DebugMode first keeps the start message from being logged again on later
            // calls.
            if (DebugMode == false && System.IO.File.Exists(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "debug_install_path.ini")))
            {
                DebugMode = true;
                Log.InstallStep("デバッグモード開始");
            }
        }

        /// <summary>
        /// 起動キー /d があればデバッグモード
        /// </summary>
        public static void CheckDebugMode(Dictionary<string, string> commandLine)
        {
            // ParseCommandLine leaves "" for an absent key and null for a bare /d, so a bare /d or
            // /d with a value both enable debug mode. The indexer throws if "d" was not among the
            // keys passed to ParseCommandLine.
            if (DebugMode == false && commandLine[nameof(CommandKey.d)] != string.Empty)
            {
                DebugMode = true;
                Log.InstallStep("デバッグモード開始：/d");
            }
        }

        /// <summary>
        /// サポート用のライセンスで確認されたときはデバッグモードと同じに扱う
        /// </summary>
        public static void CheckSupportMode()
        {
            // Unlike the other checks this does not test DebugMode first, so it logs every time a
            // support license is seen.
            if (WebLi.License != null && WebLi.License.Support)
            {
                DebugMode = true;
                Log.InstallStep("サポートモード開始");
            }
        }

        public static string ServerApi(WebAPI webApi)
        {
            // Concatenating the enum uses its member name, so WebAPI.NewFeatureNotes gives
            // InstallerServer + "NewFeatureNotes". The base setting must therefore end with a
            // slash.
            return (webApi == WebAPI.License ? LicenseServer : InstallerServer) + webApi;
        }

        /// <summary>
        /// インストーラー本体のバージョン(ファイルバージョン)
        /// </summary>
        public static string GetInstallerVer()
        {
            // The cast result is used directly, so the assembly must carry an
            // AssemblyFileVersionAttribute or this throws.
            return ((System.Reflection.AssemblyFileVersionAttribute)System.Attribute.GetCustomAttribute(typeof(Config).Assembly, typeof(System.Reflection.AssemblyFileVersionAttribute))).Version;
        }

        /// <summary>
        /// バージョンの数字部分("5.10_x64" なら 5,10)を先頭から比べる。足りない桁は0
        /// </summary>
        private static int CompareVer(string ver1, string ver2)
        {
            var parts1 = VerParts(ver1);
            var parts2 = VerParts(ver2);
            // Runs to the longer part list, with missing parts counted as 0. "5.1" equals "5.1.0",
            // and "5.10" beats "5.9" because 10 > 9 numerically, not as text.
            for (var i = 0; i < System.Math.Max(parts1.Length, parts2.Length); i++)
            {
                var compare = (i < parts1.Length ? parts1[i] : 0).CompareTo(i < parts2.Length ? parts2[i] : 0);
                if (compare != 0)
                {
                    return compare;
                }
            }
            return 0;
        }

        private static long[] VerParts(string ver)
        {
            // Only the leading digits-and-dots run counts: "5.10_x64" gives "5.10", null becomes
            // "", and "x5" gives "". A digit group too large for long makes long.Parse throw
            // OverflowException.
            var number = System.Text.RegularExpressions.Regex.Match((ver ?? string.Empty).Trim(), @"^\d+(\.\d+)*").Value;
            // RemoveEmptyEntries turns an empty match into an empty array, which compares as all
            // zeros instead of failing on long.Parse("").
            return number.Split(new[] { '.' }, System.StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToArray();
        }

        public static bool IsSameVer(string ver1, string ver2)
        {
            return CompareVer(ver1, ver2) == 0;
        }

        /// <summary>
        /// newVer が oldVer より新しいか
        /// </summary>
        public static bool IsNewVer(string newVer, string oldVer)
        {
            // Strictly greater, so equal versions are not new.
            return CompareVer(newVer, oldVer) > 0;
        }

        public static string GetProductName(ProductShape productShape)
        {
            // Listed shapes get a display name; any other shape falls back to its enum member
            // name.
            switch (productShape)
            {
                case ProductShape.As: return "IXNERENAs";
                case ProductShape.Nenpinavi: return "建もの燃費ナビ";
                case ProductShape.Flesty: return "みつもりフレスティ";
                case ProductShape.Designer: return "Asデザイナー";
                case ProductShape.Reform: return "ReformSimulation";
                case ProductShape.MyHomePalette: return "マイホームパレット";
                case ProductShape.AsCloud: return "物件管理（クラウド版）";
                default: return productShape.ToString();
            }
        }

        /// <summary>
        /// 製品の本体プログラムのデータ
        /// </summary>
        public static DataShape GetMainProgramDataShape(ProductShape productShape)
        {
            switch (productShape)
            {
                case ProductShape.As: return DataShape.As_Program;
                case ProductShape.Nenpinavi: return DataShape.Nenpinavi_Program;
                case ProductShape.Flesty: return DataShape.Flesty_Program;
                case ProductShape.Designer: return DataShape.Designer_Program;
                case ProductShape.Reform: return DataShape.Reform_Program;
                case ProductShape.MyHomePalette: return DataShape.MyHomePalette_Program;
                case ProductShape.AsVR: return DataShape.AsVr_Program;
                case ProductShape.VRayServer: return DataShape.Vray_Server_Program;
                case ProductShape.AsCloud: return DataShape.AsCloud_Program;
                // IxnerenDrive shares its main-program data shape with AsCloud.
                case ProductShape.IxnerenDrive: return DataShape.AsCloud_Program;
                case ProductShape.madricsuccess: return DataShape.ixneren_success_Program;
                case ProductShape.smartviewer: return DataShape.AsSmartViewer_Program;
                default: return DataShape.Non;
            }
        }

        /// <summary>
        /// 起動キー: "/キー 値" の値。値のないキー(/d)は null、ないキーは空文字
        /// </summary>
        public static Dictionary<string, string> ParseCommandLine(string[] keys, string[] args)
        {
            // Every known key starts as "", so lookups on listed keys never throw even when the
            // switch is absent.
            var commandLine = keys.ToDictionary(key => key, key => string.Empty);
            // Matches "/" plus a key ignoring case; an argument that matches no key gives null and
            // is skipped by the loop.
            string FindKey(string arg) => System.Array.Find(keys, key => string.Equals("/" + key, arg, System.StringComparison.OrdinalIgnoreCase));

            for (var i = 0; i < args.Length; i++)
            {
                var key = FindKey(args[i]);
                if (key != null)
                {
                    // A following argument is taken as the value, and skipped by ++i, only when it
                    // is not itself a switch. With keys d,p and args "/d /p C:\x", d becomes null
                    // and p becomes "C:\x". A repeated switch keeps the last value.
                    commandLine[key] = i + 1 < args.Length && FindKey(args[i + 1]) == null ? args[++i] : null;
                }
            }
            return commandLine;
        }

        public static bool ReadInstallTargetDir(out string installTargetDir, ProductShape productShape)
        {
            // The subkey is named by the enum member name. A missing key yields null, which ?. and
            // ?? turn into "", the "not installed" result.
            using (var key = Registry.LocalMachine.OpenSubKey(RegRoot + @"\" + productShape))
            {
                installTargetDir = (string)key?.GetValue("InstallDir") ?? string.Empty;
            }
            return installTargetDir != string.Empty;
        }

        public static void RegInstallTargetDir(ProductShape productShape, string installTargetDir)
        {
            // CreateSubKey opens the key or creates it. Writing under HKLM needs administrative
            // rights.
            using (var key = Registry.LocalMachine.CreateSubKey(RegRoot + @"\" + productShape))
            {
                key.SetValue("InstallDir", installTargetDir);
            }
        }

        /// <summary>
        /// 製品のキーごと消す(CpuInfo なら会社情報も)
        /// </summary>
        public static void UnregInstallTargetDir(ProductShape productShape)
        {
            // The false argument makes a missing subkey a no-op instead of an error.
            Registry.LocalMachine.DeleteSubKeyTree(RegRoot + @"\" + productShape, false);
        }

        public static void UnregInstallerDir()
        {
            // Opened writable for DeleteValue; a missing root key or value is silently ignored.
            using (var key = Registry.LocalMachine.OpenSubKey(RegRoot, true))
            {
                key?.DeleteValue("InstallerDir", false);
            }
        }

        /// <summary>
        /// インストール記録(EXES\ObjLoad.dat の「データ番号|バージョン|製品番号|ライセンスID|表示名」)を製品のデータごとにまとめて読む
        /// </summary>
        /// <param name="productOnly">productShape の記録だけ</param>
        public static bool LoadInstalledProductInfo(out List<InstallProduct> loadList, string installDir, ProductShape productShape, bool productOnly)
        {
            loadList = new List<InstallProduct>();
            foreach (var fields in CheckInstall.Config.LoadObjLoadRecords(installDir))
            {
                // Records whose data or product number is not an integer are skipped. Indexing up
                // to fields[4] needs at least five fields per record.
                if (int.TryParse(fields[0], out var dataId) == false || int.TryParse(fields[2], out var productId) == false)
                {
                    continue;
                }
                if (productOnly && productId != (int)productShape)
                {
                    continue;
                }
                // Records are grouped by the (data number, product number) pair. The first record
                // supplies the license ID and display text; later ones only add their version, so
                // dataList keeps file order.
                var product = loadList.Find(load => load.dataId == dataId && load.ProductIdShape == (ProductShape)productId);
                if (product == null)
                {
                    product = new InstallProduct { dataId = dataId, ProductIdShape = (ProductShape)productId, installTargetDir = installDir, licenseId = fields[3], prItemText = fields[4] };
                    loadList.Add(product);
                }
                product.dataList.Add(new Data { installVer = fields[1] });
            }
            // Also false when productOnly filtered out every record.
            return loadList.Count > 0;
        }

        /// <summary>
        /// 製品のデータの記録を、入った版(一覧の最後)の1件にその場所で入れ替える(他の記録は残す。記録がなければ最後に足す)
        /// </summary>
        public static void SaveInstalledProductInfo(string installDir, InstallProduct product)
        {
            // Compares as text against int.ToString, so a field written as "07" would not match
            // data number 7.
            bool IsProductData(string[] fields) => fields[0] == product.dataId.ToString() && fields[2] == ((int)product.ProductIdShape).ToString();
            var records = CheckInstall.Config.LoadObjLoadRecords(installDir).ToList();
            // The index is taken before removal. Every match sits at or after it, so the records
            // before it are unchanged and the new record lands in the first match's old place.
            var index = records.FindIndex(IsProductData);
            records.RemoveAll(IsProductData);
            // Skip(Count - 1) keeps only the last Data: versions [1.0, 1.2] write one record with
            // 1.2. With an empty dataList, Skip(-1) yields nothing, so the product's records are
            // just removed.
            records.InsertRange(index < 0 ? records.Count : index, product.dataList.Skip(product.dataList.Count - 1).Select(data => new[] { product.dataId.ToString(), data.installVer, ((int)product.ProductIdShape).ToString(), product.licenseId, product.prItemText }));
            CheckInstall.Config.SaveObjLoadRecords(installDir, records.ToArray());
        }

        /// <summary>
        /// 製品の記録を消す(他の製品の記録は残す)
        /// </summary>
        public static void DeleteInstalledProductInfo(string installDir, InstallProduct target)
        {
            // With no folder given there is nothing to load, and nothing is saved.
            var records = string.IsNullOrEmpty(installDir) ? new string[0][] : CheckInstall.Config.LoadObjLoadRecords(installDir);
            if (records.Length > 0)
            {
                // Filters on the product number alone, so every data record of that product goes,
                // whatever its data number.
                CheckInstall.Config.SaveObjLoadRecords(installDir, records.Where(fields => fields[2] != ((int)target.ProductIdShape).ToString()).ToArray());
            }
        }

        /// <summary>
        /// インストールしたデータを消す。他の製品の記録が残るフォルダは残す
        /// </summary>
        public static void DeleteInstallerData(string installDir, ProductShape productShape)
        {
            if (string.IsNullOrEmpty(installDir) || System.IO.Directory.Exists(installDir) == false)
            {
                return;
            }
            // Any remaining record keeps the folder, including this product's own.
            // DeleteInstalledProductInfo has to run first for the folder to be deleted.
            if (CheckInstall.Config.LoadObjLoadRecords(installDir).Length > 0)
            {
                Log.InstallStep($"{GetProductName(productShape)}：他の製品の記録が残るため {installDir} を残す");
                return;
            }
            // Recursive: the folder and everything in it are removed.
            System.IO.Directory.Delete(installDir, true);
        }

        /// <summary>
        /// App Paths に登録(既定値 = exe のパス、Path = フォルダ)
        /// </summary>
        public static void RegAppPaths(string programFileName, string exefile)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(AppPathsKey + programFileName))
            {
                // The empty name sets the key's default value.
                key.SetValue("", exefile);
                key.SetValue("Path", System.IO.Path.GetDirectoryName(exefile));
            }
        }

        public static void UnRegAppPaths(string programFileName)
        {
            Registry.LocalMachine.DeleteSubKeyTree(AppPathsKey + programFileName, false);
        }

        /// <summary>
        /// インストーラーのフォルダ(インストール時に InstallerModuleName で置く)
        /// </summary>
        public static bool ReadInstallerDir(out string installerDir)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(RegRoot))
            {
                installerDir = (string)key?.GetValue("InstallerDir") ?? string.Empty;
            }
            return installerDir != string.Empty;
        }

        /// <summary>
        /// インストーラー本体(InstallerModuleName)とその設定ファイル、読み込むライブラリをフォルダに置いて登録する。
        /// 自動アップデートではそこに置いたインストーラー自身が動いているので置かない
        /// </summary>
        public static void RegInstallerDir(string installerDir)
        {
            var installerModule = System.IO.Path.Combine(installerDir, InstallerModuleName());
            // Full paths are compared ignoring case. When this running assembly already is the
            // target module, copying would use the same file as source and destination.
            if (string.Equals(System.IO.Path.GetFullPath(typeof(Config).Assembly.Location), System.IO.Path.GetFullPath(installerModule), System.StringComparison.OrdinalIgnoreCase) == false)
            {
                System.IO.Directory.CreateDirectory(installerDir);
                System.IO.File.Copy(typeof(Config).Assembly.Location, installerModule, true);
                // The .config file must exist beside the running assembly, or File.Copy throws.
                System.IO.File.Copy(typeof(Config).Assembly.Location + ".config", installerModule + ".config", true);
                // These are the assemblies holding the referenced types; copying them beside the
                // installer lets the copied module load them from its own folder.
                foreach (var library in new[] { typeof(Newtonsoft.Json.JsonConvert).Assembly.Location, typeof(CheckInstall.Config).Assembly.Location, typeof(WebBkAccess.Proxy).Assembly.Location })
                {
                    System.IO.File.Copy(library, System.IO.Path.Combine(installerDir, System.IO.Path.GetFileName(library)), true);
                }
            }
            // The folder is registered in both branches, including when the copy was skipped.
            using (var key = Registry.LocalMachine.CreateSubKey(RegRoot))
            {
                key.SetValue("InstallerDir", installerDir);
            }
        }

        /// <summary>
        /// インストーラーのフォルダに置くインストーラー本体(GarraTia には InsMan.Resource.c_installer.exe として埋め込む)
        /// </summary>
        public static string InstallerModuleName()
        {
            return "c_installer.exe";
        }

        /// <summary>
        /// 製品の起動プログラム。分からない製品は空
        /// </summary>
        public static string StartupAppFilePath(string installDir, ProductShape productShape)
        {
            switch (productShape)
            {
                case ProductShape.AsCloud: return System.IO.Path.Combine(installDir, "as-cloud.exe");
                // Uses the value of Flow.Installer.programFileName at the time of the call.
                case ProductShape.IxnerenDrive: return System.IO.Path.Combine(installDir, Flow.Installer.programFileName);
                default: return string.Empty;
            }
        }

        /// <summary>
        /// インストール先に記録された製品本体のライセンスIDのライセンス。なければ null
        /// </summary>
        public static LiInfo GetInstalledLicense(ProductShape productShape, List<LiInfo> licenseInfoList, string installedDir)
        {
            // The bool result is ignored. With no matching record the list is empty and licenseId
            // ends up null.
            LoadInstalledProductInfo(out var installedList, installedDir, productShape, true);
            // Only this product's records are loaded (productOnly), and the license ID comes from
            // the one for its main-program data shape.
            var licenseId = installedList.Find(product => product.DataIdShape == GetMainProgramDataShape(productShape))?.licenseId;
            return licenseInfoList.Find(license => license.LicenseId == licenseId);
        }

        /// <summary>
        /// ライセンスで使えないデータ(DataShapes にない)は一覧ごと外す(null)
        /// </summary>
        public static void RemoveNonLicenseData(ref List<Data> dataList, LiInfo license, DataShape dataShape)
        {
            // This replaces the caller's reference with null rather than emptying the list, so
            // later steps must accept a null list, as RemoveInstalledData does.
            if (license.DataShapes.Contains(dataShape) == false)
            {
                dataList = null;
            }
        }

        /// <summary>
        /// インストール済みのデータより新しくない版を外す
        /// </summary>
        public static void RemoveInstalledData(ref List<Data> dataList, DataShape dataShape, List<InstallProduct> installedProductList)
        {
            // Takes the last version of the first matching installed product, which is the last
            // record in file order as LoadInstalledProductInfo builds it.
            var installedData = installedProductList.Find(product => product.DataIdShape == dataShape)?.dataList.LastOrDefault();
            if (dataList != null && installedData != null)
            {
                // Keeps only strictly newer versions: with 5.10 installed, candidates 5.9, 5.10
                // and 5.11 leave just 5.11.
                dataList.RemoveAll(data => IsNewVer(data.installVer, installedData.installVer) == false);
            }
        }

        /// <summary>
        /// 版の古い順
        /// </summary>
        public static IComparer<Data> SortData()
        {
            // Ascending by CompareVer, so after List.Sort the last entry is the newest, which is
            // the one SaveInstalledProductInfo writes.
            return Comparer<Data>.Create((data1, data2) => CompareVer(data1.installVer, data2.installVer));
        }

        /// <summary>
        /// LoadUpdateInfo が読んだ日付管理ファイルとその中身。SaveNextCheckDay と RemoveNextCheckDayInfo はこれに書く
        /// </summary>
        private static string updateInfoPath;
        /// <summary>
        /// Null until a file has been read, or when it was missing or failed to load;
        /// SaveNextCheckDay creates a fresh one then.
        /// </summary>
        private static UpdateInfo updateInfo;

        /// <summary>
        /// 製品のフォルダの日付管理ファイル(UpdateInfo_製品.json)。ファイルがなければ info は null
        /// </summary>
        public static bool LoadUpdateInfo(out UpdateInfo info, string installDir, ProductShape productShape)
        {
            // The path is stored before the try, so even after a failed read the save and remove
            // calls target this product's file.
            updateInfoPath = System.IO.Path.Combine(installDir, $"UpdateInfo_{productShape}.json");
            // Cleared so content from an earlier product's file cannot carry over.
            updateInfo = null;
            try
            {
                if (System.IO.File.Exists(updateInfoPath))
                {
                    updateInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<UpdateInfo>(System.IO.File.ReadAllText(updateInfoPath));
                }
                info = updateInfo;
                // True also when the file is absent, with info null. False only for I/O or JSON
                // errors; other exceptions propagate.
                return true;
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is Newtonsoft.Json.JsonException)
            {
                Log.InstallStep("日付管理ファイルの読み込み失敗：" + e.Message);
                info = null;
                return false;
            }
        }

        /// <summary>
        /// 次にアップデートを確かめる日
        /// </summary>
        public static void SaveNextCheckDay(System.DateTime nextCheckDay)
        {
            // Without a loaded object, a new one holding only the date replaces the file. If
            // LoadUpdateInfo was never called the path is null and the write throws.
            updateInfo = updateInfo ?? new UpdateInfo();
            updateInfo.nextCheckDay = nextCheckDay;
            System.IO.File.WriteAllText(updateInfoPath, Newtonsoft.Json.JsonConvert.SerializeObject(updateInfo));
        }

        public static void RemoveNextCheckDayInfo()
        {
            // File.Delete does nothing when the file is absent, but a null path (no prior
            // LoadUpdateInfo) throws.
            System.IO.File.Delete(updateInfoPath);
        }

        /// <summary>
        /// 製品の新機能説明書の一覧。取れなければ空
        /// </summary>
        public static List<NewFeatureNoteData> DownloadNewFeatureNotes(ProductShape productShape)
        {
            try
            {
                // Setting Encoding makes DownloadString decode the response as UTF-8.
                using (var web = new WebClientProxy { Encoding = System.Text.Encoding.UTF8 })
                {
                    // The server returns notes for all products; only entries whose productShape
                    // matches are kept.
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<List<NewFeatureNoteData>>(web.DownloadString(ServerApi(WebAPI.NewFeatureNotes)))
                        .FindAll(note => note.productShape == productShape);
                }
            }
            catch (System.Exception e) when (e is System.Net.WebException || e is Newtonsoft.Json.JsonException)
            {
                // Only network and JSON errors become an empty list; any other exception reaches
                // the caller.
                Log.InstallStep("新機能説明書の取得失敗：" + e.Message);
                return new List<NewFeatureNoteData>();
            }
        }
    }
}
