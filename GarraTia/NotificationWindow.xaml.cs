/*
 * Shows an update notice with the version text and the product logo. The caller sets the
 * properties before showing it, reads the OK result from ShowDialog and reads the skip check box
 * through CheckNextSkipFlg.
 */
using InsMan;
using InsMan.Cmn;
using System.Collections.Generic;
using System.Windows;

namespace GarraTia
{
    /// <summary>
    /// 更新のお知らせ(/NotifyPath で起動したとき)。OK で閉じれば true
    /// </summary>
    public partial class NotificationWindow
    {
        public ProductShape productShape { get; set; } = ProductShape.As;
        public string VerInfo { get; set; } = string.Empty;
        public List<InstallProduct> updateList { get; set; }

        public NotificationWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The nullable state comes straight from the check box, so callers must handle null as
        /// well as true and false.
        /// </summary>
        public bool? CheckNextSkipFlg()
        {
            return checkBox_skip.IsChecked;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            updateVerInfo.Text = VerInfo;
            image.Source = Install.GetLogoImage(productShape);
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog also closes it, so no
            // explicit Close is needed.
            DialogResult = true;
        }
    }
}
