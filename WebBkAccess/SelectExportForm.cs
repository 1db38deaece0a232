/*
 * Shows a dialog that lets the user pick one export destination from a tree whose selectable nodes
 * carry a radio image, in one of two modes fixed by the constructor flag. In folder mode it scans
 * the directory tree under a data path and shows folders. Plan folders, whose names end with the
 * plan key, appear as leaves that cannot be chosen. In database mode it reads bukken entries and
 * their plans from a database file, and each bukken is a selectable node with its plans beneath
 * it. Loading runs on a worker thread, reports progress to the UI thread through Invoke, and then
 * builds the tree, or shows a message and closes the form on failure. A click on a radio image
 * records the choice in outputTarget and enables button_export, which carries DialogResult.OK.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using WebBkAccess.Properties;

namespace WebBkAccess
{
    public class SelectExportForm : Form
    {
        #region プロパティ
        /// <summary>
        /// This stays null until the first click on a radio image. In folder mode it becomes the
        /// clicked node's FullPath, which starts with the root text bsDataPath. In database mode it
        /// becomes the clicked BukkenInfo's id, or "" when the node's Tag is not a BukkenInfo.
        /// </summary>
        public string outputTarget { get; private set; }
        #endregion

        /// <summary>
        /// ラジオボタン（オフ・オン）のイメージインデックス
        /// </summary>
        public static readonly int RADIOOFF = 0;
        /// <summary>
        /// These indexes follow the image order set in InitializeComponent, where key 0 is
        /// radio_off.png and key 1 is radio_on.png.
        /// </summary>
        public static readonly int RADIOON = 1;

        /// <summary>
        /// プランフォルダのキー
        /// </summary>
        public static readonly string PLAN_FOLDER_KEY = ".cg";

        /// <summary>
        /// 物件リスト
        /// </summary>
        private List<BukkenInfo> bukkenInfos = new List<BukkenInfo>();

        /// <summary>
        /// プランパスのリスト
        /// </summary>
        private List<string> planPaths = new List<string>();

        /// <summary>
        /// 物件管理データベースのパス
        /// </summary>
        private string bkDataPath = Common.GetBukkenMdbPath(Common.GetCGBKDataPath(false));

        /// <summary>
        /// 物件選択データのパス
        /// </summary>
        private string bsDataPath = Common.GetBukkenSentakuDataPath(false);
        #region アンマネージドコード
        /// <summary>
        /// EnableControls uses these two imports to grey out and restore the Close command of the
        /// window's system menu. Passing 0 as bRevert returns the current menu handle instead of
        /// resetting the menu.
        /// </summary>
        [DllImport("USER32.DLL", EntryPoint = "GetSystemMenu")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, uint bRevert);

        [DllImport("USER32.DLL", EntryPoint = "EnableMenuItem")]
        private static extern uint EnableMenuItem(IntPtr hMenu, uint nPosition, uint wFlags);

        /// <summary>
        /// MF_BYCOMMAND is 0, the same value as the Win32 MF_ENABLED flag, so passing it alone
        /// re-enables SC_CLOSE after MF_GRAYED disabled it.
        /// </summary>
        private const UInt32 SC_CLOSE = 0xf060;
        private const UInt32 MF_BYCOMMAND = 0x0;
        private const UInt32 MF_GRAYED = 0x01;
        #endregion

        /// <summary>
        /// When this is true the form runs in folder mode; when false it runs in database mode. The
        /// flag picks the icon, title, guide text, loader, tree builder, stored target and help
        /// key.
        /// </summary>
        private bool output_bs;
        public SelectExportForm(bool output_bs)
        {
            InitializeComponent();
            // The flag is stored before Load fires, and Load is the first place that reads it.
            this.output_bs = output_bs;
        }
        private void SelectExportForm_Load(object sender, EventArgs e)
        {
            Icon = output_bs ? Resources.CG2000 : Resources.CGBK;
            treeView_target.DrawMode = TreeViewDrawMode.OwnerDrawAll;
            // This runs after InitializeComponent has attached imageList_treeview, so the image
            // count it reads is the real one. Nodes built later that set their own index are not
            // affected.
            ensureDefaultImageIndex(treeView_target);
            InitForm();
        }
        /// <summary>
        /// ツリービューのデフォルトのイメージインデックスを設定する
        /// </summary>
        private void ensureDefaultImageIndex(TreeViewEx tree)
        {
            // イメージリスト外のインデックスを既定にして、既定ではイメージを表示しない
            if (tree.ImageList != null)
            {
                // An index one past the last image makes nodes without an explicit index draw no
                // radio, because the owner-drawn tree is left with nothing valid to draw for them.
                tree.ImageIndex = tree.ImageList.Images.Count;
                tree.SelectedImageIndex = tree.ImageList.Images.Count;
            }
        }
        /// <summary>
        /// 前に読み込んだデータをクリアし、非同期でデータ読み込み
        /// </summary>
        private async void InitForm()
        {
            // Passing true disables the tree and the browse button and greys out the system-menu
            // Close while loading. AfterLoaded passes false to turn them back on.
            EnableControls(true);
            // A target picked in the tree before a reload is not in the new tree.
            button_export.Enabled = false;
            // The title and label depend only on output_bs, so a reload started from the browse
            // button leaves them unchanged.
            InitTitle();
            InitLabel();

            // The list is loaded on a worker thread. Every touch of a control from inside it has
            // to go through Invoke, which is why the load callbacks, Close and AfterLoaded are all
            // marshalled back to the UI thread. A load that closed the form ends there.
            await Task.Run(() =>
            {
                try
                {
                    // Both loaders run here on the worker thread, so each of their control updates
                    // goes through Invoke.
                    GetTargetList();
                }
                catch (Exception e)
                {
                    // A list that cannot be read (a database that its provider cannot open) closes the
                    // form as a missing database does.
                    Common.GetLogger().Error("物件・プランリストの取得に失敗しました：" + e.Message);
                    MessageBox.Show(e.Message, Common.GetMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    Invoke((Action)Close);
                }
                // When the form is shown modally, Close sets DialogResult to Cancel. A load that
                // closed the form therefore does not reach AfterLoaded.
                if (DialogResult == DialogResult.None)
                    Invoke((Action)AfterLoaded);
            });
        }
        /// <summary>
        /// コントロールを有効・無効化する
        /// </summary>
        private void EnableControls(bool is_process_start)
        {
            // The browse controls exist only for folder mode. This line reruns on every load but
            // gives the same result each time.
            label_refPath.Visible = button_refPath.Visible = output_bs;

            button_refPath.Enabled = !is_process_start;
            treeView_target.Enabled = !is_process_start;

            if (is_process_start)
                EnableMenuItem(GetSystemMenu(Handle, 0), SC_CLOSE, MF_GRAYED);
            else
                EnableMenuItem(GetSystemMenu(Handle, 0), SC_CLOSE, MF_BYCOMMAND);
        }
        /// <summary>
        /// タイトルの初期化
        /// </summary>
        private void InitTitle()
        {
            Text = output_bs ? "物件選択へエクスポート" : "物件管理へエクスポート";
        }
        /// <summary>
        /// ラベルの初期化
        /// </summary>
        private void InitLabel()
        {
            label_guide.Text = output_bs ? "エクスポート先のフォルダを選択してください" : "エクスポート先の施主名を選択してください";
        }
        /// <summary>
        /// ツリーに追加する値を取得する
        /// </summary>
        private void GetTargetList()
        {
            // In folder mode the bool result is ignored, so a folder with no subfolders still
            // reaches AfterLoaded and shows only the root node. Database mode closes the form
            // itself when loading fails.
            if (output_bs)
                GetTargetListBsMode();
            else
                GetTargetListBkMode();
        }
        /// <summary>
        /// （物件選択へエクスポート）ツリーに表示するリストの取得
        /// </summary>
        /// <returns>取得結果</returns>
        private bool GetTargetListBsMode()
        {
            planPaths.Clear();
            // Assigning a new list here replaces the one that Clear just emptied. When the folder
            // is changed, the tree is rebuilt only from the new scan.
            planPaths = GetTargetDirectories(Common.EnumerateDirectories(bsDataPath, "*", SearchOption.TopDirectoryOnly).ToList());

            //ロードウィンドウを隠す
            Invoke((Action)(() => { panel_load.Hide(); }));

            // This is true when at least one non-hidden folder was found. GetTargetList does not
            // use the result.
            return 0 < planPaths.Count;
        }
        /// <summary>
        /// フォルダパスのリスト取得
        /// 隠しフォルダを除去する
        /// プランフォルダは取得するが、その配下の要素は取得しない
        /// </summary>
        /// <param name="list">元になるフォルダパスのリスト</param>
        /// <returns>取得したフォルダパスのリスト</returns>
        private List<string> GetTargetDirectories(List<string> list)
        {
            // The result is a flat, depth-first list of full paths. It drives
            // InitTargetTreeBsMode, which rebuilds the hierarchy from the path segments.
            List<string> result = new List<string>();

            list.ForEach(item =>
            {
                // A hidden folder is skipped together with everything below it, because recursion
                // happens only for folders that pass this check. A folder counts as a plan folder
                // only when its path ends with the key. For example, "X\A.cg" is kept without
                // being scanned, while "X\A.cgx" is scanned further.
                if (!Common.IsHiddenDirectory(new DirectoryInfo(item)))
                {
                    // プランフォルダを含んでいるかどうか
                    // ラストにプランフォルダを含んでいたら
                    if (item.Contains(PLAN_FOLDER_KEY) && item.Substring(item.Length - PLAN_FOLDER_KEY.Length, PLAN_FOLDER_KEY.Length) == PLAN_FOLDER_KEY)
                        result.Add(item);
                    else
                    {
                        // A non-plan folder is added before its children. This keeps each parent
                        // ahead of its descendants in the list, and the recursion goes as deep as
                        // the folders nest.
                        result.Add(item);
                        result.AddRange(GetTargetDirectories(Common.EnumerateDirectories(item, "*", SearchOption.TopDirectoryOnly).ToList()));
                    }
                }
            });
            // Example: root contains A, which contains B.cg and C. The result is [A, A\B.cg, A\C],
            // each as a full path.
            return result;
        }
        /// <summary>
        /// （物件管理へエクスポート）ツリーに表示するリストの取得
        /// </summary>
        private void GetTargetListBkMode()
        {
            Common.GetLogger().Trace("D00_BUKKEN.mdbの有無チェック");
            // bkDataPath was resolved once when the field was initialized, so the same file is
            // checked again on each load.
            if (!File.Exists(bkDataPath))
            {
                Common.GetLogger().Warn("D00_BUKKEN.mdbは存在しない");
                MessageBox.Show("物件管理のデータベースファイルが見つかりません。", Common.GetMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                // This runs on the worker thread, so the MessageBox shows off the UI thread and
                // Close is invoked on it. InitForm then skips AfterLoaded.
                Invoke((Action)Close);
                return;
            }
            Common.GetLogger().Trace("D00_BUKKEN.mdbは存在した");

            Common.GetLogger().Trace("物件・プランリストの取得");
            // A false result ends the load with a message and a close, just like a missing file.
            if (!GetTargetListBkMode(bkDataPath))
            {
                Common.GetLogger().Warn("物件・プランは存在しない");
                MessageBox.Show("物件およびプランが見つかりません。", Common.GetMessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                Invoke((Action)Close);
                return;
            }
            Common.GetLogger().Trace("物件・プランは存在した");
        }
        /// <summary>
        /// （物件管理にエクスポート）物件リストの取得
        /// </summary>
        private bool GetTargetListBkMode(string mdbPath)
        {
            // The first callback sizes the progress bar and shows the load panel. The second
            // callback sets the current step. The third callback hides the panel.
            return Common.GetBukkenList(ref bukkenInfos, mdbPath, "", new List<string>(), (label, count) =>
            {
                Invoke((Action<int>)((_count) =>
                {
                    panel_load.Show();
                    label_load.Text = label;
                    progressBar_load.Minimum = 0;
                    // Minimum and Maximum are set before any step arrives, because setting
                    // ProgressBar.Value outside that range throws.
                    progressBar_load.Maximum = _count;
                }), count);
            }, step =>
            {
                Invoke((Action<int>)((_step) =>
                {
                    // The step values are expected to stay within 0 and the count given to the
                    // first callback.
                    progressBar_load.Value = _step;
                }), step);
            }, () =>
            {
                // This hides the load panel once the list has been read. The panel is shown again
                // only by the first callback of a later load.
                Invoke((Action)(() => { panel_load.Hide(); }));

            });
        }
        /// <summary>
        /// 取得完了後にコントロールを有効化する
        /// </summary>
        private void AfterLoaded()
        {
            // Enabling runs first, and the tree is then filled on the UI thread where AfterLoaded
            // was invoked.
            EnableControls(false);
            InitTargetTree();
        }
        /// <summary>
        /// エクスポート先のツリーを初期化する
        /// </summary>
        private void InitTargetTree()
        {
            Common.GetLogger().Trace("ツリーに項目の挿入開始");
            treeView_target.BeginUpdate();
            // Clearing removes the previous load's nodes, so choosing a new folder does not keep
            // stale branches. BeginUpdate defers repainting until EndUpdate.
            treeView_target.Nodes.Clear();
            if (output_bs)
                InitTargetTreeBsMode();
            else
                InitTargetTreeBkMode();
            treeView_target.EndUpdate();
            // ExpandAll is called after EndUpdate, so the tree opens fully expanded after each
            // load.
            treeView_target.ExpandAll();
            Common.GetLogger().Trace("ツリーに項目の挿入終了");
        }
        /// <summary>
        /// （物件選択へ転送）ツリーを初期化する
        /// </summary>
        private void InitTargetTreeBsMode()
        {
            // The root node carries the full data path as its text and has a radio, so choosing it
            // makes outputTarget equal to bsDataPath.
            TreeNode rootNode = new TreeNode(bsDataPath);
            rootNode.ImageIndex = rootNode.SelectedImageIndex = RADIOOFF;
            treeView_target.Nodes.Add(rootNode);

            planPaths.ForEach(path =>
            {
                // The path is made relative by removing bsDataPath and splitting on '\'. Empty
                // segments are dropped, so a leading separator adds no blank node. For example,
                // "<root>\A\B.cg" becomes ["A", "B.cg"].
                List<string> nodeNames = new List<string>(path.Replace(bsDataPath, "").Split('\\'));
                nodeNames.RemoveAll(s => s == "");
                // Each path adds at most one new node for each level below the root, because
                // existing folder nodes are found again by name.
                AddTreeNodes(rootNode, nodeNames);
            });
        }
        /// <summary>
        /// （物件選択へ転送）ツリーにノードを追加する
        /// </summary>
        private void AddTreeNodes(TreeNode parentNode, List<string> nodeNames)
        {
            // An empty list ends the recursion. This happens when a path reduces to no segments or
            // after the last segment has been handled.
            if (nodeNames.Count == 0) return;
            
            string name = nodeNames[0];

            // 該当要素がプランフォルダの場合
            if (name.EndsWith(PLAN_FOLDER_KEY))
            {
                // The plan key is removed from the shown name, so "B.cg" appears as "B". This node
                // is added without a key and is never descended into, so it stays a leaf.
                TreeNode pathNode = new TreeNode(name.Substring(0, name.Length - PLAN_FOLDER_KEY.Length));
                // NOIMAGE makes the click handler ignore this node, and the radio clear leaves it
                // as it is.
                pathNode.ImageIndex = pathNode.SelectedImageIndex = TreeViewEx.NOIMAGE;
                parentNode.Nodes.Add(pathNode);
            }
            else
            {
                // An existing child with the same name is reused, so paths that share a prefix
                // merge into one branch. Nodes are added with name as their key, which is what
                // lets Find match them.
                TreeNode folderNode =
                    (parentNode.Nodes.Find(name, false).Length != 0) ?
                    parentNode.Nodes.Find(name, false)[0] :
                    parentNode.Nodes.Add(name, name, RADIOOFF, RADIOOFF);

                // Example: ["A", "B.cg"] finds or creates A, then recurses with ["B.cg"], which
                // adds plan node "B" under A. Because parents come before children in the list, A
                // already exists when "A\B.cg" is processed.
                AddTreeNodes(folderNode, nodeNames.Skip(1).ToList());
            }
        }
        /// <summary>
        /// （物件管理へ転送）ツリーを初期化する
        /// </summary>
        private void InitTargetTreeBkMode()
        {
            // In database mode the root has no radio, so only bukken nodes can be chosen.
            TreeNode rootNode = new TreeNode("プランデータ");
            rootNode.ImageIndex = rootNode.SelectedImageIndex = TreeViewEx.NOIMAGE;
            treeView_target.Nodes.Add(rootNode);

            bukkenInfos.ForEach(info =>
            {
                TreeNode node = new TreeNode(info.name);
                node.ImageIndex = node.SelectedImageIndex = RADIOOFF;
                // The BukkenInfo in Tag is what the click handler reads to get the id that becomes
                // outputTarget.
                node.Tag = info;

                info.infos.ForEach(planInfo =>
                {
                    TreeNode childNode = new TreeNode(planInfo.name);
                    // Plan nodes show no radio and are given for display only.
                    childNode.ImageIndex = childNode.SelectedImageIndex = TreeViewEx.NOIMAGE;
                    childNode.Tag = planInfo;

                    node.Nodes.Add(childNode);
                });

                rootNode.Nodes.Add(node);
            });
        }
        /// <summary>
        /// エクスポート先のターゲットツリーでノードクリック時のイベントハンドラ
        /// </summary>
        private void treeView_target_MouseClick(object sender, MouseEventArgs e)
        {
            // One update block covers the radio clear and the new ON mark, so the tree repaints
            // once. A click outside an image changes no node, but the button state is still
            // rechecked.
            treeView_target.BeginUpdate();
            TreeViewHitTestInfo hitTestInfo = treeView_target.HitTest(e.Location);

            //クリックした場所がイメージならラジオのON・OFF切替（イメージのないノードは選べない）
            if (hitTestInfo.Location == TreeViewHitTestLocations.Image && hitTestInfo.Node.ImageIndex != TreeViewEx.NOIMAGE)
            {
                //ツリービューのラジオボタンをすべてオフにする
                AllNodeRadioOff(treeView_target.Nodes);

                //クリックされたノードのラジオボタンをオンにする
                hitTestInfo.Node.ImageIndex = hitTestInfo.Node.SelectedImageIndex = RADIOON;

                // 選択された施主をセットする
                if (output_bs)
                    outputTarget = hitTestInfo.Node.FullPath;
                else
                    outputTarget = hitTestInfo.Node.Tag is BukkenInfo ? (hitTestInfo.Node.Tag as BukkenInfo).id : "";
            }
            treeView_target.EndUpdate();

            // エクスポートボタンの使用可能状態を更新
            EnableExportButton();
        }
        /// <summary>
        /// コレクションの全部のノードからラジオを外す
        /// </summary>
        /// <param name="collection">コレクション</param>
        private void AllNodeRadioOff(TreeNodeCollection collection)
        {
            // The clear covers the whole subtree through recursion, so at most one node is ON
            // after each selecting click.
            foreach (TreeNode node in collection)
            {
                // Nodes marked NOIMAGE keep their state, so the radio clear never gives them a
                // radio image.
                if (node.ImageIndex != TreeViewEx.NOIMAGE)
                {
                    node.ImageIndex = node.SelectedImageIndex = RADIOOFF;
                }
                AllNodeRadioOff(node.Nodes);
            }
        }
        /// <summary>
        /// エクスポート選択状態に応じて、エクスポートボタンの使用可能状態を更新する
        /// </summary>
        private void EnableExportButton()
        {
            // This method only enables the button. InitForm is what disables it at each load, and
            // once one node is ON a later image click always leaves one node ON.
            foreach (TreeNode node in treeView_target.Nodes)
            {
                if (node.ImageIndex == RADIOON)
                {
                    button_export.Enabled = true;
                    return;
                }
                else
                {
                    if (EnableExportButton(node.Nodes))
                        return;
                }
            }
        }
        /// <summary>
        /// エクスポート選択状態に応じて、エクスポートボタンの使用可能状態を更新する
        /// </summary>
        private bool EnableExportButton(TreeNodeCollection collection)
        {
            // This is a depth-first search that stops at the first node found ON.
            foreach (TreeNode node in collection)
            {
                // The first ON node found ends the search, and true is passed up so that every
                // caller returns at once.
                if (node.ImageIndex == RADIOON)
                {
                    button_export.Enabled = true;
                    return true;
                }
                else
                {
                    if (EnableExportButton(node.Nodes))
                        return true;
                }
            }
            // This returns false when no node in the collection or below it is ON.
            return false;
        }
        /// <summary>
        /// 参照ボタンを押したときのイベントハンドラ
        /// </summary>
        private void button_refPath_Click(object sender, EventArgs e)
        {
            // The picker opens at the current bsDataPath, which is the last folder chosen in this
            // dialog.
            using (var fileDialog = new CommonOpenFileDialog
            {
                Title = "フォルダを選択してください",
                InitialDirectory = bsDataPath,
                // フォルダ選択
                IsFolderPicker = true
            })
            {
                var result = fileDialog.ShowDialog();
                // A cancelled dialog leaves bsDataPath, the tree and any current selection
                // unchanged.
                if (result != CommonFileDialogResult.Ok)
                {
                    return;
                }

                // Choosing a new folder reruns the whole load. The tree is cleared and rebuilt
                // from the new root.
                bsDataPath = fileDialog.FileName;
                InitForm();
            }
        }
        /// <summary>
        /// ヘルプボタンを押したときのイベントハンドラ
        /// </summary>
        private void button_help_Click(object sender, EventArgs e)
        {
            // The help key follows the mode, so each mode opens its own topic.
            Common.StartHelpManager(output_bs ? "BS_EXPORTTOOL" : "BK_EXPORTTOOL");
        }
        /// <summary>
        /// リソースの破棄
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false</param>
        protected override void Dispose(bool disposing)
        {
            // components holds imageList_treeview, which was created with this container, so
            // disposing the form also releases the image list.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// デザイナ サポートに必要なメソッドです。
        /// このメソッドの内容をコード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectExportForm));
            this.label_guide = new System.Windows.Forms.Label();
            this.imageList_treeview = new System.Windows.Forms.ImageList(this.components);
            this.label_refPath = new System.Windows.Forms.Label();
            this.button_refPath = new System.Windows.Forms.Button();
            this.button_export = new System.Windows.Forms.Button();
            this.button_help = new System.Windows.Forms.Button();
            this.panel_load = new System.Windows.Forms.Panel();
            this.label_load = new System.Windows.Forms.Label();
            this.progressBar_load = new System.Windows.Forms.ProgressBar();
            this.treeView_target = new WebBkAccess.TreeViewEx();
            this.panel_load.SuspendLayout();
            this.SuspendLayout();
            // 
            // label_guide
            // 
            this.label_guide.AutoSize = true;
            this.label_guide.Location = new System.Drawing.Point(9, 17);
            this.label_guide.Name = "label_guide";
            this.label_guide.Size = new System.Drawing.Size(203, 15);
            this.label_guide.TabIndex = 0;
            this.label_guide.Text = "エクスポート先の施主名を選択してください";
            // 
            // imageList_treeview
            // 
            this.imageList_treeview.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList_treeview.ImageStream")));
            this.imageList_treeview.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList_treeview.Images.SetKeyName(0, "radio_off.png");
            this.imageList_treeview.Images.SetKeyName(1, "radio_on.png");
            // 
            // label_refPath
            // 
            this.label_refPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label_refPath.AutoSize = true;
            this.label_refPath.Location = new System.Drawing.Point(456, 17);
            this.label_refPath.Name = "label_refPath";
            this.label_refPath.Size = new System.Drawing.Size(95, 15);
            this.label_refPath.TabIndex = 0;
            this.label_refPath.Text = "物件データ参照先";
            this.label_refPath.Visible = false;
            // 
            // button_refPath
            // 
            this.button_refPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_refPath.Location = new System.Drawing.Point(557, 12);
            this.button_refPath.Name = "button_refPath";
            this.button_refPath.Size = new System.Drawing.Size(56, 24);
            this.button_refPath.TabIndex = 4;
            this.button_refPath.Text = "参照...";
            this.button_refPath.UseVisualStyleBackColor = true;
            this.button_refPath.Visible = false;
            this.button_refPath.Click += new System.EventHandler(this.button_refPath_Click);
            // 
            // button_export
            // 
            this.button_export.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_export.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_export.Enabled = false;
            this.button_export.Location = new System.Drawing.Point(459, 468);
            this.button_export.Name = "button_export";
            this.button_export.Size = new System.Drawing.Size(75, 24);
            this.button_export.TabIndex = 5;
            this.button_export.Text = "エクスポート";
            this.button_export.UseVisualStyleBackColor = true;
            // 
            // button_help
            // 
            this.button_help.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_help.Location = new System.Drawing.Point(538, 468);
            this.button_help.Name = "button_help";
            this.button_help.Size = new System.Drawing.Size(75, 24);
            this.button_help.TabIndex = 6;
            this.button_help.Text = "ヘルプ";
            this.button_help.UseVisualStyleBackColor = true;
            this.button_help.Click += new System.EventHandler(this.button_help_Click);
            // 
            // panel_load
            // 
            this.panel_load.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right))));
            this.panel_load.Controls.Add(this.label_load);
            this.panel_load.Controls.Add(this.progressBar_load);
            this.panel_load.Location = new System.Drawing.Point(12, 465);
            this.panel_load.Name = "panel_load";
            this.panel_load.Size = new System.Drawing.Size(439, 30);
            this.panel_load.TabIndex = 16;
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
            this.progressBar_load.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar_load.Location = new System.Drawing.Point(131, 4);
            this.progressBar_load.Name = "progressBar_load";
            this.progressBar_load.Size = new System.Drawing.Size(305, 23);
            this.progressBar_load.TabIndex = 0;
            // 
            // treeView_target
            // 
            this.treeView_target.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right))));
            this.treeView_target.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
            this.treeView_target.FullRowSelect = true;
            this.treeView_target.ImageIndex = 0;
            this.treeView_target.ImageList = this.imageList_treeview;
            this.treeView_target.Indent = 20;
            this.treeView_target.ItemHeight = 20;
            this.treeView_target.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.treeView_target.Location = new System.Drawing.Point(12, 42);
            this.treeView_target.Name = "treeView_target";
            this.treeView_target.SelectedImageIndex = 0;
            this.treeView_target.Size = new System.Drawing.Size(601, 417);
            this.treeView_target.TabIndex = 1;
            this.treeView_target.MouseClick += new System.Windows.Forms.MouseEventHandler(this.treeView_target_MouseClick);
            // 
            // SelectExportForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(625, 507);
            this.Controls.Add(this.panel_load);
            this.Controls.Add(this.button_help);
            this.Controls.Add(this.button_export);
            this.Controls.Add(this.button_refPath);
            this.Controls.Add(this.treeView_target);
            this.Controls.Add(this.label_refPath);
            this.Controls.Add(this.label_guide);
            this.Font = new System.Drawing.Font("Meiryo UI", 9F);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "SelectExportForm";
            this.Text = "エクスポート";
            this.Load += new System.EventHandler(this.SelectExportForm_Load);
            this.panel_load.ResumeLayout(false);
            this.panel_load.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// These fields are the designer-created controls. InitializeComponent fills them, and the
        /// methods above reach them by these names.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Label label_guide;
        private Label label_refPath;
        private Button button_refPath;
        private Button button_export;
        private Button button_help;
        private Panel panel_load;
        private Label label_load;
        private ProgressBar progressBar_load;
        private ImageList imageList_treeview;
        /// <summary>
        /// The code above uses TreeViewEx.NOIMAGE on this tree to mark nodes that show no radio and
        /// cannot be selected by a click.
        /// </summary>
        private TreeViewEx treeView_target;
    }
}
