/*
 * Shows the notice that an update exists but cannot be installed on this Windows. The caller sets
 * the properties first, and Window_Loaded then copies them into the controls, so they must be set
 * before the window is shown.
 */
using InsMan;
using InsMan.Cmn;
using System.Collections.Generic;
using System.Windows;

namespace GarraTia
{
    /// <summary>
    /// 更新はあるが Windows のサポートが終了していて更新できないことの知らせ
    /// </summary>
    public partial class EndSupportOSWindow
    {
        /// <summary>
        /// 管理者権限の要る更新か(知らせの文に添える)
        /// </summary>
        public bool AdminiUpdateMode { get; set; }
        public ProductShape productShape { get; set; } = ProductShape.As;
        public string VerInfo { get; set; } = string.Empty;
        public List<InstallProduct> updateList { get; set; }

        public EndSupportOSWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            updateVerInfo.Text = VerInfo;
            // The admin note is appended to whatever text the message control already holds, once
            // per load.
            if (AdminiUpdateMode)
            {
                message.Text += "（管理者権限の要る更新です）";
            }
            image.Source = Install.GetLogoImage(productShape);
        }
    }
}
