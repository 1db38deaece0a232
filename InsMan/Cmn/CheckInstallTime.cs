/*
 * Estimates install time by timing a real extraction of every data archive of installProductList
 * into a fresh temp folder. It then reports the rounded-up minutes for the names in
 * installProductShapeList, and the folder is deleted whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace InsMan.Cmn
{
    /// <summary>
    /// インストール時間の予測: 入れるデータを実際に取ってきて一時フォルダへ展開し、かかった時間を示す
    /// </summary>
    public class CheckInstallTime
    {
        public List<ProductShape> installProductShapeList { get; set; } = new List<ProductShape>();
        public List<InstallProduct> installProductList { get; set; } = new List<InstallProduct>();
        public List<LiInfo> liList { get; set; } = new List<LiInfo>();
        public string easyInstallDrive { get; set; } = string.Empty;
        public OverwriteADPaths overwritePaths { get; set; } = new OverwriteADPaths();
        public OptionInstall optionType { get; set; }
        public bool localInstallMode { get; set; }

        public string calcInstallTimeText { get; private set; } = string.Empty;
        public string ErrorMessage { get; private set; } = string.Empty;

        public async Task<bool> CalcInstallTime()
        {
            // A new GUID per call keeps separate runs from sharing or overwriting each other's
            // extraction folder.
            var workDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "InsMan-" + Guid.NewGuid().ToString("N"));
            var watch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                // Runs the downloads and extraction off the calling thread; exceptions surface at
                // the await and reach the filter below.
                await Task.Run(() =>
                {
                    foreach (var dataPath in installProductList.SelectMany(product => product.dataList).SelectMany(data => data.dataPath))
                    {
                        Install.ExtractData(dataPath.localPath, workDir);
                    }
                });
                var productNames = string.Join("、", installProductShapeList.Select(Config.GetProductName));
                // Minutes are rounded up with a floor of one: 90 seconds is 1.5 minutes and gives
                // 2, and 10 seconds gives 1.
                calcInstallTimeText = $"{productNames}：約{Math.Max(1, (int)Math.Ceiling(watch.Elapsed.TotalMinutes))}分";
                return true;
            }
            catch (Exception e) when (e is System.IO.IOException || e is System.IO.InvalidDataException || e is System.Net.WebException || e is UnauthorizedAccessException)
            {
                // Only IO, archive, web and access errors become a false result with a message;
                // other exceptions propagate to the caller.
                ErrorMessage = "インストール時間を予測できませんでした：" + e.Message;
                return false;
            }
            finally
            {
                if (System.IO.Directory.Exists(workDir))
                {
                    System.IO.Directory.Delete(workDir, true);
                }
            }
        }
    }
}
