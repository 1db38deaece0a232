/*
 * Runs as a single-instance launcher that picks one operating mode from its command-line switches
 * and passes control to a handler for plan upload, download, export or backup, 3D data selection,
 * or deliverable file operations. Main sets the date format and TLS, deletes the log, takes a
 * named mutex and prepares the temp folder. It then stores the chosen mode in the static mode
 * field and runs a network check before dispatching. Handlers read key=value arguments through
 * GetArgContents and its wrappers; the deliverable handlers report their outcome as a word on
 * standard output, while the plan handlers work through dialogs or SilentLoaderPlanWebBk.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace WebBkAccess
{
    static class Program
    {
        /// <summary>
        /// Set once by GetProgramMode before CheckNetwork and the handlers read it; CheckNetwork
        /// and Common.Login both depend on it, so GetProgramMode must run first.
        /// </summary>
        private static ProgramMode mode;

        [STAThread]
        static void Main(string[] args)
        {
            // 年月日表記を西暦にする
            Common.InitDateTimeFormat();

            // Applies process-wide to later ServicePointManager-based HTTPS connections, so it is
            // set before any network check or API call.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // ログファイル削除
            Common.DeleteLogFile();

            // Every startup argument is written to the log, the bearer token's value left out.
            foreach (string arg in args)
            {
                // IndexOf(...) == 0 is a prefix test, so only an argument that starts with
                // bearerToken= is masked; the same key elsewhere in an argument is logged as is.
                Common.GetLogger().Info("起動引数: " + (arg.IndexOf("bearerToken=") == 0 ? "bearerToken=***" : arg));
            }

            Common.GetLogger().Trace("MadricDrive連携プログラムの起動");
            Common.GetLogger().Trace("2重起動チェック");

            bool createdNew;
            // The mutex is named after the assembly, so a second copy of this program finds it
            // already created and leaves. initiallyOwned is true, so the first instance owns it
            // until the finally block.
            Mutex mutex = new Mutex(true, Common.GetAssemblyName(), out createdNew);
            if (!createdNew)
            {
                Common.GetLogger().Warn("2重起動チェック NG");
                // This instance never owned the mutex, so it only closes the handle and must not
                // call ReleaseMutex; returning here skips the try/finally entirely.
                mutex.Close();
                return;
            }
            Common.GetLogger().Trace("2重起動チェック OK");

            // Every path from here, including the early return on a failed network check, runs the
            // finally block that releases the mutex.
            try
            {
                // テンポラリーフォルダ作成 お片付け
                CreateAsCloudTemporaryFolder();

                // 起動モード判別
                GetProgramMode(args);

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // ネットワークチェック
                if (!CheckNetwork())
                {
                    // The network-failure exit code is set only on this path; in every other case
                    // ExitCode keeps its default of 0, even when a handler fails or an exception
                    // is logged.
                    Environment.ExitCode = 1223;
                    return;
                }

                // Every case logs the mode and calls its handler; the handlers' bool results are
                // discarded here, so success or failure reaches a caller only through SetResponse
                // output or dialogs.
                switch (mode)
                {
                    case ProgramMode.ExportPlan:
                        Common.GetLogger().Trace("モード: プランエクスポート");
                        ExportPlanProc_WebBk();
                        break;

                    case ProgramMode.DownloadPlanWebBk:
                        Common.GetLogger().Trace("モード: プランデータのダウンロード（MadricDrive起動）");
                        DownloadPlanProc_WebBk(args);
                        break;

                    case ProgramMode.UploadPlanWebBk:
                        Common.GetLogger().Trace("モード: プランデータのアップロード（MadricDrive終了）");
                        UploadPlanProc_WebBk(args);
                        break;

                    case ProgramMode.Download3DD:
                        Common.GetLogger().Trace("モード: 他物件配置");
                        Download3DDProc();
                        break;

                    case ProgramMode.UploadPlan:
                    // default shares the UploadPlan branch, so any mode value without its own case
                    // runs the folder-based upload from property management.
                    default:
                        Common.GetLogger().Trace("モード: プランデータのアップロード（物件管理から）");
                        UploadPlanProc(args);
                        break;

                    case ProgramMode.BackupPlan:
                        Common.GetLogger().Trace("モード: プランデータのバックアップ");
                        BackupPlanProc();
                        break;

                    case ProgramMode.CheckNetwork:
                        Common.GetLogger().Trace("モード: ネットワーク接続チェック");
                        // Nothing more is done in this mode: reaching this case already means
                        // CheckNetwork passed, and the exit code stays 0.
                        break;

                    case ProgramMode.DownloadDeliverable:
                        Common.GetLogger().Trace("モード: 成果物ダウンロード");
                        DownloadDeliverableProc(args);
                        break;

                    case ProgramMode.UploadDeliverable:
                        Common.GetLogger().Trace("モード: 成果物アップロード");
                        UploadDeliverableProc(args);
                        break;

                    case ProgramMode.FileOverwriteDeliverable:
                        Common.GetLogger().Trace("モード: 成果物上書き保存");
                        OverwriteDeliverableProc(args);
                        break;
                    case ProgramMode.UpdateEditId:
                        Common.GetLogger().Trace("モード: 成果物編集者変更");
                        UpdateEditIdDeliverableProc(args);
                        break;

                    case ProgramMode.OpenPrb:
                        Common.GetLogger().Trace("モード: WEBテンプレート表示");
                        OpenPrbProc(args);
                        break;

                    case ProgramMode.UploadPlanBs:
                        Common.GetLogger().Trace("モード: プランデータのアップロード（物件選択から）");
                        UploadPlanProc_Bs(args);
                        break;
                }
            }
            catch (Exception exception)
            {
                // Exceptions are logged and not rethrown, so the process still ends normally after
                // the finally block.
                Common.GetLogger().Error("エラー: {0}", exception.ToString());
            }
            finally
            {
                // Safe to release here because this path is reached only when this instance
                // created and owns the mutex.
                mutex.ReleaseMutex();
                mutex.Close();

                Common.GetLogger().Trace("MadricDrive連携プログラムの終了");
            }
        }

        /// <summary>
        /// Makes sure the shared temp folder exists and is empty at the start of each run.
        /// ZkmCompressProc writes its numbered subfolders there, and emptying it at startup keeps
        /// old files from an earlier run from colliding with them. Every path returns true, and
        /// Main ignores the result.
        /// </summary>
        private static bool CreateAsCloudTemporaryFolder()
        {
            Common.GetLogger().Trace("テンポラリーフォルダの作成 開始");
            string tempPath = Common.GetAsCloudTempPath();
            Common.GetLogger().Info("temp-path:" + tempPath);

            if (Directory.Exists(tempPath))
            {
                // Permissions are set before cleaning, so that CleanDirectory can delete entries
                // an earlier run left with restrictive attributes.
                Common.SetPermissionsRecursively(tempPath);

                //テンポラリーフォルダが存在したので、中身を空にします
                Common.GetLogger().Trace("テンポラリーフォルダが存在したので中身を空にします");
                Common.CleanDirectory(tempPath, false);
            }
            else
            {
                //テンポラリーフォルダが存在しなかったので、作成にします
                Common.GetLogger().Trace("テンポラリーフォルダが存在しなかったので作成にします");
                Directory.CreateDirectory(tempPath);
                Common.SetPermissionsRecursively(tempPath);
            }

            Common.GetLogger().Trace("テンポラリーフォルダの作成 終了");

            return true;
        }

        /// <summary>
        /// Returns true without any network access in BackupPlan mode, because backup works
        /// offline. Otherwise it returns the result of Proxy.Check, and on failure it shows a
        /// warning dialog unless the mode is CheckNetwork, which must stay silent and report only
        /// through the exit code.
        /// </summary>
        private static bool CheckNetwork()
        {
            // バックアップ起動時はネットワークに繋がないで動作する
            if (mode == ProgramMode.BackupPlan)
            {
                return true;
            }

            Common.GetLogger().Trace("ネットワーク接続チェック");
            if (Proxy.Check())
            {
                Common.GetLogger().Trace("ネットワーク接続チェック OK");
                return true;
            }
            Common.GetLogger().Trace("ネットワーク接続チェック NG");

            if (mode != ProgramMode.CheckNetwork)
            {
                MessageBox.Show(
                    "ネットが切断されている等の理由により、サーバーに接続できません。環境を確認してから、再度起動してください。",
                    Common.GetMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            
            return false;
        }

        /// <summary>
        /// Checks each switch in a fixed order, and the first exact match wins. For example, args
        /// "/wd /bk" give DownloadPlanWebBk, because /wd is tested before /bk. When no switch
        /// matches, the mode falls back to UploadPlan, so mode is always assigned.
        /// </summary>
        private static void GetProgramMode(string[] args)
        {
            if (IsDownload3ddMode(args))
            {
                mode = ProgramMode.Download3DD;
            }
            else if (IsDownloadPlanWebBkMode(args))
            {
                mode = ProgramMode.DownloadPlanWebBk;
            }
            else if (IsUploadPlanWebBkMode(args))
            {
                mode = ProgramMode.UploadPlanWebBk;
            }
            else if (IsExportPlanMode(args))
            {
                mode = ProgramMode.ExportPlan;
            }
            else if (IsBackupPlanMode(args))
            {
                mode = ProgramMode.BackupPlan;
            }
            else if (IsCheckNetworkMode(args))
            {
                mode = ProgramMode.CheckNetwork;
            }
            else if (IsDownloadDeliverableMode(args))
            {
                mode = ProgramMode.DownloadDeliverable;
            }
            else if (IsFileOverwriteDeliverableMode(args))
            {
                mode = ProgramMode.FileOverwriteDeliverable;
            }
            else if (IsUpdateEditIdMode(args))
            {
                mode = ProgramMode.UpdateEditId;
            }
            else if (IsOpenPrb(args))
            {
                mode = ProgramMode.OpenPrb;
            }
            else if (IsUploadDeliverableMode(args))
            {
                mode = ProgramMode.UploadDeliverable;
            }
            else if (IsUploadPlanBsMode(args))
            {
                mode = ProgramMode.UploadPlanBs;
            }
            else mode = ProgramMode.UploadPlan;
        }
        /// <summary>
        /// Scans every argument that starts with argName and stores the text after the prefix in
        /// arg; when several match, the last one wins. For example, "plan_id=7" then "plan_id=9"
        /// leaves "9". When none match, arg keeps the value the caller passed in. The result is
        /// true only when arg ends up non-empty: null gives false through ?., and "plan_id=" alone
        /// gives "" and false.
        /// </summary>
        internal static bool GetArgContents(ref string arg, string[] args, string argName)
        {
            foreach (string str in args)
            {
                if (str.IndexOf(argName) == 0)
                {
                    arg = str.Remove(0, argName.Length);
                }
            }

            return arg?.Length > 0;
        }

        /// <summary>
        /// Each Get* wrapper below calls GetArgContents with one fixed prefix and logs an error
        /// when the value is missing or empty. Callers decide whether that is fatal; several
        /// handlers carry on with null.
        /// </summary>
        private static bool GetBearerToken(ref string bearerToken, string[] args)
        {
            var result = GetArgContents(ref bearerToken, args, "bearerToken=");
            if (!result)
            {
                Common.GetLogger().Error("bearer_tokenの取得に失敗！");
            }
            return result;
        }

        private static bool GetPlanId(ref string planId, string[] args)
        {
            var result = GetArgContents(ref planId, args, "plan_id=");
            if (!result)
            {
                Common.GetLogger().Error("plan_idの取得に失敗！");
            }
            return result;
        }
        private static bool GetBukkenId(ref string bukkenId, string[] args)
        {
            var result = GetArgContents(ref bukkenId, args, "bukken_id=");
            if (!result)
            {
                Common.GetLogger().Error("bukken_idの取得に失敗！");
            }
            return result;
        }
        private static bool GetApiDomain(ref string apiDomain, string[] args)
        {
            var result = GetArgContents(ref apiDomain, args, "api_domain=");
            if (!result)
            {
                Common.GetLogger().Error("api_domainの取得に失敗！");
            }
            return result;
        }
        private static bool GetParentFolderId(ref string parentFolderId, string[] args)
        {
            var result = GetArgContents(ref parentFolderId, args, "parent_folder_id=");
            if (!result)
            {
                Common.GetLogger().Error("parent_folder_idの取得に失敗！");
            }
            return result;
        }
        /// <summary>
        /// Takes the last plan_id= argument and splits it on commas, so "plan_id=3,5" gives
        /// ["3","5"]. It returns an empty array when the argument is absent or empty. An argument
        /// like "3,,5" keeps the empty middle element.
        /// </summary>
        private static string[] GetPlanIds(string[] args)
        {
            string input = "";
            foreach (string str in args)
            {
                if (str.IndexOf("plan_id=") == 0)
                {
                    input = str.Remove(0, "plan_id=".Length);
                }
            }
            if (input == "")
            {
                return new string[0];
            }
            else {
                return input.Split(',');
            }
        }

        /// <summary>
        /// paths is null whenever false is returned, so callers must check the result before use.
        /// On success the value is split on '|', because file paths can contain commas;
        /// "a.txt|b.zkm" gives two entries.
        /// </summary>
        private static bool GetPaths(out List<string> paths, string[] args)
        {
            paths = null;
            var paths_str = "";
            var result = GetArgContents(ref paths_str, args, "paths=");
            if (!result)
            {
                return false;
            }
            paths = paths_str.Split(new char[] { '|' }).ToList();
            return true;
        }

        /// <summary>
        /// Unlike GetPaths, the ids are split on commas: "file_ids=1,2" gives ["1","2"]. file_ids
        /// is null when false is returned.
        /// </summary>
        private static bool GetFileIds(out List<string> file_ids, string[] args)
        {
            file_ids = null;
            var file_ids_str = "";
            var result = GetArgContents(ref file_ids_str, args, "file_ids=");
            if (!result)
            {
                return false;
            }
            file_ids = file_ids_str.Split(',').ToList();
            return true;
        }

        private static bool GetFileId(ref string file_id, string[] args)
        {
            var result = GetArgContents(ref file_id, args, "file_id=");
            if (!result)
            {
                Common.GetLogger().Error("file_idの取得に失敗！");
            }
            return result;
        }

        private static bool GetEditEmployeeId(ref string employee_id, string[] args)
        {
            var result = GetArgContents(ref employee_id, args, "edit_employee_id=");
            if (!result)
            {
                Common.GetLogger().Error("edit_employee_idの取得に失敗！");
            }
            return result;
        }

        /// <summary>
        /// path is string.Empty, not null, when the argument is missing, so UploadPlanProc_Bs can
        /// pass it on without a null check.
        /// </summary>
        private static bool GetPath(out string path, string[] args)
        {
            path = string.Empty;
            var path_str = string.Empty;
            var result = GetArgContents(ref path_str, args, "path=");
            if (!result)
            {
                return false;
            }
            path = path_str;
            return true;
        }

        /// <summary>
        /// 3DD起動か
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static bool IsDownload3ddMode(string[] args)
        {
            // List.IndexOf is an exact, case-sensitive whole-argument match, so "/3dd" or "/3DD:x"
            // does not select this mode; the same holds for every Is*Mode check below.
            return 0 <= args.ToList().IndexOf("/3DD");
        }

        /// <summary>
        /// プランデータのダウンロード（MadricDrive起動時）か
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static bool IsDownloadPlanWebBkMode(string[] args)
        {
            return 0 <= args.ToList().IndexOf("/wd");
        }

        /// <summary>
        /// プランデータのアップロード（MadricDrive終了時）か
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static bool IsUploadPlanWebBkMode(string[] args)
        {
            return 0 <= args.ToList().IndexOf("/wu");
        }

        /// <summary>
        /// 遷移先がレイアウト図の場合
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static bool IsExportPlanMode(string[] args)
        {
            return 0 <= args.ToList().IndexOf("/ep");
        }

        /// <summary>
        /// バックアッププログラムかどうか
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static bool IsBackupPlanMode(string[] args)
        {
            return 0 <= args.ToList().IndexOf("/bk");
        }

        /// <summary>
        /// ネットワークチェックモードかどうか
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static bool IsCheckNetworkMode(string[] args)
        {
            return 0 <= args.ToList().IndexOf("/ck");
        }

        /// <summary>
        /// 成果物ダウンロードモードかどうか
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static bool IsDownloadDeliverableMode(string[] args)
        {
            return 0 <= args.ToList().IndexOf("/dd");
        }

        private static bool IsFileOverwriteDeliverableMode(string[] args)
        {
            return 0 <= args.ToList().IndexOf("/ow");
        }

        private static bool IsUpdateEditIdMode(string[] args)
        {
            return 0 <= args.ToList().IndexOf("/ue");
        }

        private static bool IsOpenPrb(string[] args)
        {
            return 0 <= args.ToList().IndexOf("/op");
        }

        /// <summary>
        /// 成果物アップロードモードかどうか
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static bool IsUploadDeliverableMode(string[] args)
        {
            return 0 <= args.ToList().IndexOf("/ud");
        }

        /// <summary>
        /// プランデータのアップロード（物件選択時）か
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static bool IsUploadPlanBsMode(string[] args)
        {
            return 0 <= args.ToList().IndexOf("/bs");
        }

        /// <summary>
        /// 3DD起動
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static void Download3DDProc()
        {
            // 連携データをクリーニング
            string data_path = Common.GetRenkeiDataPath();
            // The old linkage file is deleted before the dialog opens, so a cancelled dialog
            // leaves no file behind rather than stale data. File.Delete does not throw when the
            // file is absent.
            File.Delete(data_path);

            var form = new SelectDownload3DDForm();
            if (form.ShowDialog() == DialogResult.OK)
            {
                // 連携データを出力
                using (FileStream fs = new FileStream(data_path, FileMode.Create))
                {
                    // The linkage file is written in Shift_JIS, one selected data file per line.
                    StreamWriter sw = new StreamWriter(fs, Encoding.GetEncoding("Shift_JIS"));

                    foreach (var f in form.data_files)
                    {
                        sw.WriteLine(f);
                    }

                    // Closing the writer flushes the buffered lines; without it the using block
                    // would dispose the stream and unflushed text would be lost.
                    sw.Close();
                }
            }
        }

        private static bool BackupPlanProc()
        {
            var adaptor = new SilentLoaderPlanWebBk();
            return adaptor.BackupPlan();
        }

        /// <summary>
        /// Uploads plans from a local data folder. Holding Ctrl shows a folder picker; without Ctrl
        /// the default CGBK data path is used directly, because the conditional then evaluates to
        /// true. Login then decides how to go on: OK continues normally, Ignore continues in viewer
        /// mode, and any other result aborts.
        /// </summary>
        private static void UploadPlanProc(string[] args)
        {
            Common.GetLogger().Trace("物件管理からアップロードするモード");

            string bukkenId = "";
            // The bukken_id result is ignored, so bukkenId stays "" when the argument is missing,
            // and the form is still shown.
            GetBukkenId(ref bukkenId, args);
            var planIds = GetPlanIds(args);

            FolderBrowserDialog dialog = new FolderBrowserDialog();

            dialog.Description = "物件管理のプランデータが保存されているフォルダを選択してください。";
            dialog.SelectedPath = Common.GetCGBKDataPath();
            dialog.ShowNewFolderButton = false;

            //CTRLキー押されてた場合、フォルダ選択する
            if (Common.IsCtrlKey() ? dialog.ShowDialog() == DialogResult.OK : true)
            {
                Common.GetLogger().Trace("フォルダが選択されました");

                DataManagement management = new DataManagement();
                bool viewer_mode = false;

                DialogResult result = Common.Login(ref management, mode);
                if (result != DialogResult.OK)
                {
                    if (result == DialogResult.Ignore)
                    {
                        viewer_mode = true;
                    }
                    else
                    {
                        // The dialog is disposed on each exit path: here on an aborted login, and
                        // at the end otherwise.
                        dialog.Dispose();
                        return;
                    }
                }


                //物件に紐づくプランの記載が存在しない場合は、ブランク画面を描画します。
                var selectUploadPlanForm =
                    new SelectUploadPlanForm(
                        dialog.SelectedPath, ref management, bukkenId, planIds, viewer_mode);

                if (selectUploadPlanForm.ShowDialog() == DialogResult.OK)
                {
                    Common.GetLogger().Trace("プランはアップロードされました");
                }
                else
                {
                    Common.GetLogger().Trace("プランは選択がキャンセルされました");
                }
            }
            else
            {
                Common.GetLogger().Trace("フォルダの選択はキャンセルされました");
            }

            dialog.Dispose();
        }

        /// <summary>
        /// Same login and form flow as UploadPlanProc, but the folder comes from path= and the plan
        /// list from paths=, split on '|'. No folder dialog or Ctrl check is involved.
        /// </summary>
        private static void UploadPlanProc_Bs(string[] args)
        {
            Common.GetLogger().Trace("物件選択からアップロードするモード");

            string selectedPath;
            GetPath(out selectedPath, args);
            List<string> planIds;
            // Despite the variable name, these values come from the paths= argument; planIds is
            // null when it is absent, which the constructor call below turns into an empty array.
            GetPaths(out planIds, args);

            DataManagement management = new DataManagement();
            bool viewer_mode = false;

            var login_result = Common.Login(ref management, mode);
            if (login_result != DialogResult.OK)
            {
                if (login_result == DialogResult.Ignore)
                {
                    viewer_mode = true;
                }
                else
                {
                    return;
                }
            }


            //物件に紐づくプランの記載が存在しない場合は、ブランク画面を描画します。
            var selectUploadPlanForm =
                new SelectUploadPlanForm(
                    selectedPath, ref management, planIds != null ? planIds.ToArray() : new string[] { }, viewer_mode);

            if (selectUploadPlanForm.ShowDialog() == DialogResult.OK)
            {
                Common.GetLogger().Trace("プランはアップロードされました");
            }
            else
            {
                Common.GetLogger().Trace("プランは選択がキャンセルされました");
            }
        }

        private static bool ExportPlanProc_WebBk()
        {
            var adaptor = new SilentLoaderPlanWebBk();
            return adaptor.ExportPlan();
        }

        /// <summary>
        /// Needs only the bearer token. Without it, nothing is downloaded and false is returned.
        /// </summary>
        private static bool DownloadPlanProc_WebBk(string[] args)
        {
            var bearer_token = "";
            if (!GetBearerToken(ref bearer_token, args))
            {
                return false;
            }

            var adaptor = new SilentLoaderPlanWebBk();
            return adaptor.Download(bearer_token);
        }

        private static bool UploadPlanProc_WebBk(string[] args)
        {
            var bearer_token = "";
            var plan_id = "";

            // Short-circuit order means plan_id is not read, and its error is not logged, when the
            // bearer token is already missing.
            if (!GetBearerToken(ref bearer_token, args) || !GetPlanId(ref plan_id, args))
            {
                return false;
            }

            var adaptor = new SilentLoaderPlanWebBk();
            return adaptor.Upload(bearer_token, plan_id);
        }

        private static void SetResponse(bool success)
        {
            // The result goes to standard output as a bare word with no newline, and it is the
            // only success or failure signal the deliverable handlers give.
            Console.Write(success ? "success" : "faild");
        }
        /// <summary>
        /// Requires a bearer token, bukken_id and at least one path; a missing one writes the
        /// failure word and returns false. api_domain, plan_id and parent_folder_id are optional
        /// and passed as null when absent. Qualifying .zkm folders are zipped first, then each path
        /// is uploaded in order.
        /// </summary>
        private static bool UploadDeliverableProc(string[] args)
        {
            var bearer_token = "";
            if (!GetBearerToken(ref bearer_token, args))
            {
                Common.GetLogger().Trace("Login failed with an error");
                SetResponse(false);
                return false;
            }
            string api_domain = null;
            GetApiDomain(ref api_domain, args);
            Common.GetLogger().Trace("api_domain is " + (api_domain ?? "null"));

            var bukken_id = "";
            if (!GetBukkenId(ref bukken_id, args))
            {
                Common.GetLogger().Trace("article_id is invalid");
                SetResponse(false);
                return false;
            }

            string plan_id = null;
            if (!GetPlanId(ref plan_id, args)) { 
                // GetArgContents may have left "" here (plan_id= with no value), so it is reset to
                // null; the API call then gets null rather than an empty id. The same reset recurs
                // for the other optional ids below.
                plan_id = null;
            }
            string parent_folder_id = null;
            if (!GetParentFolderId(ref parent_folder_id, args))
            {
                parent_folder_id = null;
            }


            List<string> paths;
            if (!GetPaths(out paths, args))
            {
                Common.GetLogger().Trace("The file path is invalid");
                SetResponse(false);
                return false;
            }

            DataManagement management = new DataManagement();
            management.SetBearerToken(bearer_token);
            try
            {
                // Compression replaces qualifying entries in paths with the generated archive
                // paths, so it must run before the upload loop reads the list.
                ZkmCompressProc(paths);

                paths.ForEach(path =>
                {
                    // An exception on any file stops the loop, and the remaining files are not
                    // uploaded. Files already uploaded stay uploaded, but the whole call reports
                    // failure.
                    management.UploadDeliverableFile(path, bukken_id, plan_id, null, api_domain, parent_folder_id);
                });

                SetResponse(true);
                return true;
            }
            catch (Exception e)
            {
                Common.GetLogger().Trace(e.Message);
                SetResponse(false);
                return false;
            }
        }
        /// <summary>
        /// Removes any run of trailing backslashes and double quotes in any order. For example,
        /// C:\a\Plan.zkm\" becomes C:\a\Plan.zkm. A null or empty input is returned unchanged.
        /// </summary>
        public static string RemoveTrailingBackslashAndQuote(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;

            return path.TrimEnd('\\', '"');
        }

        /// <summary>
        /// Returns true only when the folder exists and its top level directly holds both INI
        /// files, compared without regard to case. Files in subfolders are not counted.
        /// </summary>
        private static bool ContainsRequiredIniFiles(string zkmFolderPath)
        {
            if (!Directory.Exists(zkmFolderPath))
                return false;

            // 必須ファイル名（比較条件）
            var requiredFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "TosyoInfo.INI",
                "ZkmPageInfo.INI"
            };

            // フォルダ内のファイル名を取得（ファイル名のみ）
            var files = Directory.GetFiles(zkmFolderPath).Select(path => Path.GetFileName(path));

            // 必須ファイル名が全部含まれているかを確認
            return requiredFiles.All(requiredFile =>
                files.Contains(requiredFile, StringComparer.OrdinalIgnoreCase)
            );
        }
        /// <summary>
        /// Each directory named *.zkm that holds both INI files is zipped into a folder of the temp
        /// folder named by its entry's index and then renamed back to .zkm. For example, entry 0
        /// C:\a\Plan.zkm\ becomes &lt;temp&gt;\0\Plan.zip, which becomes &lt;temp&gt;\0\Plan.zkm, and
        /// that path replaces the entry. Other entries are left untouched.
        /// </summary>
        private static void ZkmCompressProc(List<string> paths)
        {
            for (var i = 0; i < paths.Count; i++)
            {
                // The trimmed path is used only for the checks and for naming the archive; an
                // entry that is not compressed keeps its original text, trailing characters
                // included.
                var path = RemoveTrailingBackslashAndQuote(paths[i]);
                if (Directory.Exists(path) && path.EndsWith(".zkm", StringComparison.OrdinalIgnoreCase))
                {
                    if (!ContainsRequiredIniFiles(path))
                        continue;
                    // Using the list index as the subfolder name keeps two entries with the same
                    // folder name, such as two Plan.zkm in different places, from producing the
                    // same zip path.
                    var zip_path = Directory.CreateDirectory(Common.GetAsCloudTempPath() + "\\" + i).FullName + "\\" + Path.GetFileNameWithoutExtension(path) + ".zip";
                    Common.Compress(zip_path, path, false);
                    var zkmPath = Path.ChangeExtension(zip_path, ".zkm");
                    // The archive is built as .zip and then renamed, so the uploaded file has the
                    // .zkm extension while its content is a zip archive.
                    File.Move(zip_path, zkmPath);
                    paths[i] = zkmPath;
                }
            }
        }

        /// <summary>
        /// Requires a bearer token, a target path and file_ids; api_domain is optional. Exactly one
        /// id uses the single-file download; two or more use the multi-file call. The method's own
        /// return value is reported, and any exception is reported as failure.
        /// </summary>
        private static bool DownloadDeliverableProc(string[] args)
        {
            var bearer_token = "";
            if (!GetBearerToken(ref bearer_token, args))
            {
                Common.GetLogger().Trace("Login failed with an error");
                SetResponse(false);
                return false;
            }

            string api_domain = null;
            GetApiDomain(ref api_domain, args);
            Common.GetLogger().Trace("api_domain is " + (api_domain ?? "null"));

            var path = "";
            if (!GetPath(out path, args))
            {
                Common.GetLogger().Trace("path is invalid");
                SetResponse(false);
                return false;
            }

            List<string> file_ids;
            if (!GetFileIds(out file_ids, args))
            {
                Common.GetLogger().Trace("file_ids is invalid");
                SetResponse(false);
                return false;
            }

            DataManagement management = new DataManagement();
            management.SetBearerToken(bearer_token);
            try
            {
                var ret = (file_ids.Count == 1)
                    ? management.DownloadDeliverableSingleFile(path, file_ids[0], api_domain)
                    : management.DownloadDeliverableFile(path, file_ids, api_domain);

                SetResponse(ret);
                return ret;
            }
            catch
            {
                SetResponse(false);
                return false;
            }
        }

        /// <summary>
        /// Zips qualifying .zkm folders, then overwrites the server file with each path in turn.
        /// Every path is sent with the same file_id, so with several paths the last successful one
        /// holds that file in the end. A missing file_id is passed as null rather than treated as
        /// an error.
        /// </summary>
        private static bool OverwriteDeliverableProc(string[] args)
        {
            var bearer_token = "";
            if (!GetBearerToken(ref bearer_token, args))
            {
                Common.GetLogger().Trace("Login failed with an error");
                SetResponse(false);
                return false;
            }
            string api_domain = null;
            GetApiDomain(ref api_domain, args);
            Common.GetLogger().Trace("api_domain is " + (api_domain ?? "null"));

            string file_id = null;
            if (!GetFileId(ref file_id, args))
            {
                file_id = null;
            }

            List<string> paths;
            if (!GetPaths(out paths, args))
            {
                Common.GetLogger().Trace("The file path is invalid");
                SetResponse(false);
                return false;
            }

            DataManagement management = new DataManagement();
            management.SetBearerToken(bearer_token);
            try
            {
                ZkmCompressProc(paths);

                paths.ForEach(path =>
                {
                    // As in the upload handler, the first exception stops the loop and reports
                    // failure for the whole call.
                    management.OverwriteDeliverableFile(path, file_id, api_domain);
                });

                SetResponse(true);
                return true;
            }
            catch (Exception e)
            {
                Common.GetLogger().Trace(e.Message);
                SetResponse(false);
                return false;
            }
        }

        /// <summary>
        /// Sends one edit-user change. Both file_id and edit_employee_id are optional here and
        /// reach UpdateEditId as null when absent. Only a missing bearer token, or an exception
        /// from the call, gives the failure word.
        /// </summary>
        private static bool UpdateEditIdDeliverableProc(string[] args)
        {
            var bearer_token = "";
            if (!GetBearerToken(ref bearer_token, args))
            {
                Common.GetLogger().Trace("Login failed with an error");
                SetResponse(false);
                return false;
            }

            string api_domain = null;
            GetApiDomain(ref api_domain, args);
            Common.GetLogger().Trace("api_domain is " + (api_domain ?? "null"));

            string file_id = null;
            if (!GetFileId(ref file_id, args))
            {
                file_id = null;
            }

            string employee_id = null;
            if (!GetEditEmployeeId(ref employee_id, args))
            {
                employee_id = null;
            }

            DataManagement management = new DataManagement();
            management.SetBearerToken(bearer_token);
            try
            {
                management.UpdateEditId(file_id, employee_id, api_domain);

                SetResponse(true);
                return true;
            }
            catch (Exception e)
            {
                Common.GetLogger().Trace(e.Message);
                SetResponse(false);
                return false;
            }
        }

        /// <summary>
        /// Asks DataManagement.OpenPrb to open one file. The output is success whenever OpenPrb
        /// returns without throwing, including when file_id was absent and null was passed.
        /// </summary>
        private static bool OpenPrbProc(string[] args)
        {
            var bearer_token = "";
            if (!GetBearerToken(ref bearer_token, args))
            {
                Common.GetLogger().Trace("Login failed with an error");
                SetResponse(false);
                return false;
            }

            string api_domain = null;
            GetApiDomain(ref api_domain, args);
            Common.GetLogger().Trace("api_domain is " + (api_domain ?? "null"));

            string file_id = null;
            if (!GetFileId(ref file_id, args))
            {
                file_id = null;
            }


            DataManagement management = new DataManagement();
            management.SetBearerToken(bearer_token);
            try
            {
                management.OpenPrb(file_id, api_domain);

                SetResponse(true);
                return true;
            }
            catch (Exception e)
            {
                Common.GetLogger().Trace(e.Message);
                SetResponse(false);
                return false;
            }
        }
    }
}
