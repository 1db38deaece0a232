/*
 * Moves plan data between a web service, local plan folders and a local MDB database, driven by
 * JSON parameter files. Download and Upload read connection details from the plan info JSON, then
 * either fetch and unpack the plan zip or compress local data and post it. ExportPlan reads a
 * target list from the export info JSON. For each target it reads plan metadata over REST,
 * downloads and unpacks the plan into a folder, writes a linked-ID JSON, and on the non-bs path
 * adds MDB rows. BackupPlan adds MDB rows under new IDs and copies the work folder under the new
 * plan ID. Steps share instance fields, which the parameter readers must fill before the download,
 * upload, notice and insert steps read them.
 */
namespace WebBkAccess
{
    using Newtonsoft.Json.Linq;
    using RestSharp;
    using System;
    using System.Collections.Generic;
    using System.Data.OleDb;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Windows.Forms;

    internal class SilentLoaderPlanWebBk
    {
        /// <summary>
        /// Set by LoadGaiyouData from gaiyou.dat and formatted straight into the PLAN_LIST insert
        /// as ENTRANCE_DIRECTION.
        /// </summary>
        private int entrance_direction;
        /// <summary>
        /// From the export info JSON: true makes ExportPlan ask for the destination in a dialog,
        /// and makes GetOutputPlanPath put plans directly under the chosen folder instead of under
        /// a customer subfolder.
        /// </summary>
        private bool select_destination;
        /// <summary>
        /// From the export info JSON: true writes plans to folders under selected_data_path
        /// (ExportPlanToBs), false registers them in the MDB (ExportPlanToBk).
        /// </summary>
        private bool output_bs;
        /// <summary>
        /// Sent as the Bearer Authorization header on uploads and download notices; set by
        /// GetParameter(string) or GetExportParameter.
        /// </summary>
        private string bearerToken = "";
        private string api_domain = "";
        /// <summary>
        /// These plan descriptors are overwritten per target by GetRegisterParameter during export,
        /// so each loop pass downloads, notifies, writes JSON and inserts with the current target's
        /// values.
        /// </summary>
        private string article_id = "";
        private string plan_id = "";
        private string plan_file = "";
        private string customer_name = "";
        private string plan_name = "";
        private string ground_floor = "";
        private string basement_floor = "";
        /// <summary>
        /// GetParameter doesn't set comment, memo1 or memo2, so BackupPlan inserts whatever they
        /// already hold, which is empty on a new instance.
        /// </summary>
        private string comment = "";
        private string memo1 = "";
        private string memo2 = "";
        /// <summary>
        /// When non-empty, exported plans attach to this existing BUKKEN_LIST ID instead of a new
        /// one, unless their article already got an ID earlier in the same run.
        /// </summary>
        private string selected_kokyaku_id = "";
        private string selected_data_path = "";
        /// <summary>
        /// Appended to by GetExportParameter; both export loops walk it in file order.
        /// </summary>
        private List<ExportTargetInfo> targets = new List<ExportTargetInfo>();

        internal SilentLoaderPlanWebBk()
        {
        }

        /// <summary>
        /// Returns true once the plan is downloaded and unpacked, even when the download notice
        /// afterwards fails; that failure is only logged.
        /// </summary>
        internal bool Download(string bearerToken)
        {
            if (!this.GetParameter(bearerToken))
            {
                Common.GetLogger().Warn("パラメーターの取得失敗");
                return false;
            }
            if (this.DoDownloadPlanWebBk())
            {
                Common.GetLogger().Trace("プランデータをダウンロードしました");
                // The status word is printed before the notice is sent, so a failed notice still
                // leaves success on standard output.
                this.NotifyStatus(true);
                if (this.NoticeDownload())
                {
                    Common.GetLogger().Trace("ダウンロード通知をしました");
                    return true;
                }
                Common.GetLogger().Warn("ダウンロード通知ができませんでした。");
                return true;
            }
            Common.GetLogger().Warn("プランデータをダウンロードできませんでした");
            this.NotifyStatus(false);
            return false;
        }

        internal bool Upload(string bearerToken, string argPlanId)
        {
            if (!this.GetParameter(bearerToken))
            {
                Common.GetLogger().Warn("パラメーターの取得失敗");
                return false;
            }
            // A non-empty argPlanId replaces the plan_id read from the plan info JSON; an empty
            // one keeps the JSON value. argPlanId must not be null.
            if (0 < argPlanId.Length)
            {
                this.plan_id = argPlanId;
            }
            if (this.DoUploadPlanWebBk())
            {
                Common.GetLogger().Trace("プランデータをアップロードしました");
                this.NotifyStatus(true);
                return true;
            }
            Common.GetLogger().Warn("プランデータをアップロードできませんでした");
            this.NotifyStatus(false);
            return false;
        }

