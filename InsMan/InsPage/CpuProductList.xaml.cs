/*
 * Install page: on load it shows the mode and proposes a target folder. When Install is pressed,
 * it lets the user pick optional server contents, then builds and runs the install list on a
 * worker thread. It awaits OnEndInstall before enabling Finish. Mode, InstallDataList and
 * InstalledVer must be set before the page loads.
 */
using InsMan.Cmn;

namespace InsMan.InsPage
{
    /// <summary>
    /// インストール内容: インストール先を決め、サーバーのPRから入れるものを選ばせてインストールし、OnEndInstall を起こす
    /// </summary>
    public partial class CpuProductList : InsPageBase
    {
        /// <summary>
        /// Handlers return a Task so Install_Click can await follow-up work before reporting
        /// completion.
        /// </summary>
        public delegate System.Threading.Tasks.Task EndInstallHandler(string installdir);
        public event EndInstallHandler OnEndInstall;

        public InstallMode Mode { get; set; }
        public System.Collections.Generic.List<Data> InstallDataList { get; set; }
        public string InstalledVer { get; set; }

        public CpuProductList()
        {
            InitializeComponent();
            Loaded += (sender, e) =>
            {
                var productName = Config.GetProductName(ProductShape.IxnerenDrive);
                ModeText.Text = Mode == InstallMode.Update ? $"{productName} Ver{InstalledVer}を更新します。"
                    : Mode == InstallMode.Repair ? $"{productName} Ver{InstalledVer}を修復します。"
                    : $"{productName}をインストールします。";
                // Uses the recorded install folder when ReadInstallTargetDir succeeds, otherwise
                // Program Files plus the product name.
                TargetDirText.Text = Config.ReadInstallTargetDir(out var installdir, ProductShape.IxnerenDrive) ? installdir
                    : System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), productName);
                // Only a new install may choose the folder; update and repair reuse the existing
                // one.
                TargetDirText.IsEnabled = Mode == InstallMode.New;
            };
        }

        private async void Install_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Read before any await, so the folder used is the one shown when the button was
            // pressed.
            var installdir = TargetDirText.Text;
            var prContentsList = Install.DownloadPRContents();
            if (prContentsList.Count > 0)
            {
                var prContentsWindow = new PRContentsWindow(prContentsList) { Owner = System.Windows.Window.GetWindow(this) };
                _ = prContentsWindow.ShowDialog();
                // The dialog's selection replaces the downloaded list; when nothing was
                // downloaded, the empty list passes through unchanged.
                prContentsList = prContentsWindow.needInstallContentsList;
            }

            // Disabled during the install so it cannot be started twice; on failure only Cancel is
            // enabled again.
            InstallButton.IsEnabled = false;
            CancelButton.IsEnabled = false;
            TargetDirText.IsEnabled = false;
            StatusText.Text = "インストールしています…";
            var installList = Install.MakeInstallList(installdir, InstallDataList, prContentsList);
            // The install runs off the UI thread so the window stays responsive, and the await
            // resumes on the UI thread to update the controls.
            if (await System.Threading.Tasks.Task.Run(() => Install.InstallProductList(installList)) == false)
            {
                StatusText.Text = "インストールできませんでした。";
                CancelButton.IsEnabled = true;
                return;
            }

            if (OnEndInstall != null)
            {
                await OnEndInstall(installdir);
            }
            StatusText.Text = "インストールが完了しました。";
            FinishButton.IsEnabled = true;
        }
    }
}
