namespace InsMan.Cmn
{
    public static class MessageBox
    {
        public static System.Windows.MessageBoxResult Show(string messageBoxText)
        {
            return System.Windows.MessageBox.Show(messageBoxText, "お知らせ", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }
    }
}
