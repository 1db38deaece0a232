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
        private const string AppPathsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";

        /// <summary>
        /// インストーラーのデータサーバー(appSettings の InstallerServer)
        /// </summary>
        public static string InstallerServer { get; set; } = System.Configuration.ConfigurationManager.AppSettings["InstallerServer"] ?? "https://installdata.example/installer/";

        /// <summary>
        /// ライセンスサーバー(appSettings の LicenseServer)
        /// </summary>
        public static string LicenseServer { get; set; } = System.Configuration.ConfigurationManager.AppSettings["LicenseServer"] ?? "https://license.dalmelia.jp/WebLicense/WebLicense/";

        public static bool DebugMode { get; private set; }

        /// <summary>
        /// Shift と Ctrl を押しながらページを進める(メッセージを閉じる)とデバッグモード
        /// </summary>
        public static void CheckDebugMode()
        {
            if (DebugMode == false && WinCtrl.IsShiftKeyPressed() && WinCtrl.IsCtrlKeyPressed())
            {
                DebugMode = true;
                Log.InstallStep("デバッグモード開始");
            }
        }

        /// <summary>
        /// サポート用のライセンスで確認されたときはデバッグモードと同じに扱う
        /// </summary>
        public static void CheckSupportMode()
        {
            if (WebLi.License != null && WebLi.License.Support)
            {
                DebugMode = true;
                Log.InstallStep("サポートモード開始");
            }
        }

        public static string ServerApi(WebAPI webApi)
        {
            return (webApi == WebAPI.License ? LicenseServer : InstallerServer) + webApi;
        }

        /// <summary>
        /// インストーラー本体のバージョン(ファイルバージョン)
        /// </summary>
        public static string GetInstallerVer()
        {
            return ((System.Reflection.AssemblyFileVersionAttribute)System.Attribute.GetCustomAttribute(typeof(Config).Assembly, typeof(System.Reflection.AssemblyFileVersionAttribute))).Version;
        }

        /// <summary>
        /// バージョンの数字部分("5.10_x64" なら 5,10)を先頭から比べる。足りない桁は0
        /// </summary>
        private static int CompareVer(string ver1, string ver2)
        {
            var parts1 = VerParts(ver1);
            var parts2 = VerParts(ver2);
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
            var number = System.Text.RegularExpressions.Regex.Match((ver ?? string.Empty).Trim(), @"^\d+(\.\d+)*").Value;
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
            return CompareVer(newVer, oldVer) > 0;
        }

        public static string GetProductName(ProductShape productShape)
        {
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
                case ProductShape.IxnerenDrive: return DataShape.AsCloud_Program;
                case ProductShape.madricsuccess: return DataShape.ixneren_success_Program;
                case ProductShape.smartviewer: return DataShape.AsSmartViewer_Program;
                default: return DataShape.Non;
            }
        }

        /// <summary>
        /// 起動キー: "/キー 値" の値。値のないキー、ないキーは空文字
        /// </summary>
        public static Dictionary<string, string> ParseCommandLine(string[] keys, string[] args)
        {
            var commandLine = keys.ToDictionary(key => key, key => string.Empty);
            string FindKey(string arg) => System.Array.Find(keys, key => string.Equals("/" + key, arg, System.StringComparison.OrdinalIgnoreCase));

            for (var i = 0; i < args.Length - 1; i++)
            {
                var key = FindKey(args[i]);
                if (key != null && FindKey(args[i + 1]) == null)
                {
                    commandLine[key] = args[++i];
                }
            }
            return commandLine;
        }

        public static bool ReadInstallTargetDir(out string installTargetDir, ProductShape productShape)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(RegRoot + @"\" + productShape))
            {
                installTargetDir = (string)key?.GetValue("InstallDir") ?? string.Empty;
            }
            return installTargetDir != string.Empty;
        }

        public static void RegInstallTargetDir(ProductShape productShape, string installTargetDir)
        {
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
            Registry.LocalMachine.DeleteSubKeyTree(RegRoot + @"\" + productShape, false);
        }

        public static void UnregInstallerDir()
        {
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
                if (int.TryParse(fields[0], out var dataId) == false || int.TryParse(fields[2], out var productId) == false)
                {
                    continue;
                }
                if (productOnly && productId != (int)productShape)
                {
                    continue;
                }
                var product = loadList.Find(load => load.dataId == dataId && load.ProductIdShape == (ProductShape)productId);
                if (product == null)
                {
                    product = new InstallProduct { dataId = dataId, ProductIdShape = (ProductShape)productId, installTargetDir = installDir, licenseId = fields[3], prItemText = fields[4] };
                    loadList.Add(product);
                }
                product.dataList.Add(new Data { installVer = fields[1] });
            }
            return loadList.Count > 0;
        }

        /// <summary>
        /// 製品のデータの記録を入れ替える(他の記録は残す)
        /// </summary>
        public static void SaveInstalledProductInfo(string installDir, InstallProduct product)
        {
            var records = CheckInstall.Config.LoadObjLoadRecords(installDir)
                .Where(fields => !(fields[0] == product.dataId.ToString() && fields[2] == ((int)product.ProductIdShape).ToString()))
                .Concat(product.dataList.Select(data => new[] { product.dataId.ToString(), data.installVer, ((int)product.ProductIdShape).ToString(), product.licenseId, product.prItemText }));
            CheckInstall.Config.SaveObjLoadRecords(installDir, records.ToArray());
        }

        /// <summary>
        /// 製品の記録を消す(他の製品の記録は残す)
        /// </summary>
        public static void DeleteInstalledProductInfo(string installDir, InstallProduct target)
        {
            var records = string.IsNullOrEmpty(installDir) ? new string[0][] : CheckInstall.Config.LoadObjLoadRecords(installDir);
            if (records.Length > 0)
            {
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
            if (CheckInstall.Config.LoadObjLoadRecords(installDir).Length > 0)
            {
                Log.InstallStep($"{GetProductName(productShape)}：他の製品の記録が残るため {installDir} を残す");
                return;
            }
            System.IO.Directory.Delete(installDir, true);
        }

        /// <summary>
        /// App Paths に登録(既定値 = exe のパス、Path = フォルダ)
        /// </summary>
        public static void RegAppPaths(string programFileName, string exefile)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(AppPathsKey + programFileName))
            {
                key.SetValue("", exefile);
                key.SetValue("Path", System.IO.Path.GetDirectoryName(exefile));
            }
        }

        public static void UnRegAppPaths(string programFileName)
        {
            Registry.LocalMachine.DeleteSubKeyTree(AppPathsKey + programFileName, false);
        }
    }
}
