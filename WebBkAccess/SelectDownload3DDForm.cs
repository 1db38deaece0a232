/*
 * Lists 3D data files from the web service, joined to their plans, in a checkable, sortable list,
 * and downloads the checked ones. Load logs in through Common.Login, fetches the plan and file
 * lists, and builds one row per file with its DmFileInfo in Tag. OK walks the checked rows and
 * calls Download3DData for each one. That method downloads a zip to the temp folder, extracts it,
 * restores the original file names from filelist.txt into the plan's download folder, and appends
 * each copied path to data_files. The form's own DataManagement object carries the login across
 * these calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace WebBkAccess
{
    /// <summary>
    /// 他物件配置：Web上の他の物件のプランの3次元データ（プラン連携で kind 107 として送られたもの）を選び、
    /// ダウンロードフォルダへ取得する。取得したファイルのパスは data_files に入る。
    /// </summary>
    public class SelectDownload3DDForm : Form
    {
        /// <summary>
        /// 3次元データのアップロード種別
        /// </summary>
        internal const int KIND_3DD = 107;

        /// <summary>
        /// 取得したファイルのパス（連携データとして書き出す）
        /// </summary>
        public List<string> data_files { get; } = new List<string>();

        /// <summary>
        /// This object is separate from any other instance, and Common.Login in Load logs it in, so
        /// Download3DData depends on Load having run first.
        /// </summary>
        private DataManagement dataManagement = new DataManagement();

        private ListViewItemComparer comparer = new ListViewItemComparer();

        public SelectDownload3DDForm()
        {
            InitializeComponent();
            // There is one mode per column, in column order, matching the five columns added in
            // InitializeComponent; size is compared as a number and the update time as a date.
            comparer.ColumnModes = new ListViewItemComparer.ComparerMode[]
            {
                ListViewItemComparer.ComparerMode.String,
                ListViewItemComparer.ComparerMode.String,
                ListViewItemComparer.ComparerMode.Numeric,
                ListViewItemComparer.ComparerMode.DateTime,
                ListViewItemComparer.ComparerMode.String,
            };
            listView_3dd.ListViewItemSorter = comparer;
        }

        private void SelectDownload3DDForm_Load(object sender, EventArgs e)
        {
            Icon = Properties.Resources.CGBK;
            Common.SetCenterForm(this);

            // このモードは認証画面を表示せずログイン済みとして扱う（トークンは起動引数から）
            Common.Login(ref dataManagement, ProgramMode.Download3DD);

            List<DmPlanInfo> plans = new List<DmPlanInfo>();
            List<DmFileInfo> files = new List<DmFileInfo>();
            // If either list fails, the message is shown and the list stays empty, so nothing can
            // be checked and OK stays disabled.
            if (!dataManagement.GetPlanList(ref plans) || !dataManagement.GetFileList(ref files, KIND_3DD))
            {
                MessageBox.Show("3次元データの一覧を取得できませんでした。", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            listView_3dd.BeginUpdate();
            foreach (DmFileInfo file in files)
            {
                // Files whose plan_id matches no plan in the list are not shown.
                DmPlanInfo plan = plans.Find(p => p.plan_id == file.plan_id);
                if (plan == null)
                {
                    continue;
                }
                // The size is rounded up to whole KB: 0 bytes gives 0, 1 byte or 1024 bytes give
                // 1, and 1025 bytes give 2.
                ListViewItem item = new ListViewItem(new string[]
                {
                    plan.article_name,
                    plan.plan_name,
                    Math.Ceiling(file.file_size / 1024.0).ToString(),
                    file.updated_at,
                    file.updated_employee,
                });
                // button_ok_Click reads this DmFileInfo back from Tag.
                item.Tag = file;
                listView_3dd.Items.Add(item);
            }
            listView_3dd.EndUpdate();
        }

        private void listView_3dd_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Setting Column before Sort makes the comparer use that column's mode.
            comparer.Column = e.Column;
            listView_3dd.Sort();
        }

        private void listView_3dd_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // OK is enabled only while at least one row is checked.
            button_ok.Enabled = 0 < listView_3dd.CheckedItems.Count;
        }

        private void button_ok_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            // Processing stops at the first failure and the dialog stays open; files copied for
            // earlier rows remain in data_files.
            foreach (ListViewItem item in listView_3dd.CheckedItems)
            {
                if (!Download3DData(item.Tag as DmFileInfo))
                {
                    Cursor = Cursors.Default;
                    MessageBox.Show("3次元データを取得できませんでした。", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            Cursor = Cursors.Default;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// 3次元データを取得し、ダウンロードフォルダのプランIDのフォルダへ元のファイル名で展開する
        /// </summary>
        internal bool Download3DData(DmFileInfo file)
        {
            // The zip file and the extraction folder are both named after file_id inside the temp
            // path.
            string zip_path = Path.Combine(Common.GetAsCloudTempPath(), file.file_id + ".zip");
            string work_path = Path.Combine(Common.GetAsCloudTempPath(), file.file_id);
            if (!dataManagement.DownloadFile(zip_path, file.file_id))
            {
                return false;
            }
            Directory.CreateDirectory(work_path);
            if (!Common.Decompress(work_path, zip_path))
            {
                return false;
            }

            // filelist.txt の "元の名前","fileNN" の対応で名前を戻す
            string filelist = Directory.GetFiles(work_path, "filelist.txt", SearchOption.AllDirectories).FirstOrDefault();
            if (filelist == null)
            {
                Common.GetLogger().Warn("{0} に filelist.txt がありません", file.file_id);
                return false;
            }
            string dest_path = Path.Combine(Common.GetDownloadPath(true), file.plan_id);
            Directory.CreateDirectory(dest_path);
            foreach (string line in File.ReadAllLines(filelist, new UTF8Encoding(false)))
            {
                // A line such as `"Plan A","file01"` splits on the "," between the quotes into
                // `"Plan A` and `file01"`; lines that do not give exactly two parts are skipped.
                string[] names = line.Split(new string[] { "\",\"" }, StringSplitOptions.None);
                if (names.Length != 2)
                {
                    continue;
                }
                string original = names[0].TrimStart('"');
                string stored = names[1].TrimEnd('"');
                // Every extension of the stored name matches, and each copy keeps its own
                // extension, so file01.abc becomes Plan A.abc in the plan folder.
                foreach (string source in Directory.GetFiles(Path.GetDirectoryName(filelist), stored + ".*"))
                {
                    string dest = Path.Combine(dest_path, original + Path.GetExtension(source));
                    // Overwrite is on, so a file with the same name already in the plan folder is
                    // replaced.
                    File.Copy(source, dest, true);
                    data_files.Add(dest);
                }
            }
            // This cleanup runs only after every line is processed; the earlier false returns
            // leave the extraction folder in place.
            Common.CleanDirectory(work_path, true);
            return true;
        }

        private void InitializeComponent()
        {
            this.listView_3dd = new System.Windows.Forms.ListView();
            this.columnHeader_article = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_plan = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_size = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_updated = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_employee = new System.Windows.Forms.ColumnHeader();
            this.button_ok = new System.Windows.Forms.Button();
            this.button_cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listView_3dd
            // 
            this.listView_3dd.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listView_3dd.CheckBoxes = true;
            this.listView_3dd.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader_article,
            this.columnHeader_plan,
            this.columnHeader_size,
            this.columnHeader_updated,
            this.columnHeader_employee});
            this.listView_3dd.FullRowSelect = true;
            this.listView_3dd.Location = new System.Drawing.Point(12, 12);
            this.listView_3dd.Name = "listView_3dd";
            this.listView_3dd.Size = new System.Drawing.Size(600, 330);
            this.listView_3dd.TabIndex = 0;
            this.listView_3dd.View = System.Windows.Forms.View.Details;
            this.listView_3dd.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView_3dd_ColumnClick);
            this.listView_3dd.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listView_3dd_ItemChecked);
            // 
            // columnHeader_article
            // 
            this.columnHeader_article.Text = "施主名";
            this.columnHeader_article.Width = 150;
            // 
            // columnHeader_plan
            // 
            this.columnHeader_plan.Text = "プラン名";
            this.columnHeader_plan.Width = 150;
            // 
            // columnHeader_size
            // 
            this.columnHeader_size.Text = "サイズ(KB)";
            this.columnHeader_size.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeader_size.Width = 80;
            // 
            // columnHeader_updated
            // 
            this.columnHeader_updated.Text = "更新日時";
            this.columnHeader_updated.Width = 120;
            // 
            // columnHeader_employee
            // 
            this.columnHeader_employee.Text = "更新者";
            this.columnHeader_employee.Width = 90;
            // 
            // button_ok
            // 
            this.button_ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_ok.Enabled = false;
            this.button_ok.Location = new System.Drawing.Point(456, 350);
            this.button_ok.Name = "button_ok";
            this.button_ok.Size = new System.Drawing.Size(75, 26);
            this.button_ok.TabIndex = 1;
            this.button_ok.Text = "配置";
            this.button_ok.UseVisualStyleBackColor = true;
            this.button_ok.Click += new System.EventHandler(this.button_ok_Click);
            // 
            // button_cancel
            // 
            this.button_cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_cancel.Location = new System.Drawing.Point(537, 350);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(75, 26);
            this.button_cancel.TabIndex = 2;
            this.button_cancel.Text = "キャンセル";
            this.button_cancel.UseVisualStyleBackColor = true;
            // 
            // SelectDownload3DDForm
            // 
            this.CancelButton = this.button_cancel;
            this.ClientSize = new System.Drawing.Size(624, 388);
            this.Controls.Add(this.listView_3dd);
            this.Controls.Add(this.button_ok);
            this.Controls.Add(this.button_cancel);
            this.Font = new System.Drawing.Font("Meiryo UI", 9F);
            this.Name = "SelectDownload3DDForm";
            this.Text = "他物件配置 - 3次元データの選択";
            this.Load += new System.EventHandler(this.SelectDownload3DDForm_Load);
            this.ResumeLayout(false);
        }

        private ListView listView_3dd;
        private ColumnHeader columnHeader_article;
        private ColumnHeader columnHeader_plan;
        private ColumnHeader columnHeader_size;
        private ColumnHeader columnHeader_updated;
        private ColumnHeader columnHeader_employee;
        private Button button_ok;
        private Button button_cancel;
    }
}
