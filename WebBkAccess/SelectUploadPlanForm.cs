/*
 * Lets the user choose plans from a checkable tree, filter them, measure their compressed size and
 * upload them, while bars show how the account's storage is used. The BsMode branch scans plan
 * folders under data_path into planInfos. The BkMode branch reads properties and their plans from
 * a database into infos and can filter them by staff role. Load locks the controls, fills the
 * lists on a worker thread, then builds the tree and unlocks the controls on the UI thread. Tree
 * checks are copied into each PlanInfo's is_upload on node clicks and before each run.
 * Compress.Run and Upload.Run then report progress back to DoCompress and DoUpload, which update
 * nodes, sizes and buttons, while the state field keeps button updates out of an upload in
 * progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace WebBkAccess
{
    /// <summary>
    /// 物件・プラン選択フォームクラス
    /// </summary>
    public class SelectUploadPlanForm : Form
    {
        /// <summary>
        /// 使用量データ
        /// </summary>
        private Usagedata usagedata = new Usagedata();

        /// <summary>
        /// 取得対象物件・プラン
        /// </summary>
        internal List<BukkenInfo> infos = new List<BukkenInfo>( );

        /// <summary>
        /// 取得対象のプラン
        /// </summary>
        internal List<PlanInfo> planInfos = new List<PlanInfo>( );

        /// <summary>
        /// データパス
        /// </summary>
        private string data_path
        {
            // Root folder given by the caller. BsMode scans it for plan folders and strips it from
            // plan paths to build folder nodes, and BkMode derives the database path from it.
            get;
            set;
        }

        /// <summary>
        /// アップロード先の施主リスト
        /// </summary>
        private List<ArticleInfo> articleInfos = new List<ArticleInfo>( );

        /// <summary>
        /// DataManagementクラスのインスタンス
        /// </summary>
        private DataManagement dataManagement;

        /// <summary>
        /// 選択した物件ID
        /// </summary>
        private string check_bukken_id = "";

        /// <summary>
        /// 絞り込み開始日時
        /// </summary>
        private DateTime? startDateTime;

        /// <summary>
        /// 選択したプランID
        /// </summary>
        private string[] check_plan_ids;

        /// <summary>
        /// 選択したプランパス
        /// </summary>
        private string[] planPaths;

        /// <summary>
        /// ログインしていない場合は、ログインが必要／ログインしていない場合は計算のみ
        /// </summary>
        private bool no_upload;

        /// <summary>
        /// 状態区分  0：何も処理していない  1:計算中  2:アップロード中
        /// </summary>
        private State state;

        /// <summary>
        /// アップロードの前に計算するか
        /// </summary>
        private bool skip_calc_capacity;

        /// <summary>
        /// エクスポートされたプランを選択した施主（または新しい施主）へアップロードするかどうか
        /// </summary>
        private bool isUploadToDefault;

        /// <summary>
        /// 物件選択モードかどうか
        /// </summary>
        private bool isBsMode = Common.IsBukkenSentakuMode();

        /// <summary>
        /// 全スタッフ
        /// </summary>
        private List<StaffInfo> all_staffs = new List<StaffInfo>();

        /// <summary>
        /// 担当者で絞り込んだスタッフ
        /// </summary>
        private List<StaffInfo> target_staffs = new List<StaffInfo>();

        /// <summary>
        /// エラーコード
        /// </summary>
        public enum ErrorCode
        {
            /// <summary>
            /// Each value is the first three-digit part of the code shown in an error dialog, and
            /// names the handler whose catch block caught the exception.
            /// </summary>
            OnUploadAsync = 100,
            DoUpload = 101,
            OnCompressAsync = 102,
            DoCompress = 103,
        }

        /// <summary>
        /// 状態区分
        /// </summary>
        private enum State
        {
            /// <summary>
            /// OnCompressAsync sets CalcCapacity and OnUploadAsync sets Upload. While the state is
            /// Upload, UpdateCalcAndUploadButton leaves the buttons alone and DoCompress skips its
            /// end-of-run handling. UpdateCapacityMessage changes the notice text only in None.
            /// </summary>
            None = 0,
            CalcCapacity = 1,
            Upload = 2,
        }

        /// <summary>
        /// スタッフ情報
        /// </summary>
        private class StaffInfo
        {
            /// <summary>
            /// A new StaffInfo starts with empty strings and no roles. GetStaffList sets a role
            /// flag only when the matching column reads "1".
            /// </summary>
            public StaffInfo()
            {
                code = name = "";
                eigyo_staff = sekkei_staff = sekisan_staff = kouji_staff = false;
            }

            /// <summary>
            /// Staff code. It is the staff ComboBox's ValueMember and is compared with a property's
            /// staff code fields when filtering.
            /// </summary>
            public string code
            {
                get;
                set;
            }

            /// <summary>
            /// Display text of the staff drop-down (its DisplayMember).
            /// </summary>
            public string name
            {
                get;
                set;
            }

            /// <summary>
            /// The four role flags decide who is offered in the staff drop-down when the matching
            /// role box is ticked. A staff member with several roles still appears once.
            /// </summary>
            public bool eigyo_staff
            {
                get;
                set;
            }

            public bool sekkei_staff
            {
                get;
                set;
            }

            public bool sekisan_staff
            {
                get;
                set;
            }

            public bool kouji_staff
            {
                get;
                set;
            }
        }
        #region API

        /// <summary>
        /// With bRevert 0, GetSystemMenu returns the window's own system menu, so EnableMenuItem
        /// can grey or restore its close command.
        /// </summary>
        [DllImport("USER32.DLL")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, uint bRevert);
        [DllImport("USER32.DLL")]
        private static extern uint EnableMenuItem(IntPtr hMenu, uint nPosition, uint wFlags);
        /// <summary>
        /// SC_CLOSE is the close command id. Passing MF_GRAYED greys it, and passing MF_BYCOMMAND
        /// alone (value 0, no grey flag) enables it again.
        /// </summary>
        private const uint SC_CLOSE = 0xF060;
        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_GRAYED = 0x00000001;

        #endregion
        /// <summary>
        /// Constructor that takes a property id and plan ids. These become the preselection passed
        /// to Common.GetBukkenList. With noUpload true, upload stays disabled, usage figures show
        /// dashes and the skip box is hidden.
        /// </summary>
        internal SelectUploadPlanForm(string data_path, ref DataManagement _dataManagement, string bukkenId, string[] planIds, bool noUpload = false)
        {
            // The controls must exist before any of the assignments below touch them.
            InitializeComponent();
            this.data_path = data_path;
            if( isBsMode ) {
                // In property-selection mode, the data path is also registered with Common.
                Common.SetBsDataPath(data_path);
            }
            // This DataManagement supplies usage data and the owner list, and it is handed by ref
            // to Upload.Run.
            this.dataManagement = _dataManagement;
            all_staffs.Clear();
            target_staffs.Clear();
            this.check_bukken_id = bukkenId;
            this.check_plan_ids = planIds;
            this.no_upload = noUpload;
            if( no_upload )
            {
                this.label_warning.Text = "　　　※ログインが必要";
                this.label_warning.Visible = true;
                // Without login, no size can be calculated, so the option to skip the calculation
                // is pointless.
                this.checkBox_skip.Visible = false;//容量計算が行えないためチェックボックスを消す
            }
        }

        /// <summary>
        /// Constructor that takes plan folder paths. GetPlanInfoFromGaiyou marks a scanned plan for
        /// upload when its folder matches one of these. The staff filter is hidden in this form.
        /// </summary>
        internal SelectUploadPlanForm(string dataPath, ref DataManagement _dataManagement, string[] planPaths, bool noUpload = false)
        {
            InitializeComponent( );
            this.data_path = dataPath;
            if( isBsMode ) {
                Common.SetBsDataPath(data_path);
            }
            this.dataManagement = _dataManagement;
            // Only GetPlanInfoFromGaiyou reads these paths, to decide each plan's starting check.
            this.planPaths = planPaths;
            // The staff label, drop-down and role boxes are hidden, so staff filtering cannot be
            // used from this constructor.
            this.label_staff.Visible = false;
            this.staffComboBox.Visible = false;
            // Without the role boxes, the export checkbox moves into the freed slot.
            this.checkBox_export.Location = this.checkBox_sekisan.Location;
            this.checkBox_eigyo.Visible = this.checkBox_sekkei.Visible = this.checkBox_sekisan.Visible = this.checkBox_kouji.Visible =
                                                                                                          false;
            this.no_upload = noUpload;
            if( no_upload )
            {
                this.label_warning.Text = "　　　※ログインが必要";
                this.label_warning.Visible = true;
                this.checkBox_skip.Visible = false;//容量計算が行えないためチェックボックスを消す
            }
        }

        /// <summary>
        /// The order matters here. The controls are locked first, the pickers are set up before the
        /// tree build reads them, and the asynchronous load starts last.
        /// </summary>
        private void SelectUploadPlanForm_Load(object sender, EventArgs e)
        {
            // The icon follows the mode, as do the title and the help topic.
            this.Icon = this.isBsMode ?Properties.Resources.CG2000 : Properties.Resources.CGBK;

            // true means processing has started. Every input and the close command stay locked
            // until AfterLoaded unlocks them.
            EnableControls(true);

            Common.SetCenterForm(this);

            // SetTreeItem reads endDateTimePicker and startDateTime, so both must be initialised
            // before AfterLoaded builds the tree.
            InitDateTimePicker();

            InitTitle();

            // InitForm is async void and returns at its first await, so Load finishes and the form
            // appears while the lists are still loading.
            InitForm();
        }

        /// <summary>
        /// Reads the plan lists and the staff master off the UI thread. Any failure in the first
        /// read closes the form, while a failure in the second only leaves the staff list empty.
        /// </summary>
        private async void InitForm()
        {
            // Both reads run on a thread-pool thread. Their progress and any Close reach the form
            // through Invoke calls.
            await Task.Run(() => {
                try {
                    GetBukkenList();
                } catch( Exception e ) {
                    // A list that cannot be read (a database that its provider cannot open) closes the
                    // form as a missing database does.
                    Common.GetLogger().Error("物件・プランリストの取得に失敗しました：" + e.Message);
                    MessageBox.Show(e.Message, Common.GetMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.Invoke(new Action(Close));
                }
                // A load that closed the form (no database, no properties) ends here.
                if( this.DialogResult != DialogResult.None ) {
                    return;
                }
                try {
                    // The staff list is read only after the plan list loaded and the form is still
                    // open. In BsMode GetStaffList returns at once.
                    GetStaffList();
                } catch( Exception e ) {
                    // Without the staff master the form goes on with no staff to choose.
                    Common.GetLogger().Error("スタッフリストの取得に失敗しました：" + e.Message);
                }
                // The lists are filled on a worker thread. Building the tree and the controls must
                // run on the UI thread, hence Invoke.
                this.Invoke(new Action(AfterLoaded));
            });
        }

        /// <summary>
        /// Runs on the UI thread once the lists are filled. It builds the tree first, because the
        /// size, count and button helpers look up property nodes in it.
        /// </summary>
        private void AfterLoaded()
        {
            // Controls were disabled on Load so nothing is used while loading; they are re-enabled
            // only once the data is in place.
            EnableControls(false);

            InitPlanList();

            // Fills the staff drop-down from all_staffs. No role box is ticked at this point, so
            // every staff member is offered.
            roleCheckBoxChanged();

            // Fetches usage once the lists are in. This draws the bars and, when the account is
            // over its limit, the red notice.
            UpdateUsageData();

            // Sets the capacity and upload buttons from the current selection, overriding the
            // blanket enabling done by EnableControls(false).
            UpdateCalcAndUploadButton();

            // Restores the skip setting saved when the form last closed.
            InitSkipCheck();

            // Loads the owner list when the user is logged in.
            InitUploadTarget();
        }


        /// <summary>
        /// The title is the token at index 2 of key "0" in section CmnInfo of the common ini file,
        /// followed by a suffix that depends on the mode.
        /// </summary>
        private void InitTitle()
        {
            IniFile ini = new IniFile(Common.GetCmnInfoIniPath());
            string system_name = "";
            ini.GetIniTargetTokenString("CmnInfo", "0", 2, ref system_name);

            this.Text = system_name + ( this.isBsMode ? " - 物件選択" : " - 物件管理");
        }

        /// <summary>
        /// Builds the tree with trace logging around it.
        /// </summary>
        private void InitPlanList()
        {
            Common.GetLogger().Trace("ツリーに項目の挿入開始");
            SetTreeItem( );
            Common.GetLogger().Trace("ツリーに項目の挿入終了");
        }

        /// <summary>
        /// dataManagement.Usagedata fills usagedata in place, and the bars and the notice are
        /// redrawn from it. It runs at load, at the start of each upload click and after each
        /// finished upload.
        /// </summary>
        private void UpdateUsageData()
        {
            dataManagement.Usagedata(ref usagedata);
            UpdateUsageLabel();
            UpdateCapacityMessage();
        }

        /// <summary>
        /// Redraws the usage caption and the five bar segments from usagedata and the current form
        /// width. It also runs on every resize.
        /// </summary>
        private void UpdateUsageLabel()
        {
            // Every segment is shown first. UpdateCapacityLabel and the over-limit branch below
            // then hide the ones that end up with nothing to show.
            this.planCapacityLabel.Visible = true;
            this.dataCapacityLabel.Visible = true;
            this.otherCapacityLabel.Visible = true;
            this.mastersCapacityLabel.Visible = true;
            this.freeCapacityLabel.Visible = true;
            this.capacityLabel.Visible = true;

            // Without login the figures are unknown, so dashes replace the used and limit numbers.
            this.capacityLabel.Text = this.no_upload ? "Madric Drive容量：-GB / -GB"
                                        : string.Format("Madric Drive容量：{0}GB / {1}GB", usagedata.used_size,
                                          usagedata.grade_limit);

            // The plan segment's current left edge anchors the whole bar. Every segment keeps its
            // own y and is placed from this x onward.
            int leftLocation = planCapacityLabel.Location.X;
            // This is the pixel width the whole bar may use: the form width minus a 31 px right
            // margin, measured from the left edge of the first bar. For example, a width of 614
            // with a left edge of 12 gives 572.
            int labelWidth = this.Width - 31 - leftLocation + 1;// フォームの幅から容量表示の左端までの幅
            int labelTop = planCapacityLabel.Location.Y;
            // These four sizes share the unit of grade_limit, so they can be scaled against it
            // directly.
            double planUsageSize = usagedata.used_size_enabled ? usagedata.used_plan_size : usagedata.used_size;
            double dataUsageSize = usagedata.used_size_enabled ? usagedata.used_deliver_size : 0;
            double pagesUsageSize = usagedata.used_size_enabled ? usagedata.used_customer_size : 0;
            double mastersUsageSize = usagedata.used_size_enabled ? usagedata.used_masters_size : 0;
            // An over-limit account shows the bar scaled to the used size, with no free segment,
            // so the bars never run past the form.
            var isOverLimit = usagedata.grade_limit < usagedata.used_size;
            // Free space is the limit minus every category, but only when the limit is not
            // exceeded. For example, limit 10, plans 3, contents 2, pages 1 and masters 0.5 give a
            // free size of 3.5. When the breakdown is disabled, the whole used size is counted as
            // plans and the other categories are zero.
            double freeSize = isOverLimit ? 0 : usagedata.grade_limit - planUsageSize - dataUsageSize - pagesUsageSize - mastersUsageSize;
            // The bar's scale is the limit, or the used size when over the limit. For example, 12
            // used against a limit of 10 scales by 12, so the segments fill the bar and no free
            // segment is drawn.
            double maxSize = isOverLimit ? usagedata.used_size : usagedata.grade_limit;
            // The bars are laid side by side. Each call returns the x position where the next
            // segment must start, so the order here is the order on screen, with the free segment
            // last.
            var labelLocationX = UpdateCapacityLabel(ref planCapacityLabel, planUsageSize, maxSize, labelWidth, leftLocation,
                                          "プラン");
            labelLocationX = UpdateCapacityLabel(ref dataCapacityLabel, dataUsageSize, maxSize, labelWidth, labelLocationX,
                                      "コンテンツ");
            labelLocationX = UpdateCapacityLabel(ref otherCapacityLabel, pagesUsageSize, maxSize, labelWidth, labelLocationX,
                                      "ページ");
            labelLocationX = UpdateCapacityLabel(ref mastersCapacityLabel, mastersUsageSize, maxSize, labelWidth, labelLocationX,
                                      "マスター");

            // An over-limit account has no free segment. Its tooltip is not updated in that case.
            if( isOverLimit ) {
                freeCapacityLabel.Visible = false;
            } else {
                // For example, a free size of 3.5 out of 10 on a 572 px bar gives (int)200.2 = 200
                // px, which is wide enough for the full caption.
                var freeLabelWidth = ( int )( labelWidth * freeSize / maxSize );
                freeCapacityLabel.Size = new System.Drawing.Size(freeLabelWidth, freeCapacityLabel.Height);
                // The free segment starts where the masters segment ended.
                freeCapacityLabel.Location = new System.Drawing.Point(labelLocationX, labelTop);
                // Below 70 px no caption fits, and below 140 px only the short caption fits. The
                // tooltip always carries the full text.
                if( freeLabelWidth < 70 )
                    freeCapacityLabel.Text = "";
                else if( freeLabelWidth < 140 )
                    freeCapacityLabel.Text = "空き容量";
                else
                    freeCapacityLabel.Text = this.no_upload ? "空き容量：-GB" : string.Format("空き容量：{0}GB", freeSize);

                capacityToolTip.SetToolTip(freeCapacityLabel, this.no_upload ? "空き容量：-GB" : string.Format("空き容量：{0}GB", freeSize));
            }
        }

        /// <summary>
        /// Uses the same over-limit test as UpdateUsageLabel. Usage exactly at the limit counts as
        /// having space, with zero bytes free.
        /// </summary>
        private bool IsNoFreeCapacity()
        {
            return this.usagedata.grade_limit < this.usagedata.used_size;
        }

        /// <summary>
        /// False when any checked plan is larger than the per-plan limit from
        /// Common.GetLimitPlanSize. A plan exactly at the limit passes, and an unmeasured plan
        /// (size 0) always passes.
        /// </summary>
        private bool CheckPlanSize()
        {
            if( !isBsMode ) {
                return CheckPlanSizeBkMode(Common.GetLimitPlanSize());
            }
            return CheckPlanSizeBsMode(Common.GetLimitPlanSize());
        }

        /// <summary>
        /// Scans the flat plan list. Plans that the filters hid were unchecked, so they cannot fail
        /// this check.
        /// </summary>
        private bool CheckPlanSizeBsMode(long limit_size)
        {
            foreach( PlanInfo plan in planInfos ) {
                if( plan.is_upload && limit_size < plan.file_size ) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Scans only properties whose node survived filtering. The first oversized checked plan
        /// ends the search.
        /// </summary>
        private bool CheckPlanSizeBkMode(long limit_size)
        {
            foreach( BukkenInfo info in this.infos ) {
                // Properties without a node were filtered out, so their plans are ignored here.
                if( this.treeView_plan.Nodes[0].Nodes[info.id] == null ) {
                    continue;
                }
                foreach( PlanInfo plan in info.infos ) {
                    if( plan.is_upload && limit_size < plan.file_size ) {
                        return false;
                    }
                }
            }
            return true;

        }


        /// <summary>
        /// Sizes one bar segment in proportion to its share of maxCapacity and returns the x where
        /// the next segment begins. The label is passed by ref, but only its properties are
        /// changed.
        /// </summary>
        private int UpdateCapacityLabel(ref Label label, double capacity, double maxCapacity, int maxLabelWidth, int leftLocation, string toolTipStr)
        {
            // The segment width is proportional to its share of the maximum. For example, 2.5 GB
            // out of 10 GB on a 572 px bar gives 143 px.
            var labelWidth = ( int )( maxLabelWidth * capacity / maxCapacity );
            label.Size = new System.Drawing.Size(labelWidth, label.Height);
            // Only the x position changes, and each label keeps its own vertical position.
            label.Location = new System.Drawing.Point(leftLocation, label.Location.Y);
            var labelLocationX = labelWidth + leftLocation;
            // A zero-width segment is hidden. A narrow one keeps only its tooltip because the
            // caption would not fit. UpdateUsageLabel makes every label visible again before these
            // calls run.
            if( labelWidth == 0 )
            {
                label.Visible = false;
            }
            else if( labelWidth < 50 )
            {
                label.Text = "";
            }
            // The tooltip is set even on hidden or caption-less segments, so the exact GB figure
            // stays available.
            capacityToolTip.SetToolTip(label, string.Format("{0}：{1}GB", toolTipStr, capacity));
            return labelLocationX;
        }

        /// <summary>
        /// The buttons are refreshed first in every state. The notice text changes only when idle,
        /// because during a run the label shows progress.
        /// </summary>
        private void UpdateCapacityMessage()
        {
            UpdateCalcAndUploadButton();
            if( this.state != State.None )
            {
                return;
            }
            if( IsNoFreeCapacity() )
            {
                this.label_notify.Visible = true;
                this.label_notify.Text = "空き容量がないためプランのアップロードはできません。";
                this.label_notify.ForeColor = System.Drawing.Color.Red;
            }
            else
            {
                // Clearing the text leaves the label's visibility as EnableControls last set it.
                this.label_notify.Text = "";
            }
        }

        /// <summary>
        /// Updates the caption under the tree with the readable total of the checked plans, or asks
        /// for a calculation when the selection is not fully measured.
        /// </summary>
        private void UpdateSelectedPlanSize()
        {
            bool is_include_uncalc_plan = false;
            var file_size = GetSelectedPlanSize(ref is_include_uncalc_plan);

            // A total of zero, or any selected plan still at size zero, means compression has not
            // measured it yet. The caption then asks for a capacity calculation instead of showing
            // a partial sum.
            bool isUncalc = file_size == 0 || is_include_uncalc_plan;
            this.label_plan_capacity.Text = isUncalc ? "容量計算をクリックするとアップロード対象の物件容量を表示します。"
                                            : string.Format("{0}", Common.ToReadableSize(file_size));
            // The caption turns red when adding the selection would pass the limit. An unmeasured
            // selection (0 bytes) turns red only when the account is already over its limit.
            this.label_plan_capacity.ForeColor =
                IsWithinCapacity(file_size) ? System.Drawing.SystemColors.ControlText : System.Drawing.Color.Red;
        }

        /// <summary>
        /// Sums the sizes of the checked plans and reports through the flag whether any of them is
        /// still at 0 bytes.
        /// </summary>
        private long GetSelectedPlanSize(ref bool is_include_uncalc_plan)
        {
            if( !isBsMode ) {
                return GetSelectedPlanSizeBkMode(ref is_include_uncalc_plan);
            }
            return GetSelectedPlanSizeBsMode(ref is_include_uncalc_plan);
        }

        /// <summary>
        /// A local flag is used because a ref parameter cannot be captured inside the anonymous
        /// delegate. It is copied out after the loop.
        /// </summary>
        private long GetSelectedPlanSizeBsMode(ref bool is_include_uncalc_plan)
        {
            long file_size = 0;
            bool includeFlag = false;
            planInfos.ForEach(delegate (PlanInfo i) {
                if( i.is_upload ) {
                    file_size += i.file_size;
                    includeFlag |= i.file_size == 0;
                }
            });
            is_include_uncalc_plan = includeFlag;
            return file_size;
        }

        /// <summary>
        /// Unlike the BsMode version, this ORs into the caller's flag instead of overwriting it, so
        /// every caller starts it at false.
        /// </summary>
        private long GetSelectedPlanSizeBkMode(ref bool is_include_uncalc_plan)
        {
            long file_size = 0;
            foreach( BukkenInfo info in this.infos ) {
                // Properties removed from the tree by filtering are not counted.
                if( this.treeView_plan.Nodes[0].Nodes[info.id] == null ) {
                    continue;
                }
                foreach( PlanInfo plan in info.infos ) {
                    if( plan.is_upload ) {
                        file_size += plan.file_size;
                        is_include_uncalc_plan |= plan.file_size == 0;
                    }
                }
            }
            return file_size;
        }

        /// <summary>
        /// There are three cases. Without login the button is off. With the skip option, any
        /// checked plan enables it, because upload measures the plans itself. Otherwise the
        /// selection must be fully measured and must fit.
        /// </summary>
        private void UpdateUploadButton()
        {
            if( no_upload )
            {
                this.button_upload.Enabled = false;
            }
            else if( skip_calc_capacity && 0 < GetCountPlanCheck() )
            {
                this.button_upload.Enabled = true;
            }
            else
            {
                // For example, a fully measured 500 MB selection with 2 GB free enables upload,
                // while a selection that includes an unmeasured plan does not.
                this.button_upload.Enabled = IsUploadPlanSizeOk();
            }
        }

        /// <summary>
        /// Used after selection changes and runs, except while an upload is running.
        /// </summary>
        private void UpdateCalcAndUploadButton()
        {
            if( state == State.Upload ) {
                // アップロード中はボタンを触らない
                return;
            }
            // The capacity calculation needs at least one checked plan in a visible property.
            this.calcCapacitybutton.Enabled = IsExistUploadPlan();
            UpdateUploadButton();
        }

        /// <summary>
        /// Sets both the checkbox and the field. The CheckedChanged handler would set the field
        /// too, but only when the value actually changes.
        /// </summary>
        private void InitSkipCheck()
        {
            this.skip_calc_capacity = this.checkBox_skip.Checked = GetSkipCheck_Ini();
        }

        /// <summary>
        /// Runs at load and again each time owner selection is ticked, so the owner list is fetched
        /// again each time.
        /// </summary>
        private void InitUploadTarget()
        {
            // Without login, owner selection stays disabled and no list is fetched.
            if( this.no_upload ) {
                return;
            }
            // The owner checkbox starts disabled in the layout. It becomes usable only here, once
            // login is confirmed.
            this.checkBox_select.Enabled = true;

            //アップロード先の施主
            this.dataManagement.GetArticleList(ref articleInfos);
            // With an empty list the ComboBox keeps its previous items, and the user can still
            // type a new owner name.
            if( 0 < articleInfos.Count ) {
                // Resetting to null forces the ComboBox to rebind when the list is reloaded.
                this.comboBox_seshu.DataSource = null;
                this.comboBox_seshu.DataSource = this.articleInfos;
                this.comboBox_seshu.DisplayMember = "name";
                this.comboBox_seshu.ValueMember = "id";
                // The first owner is preselected. GetSelectedArticleInfo uses its id only while
                // the text still equals its name.
                this.comboBox_seshu.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Sets up the start picker as blank and the end picker as today, and attaches the start
        /// picker's handlers.
        /// </summary>
        private void InitDateTimePicker()
        {
            startDateTimePicker.Value = System.DateTime.Now;
            startDateTimePicker.Format = DateTimePickerFormat.Custom;
            // A blank custom format makes the picker look empty, meaning there is no start bound
            // until a date is picked.
            startDateTimePicker.CustomFormat = " ";

            // 終了日のデフォルトは今日の日付
            endDateTimePicker.Value = System.DateTime.Now.Date;

            // The handlers are attached only after the initial Value is set, so that assignment
            // cannot fill startDateTime. The start bound stays null until the user picks a date.
            startDateTimePicker.ValueChanged += new EventHandler(startDateTimePicker_ValueChanged);
            startDateTimePicker.KeyDown += new System.Windows.Forms.KeyEventHandler(startDateTimePicker_KeyDown);
        }

        /// <summary>
        /// 物件情報の取得
        /// </summary>
        private void GetBukkenList()
        {
            // Runs on the worker thread from InitForm. The BsMode result is not checked, so an
            // empty scan still goes on to AfterLoaded with an empty tree.
            if( isBsMode ) {
                GetBukkenListBsMode();
            } else {
                GetBukkenListBkMode();
            }
        }

        /// <summary>
        /// Every "*.cg" directory under data_path, at any depth, is a candidate plan. Hidden ones
        /// are skipped, and the rest are read by GetPlanInfoFromGaiyou.
        /// </summary>
        private bool GetBukkenListBsMode()
        {
            // Clearing first keeps a repeated scan from adding the same plans twice.
            this.planInfos.Clear();
            //検索対象フォルダ取得
            IEnumerable<string> files = Common.EnumerateDirectories(this.data_path, "*.cg", System.IO.SearchOption.AllDirectories);
            //プラン情報設定
            Common.GetLogger().Trace("プランリストの取得開始");
            // The file count is taken once to size the progress bar. Each step below advances it
            // by one, whether or not the folder was accepted.
            this.Invoke(new Action<int>((count) => {
                label_load.Text = "プラン一覧の読込中です";
                progressBar_load.Minimum = 0;
                progressBar_load.Maximum = count;
            }), files.Count());
            int step = 0;
            foreach( string file in files ) {
                if( !Common.IsHiddenDirectory(new System.IO.DirectoryInfo(file)) ) {
                    PlanInfo info = new PlanInfo();
                    if( GetPlanInfoFromGaiyou(ref info, file) ) {
                        planInfos.Add(info);
                    }
                }
                // Invoke waits until the UI thread has applied the value, so the bar keeps pace
                // with the scan.
                this.Invoke(new Action<int>((_step) => {
                    progressBar_load.Value = _step;
                }), ++step);
            }
            Common.GetLogger().Trace("プランリストの取得終了");
            // The loading panel is hidden once the scan ends, which frees its space for the tree's
            // caption area.
            this.Invoke(new Action(() => {
                panel_load.Hide();
            }));
            // trueはあり
            return 0 < planInfos.Count;
        }

        /// <summary>
        /// 概要の取得
        /// </summary>
        /// <param name="plan_info"></param>
        /// <param name="folder"></param>
        /// <returns></returns>
        private bool GetPlanInfoFromGaiyou(ref PlanInfo plan_info, string folder)
        {
            if( !System.IO.Directory.Exists(folder) ) {
                return false;
            }
            // bukken_id stays empty in this mode. GetBukkenInfoForProcess groups plans by their
            // parent folder instead.
            plan_info.bukken_id = "";
            // The full folder path is both the plan id and the key of its tree node, which is how
            // the lookups by id find the node.
            plan_info.id = folder;
            plan_info.name = GetPlanNameFromPath(folder);
            string gaiyou_path = System.IO.Path.Combine(folder, @"GAIYOU\gaiyou.dat");
            if( System.IO.File.Exists(gaiyou_path) ) {
                IniFile gaiyou = new IniFile(gaiyou_path);
                // The overview file's last write time is the time the date filter compares
                // against.
                plan_info.update_at = System.IO.File.GetLastWriteTime(gaiyou_path);
                string COMMENT_SECTION = "物件概要定義";
                int comment_count = 0;
                gaiyou.GetIniInt(COMMENT_SECTION, "コメント数", out comment_count);
                // Comment lines are read from keys numbered from 0 and joined with newlines into
                // one memo.
                for( int i = 0; i < comment_count; ++i ) {
                    string comment = "";
                    gaiyou.GetIniString(COMMENT_SECTION, $"コメント{i}", out comment);
                    // The first comment is assigned and later ones are appended with "\n". For
                    // example, comments "A" and "B" give "A\nB". With a count of 0, memo01 is not
                    // assigned.
                    if( i == 0 ) {
                        plan_info.memo01 = comment;
                    } else {
                        plan_info.memo01 += ("\n" + comment);
                    }
                }
                // 管理番号は存在しない
                plan_info.memo02 = "";
                int _ground_floor_num = 0, _basement_floor_num = 0;
                // The floor entry holds two tokens: token 0 is the above-ground count and token 1
                // is the basement count.
                gaiyou.GetIniTargetTokenInt(COMMENT_SECTION, "階数", 0, ref _ground_floor_num);
                gaiyou.GetIniTargetTokenInt(COMMENT_SECTION, "階数", 1, ref _basement_floor_num);
                // Floor counts are stored as text. For example, tokens 2 and 0 give "2" and "0".
                plan_info.ground_floor = $@"{_ground_floor_num}";
                plan_info.basement_floor = $@"{_basement_floor_num}";
            } else {
                // Without an overview file, the plan counts as updated now, so it passes any end
                // date of today or later.
                plan_info.update_at = System.DateTime.Now;
                plan_info.memo01 = plan_info.memo02 = "";
                // A plan without an overview file gets one floor above ground and an empty
                // basement count.
                plan_info.ground_floor = "1";
                plan_info.basement_floor = "";
            }
            // The paths are compared with trailing backslashes removed, so "x\" and "x" preselect
            // the same plan.
            plan_info.is_upload = this.planPaths.ToList().Exists((i) => { return i.TrimEnd('\\') == folder.TrimEnd('\\'); });
            // is_export drives the export filter and the prompt shown before upload.
            plan_info.is_export = Common.CheckExportPlan(folder);
            return true;
        }
        /// <summary>
        /// フォルダパスから表示名を抽出
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string GetPlanNameFromPath(string path)
        {
            // Trailing backslashes are trimmed first, or the last path part would be empty. For
            // example, "data\House.cg\" gives "House".
            return System.IO.Path.GetFileNameWithoutExtension(path.TrimEnd('\\'));
        }

        /// <summary>
        /// A missing database file or an empty result shows a warning and closes the form through
        /// Invoke. InitForm then sees the DialogResult and stops.
        /// </summary>
        private void GetBukkenListBkMode()
        {
            //D00_BUKKEN.mdbのパスを作成
            string mdb_path = Common.GetBukkenMdbPath(this.data_path);

            Common.GetLogger().Trace("D00_BUKKEN.mdbの有無チェック");
            //物件管理のデータベースが存在するかどうかチェック
            if( !System.IO.File.Exists(mdb_path) ) {
                Common.GetLogger().Warn("D00_BUKKEN.mdbは存在しない");
                MessageBox.Show(
                    "物件管理のデータベースファイルが見つかりません。",
                    Common.GetMessageBoxTitle(),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning );
                this.Invoke(new Action(Close));
                return;
            }
            Common.GetLogger().Trace("D00_BUKKEN.mdbは存在した");

            Common.GetLogger().Trace("物件・プランリストの取得");
            //チェックされた物件を取得
            if( !GetBukkenList(mdb_path) ) {
                Common.GetLogger().Warn("物件・プランは存在しない");
                MessageBox.Show(
                    "物件およびプランが見つかりません。",
                    Common.GetMessageBoxTitle(),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning );
                this.Invoke(new Action(Close));
                return;
            }
            Common.GetLogger().Trace("物件・プランは存在した");
        }

        /// <summary>
        /// 物件情報の取得
        /// </summary>
        /// <param name="mdb_path"></param>
        /// <returns></returns>
        private bool GetBukkenList(string mdb_path)
        {
            return Common.GetBukkenList(
                ref this.infos,
                mdb_path,
                this.check_bukken_id,
                this.check_plan_ids.ToList( ),
                (label,count) => {
                    this.Invoke(new Action<int>((_count) => {
                        // The loading panel is shown at the start of each reported phase and
                        // hidden by the last callback.
                        panel_load.Show();
                        label_load.Text = label;
                        progressBar_load.Minimum = 0;
                        progressBar_load.Maximum = _count;
                    }), count);
                },
                (step) => {
                    this.Invoke(new Action<int>((_step) => {
                        progressBar_load.Value = _step;
                    }), step);
                },
                () => {
                    this.Invoke( new Action( ( ) => {
                        panel_load.Hide( );
                    }) );
                }
            );
        }

        /// <summary>
        /// スタッフ情報の取得
        /// </summary>
        /// <returns></returns>
        private bool GetStaffList()
        {
            if( isBsMode ) {
                return false;
            }
            // Cleared first so a repeated read does not add the same staff twice.
            all_staffs.Clear();

            //マスタのパスを作成
            string mdb_path = Common.GetMasterMdbPath(Common.GetCGBKSysPath());
            //接続文字列を作成
            string provider = "Microsoft.Jet.OLEDB.4.0;";
            //mdbに接続するSQL文を実行
            using( var con = new System.Data.OleDb.OleDbConnection("Provider = " + provider + ";Data Source = " + mdb_path + ";") ) {

                //コネクションオープン
                con.Open();

                System.Data.OleDb.OleDbCommand cmd =
                    new System.Data.OleDb.OleDbCommand(
                        "SELECT スタッフコード, スタッフ名, 営業担当者, 設計担当者, 積算担当者, 工事担当者 FROM スタッフマスタ",
                        con);
                Common.GetLogger().Trace("スタッフリストの取得開始");
                // The reader is disposed before the connection, closing the query first.
                using( System.Data.OleDb.OleDbDataReader dr = cmd.ExecuteReader() ) {
                    while( dr.Read() ) {
                        StaffInfo info = new StaffInfo();
                        info.code = dr[ "スタッフコード" ].ToString( );
                        info.name = dr[ "スタッフ名" ].ToString( );
                        // Role columns are compared as text, so only a value whose text is exactly
                        // "1" sets a flag.
                        if( dr[ "営業担当者" ].ToString( ) == "1" ) {
                            info.eigyo_staff = true;
                        }
                        if( dr[ "設計担当者" ].ToString( ) == "1" ) {
                            info.sekkei_staff = true;
                        }
                        if( dr[ "積算担当者" ].ToString( ) == "1" ) {
                            info.sekisan_staff = true;
                        }
                        if( dr[ "工事担当者" ].ToString( ) == "1" ) {
                            info.kouji_staff = true;
                        }
                        all_staffs.Add(info);
                    }
                }
                Common.GetLogger().Trace("スタッフリストの取得終了");
            }

            // trueはあり
            return 0 < infos.Count;
        }

        /// <summary>
        /// ツリーに項目を挿入
        /// 物件IDが含まれていなかったら物件名のグループを作成
        /// </summary>
        private void SetTreeItem()
        {
            if( this.isBsMode ) {
                SetTreeItemBsMode();
            } else {
                SetTreeItemBkMode();
            }
        }

        /// <summary>
        /// Walks nodeNames one level per call, creating or reusing folder nodes, and adds the plan
        /// leaf for the last name. For example, [A, B, P.cg] gives folder A, folder B under it and
        /// the plan under B. nodeNames must hold at least one element.
        /// </summary>
        private void AddTreeNodes(ref TreeNode parentNode, List<string> nodeNames, PlanInfo planInfo)
        {
            string nodeName = nodeNames[0];

            // The last path element is the plan itself. It is keyed by the full plan path so later
            // lookups by id can find it.
            if( nodeNames.Count == 1 ) {
                //現在のNodeの一番下に新しいNodeを作成し追加
                TreeNode node = parentNode.Nodes.Add(planInfo.id, GetPlanText(planInfo));
                node.Tag = planInfo;
                node.Checked = planInfo.is_upload;

                return;
            }

            //指定の名前に一致するNodeを検索する
            TreeNode[] foundNodes = parentNode.Nodes.Find(nodeName, false);
            // A folder node with this key is reused if it already exists, so plans sharing a
            // folder end up under one node.
            TreeNode folderNode = 0 < foundNodes.Length ? foundNodes[0] : parentNode.Nodes.Add(nodeName, nodeName);

            // Recurses with the remaining names under the folder node.
            AddTreeNodes(ref folderNode, nodeNames.Skip(1).ToList(), planInfo);
        }

        /// <summary>
        /// Builds the folder tree from planInfos, dropping plans that the export or date filters
        /// exclude, then sets folder checks and size captions.
        /// </summary>
        private void SetTreeItemBsMode()
        {
            treeView_plan.Nodes.Clear();
            treeView_plan.CheckBoxes = true;
            // The root is titled with data_path. UpdateTreeNodeBsMode later appends the selected
            // total.
            TreeNode parentNode = new TreeNode(data_path);
            parentNode.Checked = false;
            treeView_plan.Nodes.Add(parentNode);

            bool exportCheck = checkBox_export.Checked;

            // A null start time means no lower bound, and the end bound always exists.
            DateTime? endDateTime = endDateTimePicker.Value.Date.AddDays(1);

            foreach( PlanInfo info in planInfos ) {
                // Filtered-out plans are unchecked as well as hidden, so they drop out of size
                // totals, counts and the upload. They stay unchecked after the filter is cleared.
                if( exportCheck && !info.is_export ) {
                    info.is_upload = false;
                    continue;
                }
                // 絞り込み開始〜絞り込み終了範囲内のプランのチェックのみON
                if( ( startDateTime.HasValue && startDateTime >= info.update_at ) ||
                    ( endDateTime.HasValue && endDateTime <= info.update_at ) ) {
                    info.is_upload = false;
                    continue;
                }
                // The path below the data folder becomes the chain of folder nodes. Empty parts
                // from leading or doubled backslashes are removed so no blank node is created.
                List<string> planDirs = new List<string>( info.id.Replace(data_path, "").Split( '\\' ) );
                // For example, with data_path "R" and id "R\A\P.cg", Replace leaves "\A\P.cg", the
                // split gives "", "A" and "P.cg", and removing the empty part leaves A and P.cg.
                planDirs.RemoveAll( s => s == "");
                AddTreeNodes(ref parentNode, planDirs, info);
            }
            // Folder and root checks are set from the plan states before the size captions are
            // computed.
            CheckTreeNodeBsMode();
            UpdateTreeNodeBsMode();
            UpdateSelectedPlanSize();
            UpdateCalcAndUploadButton();

            treeView_plan.ExpandAll();
            // Selecting the root keeps the tree from scrolling to the last added node.
            treeView_plan.SelectedNode = parentNode;
        }

        /// <summary>
        /// Only ever sets checks to true, because the freshly built tree starts with every folder
        /// unchecked. Setting Checked raises AfterCheck, which cascades to the children. That
        /// changes nothing, since a node is checked only when every plan below it already is.
        /// </summary>
        private void CheckTreeNodeBsMode()
        {
            var bsNode = treeView_plan.Nodes[0];
            if( CheckTreeNodeBsMode(bsNode.Nodes) ) {
                bsNode.Checked = true;
            }
        }

        /// <summary>
        /// A folder node is checked only when every plan beneath it is selected. An empty folder
        /// counts as fully selected.
        /// </summary>
        private bool CheckTreeNodeBsMode(TreeNodeCollection nodes)
        {
            // Starting from true makes an empty folder count as fully selected.
            bool result = true;
            foreach( TreeNode item in nodes ) {
                if( ( item.Tag != null ) && ( item.Tag is PlanInfo ) ) {
                    // プラン
                    var plan = item.Tag as PlanInfo;
                    result &= plan.is_upload;
                } else {
                    // A subfolder's state is computed first, so checks are set bottom-up.
                    var childState = CheckTreeNodeBsMode(item.Nodes);
                    if( childState ) {
                        item.Checked = true;
                    }
                    result &= childState;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds one node per property with its plans below it. It applies the staff, export and
        /// date filters, drops properties left without plans, and expands properties that have a
        /// checked plan.
        /// </summary>
        private void SetTreeItemBkMode()
        {
            treeView_plan.Nodes.Clear();
            treeView_plan.CheckBoxes = true;
            TreeNode parentNode = new TreeNode("プランデータ");

            parentNode.Checked = false;
            treeView_plan.Nodes.Add(parentNode);

            bool eigyoCheck = checkBox_eigyo.Checked;
            bool sekkeiCheck = checkBox_sekkei.Checked;
            bool sekisanCheck = checkBox_sekisan.Checked;
            bool koujiCheck = checkBox_kouji.Checked;
            bool exportCheck = checkBox_export.Checked;

            // 展開するノード
            List<TreeNode> openNodes = new List<TreeNode>();

            foreach( BukkenInfo info in this.infos ) {
                // The end bound is midnight after the chosen end day, the same for every property.
                DateTime? endDateTime = endDateTimePicker.Value.Date.AddDays(1);

                // 「絞込み実施」してスタッフが選択されている場合、且つ、絞込み実施
                if( ( staffComboBox.SelectedItem != null || !String.IsNullOrEmpty(staffComboBox.Text) )
                    && ( eigyoCheck || sekkeiCheck || sekisanCheck || koujiCheck ) ) {
                    // スタッフ名が選択されているかを判定
                    if( !( ( eigyoCheck && info.eigyoStaffCode == staffComboBox.SelectedValue.ToString() )
                        || ( sekkeiCheck && info.sekkeiStaffCode == staffComboBox.SelectedValue.ToString() )
                        || ( sekisanCheck && info.sekisanStaffCode == staffComboBox.SelectedValue.ToString() )
                        || ( koujiCheck && info.koujiStaffCode == staffComboBox.SelectedValue.ToString() ) ) ) {
                        // スタッフ名が異なる場合、プランのアップロードチェックをオフにする。
                        foreach( PlanInfo plan in info.infos ) {
                            plan.is_upload = false;
                        }
                        continue;
                    }
                }
                // The property node is keyed by its id. The BkMode helpers look it up by that key
                // to tell whether the property survived filtering.
                TreeNode bukkenNode = parentNode.Nodes.Add(info.id, info.name);
                bukkenNode.Tag = info;
                bukkenNode.Checked = false;
                // A property with no visible plans stays "all selected", but its node is removed
                // just below.
                bool allSelect = true;
                foreach( PlanInfo plan in info.infos ) {
                    // エクスポートにチェックがあるなら、プランがエクスポートのものだけを表示する
                    if( exportCheck && !plan.is_export ) {
                        plan.is_upload = false;
                        continue;
                    }

                    // 絞り込み開始～絞り込み終了範囲内のプランのチェックのみON
                    if( ( startDateTime.HasValue && startDateTime >= plan.update_at ) ||
                        ( endDateTime.HasValue && endDateTime <= plan.update_at ) ) {
                        plan.is_upload = false;
                        continue;
                    }
                    // Plan nodes are keyed by plan id, which is the key UpdatePlanListBkMode and
                    // UpdatePlanNodeBkMode use to find them.
                    TreeNode node = bukkenNode.Nodes.Add(plan.id, GetPlanText(plan));
                    // The check comes from is_upload, so earlier choices survive a rebuild unless
                    // a filter cleared them.
                    node.Checked = plan.is_upload;
                    allSelect &= node.Checked;
                    node.Tag = plan;
                    // The parents of checked plans are expanded below, so the selection is
                    // visible.
                    if( plan.is_upload ) {
                        openNodes.Add(node);
                    }
                }
                // プラン全てにチェックありなら物件名にもチェック入れる
                if( allSelect )
                    bukkenNode.Checked = true;

                // プランがない場合は物件名グループは表示しない
                if( bukkenNode.GetNodeCount(true) == 0 ) {
                    bukkenNode.Remove();
                }
                // For a removed property this returns at once. Otherwise it appends the property's
                // selected size to its caption.
                UpdateBukkenNode(info.id);
            }
            UpdateSelectedPlanSize();
            UpdateCalcAndUploadButton();
            parentNode.Expand();
            // Each checked plan's property node is expanded. The root was expanded just before.
            openNodes.ForEach((node) => {
                node.Parent.Expand();
            });
            // 物件選択がセレクトのままになっていると逐一選択したノードが画面下部に移動してしまうため選択を変更
            treeView_plan.SelectedNode = parentNode;
        }

        /// <summary>
        /// アップロードするプラン数をカウント
        /// </summary>
        /// <returns></returns>
        private int GetCountPlanCheck()
        {
            if( !isBsMode ) {
                return GetCountPlanCheckBkMode();
            }
            return GetCountPlanCheckBsMode();
        }

        /// <summary>
        /// Every plan in the flat list counts, since hidden ones were unchecked by the filter.
        /// </summary>
        private int GetCountPlanCheckBsMode()
        {
            return planInfos.Count(i => i.is_upload);
        }

        /// <summary>
        /// Same count over the properties that still have a node.
        /// </summary>
        private int GetCountPlanCheckBkMode()
        {
            var count = 0;
            foreach (var bukken in infos)
            {
                if (this.treeView_plan.Nodes[0].Nodes[bukken.id] == null)
                {
                    continue;
                }
                foreach (var plan in bukken.infos)
                {
                    if (plan.is_upload)
                    {
                        count ++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// ノードのチェック状態が変更された時に下の階層のチェック状態を全て変更する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView_plan_AfterCheck(object sender, TreeViewEventArgs e)
        {
            foreach( TreeNode item in e.Node.Nodes )
            {
                // Setting a child's Checked raises AfterCheck again, so a check on the root or a
                // folder cascades through all descendants.
                item.Checked = e.Node.Checked;
            }
        }

        /// <summary>
        /// ノードから物件IDを取得
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private string GetBukkenIDFromNode(TreeNode node)
        {
            PlanInfo plan = node.Tag as PlanInfo;
            if( plan != null ) {
                return plan.bukken_id;
            }
            BukkenInfo bukken = node.Tag as BukkenInfo;
            if( bukken != null ) {
                return bukken.id;
            }
            return "";
        }

        /// <summary>
        /// ノードを押したときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView_plan_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if( this.isBsMode ) {
                UpdateTreeAndButtonBsMode(e.Node);
            } else {
                UpdateTreeAndButtonBkMode(e.Node);
            }
        }

        /// <summary>
        /// The clicked node is not used. The whole tree is read back and every folder caption is
        /// recomputed.
        /// </summary>
        private void UpdateTreeAndButtonBsMode(TreeNode node)
        {
            UpdatePlanListBsMode();
            UpdateTreeNodeBsMode();
            UpdateSelectedPlanSize();
            UpdateCalcAndUploadButton();
        }

        /// <summary>
        /// Reads every property's checks, but refreshes the caption of only this node's property
        /// before updating the size and buttons.
        /// </summary>
        private void UpdateTreeAndButtonBkModeSub(TreeNode node)
        {
            var bukken_id = GetBukkenIDFromNode(node);
            // Nodes without a property (the root, for example) have no property to refresh.
            if( bukken_id.Length == 0 ) {
                return;
            }
            UpdatePlanListBkMode();
            UpdateBukkenNode(bukken_id);
            UpdateSelectedPlanSize();
            UpdateCalcAndUploadButton();
        }

        private void UpdateTreeAndButtonBkMode(TreeNode node)
        {
            // A root-level click refreshes each child property in turn. A plan or property click
            // refreshes only its own property.
            if( node.Parent == null ) {
                // 物件が選択された
                foreach( TreeNode item in node.Nodes ) {
                    UpdateTreeAndButtonBkModeSub(item);
                }
            } else {
                // プランが選択された
                UpdateTreeAndButtonBkModeSub(node);
            }
        }

        /// <summary>
        /// アップロードプランリストを取得
        /// </summary>
        private void UpdatePlanList()
        {
            if( this.isBsMode ) {
                UpdatePlanListBsMode();
            } else {
                UpdatePlanListBkMode();
            }
        }

        private void UpdatePlanListBsMode()
        {
            Common.GetLogger().Trace("アップロードするプランリストの取得開始");
            TreeNode rootNode = treeView_plan.Nodes[0];
            planInfos.ForEach((i) => {
                // プランのIDで検索した結果、ピッタリ一件だけヒットするなら状態更新
                TreeNode[] planNodes = rootNode.Nodes.Find(i.id, true);
                // Only an unambiguous match is applied. Zero or several nodes with the same key
                // leave the plan's state unchanged.
                if( planNodes != null && planNodes.Count() == 1 ) {
                    i.is_upload = planNodes[ 0 ].Checked;
                }
            });
            Common.GetLogger().Trace("アップロードするプランリストの取得終了");
        }

        /// <summary>
        /// Finds each plan through its property node, then through the plan node keyed by the plan
        /// id.
        /// </summary>
        private void UpdatePlanListBkMode()
        {
            Common.GetLogger().Trace("アップロードするプランリストの取得開始");
            foreach (BukkenInfo info in this.infos)
            {
                TreeNode bukkenNode = treeView_plan.Nodes[0].Nodes[info.id];
                if (bukkenNode == null)
                {
                    continue;
                }
                foreach (var plan in info.infos)
                {
                    if (bukkenNode.Nodes[plan.id] != null)
                    {
                        plan.is_upload = bukkenNode.Nodes[plan.id].Checked;
                    }
                }
            }
            Common.GetLogger().Trace("アップロードするプランリストの取得終了");
        }

        /// <summary>
        /// True when at least one plan is checked, counting only properties still in the tree in
        /// BkMode.
        /// </summary>
        private bool IsExistUploadPlan()
        {
            if( !isBsMode ) {
                return IsExistUploadPlanBkMode();
            }
            return IsExistUploadPlanBsMode();
        }

        /// <summary>
        /// Any checked plan in the flat list counts.
        /// </summary>
        private bool IsExistUploadPlanBsMode()
        {
            return 0 < planInfos.Count(i => i.is_upload);
        }

        /// <summary>
        /// Returns at the first checked plan found in a visible property.
        /// </summary>
        private bool IsExistUploadPlanBkMode()
        {
            foreach( BukkenInfo info in this.infos ) {
                if( this.treeView_plan.Nodes[0].Nodes[info.id] == null ) {
                    continue;
                }
                foreach( PlanInfo plan in info.infos ) {
                    if( plan.is_upload ) {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool IsUploadPlanSizeOk()
        {
            bool is_include_uncalc_plan = false;
            var file_size = GetSelectedPlanSize(ref is_include_uncalc_plan);
            // Upload needs every selected plan measured and the total to fit the free space. An
            // empty selection (size 0) therefore never enables the button this way.
            return file_size != 0 && !is_include_uncalc_plan && IsWithinCapacity(file_size);
        }

        /// <summary>
        /// For example, 9.5 GB used of a 10 GB limit leaves 536,870,912 bytes, so a
        /// 500,000,000-byte selection fits and a 600,000,000-byte one does not.
        /// </summary>
        private bool IsWithinCapacity(long file_size)
        {
            // Usage and limit arrive in GB while plan sizes are in bytes, so both sides are
            // converted to bytes before the comparison.
            double used_bytes = ToBytes(usagedata.used_size) + file_size;
            double grade_bytes = ToBytes(usagedata.grade_limit);
            return used_bytes <= grade_bytes;
        }

        double ToBytes(double giga_bytes)
        {
            // Uses a binary gigabyte, so 1 GB becomes 1,073,741,824 bytes.
            return giga_bytes * 1024 * 1024 * 1024;
        }

        /// <summary>
        /// 絞り込みボタンを押したときイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_narrow_down_Click(object sender, EventArgs e)
        {
            SetTreeItem();
        }

        private void startDateTimePicker_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyData includes modifier keys, so only a plain Delete clears the bound.
            if( e.KeyData == Keys.Delete ) {
                // Delete clears the start bound and blanks the picker again.
                startDateTime = null;
                setDateTimePicker(startDateTime);
            }
        }

        // DateTimePicker用のイベント
        private void startDateTimePicker_ValueChanged(object sender, EventArgs e)
        {
            // 時分秒精度での絞込みを不可とする
            startDateTime = startDateTimePicker.Value.Date;
            // This method sets Value itself, so the handler can run again nested. The nested run
            // finds the value already at midnight and the format already Long, and goes no
            // further.
            setDateTimePicker(startDateTime);
        }

        // 開始年月日のDateTimePickerの表示状態を変更
        private void setDateTimePicker(DateTime? datetime)
        {
            if( datetime == null )
            {
                startDateTimePicker.Format = DateTimePickerFormat.Custom;
                startDateTimePicker.CustomFormat = " ";
                return;
            }
            if(startDateTimePicker.Format != DateTimePickerFormat.Long)
            {
                startDateTimePicker.Format = DateTimePickerFormat.Long;
                startDateTimePicker.Value = ( ( DateTime )datetime );
                // On the first pick after the blank state, the format is switched and Alt+Down is
                // sent to reopen the calendar for the user.
                SendKeys.SendWait("%{DOWN}");
            }
            else
            {
                startDateTimePicker.Value = ( ( DateTime )datetime );
            }

        }

        /// <summary>
        /// ファイルサイズを計算
        /// </summary>
        /// <returns></returns>
        private bool CheckFileSize()
        {
            if( !CheckPlanSize() )
            {
                MessageBox.Show(
                  Common.ToReadableSize(Common.GetLimitPlanSize()) + "以上のプランのアップロードはできません。" ,
                  Common.GetMessageBoxTitle(),
                  MessageBoxButtons.OK ,
                  MessageBoxIcon.Exclamation );
                return false;
            }
            return true;
        }

        /// <summary>
        /// アップロードボタンを押したときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_upload_Click(object sender, EventArgs e)
        {
            // Usage is re-read first so the free-space check uses current figures, not those from
            // when the form opened.
            UpdateUsageData();

            // The checks run in this order: per-plan size, account over its limit, then the
            // exported-plan prompt, and each one can stop the upload. Unmeasured plans count as 0
            // bytes here, so the size checks run again after compression.
            if( !CheckFileSize() ) {
                return;
            }
            if( IsNoFreeCapacity() ) {
                MessageBox.Show("空き容量がないためプランのアップロードはできません。");
                return;
            }

            if( !CheckExportPlanIncluded() ) {
                return;
            }

            // Upload starts only when logged in.
            if( !no_upload ) {
                OnUploadAsync();
            }
        }

        /// <summary>
        /// Returns false only on Cancel or when the prompt is closed. The choice is kept in
        /// isUploadToDefault and passed to Upload.Run.
        /// </summary>
        private bool CheckExportPlanIncluded()
        {
            if( IsIncludedExportPlan() ) {
                var result = MessageBox.Show(checkBox_select.Checked ?
                    "選択されたプランの中にMadric Driveからエクスポートされたプランが存在します。\r\n" +
                    "アップロード先を選択している場合、エクスポートされたプランは選択した施主名へアップロードされます。\r\n" +
                    "よろしいですか？\r\n" +
                    "\r\n" +
                    "はい … 選択した施主へアップロード\r\n" +
                    "いいえ … 元の施主へアップロード" :
                    "選択されたプランの中にMadric Driveからエクスポートされたプランが存在します。\r\n" +
                    "エクスポートされたプランは新しい施主名へアップロードされます。\r\n" +
                    "よろしいですか？\r\n" +
                    "\r\n" +
                    "はい … 新しい施主へアップロード\r\n" +
                    "いいえ … 元の施主へアップロード" , Common.GetMessageBoxTitle(), MessageBoxButtons.YesNoCancel);
                switch( result ) {
                case DialogResult.Yes:
                    // Yes sends exported plans to the chosen (or a new) owner, No sends them to
                    // their original owner, and Cancel aborts the upload.
                    isUploadToDefault = true;
                    // After a Yes, exported plans go to the selected owner, or to a new one when
                    // none is selected.
                    break;
                case DialogResult.No:
                    isUploadToDefault = false;
                    break;
                case DialogResult.Cancel:
                default:
                    return false;
                }
            } else {
                // Without exported plans, the choice is irrelevant and reset to the default.
                isUploadToDefault = false;
            }
            return true;
        }

        /// <summary>
        /// In BkMode this also looks at properties hidden by filtering, but their plans were
        /// unchecked when the filter ran.
        /// </summary>
        private bool IsIncludedExportPlan()
        {
            if( this.isBsMode ) {
                // True when at least one selected plan came from an export.
                return 0 <= this.planInfos.FindIndex(p => p.is_upload && p.is_export);
            }
            return 0 <= this.infos.FindIndex(b => 0 <= b.infos.FindIndex(p => p.is_upload && p.is_export));
        }

        /// <summary>
        /// 非同期でアップロード
        /// </summary>
        private async void OnUploadAsync()
        {
            try
            {
                Common.GetLogger().Trace("アップロードを開始します");

                // The Upload state makes UpdateCalcAndUploadButton and DoCompress leave the
                // buttons alone, so the compression run inside the upload cannot re-enable them
                // midway.
                state = State.Upload;
                EnableControls(true);
                // The tree checks are copied into the plan list before sizes are checked and the
                // work starts.
                UpdatePlanList();
                string articleID, articleName;
                // The owner id and name are read on the UI thread before the task starts, because
                // the task must not touch the ComboBox.
                bool isGetArticleInfo = GetSelectedArticleInfo(out articleID, out articleName);
                // Both Progress objects are created on the UI thread, so DoUpload and DoCompress
                // run there even though the reports come from the worker.
                var uploadProgress = new Progress<UploadInfo>(DoUpload);
                var compressProgress = new Progress<CompressInfo>(DoCompress);
                await Task.Run(() => {
                    // Built inside the task from the lists that UpdatePlanList has just
                    // synchronised.
                    var infos = GetBukkenInfoForProcess();
                    // Compression runs first because it produces the file sizes that the capacity
                    // check after it relies on.
                    Compress.Run(compressProgress, infos);
                    // The size limit per plan is checked once compression has measured the plans.
                    bool checkFileSize = CheckFileSize();

                    if( !IsUploadPlanSizeOk() )
                    {
                        MessageBox.Show("空き容量が足りないためプランのアップロードはできません。");
                        // This return ends only the task. The state and the controls are reset
                        // after the await.
                        return;
                    }
                    if(checkFileSize)
                    {
                        if( isGetArticleInfo ) {
                            // Upload.Run receives the owner (null id and name when no owner is
                            // being selected), the plan groups, the exported-plan choice and the
                            // DataManagement by ref.
                            Upload.Run(uploadProgress, articleID, articleName, infos, this.isUploadToDefault, ref dataManagement);
                        } else {
                            MessageBox.Show("施主名を選択または入力していないためプランのアップロードはできません。");
                        }
                    }
                });
                // Reached on a normal finish, including the early return inside the task.
                state = State.None;
                EnableControls(false);
            }
            catch (Exception ex)
            {
                // 想定外の例外（通信エラー等）は、code 100番台とする
                Common.GetLogger().Error("アップロード中にエラーが発生しました");
                Common.GetLogger().Error($"message: {ex.ToString()}");
                int retcode = 0;
                // Error codes identify where the failure happened: 100–103 for the upload task,
                // upload progress, compression task and compression progress.
                int divcode = (int)ErrorCode.OnUploadAsync;
                string ecode = divcode.ToString("000");
                string emsg = "アップロード中にエラーが発生しました。";
                // A numeric exception message becomes the detail code; anything else gives 0. For
                // example, the result reads "<100-000>".
                int.TryParse(ex.Message, out retcode);
                emsg = emsg + "<" + ecode + "-" + retcode.ToString("000") + ">";
                MessageBox.Show(emsg, Common.GetMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                state = State.None;
                EnableControls(false);
            }
        }

        /// <summary>
        /// Returns the groups of plans to compress or upload. In BsMode each checked plan goes
        /// under a group keyed by its parent folder. For example, "R\A\P1.cg" and "R\A\P2.cg" share
        /// one group with id "R\A" and name "A".
        /// </summary>
        private List<BukkenInfo> GetBukkenInfoForProcess()
        {
            if( isBsMode ) {
                List<BukkenInfo> bukkenInfos = new List<BukkenInfo>();
                planInfos.ForEach((i) => {
                    if( i.is_upload ) {
                        // プラン毎に抽出物件を作成して抽出物件配下にプランを登録する
                        var bukkenID = System.IO.Directory.GetParent(i.id).FullName;
                        var bukkenName = GetPlanNameFromPath(System.IO.Directory.GetParent(i.id).FullName);
                        // Reusing an existing group keeps plans of the same folder together.
                        var duplicated = bukkenInfos.Find(info => info.id == bukkenID);
                        if( duplicated != null ) {
                            // 抽出物件は存在しているのでプランを追加
                            duplicated.infos.Add(i);
                        } else {
                            // 抽出物件が存在しないので新規で作成してプランを追加
                            BukkenInfo info = new BukkenInfo();
                            info.id = bukkenID;
                            info.name = bukkenName;
                            info.infos.Add(i);
                            bukkenInfos.Add(info);
                        }
                    }
                });
                return bukkenInfos;
            }
            // In this mode the full list is passed, including properties hidden by filtering,
            // whose plans were unchecked when the filter ran.
            return this.infos;
        }

        /// <summary>
        /// Returns false only when owner selection is ticked but the name box is empty. When no
        /// item is selected, the name is returned and the id stays null.
        /// </summary>
        private bool GetSelectedArticleInfo(out string articleID, out string articleName)
        {
            articleID = articleName = null;
            // With no owner selection requested, null id and name are passed and counted as
            // success.
            if( !this.checkBox_select.Checked ) {
                // 施主の選択又は入力をしていない場合は施主名と施主IDを所持していなくてもよいため成功とみなす
                return true;
            }
            // 施主名は必須
            articleName = this.comboBox_seshu.Text;
            if( articleName.Length == 0 ) {
                return false;
            }
            ArticleInfo item = this.comboBox_seshu.SelectedItem as ArticleInfo;
            if( item != null ) {
                // リストから選んでいれば施主ID取得
                // または空文字（施主名は一致しているがIDがない、つまり新規と同等）
                articleID = articleName == item.name ? item.id : "";
            }
            return true;
        }

        /// <summary>
        /// アップロードを行う
        /// </summary>
        /// <param name="info"></param>
        private void DoUpload(UploadInfo info)
        {
            try
            {
                info.IsUpdateNow();
                info.IsUpdateMax();
                // The notice label changes only when the progress report carries a new message.
                if (info.IsUpdateMessage())
                {
                    label_notify.Text = info.message;
                }
                if (info.is_upload_finish)
                {
                    // A failed finish shows no dialog here, only the usage refresh below.
                    if( info.is_success ) {
                        MessageBox.Show("プランのアップロードが完了しました。", Common.GetMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    // Usage is refreshed after a finished upload, successful or not, so the bars
                    // reflect the server.
                    UpdateUsageData();
                }
            }
            catch (Exception ex)
            {
                Common.GetLogger().Error("アップロード中にエラーが発生しました");
                Common.GetLogger().Error($"message: {ex.ToString()}");
                int retcode = 0;
                int divcode = (int)ErrorCode.DoUpload;
                string ecode = divcode.ToString("000");
                string emsg = "アップロード中にエラーが発生しました。";
                int.TryParse(ex.Message, out retcode);
                emsg = emsg + "<" + ecode + "-" + retcode.ToString("000") + ">";
                MessageBox.Show(emsg, Common.GetMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 容量計算ボタンを押した時のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void calcCapacitybutton_Click(object sender, EventArgs e)
        {
            OnCompressAsync();
        }

        /// <summary>
        /// 非同期で圧縮
        /// </summary>
        private async void OnCompressAsync()
        {
            try
            {
                Common.GetLogger().Trace("容量計算を開始します");
                state = State.CalcCapacity;
                EnableControls(true);
                // Checks are copied from the tree first, so the run sees the current selection.
                UpdatePlanList();
                var progress = new Progress<CompressInfo>(DoCompress);
                await Task.Run(() => {
                    Compress.Run(progress, GetBukkenInfoForProcess());
                });
                state = State.None;
            }
            catch (Exception ex)
            {
                Common.GetLogger().Error("容量計算中にエラーが発生しました");
                Common.GetLogger().Error($"message: {ex.ToString()}");

                int retcode = 0;
                int divcode = (int)ErrorCode.OnCompressAsync;
                string ecode = divcode.ToString("000");
                string emsg = "容量計算中にエラーが発生しました。";
                int.TryParse(ex.Message, out retcode);
                emsg = emsg + "<" + ecode + "-" + retcode.ToString("000") + ">";
                MessageBox.Show(emsg, Common.GetMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                state = State.None;
                EnableControls(false);
            }
        }

        /// <summary>
        /// プランファイルの圧縮を行う
        /// </summary>
        /// <param name="info"></param>
        private void DoCompress(CompressInfo info)
        {
            try
            {
                // Once the maximum has been reported, its "preparing" text overrides the
                // "calculating" text.
                if( info.IsUpdateNow() ) {
                    label_notify.Text = $"{info.plan_count_now} / {info.plan_count_max} ：容量計算中...";
                }
                if( info.IsUpdateMax() ) {
                    label_notify.Text = $"{info.plan_count_now} / {info.plan_count_max} ：準備中...";
                }
                // Each measured plan gets its size shown at once, along with the totals above it.
                if( info.IsCompressOk() ) {
                    UpdateTreeView(info);
                }
                // アップロード中は不整合を起こすため、終了処理をしない
                if( info.is_compress_finish && ( state != State.Upload ) ) {
                    EnableControls(false);
                    UpdateSelectedPlanSize();
                    UpdateCalcAndUploadButton();
                }
            }
            catch (Exception ex)
            {
                Common.GetLogger().Error("容量計算中にエラーが発生しました");
                Common.GetLogger().Error($"message: {ex.ToString()}");
                int retcode = 0;
                int divcode = (int)ErrorCode.DoCompress;
                string ecode = divcode.ToString("000");
                string emsg = "容量計算中にエラーが発生しました。";
                int.TryParse(ex.Message, out retcode);
                emsg = emsg + "<" + ecode + "-" + retcode.ToString("000") + ">";
                MessageBox.Show(emsg, Common.GetMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// ツリービューを更新する
        /// </summary>
        /// <param name="info"></param>
        private void UpdateTreeView(CompressInfo info)
        {
            if( this.isBsMode ) {
                UpdatePlanNodeBsMode(info.plan_info);
                UpdateTreeNodeBsMode();
            } else {
                UpdatePlanNodeBkMode(info.plan_info);
                UpdateBukkenNode(info.plan_info.bukken_id);
            }
        }

        /// <summary>
        /// Sums the checked plan sizes below the root and appends the total to the data_path
        /// caption.
        /// </summary>
        private void UpdateTreeNodeBsMode()
        {
            
            var bsNode = treeView_plan.Nodes[0];
            var allSize = UpdateTreeNodeBsMode(bsNode.Nodes);
            bsNode.Text = GetNodeText(this.data_path, allSize);
        }

        /// <summary>
        /// Sums the checked plan sizes below a node list and recaptions each folder with its
        /// subtotal. For example, two checked plans of 1 MB and 2 MB under folder A give A a 3 MB
        /// caption.
        /// </summary>
        private long UpdateTreeNodeBsMode(TreeNodeCollection nodes)
        {
            long result = 0;
            foreach( TreeNode item in nodes ) {
                if( ( item.Tag != null ) && ( item.Tag is PlanInfo ) ) {
                    // プラン
                    var plan = item.Tag as PlanInfo;
                    result += plan.is_upload?plan.file_size: 0;
                } else {
                    long folderSize = UpdateTreeNodeBsMode(item.Nodes);
                    result += folderSize;
                    // The caption is rebuilt from the node's key, which holds the bare folder
                    // name, so repeated updates replace the size suffix instead of stacking it.
                    item.Text = GetNodeText(item.Name, folderSize);
                }
            }
            return result;
        }

        /// <summary>
        /// Recomputes the caption of one property from its checked plans' sizes.
        /// </summary>
        private void UpdateBukkenNode(string bukken_id)
        {
            // A property removed by filtering has no node, so there is no caption to update.
            if( !this.treeView_plan.Nodes[0].Nodes.ContainsKey(bukken_id) ) {
                return;
            }
            var bukken = this.infos.Find(x => x.id == bukken_id);
            long file_size = 0;
            var node = this.treeView_plan.Nodes[0].Nodes[bukken_id];
            foreach( var p in bukken.infos ) {
                file_size += p.is_upload ? p.file_size : 0;
            }
            // Built from the stored property name, so the old size suffix is replaced rather than
            // extended.
            node.Text = GetNodeText(bukken.name, file_size);
        }
        /// <summary>
        /// プランノードのテキスト取得
        /// </summary>
        /// <param name="plan_info"></param>
        /// <returns></returns>
        private string GetPlanText(PlanInfo plan_info)
        {
            // Sizes are shown only after compression has measured the plan.
            if( !plan_info.is_compress ) {
                return plan_info.name;
            }
            return plan_info.name + "（" + Common.ToReadableSize(plan_info.file_size) + "）";
        }

        /// <summary>
        /// 物件グループノードのテキスト取得
        /// </summary>
        /// <param name="baseText"></param>
        /// <param name="file_size"></param>
        /// <returns></returns>
        private string GetNodeText(string baseText, long file_size)
        {
            // A zero size (not yet measured, or nothing selected) shows the bare name with no size
            // suffix.
            if( 0 >= file_size ) {
                return baseText;
            }
            return baseText + "（" + Common.ToReadableSize(file_size) + "）";
        }
        /// <summary>
        /// プランノードの更新
        /// </summary>
        /// <param name="plan_info"></param>
        private void UpdatePlanNodeBsMode(PlanInfo plan_info)
        {
            Common.GetLogger().Trace("プランノードの更新開始");

            var planNodes = this.treeView_plan.Nodes[0].Nodes.Find(plan_info.id, true);
            // Same single-match rule as when reading checks: the node is updated only if exactly
            // one node has this plan's id.
            if( planNodes != null && planNodes.Count() == 1 ) {
                planNodes[0].Text = GetPlanText(plan_info);
                // The Tag is replaced with the reported object, so the size sums read its
                // file_size.
                planNodes[0].Tag = plan_info;
            }

            Common.GetLogger().Trace("プランノードの更新終了");
        }

        /// <summary>
        /// Finds the plan node through its property node. When filtering removed either node,
        /// nothing changes.
        /// </summary>
        private void UpdatePlanNodeBkMode(PlanInfo plan_info)
        {
            Common.GetLogger().Trace("プランノードの更新開始");
            var bukkenNode = this.treeView_plan.Nodes[0].Nodes[plan_info.bukken_id];
            if( bukkenNode != null ) {
                var planNode = bukkenNode.Nodes[plan_info.id];
                if( planNode != null ) {
                    planNode.Text = GetPlanText(plan_info);
                    planNode.Tag = plan_info;
                }
            }
            Common.GetLogger().Trace("プランノードの更新終了");
        }


        /// <summary>
        /// 処理中のフォーム編集の可不可設定処理
        /// </summary>
        /// <param name="is_process_start"></param>
        private void EnableControls(bool is_process_start)
        {
            this.button_narrow_down.Enabled = !is_process_start;
            this.staffComboBox.Enabled = !is_process_start;
            this.startDateTimePicker.Enabled = this.endDateTimePicker.Enabled = !is_process_start;
            this.checkBox_eigyo.Enabled = this.checkBox_sekkei.Enabled = this.checkBox_sekisan.Enabled = this.checkBox_kouji.Enabled = !is_process_start;
            this.calcCapacitybutton.Enabled = !is_process_start;
            // Upload stays disabled whenever no upload is possible, regardless of the processing
            // state.
            this.button_upload.Enabled = !no_upload && !is_process_start;
            this.button_close.Enabled = !is_process_start;
            // The notice label shows only during processing. UpdateCapacityMessage makes it
            // visible again for the over-limit warning.
            this.label_notify.Visible = is_process_start;
            this.checkBox_export.Enabled = !is_process_start;
            this.button_narrow_delete.Enabled = !is_process_start;
            this.checkBox_skip.Enabled = !is_process_start;
            this.treeView_plan.Enabled = !is_process_start;
            if( is_process_start )
            {
                // The window's close command is greyed while processing and restored afterwards,
                // so the form cannot be closed mid-run.
                EnableMenuItem(GetSystemMenu(this.Handle, 0), SC_CLOSE, MF_GRAYED);
            }
            else
            {
                EnableMenuItem(GetSystemMenu(this.Handle, 0), SC_CLOSE, MF_BYCOMMAND);
            }
        }

        /// <summary>
        /// ヘルプボタンを押したときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_help_Click(object sender, EventArgs e)
        {
            Common.StartHelpManager(this.isBsMode ? "BS_UPLOADTOOL" : "BK_UPLOADTOOL");
        }

        /// <summary>
        /// 閉じるボタンを押したときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_close_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        // 担当者チェックボックスのトグル
        private void checkBox_eigyo_CheckedChanged(object sender, EventArgs e)
        {
            roleCheckBoxChanged();
        }

        private void checkBox_sekkei_CheckedChanged(object sender, EventArgs e)
        {
            roleCheckBoxChanged();
        }

        private void checkBox_sekisan_CheckedChanged(object sender, EventArgs e)
        {
            roleCheckBoxChanged();
        }

        private void checkBox_kouji_CheckedChanged(object sender, EventArgs e)
        {
            roleCheckBoxChanged();
        }

        // プルダウンの担当者を変更する
        private void roleCheckBoxChanged()
        {
            this.target_staffs.Clear();
            bool eigyoCheck = checkBox_eigyo.Checked;
            bool sekkeiCheck = checkBox_sekkei.Checked;
            bool sekisanCheck = checkBox_sekisan.Checked;
            bool koujiCheck = checkBox_kouji.Checked;
            // The data source is detached before clearing items, since a bound ComboBox does not
            // allow Items.Clear.
            this.staffComboBox.DataSource = null;
            this.staffComboBox.Items.Clear();
            // 全部のチェックボックスが非チェックの場合
            if( !( eigyoCheck || sekkeiCheck || sekisanCheck || koujiCheck ) ) {
                // With no role ticked, every staff member is offered.
                this.target_staffs.AddRange( this.all_staffs );
            } else {
                foreach( StaffInfo staff in this.all_staffs ) {
                    if( ( eigyoCheck && staff.eigyo_staff )
                      || ( sekkeiCheck && staff.sekkei_staff )
                      || ( sekisanCheck && staff.sekisan_staff )
                      || ( koujiCheck && staff.kouji_staff ) ) {
                        this.target_staffs.Add(staff);
                    }
                }
            }
            // Binding to target_staffs replaces the previous item list.
            this.staffComboBox.DataSource = this.target_staffs;
            this.staffComboBox.DisplayMember = "name";
            this.staffComboBox.ValueMember = "code";
        }

        /// <summary>
        /// ウインドウのサイズが変わったときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectUploadPlanForm_SizeChanged(object sender, EventArgs e)
        {
            UpdateUsageLabel();
        }

        /// <summary>
        /// 絞り込み解除ボタンを押したときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_narrow_delete_Click(object sender, EventArgs e)
        {
            startDateTime = null;
            setDateTimePicker(startDateTime);

            //終了日
            endDateTimePicker.Value = System.DateTime.Now.Date;

            //担当者（全チェックボックスを外す）
            checkBox_eigyo.Checked = false;
            checkBox_sekkei.Checked = false;
            checkBox_sekisan.Checked = false;
            checkBox_kouji.Checked = false;

            //エクスポートプラン
            checkBox_export.Checked = false;

            SetTreeItem();
        }

        /// <summary>
        /// サーバーにアップロードする前に作成したファイルを削除する
        /// </summary>
        private void delete_tempFile()
        {
            if( isBsMode ) {
                planInfos.ForEach((i) => {
                    // Only plans that were compressed have an archive to remove.
                    if( i.is_compress ) {
                        if( System.IO.File.Exists(i.zip_path) ) {
                            System.IO.File.Delete(i.zip_path);
                        }
                    }
                });
            } else {
                foreach (BukkenInfo bk in infos)
                {
                    foreach (var plan in bk.infos)
                    {
                        if (plan.is_compress)
                        {
                            if (System.IO.File.Exists(plan.zip_path))
                            {
                                System.IO.File.Delete(plan.zip_path);
                            }
                        }
                    }
                }
            }
            // テンポラリのカタログ画像のファイルを削除する
            string path = System.IO.Path.Combine(Common.GetAsCloudTempPath(), "THUMB.zip");
            if( System.IO.File.Exists(path) ) {
                System.IO.File.Delete(path);
            }
        }

        /// <summary>
        /// フォームクロースイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectUploadPlanForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The skip setting is saved before the temporary archives are deleted on close.
            SetSkipCheck_Ini();
            //一時ファイル削除
            delete_tempFile();
        }

        /// <summary>
        /// Changes the upload button at once, because the skip option decides whether unmeasured
        /// plans may be uploaded.
        /// </summary>
        private void checkBox_skip_CheckedChanged(object sender, EventArgs e)
        {
            this.skip_calc_capacity = this.checkBox_skip.Checked;
            UpdateUploadButton();
        }

        /// <summary>
        /// Reads key SkipCheck in section SelectUploadPlan of this tool's ini file.
        /// SetSkipCheck_Ini writes "Y" or "N" there when the form closes.
        /// </summary>
        private bool GetSkipCheck_Ini()
        {
            string skip_str = "";
            IniFile ini = new IniFile(Common.GetWebBkAccessIniFilePath());
            ini.GetIniString("SelectUploadPlan", "SkipCheck", out skip_str);
            // Only "Y" turns skipping on. A missing or other value means off.
            return skip_str == "Y";
        }

        /// <summary>
        /// Saves the current checkbox state as "Y" or "N" for the next time the form opens.
        /// </summary>
        private void SetSkipCheck_Ini()
        {
            IniFile ini = new IniFile(Common.GetWebBkAccessIniFilePath());
            if( this.checkBox_skip.Checked ) {
                ini.SetIniString("SelectUploadPlan", "SkipCheck", "Y");
            } else {
                ini.SetIniString("SelectUploadPlan", "SkipCheck", "N");
            }
        }

        /// <summary>
        /// アップロード先の施主名を選択のチェックボックスをチェックしたときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkBox_select_CheckedChanged(object sender, EventArgs e)
        {
            // Picking an owner is possible only when the box is ticked and the user is logged in.
            // Enabling it reloads the owner list.
            this.comboBox_seshu.Enabled = this.checkBox_select.Checked && !this.no_upload;
            // Unticking disables the box, and GetSelectedArticleInfo then returns no owner.
            if( this.comboBox_seshu.Enabled ) {
                InitUploadTarget();
            }
        }

        #region フォームデザイン

        /// <summary>
        /// Holds the components created with this container, such as the tooltip, so they are
        /// disposed with the form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the contained components before the base form releases its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if( disposing && ( components != null ) ) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out every control and attaches its events. The handlers for Load,
        /// SizeChanged and FormClosing are attached at the end. Controls that the code reveals
        /// later start hidden, and the upload and owner controls start disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectUploadPlanForm));
            this.button_upload = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label_plan_capacity = new System.Windows.Forms.Label();
            this.calcCapacitybutton = new System.Windows.Forms.Button();
            this.button_close = new System.Windows.Forms.Button();
            this.button_help = new System.Windows.Forms.Button();
            this.capacityLabel = new System.Windows.Forms.Label();
            this.planCapacityLabel = new System.Windows.Forms.Label();
            this.dataCapacityLabel = new System.Windows.Forms.Label();
            this.otherCapacityLabel = new System.Windows.Forms.Label();
            this.freeCapacityLabel = new System.Windows.Forms.Label();
            this.capacityToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.button_narrow_down = new System.Windows.Forms.Button();
            this.startDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.endDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.staffComboBox = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label_staff = new System.Windows.Forms.Label();
            this.checkBox_eigyo = new System.Windows.Forms.CheckBox();
            this.checkBox_sekkei = new System.Windows.Forms.CheckBox();
            this.checkBox_sekisan = new System.Windows.Forms.CheckBox();
            this.checkBox_kouji = new System.Windows.Forms.CheckBox();
            this.label_notify = new System.Windows.Forms.Label();
            this.button_narrow_delete = new System.Windows.Forms.Button();
            this.label_warning = new System.Windows.Forms.Label();
            this.checkBox_export = new System.Windows.Forms.CheckBox();
            this.checkBox_skip = new System.Windows.Forms.CheckBox();
            this.panel_load = new System.Windows.Forms.Panel();
            this.label_load = new System.Windows.Forms.Label();
            this.progressBar_load = new System.Windows.Forms.ProgressBar();
            this.checkBox_select = new System.Windows.Forms.CheckBox();
            this.comboBox_seshu = new System.Windows.Forms.ComboBox();
            this.mastersCapacityLabel = new System.Windows.Forms.Label();
            this.treeView_plan = new TreeViewEx();
            this.panel_load.SuspendLayout();
            this.SuspendLayout();
            // 
            // button_upload
            // 
            this.button_upload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_upload.Enabled = false;
            this.button_upload.Location = new System.Drawing.Point(281, 597);
            this.button_upload.Name = "button_upload";
            this.button_upload.Size = new System.Drawing.Size(98, 24);
            this.button_upload.TabIndex = 26;
            this.button_upload.Text = "アップロード";
            this.button_upload.UseVisualStyleBackColor = true;
            this.button_upload.Click += new System.EventHandler(this.button_upload_Click);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label1.Location = new System.Drawing.Point(9, 452);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(411, 30);
            this.label1.TabIndex = 2;
            this.label1.Text = "Madric Driveにアップロードしたいデータを選択してください。\r\n事前に容量計算を行い、アップロードデータ容量を確認してからアップロードしてください。";
            // 
            // label_plan_capacity
            // 
            this.label_plan_capacity.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label_plan_capacity.AutoSize = true;
            this.label_plan_capacity.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label_plan_capacity.Location = new System.Drawing.Point(126, 498);
            this.label_plan_capacity.Name = "label_plan_capacity";
            this.label_plan_capacity.Size = new System.Drawing.Size(324, 15);
            this.label_plan_capacity.TabIndex = 17;
            this.label_plan_capacity.Text = "容量計算をクリックするとアップロード対象の物件容量を表示します。";
            // 
            // calcCapacitybutton
            // 
            this.calcCapacitybutton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.calcCapacitybutton.Location = new System.Drawing.Point(12, 493);
            this.calcCapacitybutton.Name = "calcCapacitybutton";
            this.calcCapacitybutton.Size = new System.Drawing.Size(108, 24);
            this.calcCapacitybutton.TabIndex = 16;
            this.calcCapacitybutton.Text = "容量計算";
            this.calcCapacitybutton.UseVisualStyleBackColor = true;
            this.calcCapacitybutton.Click += new System.EventHandler(this.calcCapacitybutton_Click);
            // 
            // button_close
            // 
            this.button_close.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_close.Location = new System.Drawing.Point(385, 597);
            this.button_close.Name = "button_close";
            this.button_close.Size = new System.Drawing.Size(96, 24);
            this.button_close.TabIndex = 27;
            this.button_close.Text = "閉じる";
            this.button_close.UseVisualStyleBackColor = true;
            this.button_close.Click += new System.EventHandler(this.button_close_Click);
            // 
            // button_help
            // 
            this.button_help.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_help.Location = new System.Drawing.Point(487, 597);
            this.button_help.Name = "button_help";
            this.button_help.Size = new System.Drawing.Size(96, 24);
            this.button_help.TabIndex = 28;
            this.button_help.Text = "ヘルプ";
            this.button_help.UseVisualStyleBackColor = true;
            this.button_help.Click += new System.EventHandler(this.button_help_Click);
            // 
            // capacityLabel
            // 
            this.capacityLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.capacityLabel.AutoSize = true;
            this.capacityLabel.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.capacityLabel.Location = new System.Drawing.Point(9, 530);
            this.capacityLabel.Name = "capacityLabel";
            this.capacityLabel.Size = new System.Drawing.Size(116, 15);
            this.capacityLabel.TabIndex = 18;
            this.capacityLabel.Text = "Madric Drive容量：";
            this.capacityLabel.Visible = false;
            // 
            // planCapacityLabel
            // 
            this.planCapacityLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.planCapacityLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(187)))), ((int)(((byte)(44)))), ((int)(((byte)(70)))));
            this.planCapacityLabel.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.planCapacityLabel.ForeColor = System.Drawing.Color.Transparent;
            this.planCapacityLabel.Location = new System.Drawing.Point(12, 550);
            this.planCapacityLabel.Name = "planCapacityLabel";
            this.planCapacityLabel.Size = new System.Drawing.Size(76, 25);
            this.planCapacityLabel.TabIndex = 19;
            this.planCapacityLabel.Text = "プラン";
            this.planCapacityLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.capacityToolTip.SetToolTip(this.planCapacityLabel, "GB");
            this.planCapacityLabel.Visible = false;
            // 
            // dataCapacityLabel
            // 
            this.dataCapacityLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.dataCapacityLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(38)))), ((int)(((byte)(131)))), ((int)(((byte)(160)))));
            this.dataCapacityLabel.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.dataCapacityLabel.ForeColor = System.Drawing.Color.Transparent;
            this.dataCapacityLabel.Location = new System.Drawing.Point(77, 550);
            this.dataCapacityLabel.Name = "dataCapacityLabel";
            this.dataCapacityLabel.Size = new System.Drawing.Size(86, 25);
            this.dataCapacityLabel.TabIndex = 20;
            this.dataCapacityLabel.Text = "コンテンツ";
            this.dataCapacityLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.dataCapacityLabel.Visible = false;
            // 
            // otherCapacityLabel
            // 
            this.otherCapacityLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.otherCapacityLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(91)))), ((int)(((byte)(158)))), ((int)(((byte)(64)))));
            this.otherCapacityLabel.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.otherCapacityLabel.ForeColor = System.Drawing.Color.Transparent;
            this.otherCapacityLabel.Location = new System.Drawing.Point(160, 550);
            this.otherCapacityLabel.Name = "otherCapacityLabel";
            this.otherCapacityLabel.Size = new System.Drawing.Size(119, 25);
            this.otherCapacityLabel.TabIndex = 21;
            this.otherCapacityLabel.Text = "ページ";
            this.otherCapacityLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.otherCapacityLabel.Visible = false;
            // 
            // freeCapacityLabel
            // 
            this.freeCapacityLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.freeCapacityLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(216)))), ((int)(((byte)(216)))), ((int)(((byte)(216)))));
            this.freeCapacityLabel.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.freeCapacityLabel.Location = new System.Drawing.Point(368, 550);
            this.freeCapacityLabel.Name = "freeCapacityLabel";
            this.freeCapacityLabel.Size = new System.Drawing.Size(215, 25);
            this.freeCapacityLabel.TabIndex = 22;
            this.freeCapacityLabel.Text = "空き容量";
            this.freeCapacityLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.freeCapacityLabel.Visible = false;
            // 
            // button_narrow_down
            // 
            this.button_narrow_down.Location = new System.Drawing.Point(480, 12);
            this.button_narrow_down.Name = "button_narrow_down";
            this.button_narrow_down.Size = new System.Drawing.Size(103, 44);
            this.button_narrow_down.TabIndex = 10;
            this.button_narrow_down.Text = "絞り込み";
            this.button_narrow_down.UseVisualStyleBackColor = true;
            this.button_narrow_down.Click += new System.EventHandler(this.button_narrow_down_Click);
            // 
            // startDateTimePicker
            // 
            this.startDateTimePicker.Location = new System.Drawing.Point(58, 12);
            this.startDateTimePicker.Name = "startDateTimePicker";
            this.startDateTimePicker.Size = new System.Drawing.Size(189, 23);
            this.startDateTimePicker.TabIndex = 1;
            this.startDateTimePicker.Value = new System.DateTime(2020, 10, 8, 0, 0, 0, 0);
            // 
            // endDateTimePicker
            // 
            this.endDateTimePicker.Location = new System.Drawing.Point(278, 12);
            this.endDateTimePicker.Name = "endDateTimePicker";
            this.endDateTimePicker.Size = new System.Drawing.Size(189, 23);
            this.endDateTimePicker.TabIndex = 2;
            this.endDateTimePicker.Value = new System.DateTime(2020, 11, 11, 0, 0, 0, 0);
            // 
            // staffComboBox
            // 
            this.staffComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.staffComboBox.FormattingEnabled = true;
            this.staffComboBox.Location = new System.Drawing.Point(58, 41);
            this.staffComboBox.Name = "staffComboBox";
            this.staffComboBox.Size = new System.Drawing.Size(189, 23);
            this.staffComboBox.TabIndex = 4;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label3.Location = new System.Drawing.Point(9, 18);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(43, 15);
            this.label3.TabIndex = 0;
            this.label3.Text = "更新日";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label4.Location = new System.Drawing.Point(253, 18);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(19, 15);
            this.label4.TabIndex = 14;
            this.label4.Text = "～";
            // 
            // label_staff
            // 
            this.label_staff.AutoSize = true;
            this.label_staff.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label_staff.Location = new System.Drawing.Point(9, 44);
            this.label_staff.Name = "label_staff";
            this.label_staff.Size = new System.Drawing.Size(43, 15);
            this.label_staff.TabIndex = 3;
            this.label_staff.Text = "担当者";
            // 
            // checkBox_eigyo
            // 
            this.checkBox_eigyo.AutoSize = true;
            this.checkBox_eigyo.Location = new System.Drawing.Point(256, 43);
            this.checkBox_eigyo.Name = "checkBox_eigyo";
            this.checkBox_eigyo.Size = new System.Drawing.Size(50, 19);
            this.checkBox_eigyo.TabIndex = 5;
            this.checkBox_eigyo.Text = "営業";
            this.checkBox_eigyo.UseVisualStyleBackColor = true;
            this.checkBox_eigyo.CheckedChanged += new System.EventHandler(this.checkBox_eigyo_CheckedChanged);
            // 
            // checkBox_sekkei
            // 
            this.checkBox_sekkei.AutoSize = true;
            this.checkBox_sekkei.Location = new System.Drawing.Point(312, 43);
            this.checkBox_sekkei.Name = "checkBox_sekkei";
            this.checkBox_sekkei.Size = new System.Drawing.Size(50, 19);
            this.checkBox_sekkei.TabIndex = 6;
            this.checkBox_sekkei.Text = "設計";
            this.checkBox_sekkei.UseVisualStyleBackColor = true;
            this.checkBox_sekkei.CheckedChanged += new System.EventHandler(this.checkBox_sekkei_CheckedChanged);
            // 
            // checkBox_sekisan
            // 
            this.checkBox_sekisan.AutoSize = true;
            this.checkBox_sekisan.Location = new System.Drawing.Point(368, 43);
            this.checkBox_sekisan.Name = "checkBox_sekisan";
            this.checkBox_sekisan.Size = new System.Drawing.Size(50, 19);
            this.checkBox_sekisan.TabIndex = 7;
            this.checkBox_sekisan.Text = "積算";
            this.checkBox_sekisan.UseVisualStyleBackColor = true;
            this.checkBox_sekisan.CheckedChanged += new System.EventHandler(this.checkBox_sekisan_CheckedChanged);
            // 
            // checkBox_kouji
            // 
            this.checkBox_kouji.AutoSize = true;
            this.checkBox_kouji.Location = new System.Drawing.Point(424, 43);
            this.checkBox_kouji.Name = "checkBox_kouji";
            this.checkBox_kouji.Size = new System.Drawing.Size(50, 19);
            this.checkBox_kouji.TabIndex = 8;
            this.checkBox_kouji.Text = "工事";
            this.checkBox_kouji.UseVisualStyleBackColor = true;
            this.checkBox_kouji.CheckedChanged += new System.EventHandler(this.checkBox_kouji_CheckedChanged);
            // 
            // label_notify
            // 
            this.label_notify.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label_notify.AutoSize = true;
            this.label_notify.Location = new System.Drawing.Point(12, 579);
            this.label_notify.Name = "label_notify";
            this.label_notify.Size = new System.Drawing.Size(76, 15);
            this.label_notify.TabIndex = 23;
            this.label_notify.Text = "通知メッセージ";
            this.label_notify.Visible = false;
            // 
            // button_narrow_delete
            // 
            this.button_narrow_delete.Location = new System.Drawing.Point(480, 61);
            this.button_narrow_delete.Name = "button_narrow_delete";
            this.button_narrow_delete.Size = new System.Drawing.Size(103, 26);
            this.button_narrow_delete.TabIndex = 11;
            this.button_narrow_delete.Text = "絞り込み解除";
            this.button_narrow_delete.UseVisualStyleBackColor = true;
            this.button_narrow_delete.Click += new System.EventHandler(this.button_narrow_delete_Click);
            // 
            // label_warning
            // 
            this.label_warning.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label_warning.AutoSize = true;
            this.label_warning.Location = new System.Drawing.Point(155, 602);
            this.label_warning.Name = "label_warning";
            this.label_warning.Size = new System.Drawing.Size(124, 15);
            this.label_warning.TabIndex = 25;
            this.label_warning.Text = "※事前に容量計算必要";
            this.label_warning.Visible = false;
            // 
            // checkBox_export
            // 
            this.checkBox_export.AutoSize = true;
            this.checkBox_export.Location = new System.Drawing.Point(368, 68);
            this.checkBox_export.Name = "checkBox_export";
            this.checkBox_export.Size = new System.Drawing.Size(106, 19);
            this.checkBox_export.TabIndex = 9;
            this.checkBox_export.Text = "エクスポートプラン";
            this.checkBox_export.UseVisualStyleBackColor = true;
            // 
            // checkBox_skip
            // 
            this.checkBox_skip.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBox_skip.AutoSize = true;
            this.checkBox_skip.Location = new System.Drawing.Point(12, 601);
            this.checkBox_skip.Name = "checkBox_skip";
            this.checkBox_skip.Size = new System.Drawing.Size(220, 19);
            this.checkBox_skip.TabIndex = 24;
            this.checkBox_skip.Text = "アップロードの前に容量計算を自動で行う";
            this.checkBox_skip.UseVisualStyleBackColor = true;
            this.checkBox_skip.CheckedChanged += new System.EventHandler(this.checkBox_skip_CheckedChanged);
            // 
            // panel_load
            // 
            this.panel_load.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.panel_load.Controls.Add(this.label_load);
            this.panel_load.Controls.Add(this.progressBar_load);
            this.panel_load.Location = new System.Drawing.Point(12, 452);
            this.panel_load.Name = "panel_load";
            this.panel_load.Size = new System.Drawing.Size(571, 30);
            this.panel_load.TabIndex = 15;
            // 
            // label_load
            // 
            this.label_load.AutoSize = true;
            this.label_load.Location = new System.Drawing.Point(3, 8);
            this.label_load.Name = "label_load";
            this.label_load.Size = new System.Drawing.Size(60, 15);
            this.label_load.TabIndex = 1;
            this.label_load.Text = "loading...";
            // 
            // progressBar_load
            // 
            this.progressBar_load.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar_load.Location = new System.Drawing.Point(131, 4);
            this.progressBar_load.Name = "progressBar_load";
            this.progressBar_load.Size = new System.Drawing.Size(440, 23);
            this.progressBar_load.TabIndex = 0;
            // 
            // checkBox_select
            // 
            this.checkBox_select.AutoSize = true;
            this.checkBox_select.Enabled = false;
            this.checkBox_select.Location = new System.Drawing.Point(12, 94);
            this.checkBox_select.Name = "checkBox_select";
            this.checkBox_select.Size = new System.Drawing.Size(169, 19);
            this.checkBox_select.TabIndex = 12;
            this.checkBox_select.Text = "アップロード先の施主名を選択";
            this.checkBox_select.UseVisualStyleBackColor = true;
            this.checkBox_select.CheckedChanged += new System.EventHandler(this.checkBox_select_CheckedChanged);
            // 
            // comboBox_seshu
            // 
            this.comboBox_seshu.Enabled = false;
            this.comboBox_seshu.FormattingEnabled = true;
            this.comboBox_seshu.Location = new System.Drawing.Point(187, 92);
            this.comboBox_seshu.Name = "comboBox_seshu";
            this.comboBox_seshu.Size = new System.Drawing.Size(396, 23);
            this.comboBox_seshu.TabIndex = 13;
            // 
            // mastersCapacityLabel
            // 
            this.mastersCapacityLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.mastersCapacityLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(76)))), ((int)(((byte)(77)))), ((int)(((byte)(102)))));
            this.mastersCapacityLabel.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.mastersCapacityLabel.ForeColor = System.Drawing.Color.Transparent;
            this.mastersCapacityLabel.Location = new System.Drawing.Point(278, 550);
            this.mastersCapacityLabel.Name = "mastersCapacityLabel";
            this.mastersCapacityLabel.Size = new System.Drawing.Size(94, 25);
            this.mastersCapacityLabel.TabIndex = 21;
            this.mastersCapacityLabel.Text = "マスター";
            this.mastersCapacityLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.mastersCapacityLabel.Visible = false;
            // 
            // treeView_plan
            // 
            this.treeView_plan.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.treeView_plan.Location = new System.Drawing.Point(12, 119);
            this.treeView_plan.Name = "treeView_plan";
            this.treeView_plan.ShowLines = false;
            this.treeView_plan.Size = new System.Drawing.Size(571, 330);
            this.treeView_plan.TabIndex = 14;
            this.treeView_plan.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView_plan_AfterCheck);
            this.treeView_plan.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView_plan_NodeMouseClick);
            // 
            // SelectUploadPlanForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(598, 633);
            this.Controls.Add(this.comboBox_seshu);
            this.Controls.Add(this.checkBox_select);
            this.Controls.Add(this.panel_load);
            this.Controls.Add(this.checkBox_skip);
            this.Controls.Add(this.checkBox_export);
            this.Controls.Add(this.label_warning);
            this.Controls.Add(this.label_notify);
            this.Controls.Add(this.checkBox_kouji);
            this.Controls.Add(this.checkBox_sekisan);
            this.Controls.Add(this.checkBox_sekkei);
            this.Controls.Add(this.checkBox_eigyo);
            this.Controls.Add(this.label_staff);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.staffComboBox);
            this.Controls.Add(this.endDateTimePicker);
            this.Controls.Add(this.startDateTimePicker);
            this.Controls.Add(this.button_narrow_delete);
            this.Controls.Add(this.button_narrow_down);
            this.Controls.Add(this.freeCapacityLabel);
            this.Controls.Add(this.mastersCapacityLabel);
            this.Controls.Add(this.otherCapacityLabel);
            this.Controls.Add(this.dataCapacityLabel);
            this.Controls.Add(this.planCapacityLabel);
            this.Controls.Add(this.capacityLabel);
            this.Controls.Add(this.button_help);
            this.Controls.Add(this.button_close);
            this.Controls.Add(this.calcCapacitybutton);
            this.Controls.Add(this.label_plan_capacity);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button_upload);
            this.Controls.Add(this.treeView_plan);
            this.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MinimumSize = new System.Drawing.Size(614, 631);
            this.Name = "SelectUploadPlanForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SelectUploadPlanForm_FormClosing);
            this.Load += new System.EventHandler(this.SelectUploadPlanForm_Load);
            this.SizeChanged += new System.EventHandler(this.SelectUploadPlanForm_SizeChanged);
            this.panel_load.ResumeLayout(false);
            this.panel_load.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The tree code here uses only standard TreeView members on this control: checkboxes,
        /// nodes, expansion, selection and the check and click events.
        /// </summary>
        private TreeViewEx treeView_plan;
        private System.Windows.Forms.Button button_upload;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label_plan_capacity;
        private System.Windows.Forms.Button calcCapacitybutton;
        private System.Windows.Forms.Button button_close;
        private System.Windows.Forms.Button button_help;
        private System.Windows.Forms.Label capacityLabel;
        /// <summary>
        /// The usage segments are resized and moved at run time by UpdateUsageLabel, so their
        /// layout sizes are only starting values.
        /// </summary>
        private System.Windows.Forms.Label planCapacityLabel;
        private System.Windows.Forms.Label dataCapacityLabel;
        private System.Windows.Forms.Label otherCapacityLabel;
        private System.Windows.Forms.Label freeCapacityLabel;
        /// <summary>
        /// Carries the exact GB figure for each segment, including segments too narrow for a
        /// caption.
        /// </summary>
        private System.Windows.Forms.ToolTip capacityToolTip;
        private System.Windows.Forms.Button button_narrow_down;
        private System.Windows.Forms.DateTimePicker startDateTimePicker;
        private System.Windows.Forms.DateTimePicker endDateTimePicker;
        private System.Windows.Forms.ComboBox staffComboBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label_staff;
        private System.Windows.Forms.CheckBox checkBox_eigyo;
        private System.Windows.Forms.CheckBox checkBox_sekkei;
        private System.Windows.Forms.CheckBox checkBox_sekisan;
        private System.Windows.Forms.CheckBox checkBox_kouji;
        private System.Windows.Forms.Label label_notify;
        private System.Windows.Forms.Button button_narrow_delete;
        private System.Windows.Forms.Label label_warning;
        private System.Windows.Forms.CheckBox checkBox_export;
        private System.Windows.Forms.CheckBox checkBox_skip;
        /// <summary>
        /// The loading panel overlaps the help text and is hidden once the lists are read.
        /// </summary>
        private System.Windows.Forms.Panel panel_load;
        private System.Windows.Forms.Label label_load;
        private System.Windows.Forms.ProgressBar progressBar_load;
        private System.Windows.Forms.CheckBox checkBox_select;
        private System.Windows.Forms.ComboBox comboBox_seshu;
        private System.Windows.Forms.Label mastersCapacityLabel;

        #endregion
    }
}
