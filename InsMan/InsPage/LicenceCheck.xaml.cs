/*
 * License check page: it sends the entered mail and password to WebLi.CheckLicense on a worker
 * thread and shows the returned message on failure. On success it saves the account, initialises
 * install logging and moves to the next page.
 */
using InsMan.Cmn;

namespace InsMan.InsPage
{
    /// <summary>
    /// インストーラーの発行先アカウントのライセンスをライセンスサーバーで確認する。確認できるまで先へ進まない
    /// </summary>
    public partial class LicenceCheck : InsPageBase
    {
        public EmbeddedData EmbeddedAccountInfo { get; set; }

        public LicenceCheck()
        {
            InitializeComponent();
            // Pre-fills the mail from the embedded account when one was set; the user can still
            // edit it.
            Loaded += (sender, e) => MailText.Text = EmbeddedAccountInfo?.mail ?? string.Empty;
        }

        private async void Check_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var mail = MailText.Text;
            var password = PasswordText.Password;
            CheckButton.IsEnabled = false;
            MessageText.Text = string.Empty;

            var message = string.Empty;
            // message is filled through the out parameter inside the lambda and is read only after
            // the await completes.
            var checkResult = await System.Threading.Tasks.Task.Run(() => WebLi.CheckLicense(mail, password, out message));
            CheckButton.IsEnabled = true;
            if (checkResult == false)
            {
                MessageText.Text = message;
                return;
            }

            // 確認できたアカウントで会社名の登録とログの送信をする
            CPUInfo.Save(mail, password, WebLi.License);
            Log.InitUserInfo(LogType.Install);
            NextPage?.Invoke();
        }
    }
}
