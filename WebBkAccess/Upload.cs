/*
 * Sends plans that have already been packed to the web service one at a time, and reports progress
 * through a stored IProgress. Run stores the reporter in a static field, calls DoUpload and then
 * sends the last report. DoUpload counts the targets and picks a destination article for each
 * plan, and also a plan when it is an export. It reuses article IDs returned by earlier uploads,
 * so each new article is made only once. Reports arrive in this order: the total, one report per
 * plan, an end message, then the finish flags.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace WebBkAccess
{
    /// <summary>
    /// アップロードの経過の通知一つ分。CompressInfo と同じく Is* で載っている項目を見分ける。
    /// </summary>
    class UploadInfo
    {
        /// <summary>
        /// アップロード終了数
        /// </summary>
        public int plan_count_now { get; set; }
        /// <summary>
        /// 合計アップロード数
        /// </summary>
        public int plan_count_max { get; set; }
        /// <summary>
        /// 表示メッセージ
        /// </summary>
        public string message { get; set; }
        /// <summary>
        /// アップロード終了（終わったことを通知）
        /// </summary>
        public bool is_upload_finish { get; set; }
        /// <summary>
        /// 処理成功（すべてアップロードした）
        /// </summary>
        public bool is_success { get; set; }

        /// <summary>
        /// With these defaults, zero counts and an empty message leave every Is* check false, so a
        /// receiver acts only on the fields a report was built to carry.
        /// </summary>
        public UploadInfo()
        {
            plan_count_now = 0;
            plan_count_max = 0;
            message = "";
            is_upload_finish = false;
            is_success = false;
        }

        /// <summary>
        /// 最大数の更新か
        /// </summary>
        public bool IsUpdateMax()
        {
            // Only the total report matches: per-plan reports count from one, so they never pass
            // here. With no targets the total report has max zero and passes none of the checks.
            return ((this.plan_count_now == 0) && (0 < this.plan_count_max));
        }
        /// <summary>
        /// アップロード数の更新か
        /// </summary>
        public bool IsUpdateNow()
        {
            // True for every per-plan report, and those reports also carry the total and a
            // message, so IsUpdateMessage holds for them too.
            return (0 < this.plan_count_now);
        }
        /// <summary>
        /// メッセージの更新か
        /// </summary>
        public bool IsUpdateMessage()
        {
            // Reads Length directly and depends on the constructor's empty default; a report whose
            // message is set to null throws here.
            return (0 < this.message.Length);
        }
    }

    class Upload
    {
        public enum ErrorCode
        {
            DoUpload = 300,
        }

        /// <summary>
        /// Run and DoUpload share this reporter, and every Run overwrites it, so two uploads
        /// running at once would report to whichever caller came last.
        /// </summary>
        private static IProgress<UploadInfo> _progress;

        /// <summary>
        /// 圧縮済み（Compress.Run）のプランをアップロードします。
        /// 選択した施主（articleID）、または新しい施主（articleName、なければ物件名）へ送る。
        /// エクスポートされたプラン（WebBkAccess.json あり）は、isUploadToDefault が false なら元の施主・プランへ送る。
        /// </summary>
        public static void Run(IProgress<UploadInfo> p_progress, string articleID, string articleName, List<BukkenInfo> infos, bool isUploadToDefault, ref DataManagement dataManagement)
        {
            _progress = p_progress;

            UploadInfo upload_info = new UploadInfo();
            // DoUpload catches its own exceptions and returns false, so the finish report below is
            // always sent, after DoUpload's end-message report.
            upload_info.is_success = DoUpload(articleID, articleName, infos, isUploadToDefault, dataManagement);

            // 終了
            upload_info.is_upload_finish = true;
            _progress.Report(upload_info);
        }

        private static bool DoUpload(string articleID, string articleName, List<BukkenInfo> infos, bool isUploadToDefault, DataManagement dataManagement)
        {
            try
            {
                int count_max = 0;
                // Counts only packed plans marked for upload, across all bukken. For example, two
                // bukken with 2 and 1 such plans give 3, and the plans then show as 1 / 3 through
                // 3 / 3.
                infos.ForEach(item => count_max += item.infos.FindAll(IsUploadTarget).Count);
                _progress.Report(new UploadInfo { plan_count_max = count_max });

                int count_now = 0;
                // 入力された施主名で作成した施主（2件目からはそこへ送る）
                string enteredArticleID = "";
                // enteredArticleID is declared outside this loop, so all bukken share the one
                // article made from the entered name, while bukkenArticleID is reset for each
                // bukken.
                foreach (var item in infos)
                {
                    // 物件名で作成した施主（物件ごとに一度だけ作成する）
                    string bukkenArticleID = "";
                    foreach (var plan_info in item.infos.FindAll(IsUploadTarget))
                    {
                        count_now += 1;
                        _progress.Report(new UploadInfo
                        {
                            plan_count_now = count_now,
                            plan_count_max = count_max,
                            message = string.Format("{0} / {1} ：アップロード中...", count_now, count_max),
                        });

                        string targetArticleID;
                        string targetPlanID = null;
                        string newArticleName = null;
                        // The order of precedence is: an export goes back to its linked source
                        // unless the caller asks for the default; then a chosen article ID; then
                        // the entered name; then the bukken name. An empty targetArticleID paired
                        // with a name is what the first plan of a new article sends.
                        if (plan_info.is_export && !isUploadToDefault)
                        {
                            // エクスポート元の施主・プランへ戻す
                            JObject linked = JObject.Parse(File.ReadAllText(Path.Combine(Common.GetPlanDataPath(plan_info.id), Common.MD_LINKED_FILE_NAME)));
                            // The linked file must hold article_id and plan_id. A missing file or
                            // key throws, and the catch below ends the whole upload.
                            targetArticleID = linked["article_id"].ToString();
                            targetPlanID = linked["plan_id"].ToString();
                        }
                        else if (!string.IsNullOrEmpty(articleID))
                        {
                            targetArticleID = articleID;
                        }
                        else if (!string.IsNullOrEmpty(articleName))
                        {
                            targetArticleID = enteredArticleID;
                            newArticleName = articleName;
                        }
                        else
                        {
                            targetArticleID = bukkenArticleID;
                            newArticleName = item.name;
                        }

                        // The returned ID is kept so that later plans aimed at the same new name
                        // join that article rather than making another one.
                        string uploadedArticleID = dataManagement.UploadPlanFile(plan_info.zip_path, targetArticleID, newArticleName, targetPlanID, plan_info);
                        Common.GetLogger().Trace(string.Format("「{0}」:「{1}」を施主ID {2} へアップロード", item.name, plan_info.name, uploadedArticleID));
                        // Comparing with articleName tells which cache to fill: the entered name
                        // fills the shared one, and a bukken name fills the per-bukken one.
                        if (newArticleName != null && newArticleName == articleName)
                        {
                            enteredArticleID = uploadedArticleID;
                        }
                        else if (newArticleName != null)
                        {
                            bukkenArticleID = uploadedArticleID;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Common.GetLogger().Error("アップロード中にエラーが発生しました");
                Common.GetLogger().Error("message: {0}", ex.ToString());

                // Plans sent before the failure stay on the server. The dialog shows the code as
                // three digits, here <300>.
                string message = "アップロード中にエラーが発生しました。<" + ((int)ErrorCode.DoUpload).ToString("000") + ">";
                MessageBox.Show(message, Common.GetMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                // Runs on both success and failure, so receivers always get this message just
                // before Run's finish report.
                UploadInfo upload_info_end = new UploadInfo();
                upload_info_end.message = "アップロードが終わりました";
                _progress.Report(upload_info_end);
            }
        }

        /// <summary>
        /// 圧縮済みのアップロード対象プランか
        /// </summary>
        private static bool IsUploadTarget(PlanInfo plan_info)
        {
            // Both flags are required: a plan marked for upload but not packed is skipped and is
            // left out of the total.
            return plan_info.is_upload && plan_info.is_compress;
        }
    }
}
