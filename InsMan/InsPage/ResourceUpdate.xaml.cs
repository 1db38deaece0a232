/*
 * Automatic update page that starts by itself on Loaded; InstallTargetDir, InstallDataList and
 * UpdateProcessId must be set before it is shown.
 */
using InsMan.Cmn;

namespace InsMan.InsPage
{
    /// <summary>
    /// 自動アップデート: 更新する製品のプロセスの終了を待ち、InstallTargetDir へインストールして OnEndInstall を起こす
    /// </summary>
    public partial class ResourceUpdate : InsPageBase
    {
        public delegate System.Threading.Tasks.Task EndInstallHandler(string installdir);
        public event EndInstallHandler OnEndInstall;

        public string InstallTargetDir { get; set; }
        public System.Collections.Generic.List<Data> InstallDataList { get; set; }
        public int UpdateProcessId { get; set; }

        public ResourceUpdate()
        {
            InitializeComponent();
            Loaded += ResourceUpdate_Loaded;
        }

        private async void ResourceUpdate_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            StatusText.Text = "製品の終了を待っています…";
            // Installing waits until the product's process has exited, since files it holds open
            // could not be replaced.
            await System.Threading.Tasks.Task.Run(() => Install.WaitProcessEnd(UpdateProcessId));

            StatusText.Text = "更新しています…";
            // An empty extra-contents list means only InstallDataList is installed; no server
            // contents are offered on this path.
            var installList = Install.MakeInstallList(InstallTargetDir, InstallDataList, new System.Collections.Generic.List<InstallProduct>());
            if (await System.Threading.Tasks.Task.Run(() => Install.InstallProductList(installList)) == false)
            {
                StatusText.Text = "更新できませんでした。";
                CancelButton.IsEnabled = true;
                return;
            }

            // The handler is awaited before Finish is enabled, so its work completes before the
            // page reports success.
            if (OnEndInstall != null)
            {
                await OnEndInstall(InstallTargetDir);
            }
            StatusText.Text = "更新が完了しました。";
            FinishButton.IsEnabled = true;
        }
    }
}