        /// <summary>
        /// Standard output receives cancel or faild from this method, or success/faild from the
        /// chosen export loop.
        /// </summary>
        internal bool ExportPlan()
        {
            if (!this.GetExportParameter())
            {
                Common.GetLogger().Warn("パラメーターの取得失敗");
                NotifyStatus(Result.Failed);
                return false;
            }
            // Only an informational box for the non-bs path when Common.IsCGBKDataPathServer
            // returns true; the export goes on after it.
            if (!this.output_bs && Common.IsCGBKDataPathServer())
            {
                MessageBox.Show("A's物件管理へのエクスポートでは、「ローカルPC」にエクスポートされます。", "エクスポート", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            //保存先フォルダー指定
            if (select_destination)
            {
                // The dialog's outputTarget is taken as a folder path on the bs path and as an
                // existing BUKKEN_LIST ID otherwise; cancelling prints cancel and returns false.
                var dialog = new SelectExportForm(this.output_bs);
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    NotifyStatus(Result.Cancel);
                    return false;
                }
                if (this.output_bs)
                {
                    this.selected_data_path = dialog.outputTarget;
                }
                else
                {
                    this.selected_kokyaku_id = dialog.outputTarget;
                }
            }
            //デフォルトのエクスポート先
            else
            {
                // Without the dialog, bs exports go under Common.GetBukkenSentakuDataPath(false)
                // and MDB exports use an empty kokyaku ID, so each article gets a newly made
                // BUKKEN_LIST ID.
                this.GetDefaultExportParameter();
            }
            if (!this.output_bs)
            {
                return this.ExportPlanToBk();
            }
            return this.ExportPlanToBs();
        }

        private void GetDefaultExportParameter()
        {
            if (this.output_bs)
            {
                this.selected_data_path = Common.GetBukkenSentakuDataPath(false);
            }
            else
            {
                this.selected_kokyaku_id = "";
            }
        }

        /// <summary>
        /// Per target: read metadata, pick an unused folder, download and unpack, write the linked
        /// JSON, notify. A target whose metadata can't be read or whose ground_floor is empty is
        /// skipped without changing the result. A failed download or notice stops the loop and
        /// makes the whole export false, while plans finished earlier stay on disk. An empty target
        /// list prints success.
        /// </summary>
        private bool ExportPlanToBs()
        {
            Common.GetLogger().Trace("物件選択へエクスポート");
            bool success = true;
            for (int i = 0; i < this.targets.Count; i++)
            {
                // Written without a newline, so standard output reads message:1 / 3message:2 /
                // 3... followed by the final status word.
                Console.Write(string.Format("message:{0} / {1}", i + 1, this.targets.Count));
                //物件登録情報の取得。
                if (this.GetRegisterParameter(this.targets[i].article_id, this.targets[i].plan_id))
                {
                    Common.GetLogger().Trace("物件登録に必要な情報の取得に成功しました");
                }
                else
                {
                    Common.GetLogger().Warn("物件登録に必要な情報の取得に失敗しました");
                    continue;
                }
                // Must follow GetRegisterParameter, because the folder name comes from the
                // customer_name and plan_name it just set.
                string exportDir = GetOutputPlanPath();
                if (this.DoDownloadPlanTo(exportDir))
                {
                    Common.GetLogger().Trace("プランデータをダウンロードしました");
                    // Written after the unpack, so the linked file lands inside the plan folder
                    // just created.
                    this.MakeInfoJsonTo(exportDir);
                    if (this.NoticeDownload())
                    {
                        Common.GetLogger().Trace("ダウンロード通知をしました");
                    }
                    else
                    {
                        Common.GetLogger().Warn("ダウンロード通知ができませんでした。");
                        success = false;
                        break;
                    }
                }
                else
                {
                    Common.GetLogger().Warn("プランデータをダウンロードできませんでした");
                    success = false;
                    break;
                }
            }
            this.NotifyStatus(success);
            return success;
        }

        /// <summary>
        /// Builds root\customer\plan.cg, or root\plan.cg when the destination came from the dialog,
        /// then tries plan-01.cg, plan-02.cg and so on until a name is free. Example: with Plan.cg
        /// and Plan-01.cg present, the loop moves to Plan-01.cg (taken), then Plan-02.cg, which it
        /// returns. The folder isn't created here; DoDownloadPlanTo creates it.
        /// </summary>
        private string GetOutputPlanPath()
        {
            // An empty customer name gives an empty segment, which Path.Combine skips, so the plan
            // lands directly under the root.
            var customerDir = ToPathSegment(customer_name);
            var planDir = ToPathSegment(plan_name);
            var baseParent = select_destination ? selected_data_path : Path.Combine(selected_data_path, customerDir);
            var basedir = Path.Combine(baseParent, planDir + ".cg");
            var expDir = basedir;

            int serial = 1;
            while(Directory.Exists(expDir) == true)
            {
                expDir = Path.Combine(baseParent, $"{planDir}-{serial++:00}.cg");
            }
            return expDir;
        }

        //名前を1階層分のフォルダー名として使える形にする。
        private static string ToPathSegment(string name)
        {
            // A null name is treated as empty and yields an empty segment.
            var chars = (name ?? "").ToCharArray();
            var invalid = Path.GetInvalidFileNameChars();
            for (int i = 0; i < chars.Length; i++)
            {
                // Each invalid file-name character is replaced one for one, so the length is kept,
                // e.g. A/B:C becomes A_B_C.
                if (Array.IndexOf(invalid, chars[i]) >= 0)
                {
                    chars[i] = '_';
                }
            }
            var segment = new string(chars);
            // A name made only of dots, such as .., would name the current or parent folder, so
            // every dot becomes _, giving __.
            if (segment.Length > 0 && segment.Trim('.').Length == 0)
            {
                segment = segment.Replace('.', '_');
            }
            return segment;
        }

        /// <summary>
        /// Per target: read metadata, make fresh IDs, choose the bukken ID, unpack into the CGBK
        /// data folder under the plan ID, write the linked JSON, notify, read the entrance
        /// direction and insert MDB rows. Skipped targets don't affect the result; a failure in any
        /// later step stops the loop with false.
        /// </summary>
        private bool ExportPlanToBk()
        {
            Common.GetLogger().Trace("物件管理へエクスポート");
            // Maps article_id to the bukken ID used for it in this run, so several plans of one
            // article share one BUKKEN_LIST row; filled only after a successful insert.
            var bukkenIdDict = new Dictionary<string, string>();

            bool success = true;
            for (int i = 0; i < this.targets.Count; i++)
            {
                Console.Write(string.Format("message:{0} / {1}", i + 1, this.targets.Count));
                if (this.GetRegisterParameter(this.targets[i].article_id, this.targets[i].plan_id))
                {
                    Common.GetLogger().Trace("物件MDBへ登録に必要な情報の取得に成功しました");
                }
                else
                {
                    Common.GetLogger().Warn("物件MDBへ登録に必要な情報の取得に失敗しました");
                    continue;
                }
                string bukken_mdbid;
                string plan_mdbid;
                string lock_user_ip;
                // A new ID pair is drawn for every target, advancing both INI counters even when
                // the bukken ID is then replaced by a reused one.
                this.MakeInsertParameter(out bukken_mdbid, out plan_mdbid, out lock_user_ip);
                var bukkenidNewFlag = true;
                // Precedence: an ID already used for this article in this run, then the dialog's
                // kokyaku ID, then the fresh one; only the fresh case leaves bukkenidNewFlag true
                // and creates a BUKKEN_LIST row.
                if (bukkenIdDict.ContainsKey(targets[i].article_id))
                {
                    bukken_mdbid = bukkenIdDict[targets[i].article_id];
                    bukkenidNewFlag = false;
                }
                else if (0 < selected_kokyaku_id.Length)
                {
                    bukken_mdbid = selected_kokyaku_id;
                    bukkenidNewFlag = false;
                }
                // The folder and the PLAN_LIST row share plan_mdbid, which ties the unpacked files
                // to their MDB record.
                if (this.DoDownloadPlanCGBK(plan_mdbid))
                {
                    Common.GetLogger().Trace("プランデータをダウンロードしました");
                    this.MakeInfoJson(plan_mdbid);
                    if (this.NoticeDownload())
                    {
                        Common.GetLogger().Trace("ダウンロード通知をしました");
                    }
                    else
                    {
                        Common.GetLogger().Warn("ダウンロード通知ができませんでした。");
                        success = false;
                        break;
                    }
                }
                else
                {
                    Common.GetLogger().Warn("プランデータをダウンロードできませんでした");
                    success = false;
                    break;
                }

                // If Common.PlanDataExists reports no data, entrance_direction keeps the value
                // from the previous load.
                this.LoadGaiyouDataParameter_FromCGBKData(plan_mdbid);
                // The insert comes after the download and notice, so a failed insert leaves the
                // unpacked folder and the sent notice behind.
                if (this.InsertMdb(bukken_mdbid, plan_mdbid, lock_user_ip, bukkenidNewFlag))
                {
                    Common.GetLogger().Trace("物件MDBへ登録に成功しました");
                    bukkenIdDict[targets[i].article_id] = bukken_mdbid;
                }
                else
                {
                    Common.GetLogger().Warn("物件MDBへ登録に失敗しました");
                    success = false;
                    break;
                }
            }
            this.NotifyStatus(success);
            return success;

        }

        /// <summary>
        /// Reads 玄関位置 from section 物件概要定義 of GAIYOU\gaiyou.dat under the given folder into
        /// entrance_direction, passing 0 as the default; returns true whatever the read does.
        /// </summary>
        private bool LoadGaiyouData(string bukkenDir)
        {
            var gaiyouFilePath = Path.Combine(bukkenDir, "GAIYOU\\gaiyou.dat");
            IniFile iniFile = new IniFile(gaiyouFilePath);
            iniFile.GetIniTargetTokenInt("物件概要定義", "玄関位置", 0, ref this.entrance_direction);
            return true;
        }

        /// <summary>
        /// Used by BackupPlan, where the plan lives in the work folder rather than in the CGBK data
        /// folder.
        /// </summary>
        private bool LoadGaiyouDataParameter_FromWork()
        {
            string bukkenPath = Common.GetWorkPath(true);
            return this.LoadGaiyouData(bukkenPath);
        }

        private bool LoadGaiyouDataParameter_FromCGBKData(string plan_mdbid)
        {
            if (!Common.PlanDataExists(plan_mdbid))
            {
                return false;
            }
            string bukkenPath = Common.GetPlanDataPath(plan_mdbid);
            return this.LoadGaiyouData(bukkenPath);
        }

        /// <summary>
        /// Makes three REST reads through DataManagement (article, plan, plan info) and copies body
        /// fields into the fields that later steps use. ground_floor is assigned before its check,
        /// but the other fields are assigned only after it passes, so a rejected target leaves the
        /// previous target's values in them.
        /// </summary>
        private bool GetRegisterParameter(string article_id, string plan_id)
        {
            Common.GetLogger().Trace("物件MDBへ登録に必要な情報の取得");
            DataManagement mgr = new DataManagement();
            mgr.SetApiParameter(api_domain, this.bearerToken);
            JObject article;
            JObject plan;
            //物件情報
            if (!mgr.GetArticle(out article, article_id) || !mgr.GetPlan(out plan, article_id, plan_id))
            {
                return false;
            }
            JObject planInfo;
            //プラン情報
            if (!mgr.GetPlanInfo(out planInfo, article_id, plan_id))
            {
                return false;
            }
            //物件MDBへ登録に必要な情報の取得
            this.ground_floor = planInfo["body"]["ground_floor"].ToString();
            // An empty ground_floor marks an article with no plan data yet, so the target is
            // skipped.
            if (ground_floor.Length == 0)
            {
                Common.GetLogger().Warn("新規物件でプランデータが存在しないので、このプランはエクスポートしません");
                return false;
            }
            this.article_id = article_id;
            this.plan_id = plan_id;

            this.customer_name = planInfo["body"]["customer_name"].ToString();
            this.plan_name = planInfo["body"]["plan_name"].ToString();
            this.basement_floor = planInfo["body"]["basement_floor"].ToString();
            // An empty basement_floor becomes 0 so UNDERGROUND_FLOOR always gets a value;
            // ground_floor needs no default because empty already rejects the target.
            if (this.basement_floor.Length == 0)
            {
                this.basement_floor = "0";
            }
            this.plan_file = planInfo["body"]["plan_file"].ToString();
            this.comment = article["body"]["comment"].ToString();
            this.memo1 = plan["body"]["memo01"].ToString();
            this.memo2 = plan["body"]["memo02"].ToString();
            return true;
        }

        internal bool ExportArticle(string bearerToken)
        {
            return false;
        }

        /// <summary>
        /// Uses GetParameter without a token, so no REST call is made; customer and plan names come
        /// from the plan info JSON. The MDB rows are inserted before the copy, so they stay if the
        /// copy step reports failure.
        /// </summary>
        internal bool BackupPlan()
        {
            if (!this.GetParameter())
            {
                Common.GetLogger().Warn("パラメーターの取得失敗");
                return false;
            }
            string bukkenMdbId;
            string planMdbId;
            string lockUserIP;
            this.MakeInsertParameter(out bukkenMdbId, out planMdbId, out lockUserIP);
            this.LoadGaiyouDataParameter_FromWork();
            // true adds a new BUKKEN_LIST row on every backup.
            if (this.InsertMdb(bukkenMdbId, planMdbId, lockUserIP, true))
            {
                Common.GetLogger().Trace("物件MDBへ登録成功");
            }
            else
            {
                Common.GetLogger().Warn("物件MDBへ登録失敗");
                return false;
            }
            if (this.DoBackupPlanCGBK(planMdbId))
            {
                Common.GetLogger().Trace("プランデータをバックアップしました");
                System.Windows.Forms.MessageBox.Show("物件管理に顧客名「" + this.customer_name + "」, プラン名「" + this.plan_name + "」としてデータを保存しました。", "物件保存", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.MakeInfoJson(planMdbId);
                this.NotifyStatus(true);
                return true;
            }
            Common.GetLogger().Warn("プランデータをバックアップできませんでした");
            System.Windows.Forms.MessageBox.Show("物件管理にデータを保存できませんでした。", "物件保存", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            this.NotifyStatus(false);
            return false;
        }

        /// <summary>
        /// The target path is joined by plain concatenation, so GetCGBKDataPath(true) must end with
        /// a separator for plan_id.cg to become a subfolder. Returns true whatever the copy does.
        /// </summary>
        private bool DoBackupPlanCGBK(string plan_id)
        {
            string workPath = Common.GetWorkPath(true);
            string toPath = Common.GetCGBKDataPath(true) + plan_id + ".cg\\";
            Common.CopyDirectory(workPath, toPath);
            return true;
        }

        /// <summary>
        /// Reads the gaiyou object of the plan info JSON into the connection and plan fields;
        /// succeeds only when api_domain is non-empty.
        /// </summary>
        private bool GetParameter()
        {
            if (!File.Exists(Common.GetPlanInfoJsonPath()))
            {
                return false;
            }
            JToken gaiyou = JObject.Parse(ReadAllLine(Common.GetPlanInfoJsonPath(), "utf-8"))["gaiyou"];
            this.api_domain = gaiyou["api_domain"].ToString();
            this.article_id = gaiyou["article_id"].ToString();
            this.plan_id = gaiyou["plan_id"].ToString();
            this.plan_file = gaiyou["plan_file"].ToString();
            this.plan_name = gaiyou["plan_name"].ToString();
            this.customer_name = gaiyou["customer_name"].ToString();
            this.ground_floor = gaiyou["ground_floor"].ToString();
            this.basement_floor = gaiyou["basement_floor"].ToString();
            Common.GetLogger().Info("api_domain {0}", this.api_domain);
            return 0 < this.api_domain.Length;
        }

        private bool GetParameter(string bearerToken)
        {
            if (!this.GetParameter())
            {
                return false;
            }
            // The token is stored only after the JSON read succeeds.
            this.bearerToken = bearerToken;
            return true;
        }

        /// <summary>
        /// The export info JSON supplies api_domain, bearer_token, a targets array of
        /// article_id/plan_id pairs, and the select_destination and output_bs flags. Success
        /// depends only on api_domain being non-empty; an empty targets array is accepted.
        /// </summary>
        private bool GetExportParameter()
        {
            if (!File.Exists(Common.GetExportInfoJsonPath()))
            {
                return false;
            }
            JObject exportInfo = JObject.Parse(ReadAllLine(Common.GetExportInfoJsonPath(), "utf-8"));
            this.api_domain = exportInfo["api_domain"].ToString();
            this.bearerToken = exportInfo["bearer_token"].ToString();
            foreach (JToken target in exportInfo["targets"])
            {
                targets.Add(new ExportTargetInfo(target["article_id"].ToString(), target["plan_id"].ToString()));
            }
            this.select_destination = exportInfo["select_destination"].Value<bool>();
            this.output_bs = exportInfo["output_bs"].Value<bool>();
            Common.GetLogger().Info("api_domain {0}", this.api_domain);
            return 0 < this.api_domain.Length;
        }

        /// <summary>
        /// Returns the whole file as one string in the named encoding, not a single line.
        /// </summary>
        public static string ReadAllLine(string filePath, string encodingName)
        {
            StreamReader streamReader = new StreamReader(filePath, Encoding.GetEncoding(encodingName));
            string text = streamReader.ReadToEnd();
            streamReader.Close();
            return text;
        }

        /// <summary>
        /// Downloads plan_file to AsData.zip in the temp folder. If the zip holds a stored AsData\
        /// entry, it is unpacked into the work webbk folder; otherwise it goes into the AsData
        /// folder path, which is created first. RenameFolder then renames a lone top-level
        /// subfolder of the target to AsData.
        /// </summary>
        private bool DoDownloadPlanWebBk()
        {
            string asCloudTempPath = Common.GetAsCloudTempPath();
            if (!this.Downloadfile(Path.Combine(asCloudTempPath, "AsData.zip"), new Uri(this.plan_file)))
            {
                Common.GetLogger().Warn("AsData.zipをダウンロードできませんでした");
                return false;
            }
            bool includesAsDataFolder = this.IncludeAsDataFolder(Path.Combine(asCloudTempPath, "AsData.zip"));
            string decompress_path = includesAsDataFolder ? Common.GetWorkWebbkFolderPath() : Common.GetAsDataFolderPath();
            if (!includesAsDataFolder)
            {
                Directory.CreateDirectory(decompress_path);
            }
            // The filter accepts names with a .zip extension in any case or with no extension:
            // cad_data.zip and AsData\ pass, plan.dat doesn't.
            Common.CheckTargetDelegate checkTarget = delegate (string s)
            {
                string extension = Path.GetExtension(s).ToUpper();
                return extension == ".ZIP" || extension == "";
            };
            if (!Common.Decompress(decompress_path, Path.Combine(asCloudTempPath, "AsData.zip"), checkTarget))
            {
                Common.GetLogger().Warn("AsData.zipを解凍できませんでした");
                return false;
            }
            // Moves only when exactly one top-level subfolder exists and isn't already named
            // AsData; with none or several, nothing changes.
            this.RenameFolder(decompress_path, "AsData");
            return true;
        }

        /// <summary>
        /// Same concatenation rule as DoBackupPlanCGBK: the plan is unpacked into the CGBK data
        /// folder named plan_id.cg.
        /// </summary>
        private bool DoDownloadPlanCGBK(string plan_id)
        {
            string decompress_path = Common.GetCGBKDataPath(true) + plan_id + ".cg\\";
            return this.DoDownloadPlanTo(decompress_path);
        }

        /// <summary>
        /// Unpacks in two stages: the outer AsData.zip into the temp folder, then
        /// AsData\cad_data.zip from there into decompress_path, which is created first, using a
        /// filter that accepts every name.
        /// </summary>
        private bool DoDownloadPlanTo(string decompress_path)
        {
            string asCloudTempPath = Common.GetAsCloudTempPath();
            string zip_path = Path.Combine(asCloudTempPath, "AsData.zip");
            if (!this.Downloadfile(zip_path, new Uri(this.plan_file)))
            {
                Common.GetLogger().Warn("AsData.zipをダウンロードできませんでした");
                return false;
            }
            bool includesAsDataFolder = this.IncludeAsDataFolder(zip_path);
            Common.CheckTargetDelegate checkTarget = delegate (string s)
            {
                string extension = Path.GetExtension(s).ToUpper();
                return extension == ".ZIP" || extension == "";
            };
            if (!includesAsDataFolder)
            {
                Directory.CreateDirectory(asCloudTempPath);
            }
            if (!Common.Decompress(asCloudTempPath, zip_path, checkTarget))
            {
                Common.GetLogger().Warn("AsData.zipを解凍できませんでした");
                return false;
            }
            // cad_data.zip is read from temp\AsData\ whether or not IncludeAsDataFolder found the
            // stored entry.
            string asDataPath = Path.Combine(asCloudTempPath, "AsData\\");
            Directory.CreateDirectory(decompress_path);
            if (!Common.Decompress(decompress_path, asDataPath + "cad_data.zip", delegate (string s)
           {
               return true;
           }))
            {
                Common.GetLogger().Warn("cad_data.zipを解凍できませんでした");
                return false;
            }
            return true;
        }

        /// <summary>
        /// True only when Common.GetZipStoreList lists an entry named exactly AsData\ with mode
        /// Store; an AsData/ spelling or another mode doesn't match.
        /// </summary>
        private bool IncludeAsDataFolder(string path)
        {
            List<Common.INDIVIDUALINFOA> list = new List<Common.INDIVIDUALINFOA>();
            Common.GetZipStoreList(ref list, path);
            foreach (Common.INDIVIDUALINFOA entry in list)
            {
                if (entry.szMode == "Store" && entry.szFileName == "AsData\\")
                {
                    return true;
                }
            }
            return false;
        }

        private void RenameFolder(string path, string folderName)
        {
            string[] directories = Directory.GetDirectories(path, "*", SearchOption.TopDirectoryOnly);
            if (directories.Length == 1 && Path.GetFileName(directories[0]) != folderName)
            {
                Directory.Move(directories[0], Path.Combine(path, folderName));
            }
        }

        /// <summary>
        /// GETs the URI through RestClientProxy and replaces any existing file at path with the
        /// bytes. A null result returns false and leaves an existing file in place; any exception
        /// is logged and also returns false.
        /// </summary>
        private bool Downloadfile(string path, Uri uri)
        {
            try
            {
                RestClientProxy client = new RestClientProxy(uri);
                RestRequest request = new RestRequest(Method.GET);
                byte[] bytes = client.DownloadData(request);
                if (bytes != null)
                {
                    Common.GetLogger().Trace("uriダウンロード成功");
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    File.WriteAllBytes(path, bytes);
                    return true;
                }
                Common.GetLogger().Warn("uriダウンロード失敗");
                return false;
            }
            catch (Exception exception)
            {
                Common.GetLogger().Error("ダウンロード中にエラーが発生しました");
                Common.GetLogger().Error(exception);
                return false;
            }
        }

        /// <summary>
        /// Each upload runs in its own statement, so all five run even after a failure, and &amp;
        /// then combines the results. UploadContents must run first, because it writes the upload
        /// cad zip that UploadPlan requires to exist.
        /// </summary>
        private bool DoUploadPlanWebBk()
        {
            bool retContents = this.UploadContents();
            bool retPlan = this.UploadPlan();
            bool retThumbnail = this.UploadThumbnail();
            bool retThumbnails = this.UploadThumbnails();
            bool ret3DD = this.Upload3DD();
            return retPlan & retThumbnail & retThumbnails & ret3DD & retContents;
        }

        /// <summary>
        /// Posts one file as multipart field Filedata with article_id, plan_id and kind to
        /// /rest/datasys/as/cooperationupload; true only when the JSON reply has header.status
        /// SUCCESS. Callers pass kind 1 for the plan zip, 4 for the single thumbnail, 7 for the
        /// thumbnail zip and SelectDownload3DDForm.KIND_3DD for 3D data. Exceptions from the call
        /// or from parsing the reply go to the caller.
        /// </summary>
        private bool Uploadfile(string file_path, int kind)
        {
            Common.GetLogger().Trace("データアップロード");
            RestClientProxy client = new RestClientProxy(api_domain + "/rest/datasys/as/cooperationupload");
            client.Timeout = -1;
            Common.GetLogger().Trace(string.Format("API:{0}", client.BaseUrl.ToString()));
            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "multipart/form-data");
            request.AddHeader("Authorization", "Bearer " + this.bearerToken);
            request.AddParameter("article_id", this.article_id, ParameterType.GetOrPost);
            request.AddParameter("plan_id", this.plan_id, ParameterType.GetOrPost);
            request.AddParameter("kind", kind, ParameterType.GetOrPost);
            request.AddFile("Filedata", file_path, DataManagement.MimeExtensionHelper.GetMimeType(file_path));
            if (JObject.Parse(client.Execute(request).Content)["header"]["status"].ToString() == "SUCCESS")
            {
                Common.GetLogger().Trace("データアップロード成功");
                return true;
            }
            Common.GetLogger().Warn("データアップロード失敗");
            return false;
        }

        /// <summary>
        /// Sets zip_path to temp\zip_name, deletes any old zip there and compresses data_folder
        /// into it; returns true whatever Compress does.
        /// </summary>
        private bool CompressDataFile(ref string zip_path, string data_folder, string zip_name, bool includeBaseDirectory = true)
        {
            zip_path = Path.Combine(Common.GetAsCloudTempPath(), zip_name);
            if (File.Exists(zip_path))
            {
                File.Delete(zip_path);
            }
            Common.Compress(zip_path, data_folder, includeBaseDirectory);
            return true;
        }

        /// <summary>
        /// Fails unless the upload cad zip exists; then zips the AsData folder with
        /// includeBaseDirectory set and uploads it as kind 1.
        /// </summary>
        private bool UploadPlan()
        {
            Common.GetLogger().Trace("プランデータアップロード");
            if (!File.Exists(Common.GetUploadCadZipPath()))
            {
                return false;
            }
            string filePath = "";
            if (!this.CompressDataFile(ref filePath, Common.GetAsDataFolderPath(), "AsData.zip", true))
            {
                return false;
            }
            return this.Uploadfile(filePath, 1);
        }

        private bool UploadThumbnail()
        {
            Common.GetLogger().Trace("サムネイルアップロード");
            // A missing thumbnail counts as success; otherwise the result is that of the kind-4
            // upload.
            return !File.Exists(Common.GetWebbkThmbFilePath()) || this.Uploadfile(Common.GetWebbkThmbFilePath(), 4);
        }

        private bool UploadThumbnails()
        {
            Common.GetLogger().Trace("サムネイル（複数）アップロード");
            // No THUMB folder counts as success.
            if (!Directory.Exists(Common.GetTHUMBFolderPath()))
            {
                return true;
            }
            string filePath = "";
            if (!this.CompressDataFile(ref filePath, Common.GetTHUMBFolderPath(), "THUMB.zip", true))
            {
                return false;
            }
            return this.Uploadfile(filePath, 7);
        }

        /// <summary>
        /// Copies the 3D data into a _BK folder under numbered names with a filelist.txt mapping,
        /// zips and uploads that folder, and hands it to Common.CleanDirectory in finally. A
        /// missing source folder or one with no top-level files counts as success.
        /// </summary>
        private bool Upload3DD()
        {
            string folderName = "";
            bool ret;
            try
            {
                Common.GetLogger().Trace("3次元データアップロード");
                if (!Directory.Exists(Common.Get3DDataFolderPath(false)))
                {
                    ret = true;
                }
                else if (!this.MakeFileListText(ref folderName, Common.Get3DDataFolderPath(false)))
                {
                    ret = true;
                }
                else
                {
                    string filePath = "";
                    if (!this.CompressDataFile(ref filePath, folderName, "3DD.zip", true))
                    {
                        ret = false;
                    }
                    else
                    {
                        ret = this.Uploadfile(filePath, SelectDownload3DDForm.KIND_3DD);
                    }
                }
            }
            finally
            {
                Common.CleanDirectory(folderName, true);
            }
            return ret;
        }

        //ファイル一覧ファイルを作成する。
        private bool MakeFileListText(ref string destDirName, string sourceDirName)
        {
            // Only top-level files are taken; with none, it returns false and creates nothing.
            var filePaths = Directory.GetFiles(sourceDirName, "*", SearchOption.TopDirectoryOnly);
            if (filePaths.Length == 0)
            {
                return false;
            }
            destDirName = sourceDirName + "_BK\\";
            Directory.CreateDirectory(destDirName);
            var filelist = Path.Combine(destDirName, "filelist.txt");
            using (StreamWriter sw = new System.IO.StreamWriter(filelist, false, new System.Text.UTF8Encoding(false)))
            {
                for (var i = 0; i < filePaths.Length; i++)
                {
                    var originalName = Path.GetFileNameWithoutExtension(filePaths[i]);
                    // Files become file00, file01 and so on by index, keeping their extension, and
                    // each list line pairs the old and new names without extension, e.g. "Kitchen
                    // View","file00" for Kitchen View.jpg.
                    var newName = string.Format("file{0:00}",i);
                    sw.WriteLine("\"{0}\",\"{1}\"",originalName,newName);
                    File.Copy(filePaths[i], Path.Combine(destDirName,newName + Path.GetExtension(filePaths[i])));
                }
            }
            return true;
        }

        private bool UploadContents()
        {
            List<string> list = new List<string>();
            if (!this.GetUploadFilePathList(ref list))
            {
                return true;
            }
            Common.GetLogger().Trace("コンテンツアップロード");
            var management = new DataManagement();
            management.SetBearerToken(bearerToken);
            List<string> uploadedFileNames = new List<string>();
            management.GetDeliverableList(ref uploadedFileNames, article_id);
            try
            {
                var backupDir = Path.Combine(Common.GetWorkFolderPath(), "BKCL");
                if (!Directory.Exists(backupDir))
                {
                    Directory.CreateDirectory(backupDir);
                }

                // Opened in append mode, so hashes from earlier runs stay in uploaded.txt.
                using (var sw = new StreamWriter(Path.Combine(backupDir, "uploaded.txt"), true, new System.Text.UTF8Encoding(false)))
                {
                    list.ForEach(delegate (string _path)
                    {
                        string uploadFileName = this.GetUploadFilePath(_path, uploadedFileNames);
                        management.UploadDeliverableFile(uploadFileName, this.article_id, this.plan_id, "1", this.api_domain, "-1");
                        // Writes an empty line when ComputeMD5 returns null.
                        sw.WriteLine(Common.ComputeMD5(_path) ?? "");
                        // Recording the chosen name stops two listed files with the same base name
                        // from taking the same name in this run.
                        uploadedFileNames.Add(Path.GetFileName(uploadFileName));
                    });
                }
                Common.Compress(Common.GetUploadCadZipPath(), backupDir, true);
                return true;
            }
            catch (Exception ex)
            {
                Common.GetLogger().Trace(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Strips a trailing _number, lower-cases the extension, then tries _01, _02 and so on
        /// until the name isn't in uploadedFileNames (case-sensitive match). Example: photo_03.JPG
        /// with photo.jpg and photo_01.jpg taken gives base photo, then photo.jpg (taken),
        /// photo_01.jpg (taken), photo_02.jpg (free). The source is copied under that name into the
        /// temp folder, overwriting, and the copy's path is returned.
        /// </summary>
        private string GetUploadFilePath(string orgPath, List<string> uploadedFileNames)
        {
            string fileNameWithoutExtension = this.GetBaseFileName(Path.GetFileNameWithoutExtension(orgPath));
            string extension = Path.GetExtension(orgPath).ToLower();
            string fileName = fileNameWithoutExtension + extension;
            int serial = 1;
            while (true)
            {
                if (!uploadedFileNames.Contains(fileName))
                {
                    break;
                }
                fileName = string.Format("{0}_{1:00}{2}", fileNameWithoutExtension, serial++, extension);
            }
            string destFileName = Path.Combine(Common.GetAsCloudTempPath(), fileName);
            File.Copy(orgPath, destFileName, true);
            return destFileName;
        }

        /// <summary>
        /// Removes a final _integer suffix: plan_12 becomes plan, a_b_3 becomes a_b, while plan_a
        /// and plan_ stay. int.TryParse accepts a sign, so plan_-1 becomes plan, but a suffix too
        /// large for int is kept.
        /// </summary>
        private string GetBaseFileName(string fileName)
        {
            int index = fileName.LastIndexOf("_");
            if (index == -1)
            {
                return fileName;
            }
            string suffix = fileName.Substring(index + 1);
            if (suffix.Length == 0)
            {
                return fileName;
            }
            int value;
            if (!int.TryParse(suffix, out value))
            {
                return fileName;
            }
            return fileName.Substring(0, fileName.Length - (suffix.Length + 1));
        }

        /// <summary>
        /// Each CRLF-separated line of upload.txt in the work webbk folder is one path. Empty lines
        /// are dropped, and a file that uses only LF line ends yields a single entry. Returns false
        /// when the file is missing or has no entries.
        /// </summary>
        private bool GetUploadFilePathList(ref List<string> files)
        {
            string path = Path.Combine(Common.GetWorkWebbkFolderPath(), "upload.txt");
            if (!File.Exists(path))
            {
                return false;
            }
            string[] separator = new string[]
            {
                "\r\n"
            };
            StreamReader sr = new System.IO.StreamReader(path, new System.Text.UTF8Encoding(false));
            files = new List<string>(sr.ReadToEnd().Split(separator, StringSplitOptions.RemoveEmptyEntries));
            sr.Close();
            return 0 < files.Count;
        }

        private void NotifyStatus(bool success)
        {
            Console.Write(success ? "success" : "faild");
        }

        /// <summary>
        /// Any Result value other than the three listed prints nothing.
        /// </summary>
        private static void NotifyStatus(Result result)
        {
            switch (result)
            {
                case Result.Success:
                    Console.Write("success");
                    return;
                case Result.Failed:
                    Console.Write("faild");
                    return;
                case Result.Cancel:
                    Console.Write("cancel");
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Posts article_id, plan_id and notice_type 1 as JSON to /rest/datasys/as/noticedownload;
        /// true only when header.status is SUCCESS. It reads the current fields, so in the export
        /// loops it must follow GetRegisterParameter for the same target.
        /// </summary>
        private bool NoticeDownload()
        {
            Common.GetLogger().Trace("ダウンロード通知");
            RestClientProxy client = new RestClientProxy(api_domain + "/rest/datasys/as/noticedownload");
            client.Timeout = -1;
            RestRequest restRequest = new RestRequest(Method.POST);
            restRequest.RequestFormat = DataFormat.Json;
            restRequest.AddJsonBody(new
            {
                article_id=this.article_id,
                plan_id=this.plan_id,
                notice_type=1
            });
            restRequest.AddHeader("Authorization", "Bearer " + this.bearerToken);
            if (JObject.Parse(client.Execute(restRequest).Content)["header"]["status"].ToString() == "SUCCESS")
            {
                Common.GetLogger().Trace("ダウンロード通知成功");
                return true;
            }
            Common.GetLogger().Warn("ダウンロード通知失敗");
            return false;
        }

        /// <summary>
        /// Reads the last-used bukken and plan serials from C10_UniqueKey.ini, increments each,
        /// wraps any value above 99999 to 0 (99999 becomes 0), and writes both back, so every call
        /// uses up one number of each. Returns true whatever the INI calls do.
        /// </summary>
        private bool GetCGBUniqueKey(ref int bukkenUniqueKey, ref int planUniqueKey)
        {
            var iniPath = Common.GetCGBKSysPath(false) + "\\" + "C10_UniqueKey.ini";
            IniFile iniFile = new IniFile(iniPath);
            iniFile.GetIniInt("物件管理ユニークキー", "物件ID最終連番", out bukkenUniqueKey);
            iniFile.GetIniInt("物件管理ユニークキー", "プランID最終連番", out planUniqueKey);
            bukkenUniqueKey++;
            planUniqueKey++;
            if (bukkenUniqueKey > 99999)
            {
                bukkenUniqueKey = 0;
            }
            if (planUniqueKey > 99999)
            {
                planUniqueKey = 0;
            }
            iniFile.SetIniString("物件管理ユニークキー", "物件ID最終連番", bukkenUniqueKey.ToString());
            iniFile.SetIniString("物件管理ユニークキー", "プランID最終連番", planUniqueKey.ToString());
            return true;
        }

        private string GetIPAddress()
        {
            string hexAddress = "";
            IPAddress[] hostAddresses = Dns.GetHostAddresses(Dns.GetHostName());
            foreach (IPAddress address in hostAddresses)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    string[] octets = address.ToString().Split(new char[] { '.' });
                    for (int j = 0; j < octets.Length; j++)
                    {
                        string octet = octets[j];
                        hexAddress += int.Parse(octet).ToString("x").PadLeft(2, '0');
                    }
                    if (hexAddress != "")
                    {
                        hexAddress = hexAddress.ToUpper();
                        break;
                    }
                }
            }
            return hexAddress;
        }

        /// <summary>
        /// Forces str to length: shorter strings are padded with 0 on the left, or on the right
        /// when isPriorityRight is set; longer strings keep their last length characters whatever
        /// the flag; a negative length returns str. Examples: (42, 5) gives 00042, (123456, 5)
        /// gives 23456.
        /// </summary>
        private string CorrectStringLength(string str, int length, bool isPriorityRight = false)
        {
            if (length < 0)
            {
                return str;
            }
            if (str.Length == length)
            {
                return str;
            }
            if (str.Length < length)
            {
                if (isPriorityRight)
                {
                    return str.PadRight(length, '0');
                }
                return str.PadLeft(length, '0');
            }
            else
            {
                if (str.Length > length)
                {
                    return str.Substring(str.Length - length);
                }
                return str;
            }
        }

        /// <summary>
        /// Builds 22-character IDs: K or P, the date as yyyyMMdd, the 8 hex digits of the IPv4
        /// address, then a 5-digit serial. Serial 42 with address C0A8010A gives K, the date,
        /// C0A8010A and 00042. An empty address is padded to 00000000, so the length still comes
        /// out at 22. Returns true in every case.
        /// </summary>
        private bool MakeInsertParameter(out string bukken_mdbid, out string plan_mdbid, out string lock_user_ip)
        {
            lock_user_ip = this.GetIPAddress();
            int bukkenUniqueKey = 0;
            int planUniqueKey = 0;
            this.GetCGBUniqueKey(ref bukkenUniqueKey, ref planUniqueKey);
            string date = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            date = this.CorrectStringLength(date, 8, false);
            lock_user_ip = this.CorrectStringLength(lock_user_ip, 8, false);
            bukken_mdbid = "K" + date + lock_user_ip + this.CorrectStringLength(bukkenUniqueKey.ToString(), 5, false);
            plan_mdbid = "P" + date + lock_user_ip + this.CorrectStringLength(planUniqueKey.ToString(), 5, false);
            // Only for unexpected lengths: right-padding with 0 or keeping the last 22 characters,
            // which would drop the leading K or P.
            if (bukken_mdbid.Length != 22)
            {
                Common.GetLogger().Warn("bukken_mdbid桁数不正");
                bukken_mdbid = this.CorrectStringLength(bukken_mdbid, 22, true);
            }
            if (plan_mdbid.Length != 22)
            {
                Common.GetLogger().Warn("plan_mdbid桁数不正");
                plan_mdbid = this.CorrectStringLength(plan_mdbid, 22, true);
            }
            return true;
        }

        //物件MDB、プランMDBへの登録
        private bool InsertMdb(string bukken_mdbid, string plan_mdbid, string lock_user_ip, bool bukken_mdbid_create)
        {
            // The MDB is opened with the Jet 4.0 OLE DB provider; if the file is missing, nothing
            // is inserted and false is returned.
            var mdbPath = Common.GetBukkenMdbPath(Common.GetCGBKDataPath(false));
            Common.GetLogger().Trace("D00_BUKKEN.mdbの有無チェック");
            if (!File.Exists(mdbPath))
            {
                Common.GetLogger().Warn("D00_BUKKEN.mdbは存在しない");
                return false;
            }
            Common.GetLogger().Trace("D00_BUKKEN.mdbは存在した");
            string recDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
            string provider = "Microsoft.Jet.OLEDB.4.0;";
            using (OleDbConnection oleDbConnection = new OleDbConnection("Provider = " + provider + ";" + "Data Source = " + mdbPath + ";"))
            {
                oleDbConnection.Open();
                OleDbCommand oleDbCommand = new OleDbCommand();
                oleDbCommand.Connection = oleDbConnection;
                // With bukken_mdbid_create, a BUKKEN_LIST row for the customer is added first; the
                // PLAN_LIST row is always added and points at bukken_mdbid. OLE DB binds ?
                // placeholders by position, so the AddWithValue calls must keep the order of the
                // ?s, and their names don't matter.
                if (bukken_mdbid_create)
                {
                    oleDbCommand.CommandText = "INSERT INTO BUKKEN_LIST ( [BUKKEN_ID],[REC_ADD_DATE],[REC_EDIT_DATE], [LOCK_USER_IP], [KOKYAKU_MEI], [PARTICULAR_NODE]) VALUES ('"
                        + bukken_mdbid + "','" + recDate + "','" + recDate + "','" + lock_user_ip + "', ?, ?)";
                    oleDbCommand.Parameters.AddWithValue("@KOKYAKU_MEI", this.customer_name);
                    oleDbCommand.Parameters.AddWithValue("@PARTICULAR_NODE", this.comment);
                    oleDbCommand.ExecuteNonQuery();
                    oleDbCommand.Parameters.Clear();
                }
                // BUILDING_IMAGE is a fixed 9, and ENTRANCE_DIRECTION is formatted in as the
                // integer entrance_direction.
                oleDbCommand.CommandText = "INSERT INTO PLAN_LIST ( [BUKKEN_ID],[REC_ADD_DATE],[REC_EDIT_DATE], [LOCK_USER_IP], [PLAN_ID], [PLAN_NAME], [GROUND_FLOOR], [UNDERGROUND_FLOOR], [ENTRANCE_DIRECTION], [BUILDING_IMAGE], [MEMO1], [MEMO2])" + string.Format(
                    " VALUES ('{0}','{1}','{2}','{3}','{4}', ?, ?, ?, {5}, 9, ?, ?)", bukken_mdbid, recDate, recDate, lock_user_ip, plan_mdbid, this.entrance_direction);
                oleDbCommand.Parameters.AddWithValue("@PLAN_NAME", this.plan_name);
                oleDbCommand.Parameters.AddWithValue("@GROUND_FLOOR", this.ground_floor);
                oleDbCommand.Parameters.AddWithValue("@UNDERGROUND_FLOOR", this.basement_floor);
                oleDbCommand.Parameters.AddWithValue("@MEMO1", memo1);
                oleDbCommand.Parameters.AddWithValue("@MEMO2", memo2);
                oleDbCommand.ExecuteNonQuery();
            }
            return true;
        }

        private bool MakeInfoJson(string plan_mdbid)
        {
            return this.MakeInfoJsonTo(Common.GetCGBKDataPath(true) + plan_mdbid + ".cg\\");
        }

        /// <summary>
        /// Writes article_id and plan_id from the current fields as Common.MD_LINKED_FILE_NAME in
        /// the folder, deleting the old file first when Common.CheckExportPlan returns true;
        /// File.WriteAllText replaces an existing file either way.
        /// </summary>
        private bool MakeInfoJsonTo(string makeJsonPath)
        {
            var linkedFilePath = Path.Combine(makeJsonPath, Common.MD_LINKED_FILE_NAME);
            if (Common.CheckExportPlan(makeJsonPath))
            {
                File.Delete(linkedFilePath);
            }
            JObject linked = new JObject {
                ["article_id"] = this.article_id,
                ["plan_id"] = this.plan_id
            };
            File.WriteAllText(linkedFilePath, linked.ToString());
            return true;
        }
    }
}
