/*
 * Update page run when a product starts: on Loaded it receives the update list over a pipe from
 * process UpdateModuleProcessId, waits for that same process to exit, then installs the list. Each
 * step runs on a worker thread. A failure stops the sequence and enables only Cancel.
 */
using InsMan.Cmn;

namespace InsMan.InsPage
{
    /// <summary>
    /// 製品の起動時の更新: 起動したプロセス(UpdateModuleProcessId)がパイプで送る一覧を受け取り、
    /// そのプロセスの終了を待ってインストールする
    /// </summary>
    public partial class Update : InsPageBase
    {
        public ProductShape UpdateProductShape { get; set; }
        public int UpdateModuleProcessId { get; set; }

        public Update()
        {
            InitializeComponent();
            Loaded += Update_Loaded;
        }

        private async void Update_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var productName = Config.GetProductName(UpdateProductShape);
            StatusText.Text = $"{productName}の更新内容を受け取っています…";
            var updateList = await System.Threading.Tasks.Task.Run(() => Pipe.ReceiveUpdateInfo(UpdateModuleProcessId));
            // A null list is the receiving side's failure signal, and nothing is installed.
            if (updateList == null)
            {
                StatusText.Text = "更新内容を受け取れませんでした。";
                CancelButton.IsEnabled = true;
                return;
            }

            StatusText.Text = $"{productName}の終了を待っています…";
            await System.Threading.Tasks.Task.Run(() => Install.WaitProcessEnd(UpdateModuleProcessId));

            StatusText.Text = $"{productName}を更新しています…";
            // The received list is installed as it is, without going through MakeInstallList.
            if (await System.Threading.Tasks.Task.Run(() => Install.InstallProductList(updateList)) == false)
            {
                StatusText.Text = "更新できませんでした。";
                CancelButton.IsEnabled = true;
                return;
            }
            StatusText.Text = "更新が完了しました。";
            FinishButton.IsEnabled = true;
        }
    }
}
