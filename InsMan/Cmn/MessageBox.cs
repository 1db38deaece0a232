/*
 * Shows the installer's message boxes with fixed captions: a plain notice, and the OK/Cancel
 * warning before an update.
 */
namespace InsMan.Cmn
{
    public static class MessageBox
    {
        public static System.Windows.MessageBoxResult Show(string messageBoxText)
        {
            return System.Windows.MessageBox.Show(messageBoxText, "お知らせ", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }

        /// <summary>
        /// IXNERENAs の更新の前に、一緒に使う PRESENMAGIC の更新も要ることを確かめる(OK か Cancel)
        /// </summary>
        public static System.Windows.MessageBoxResult ShowAlertPresenMagic(string updateVer)
        {
            // Returns OK or Cancel; updateVer is inserted exactly as given after "Ver".
            return System.Windows.MessageBox.Show($"{Config.GetProductName(ProductShape.As)} Ver{updateVer}に更新します。\n{WebLiProductShape.PRESENMAGIC}をお使いの場合は、{WebLiProductShape.PRESENMAGIC}もこのバージョンに対応したものへ更新してください。\n\n更新しますか？", "確認", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Warning);
        }
    }
}
