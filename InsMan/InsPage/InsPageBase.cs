/*
 * Base for installer pages: XAML buttons are wired to Next_Click or Close_Click, which call
 * whatever delegates the host assigned, so an unset delegate makes the click do nothing.
 */
namespace InsMan.InsPage
{
    /// <summary>
    /// Install.ShowPage が出すページ。最後まで進んだら NextPage、やめたら ClosePage を呼ぶ
    /// </summary>
    public class InsPageBase : System.Windows.Controls.UserControl
    {
        public NextPageDelegate NextPage { get; set; }
        public ClosePageDelegate ClosePage { get; set; }

        protected void Next_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            NextPage?.Invoke();
        }

        protected void Close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ClosePage?.Invoke();
        }
    }
}
