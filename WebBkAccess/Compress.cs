/*
 * Compresses each plan that is marked for upload but not yet compressed into its own zip file, and
 * reports each step through an IProgress<CompressInfo>. Run stores the progress sink in a static
 * field that DoCompress reads, so Run has to set it before DoCompress is called. DoCompress counts
 * the targets and reports the total. It then walks the same targets, reporting the running count,
 * compressing the plan, and reporting the finished plan with its zip path and size. A failure
 * shows an error dialog. An end message is reported in every case, and Run then reports completion
 * with the overall result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace WebBkAccess
{
    /// <summary>
    /// One progress report; which fields are set tells the receiver which kind of update it is
    /// (total, count, message, success or finish).
    /// </summary>
    class CompressInfo
    {
        /// <summary>
        /// 圧縮終了数
        /// </summary>
        public int plan_count_now { get; set; }
        /// <summary>
        /// 合計圧縮数
        /// </summary>
        public int plan_count_max { get; set; }
        /// <summary>
        /// 表示メッセージ
        /// </summary>
        public string message { get; set; }
        /// <summary>
        /// 圧縮成功
        /// </summary>
        public bool is_compress_ok { get; set; }
        /// <summary>
        /// 圧縮したファイルの情報
        /// </summary>
        public PlanInfo plan_info;
        /// <summary>
        /// ファイルサイズ
        /// </summary>
        public long file_size { get; set; }

        /// <summary>
        /// 圧縮終了（終わったことを通知）
        /// </summary>
        public bool is_compress_finish { get; set; }
        /// <summary>
        /// 処理成功（圧縮して一時ファイルを削除した）
        /// </summary>
        public bool is_success { get; set; }

        public CompressInfo()
        {
            // Clear also runs from the constructor, so message is never null and IsUpdateMessage
            // can read Length without a check.
            Clear();
        }

        public void Clear()
        {
            plan_count_now = 0;
            plan_count_max = 0;
            message = "";
            is_compress_ok = false;
            plan_info = new PlanInfo();
            file_size = 0;
            // is_success is not reset here; it stays at its default unless Run sets it.
            is_compress_finish = false;
        }

        /// <summary>
        /// 最大数の更新か
        /// </summary>
        /// <returns></returns>
        public bool IsUpdateMax()
        {
            // True only on the first report from DoCompress, which carries the total while the
            // count is still 0; the per-plan reports have a count of 1 or more and so are not
            // treated as a new total.
            return ((this.plan_count_now == 0) && (0 < this.plan_count_max));
        }
        /// <summary>
        /// 圧縮数の更新
        /// </summary>
        /// <returns></returns>
        public bool IsUpdateNow()
        {
            return (0 < this.plan_count_now);
        }
        /// <summary>
        /// メッセージの更新
        /// </summary>
        /// <returns></returns>
        public bool IsUpdateMessage()
        {
            return (0 < this.message.Length);
        }
        /// <summary>
        /// 圧縮成功
        /// </summary>
        /// <returns></returns>
        public bool IsCompressOk()
        {
            return this.is_compress_ok;
        }
        /// <summary>
        /// 終了か
        /// </summary>
        /// <returns></returns>
        public bool IsCompressFinish()
        {
            return this.is_compress_finish;
        }
    }

    class Compress
    {
        public enum ErrorCode
        {
            DoCompress = 200,
        }
        public enum ErrorCode_DOWN
        {
            CompressFailed = 200,
        }

        /// <summary>
        /// Shared by every call; a later Run replaces the sink that DoCompress reports to.
        /// </summary>
        private static IProgress<CompressInfo> _progress;


        /// <summary>
        /// 圧縮します
        /// </summary>
        /// <param name="p_progress"></param>
        /// <param name="infos"></param>
        public static void Run(IProgress<CompressInfo> p_progress, List<BukkenInfo> infos)
        {
            // DoCompress reports through this field, so it must be set before that call.
            _progress = p_progress;

            CompressInfo compress_info = new CompressInfo();
            compress_info.is_success = DoCompress(infos);

            // 終了
            compress_info.is_compress_finish = true;
            // Sent after DoCompress has returned, so it arrives after DoCompress's end message.
            _progress.Report(compress_info);
        }

        /// <summary>
        /// 圧縮します
        /// </summary>
        /// <param name="infos"></param>
        public static bool DoCompress(List<BukkenInfo> infos)
        {
            try
            {
                CompressInfo compress_info = new CompressInfo();

                // 圧縮対象のファイル数を算出する
                int compress_target_plan_count = GetUploadTargetPlanCount(infos);
                // Example: two items with 1 and 2 pending plans give a total of 3, reported once
                // before any work starts.
                compress_info.plan_count_max = compress_target_plan_count;
                _progress.Report(compress_info);

                // 圧縮対象のファイル数分の圧縮処理を行う
                int compress_target_plan_count_now = 0;
                foreach (var item in infos)
                {
                    // Skips items with no pending plans; the inner test below picks the same
                    // plans, so the running count ends equal to the total.
                    if (HasUploadTargetPlan(item) == true)
                    {
                        foreach (var plan_info in item.infos)
                        {
                            // Plans that are already compressed are left alone, so a repeated run
                            // only handles plans that are still pending.
                            if ((plan_info.is_upload == true) && (plan_info.is_compress == false))
                            {
                                compress_target_plan_count_now += 1;

                                // パーセントを更新する
                                CompressInfo compress_info_now = new CompressInfo();
                                compress_info_now.Clear();
                                compress_info_now.plan_count_max = compress_target_plan_count;
                                compress_info_now.plan_count_now = compress_target_plan_count_now;
                                // Sent before compression starts, so the count shows the plan now
                                // being worked on (1 of 3, then 2 of 3 and so on).
                                _progress.Report(compress_info_now);

                                // 圧縮する
                                string zip_file_path = "";
                                Guid guid = Guid.NewGuid();
                                // A new GUID gives each zip file a name that does not clash with
                                // earlier output.
                                string zipfile_name = guid.ToString() + ".zip";

                                // 圧縮
                                if (DataManagement.CompressPlanFile(ref zip_file_path, plan_info.id, zipfile_name) == true)
                                {
                                    // ファイルサイズ
                                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(zip_file_path);

                                    // ログ
                                    Common.GetLogger().Trace(string.Format("「{0}」:「{1}」を圧縮", item.name, plan_info.name));
                                    Common.GetLogger().Trace(string.Format("サイズ：{0}（{1} bytes）", Common.ToReadableSize(fileInfo.Length, 0, 1024), fileInfo.Length));

                                    // 圧縮OKを通知
                                    CompressInfo compress_info_ok = new CompressInfo();
                                    compress_info_ok.Clear();
                                    compress_info_ok.is_compress_ok = true;
                                    compress_info_ok.plan_info = plan_info;
                                    // The plan object is updated with its size, zip path and
                                    // compressed flag before it is reported, so the receiver gets
                                    // the finished state.
                                    compress_info_ok.plan_info.file_size = fileInfo.Length;
                                    compress_info_ok.plan_info.zip_path = zip_file_path;
                                    compress_info_ok.plan_info.is_compress = true;
                                    compress_info_ok.plan_count_max = compress_target_plan_count;
                                    compress_info_ok.plan_count_now = compress_target_plan_count_now;
                                    _progress.Report(compress_info_ok);
                                }
                                else
                                {
                                    // ログ
                                    Common.GetLogger().Error(string.Format("「{0}」:「{1}」の圧縮に失敗しました", item.name, plan_info.name));

                                    // エラー
                                    throw new InvalidOperationException(((int)ErrorCode.DoCompress).ToString());

                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Every failure ends here, including the one thrown above, and the method returns
                // false instead of rethrowing.
                Common.GetLogger().Error("圧縮中にエラーが発生しました");
                Common.GetLogger().Error("message: {0}", ex.ToString());

                // エラーコードの切り出し
                int err_no = 0;
                string prefix_err_no = ((int)ErrorCode.DoCompress).ToString("000");
                string message = "圧縮中にエラーが発生しました。";
                // Example: the compression failure gives err_no 200 and the text "<200-200>"; any
                // other exception has a message that does not parse, so err_no stays 0 and the
                // text is "<200-000>".
                Int32.TryParse(ex.Message, out err_no);
                message += "<" + prefix_err_no + "-" + err_no.ToString("000") + ">";

                // The dialog is shown from inside DoCompress, so the caller only sees the false
                // result.
                MessageBox.Show(message, Common.GetMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }
            finally
            {
                // 終了メッセージ
                CompressInfo compress_info_end = new CompressInfo();
                compress_info_end.message = string.Format("容量計算が終わりました");
                // Runs on success and on failure, so the receiver always gets this message before
                // Run's finish report.
                _progress.Report(compress_info_end);
            }
        }
        /// <summary>
        /// アップロード対象の計画書情報が存在するか
        /// </summary>
        /// <param name="bukkeninfo"></param>
        /// <returns></returns>
        private static bool HasUploadTargetPlan(BukkenInfo bukkeninfo)
        {
            // True when at least one plan of the item is marked for upload and not yet compressed.
            return (0 < GetUploadTargetPlanCount(bukkeninfo));
        }
        /// <summary>
        /// アップロード対象の計画書情報の数を算出
        /// </summary>
        /// <param name="bukkeninfo"></param>
        /// <returns></returns>
        private static int GetUploadTargetPlanCount(BukkenInfo bukkeninfo)
        {

            int count = 0;
            foreach (var plan_info in bukkeninfo.infos)
            {
                // Same condition as the loop in DoCompress, so the total and the running count
                // agree.
                if (plan_info.is_upload == true && plan_info.is_compress == false)
                {
                    count += 1;
                }
            }
            return count;
        }
        /// <summary>
        /// アップロード対象の計画書情報の数を算出
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        private static int GetUploadTargetPlanCount(List<BukkenInfo> infos)
        {
            var count = 0;

            foreach (var info in infos)
            {
                // An empty list gives 0, and DoCompress then reports a total of 0 and compresses
                // nothing.
                count += GetUploadTargetPlanCount(info);
            }

            return count;
        }
    }
}
