using InsMan;
using InsMan.Cmn;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;

namespace GarraTia
{
    /// <summary>
    /// UpdateWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class UpdateWindow
    {
        #region 管理者期限更新

        /// <summary>
        /// When true, Window_Loaded puts the shell's stock shield icon on the update button.
        /// </summary>
        public bool AdminiUpdateMode { get; set; }

        #endregion

        #region バージョン最新チェック

        /// <summary>
        /// Passed unchanged to the free-space check. It must be set before the update button is
        /// clicked.
        /// </summary>
        public List<InstallProduct> updateList { get; set; }

        /// <summary>
        /// Returns the raw checkbox state. A three-state CheckBox can give null, so callers must
        /// treat null as well as false.
        /// </summary>
        public bool? CheckNextSkipFlg()
        {
            return checkBox_skip.IsChecked;
        }

        #endregion
        #region プロパティ 
        /// <summary>
        /// 製品種別
        /// </summary>
        public ProductShape productShape { get; set; } = ProductShape.As;
        
        /// <summary>
        /// バージョン情報
        /// </summary>
        public string VerInfo { get; set; } = string.Empty;
        #endregion
        public UpdateWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs only when the update button is clicked. The steps run in a fixed order: close the
        /// helper menu, check the server, refresh the debug setting, check free space. Any failing
        /// check returns early, so DialogResult stays unset and the dialog remains open for the
        /// user to retry or cancel.
        /// </summary>
        private async void ButtonUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Only Reform and MyHomePalette close running CmnMenu processes. Every process with
            // that name is ended, not just one. Because this happens before the server check, the
            // menu is closed even when the update later stops for lack of a connection.
            if (productShape == ProductShape.Reform || productShape == ProductShape.MyHomePalette)
            {
                Process[] processes = Process.GetProcessesByName("CmnMenu");
                foreach (Process process in processes)
                {
                    // Kill throws if a process has already exited or access is denied. Nothing
                    // here catches that, so a failure would escape this async void handler.
                    process.Kill();
                }
            }

            // A failed connection stops here, before the free-space check, which receives
            // updateList and so may depend on the server.
            if (!NetWork.CheckWebliServer())
            {
                System.Windows.MessageBox.Show("ネットが切断されている等の理由により、サーバーに接続できません。");
                return;
            }

            Config.CheckDebugMode();

            // An empty builder means every check passed. Any text is taken as the reasons to block
            // the update and is shown in full to the user.
            StringBuilder msg = await Install.CheckUpdateInstallFreeSpaceTaskAsync(updateList, productShape, InstallMode.Update);

            if ( 0 < msg.Length )
            {
                InsMan.Cmn.MessageBox.Show(msg.ToString());
                return ;
            }
            // Setting DialogResult to true closes the modal dialog and tells the caller to go
            // ahead with the update.
            DialogResult = true;
        }

        #region 表示ロゴ変更専用

        [DllImport("Shell32.dll")]
        public static extern int SHGetStockIconInfo(SHSTOCKICONID siid, SHGSI uFlags, ref SHSTOCKICONINFO psii);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool DestroyIcon(IntPtr hIcon);

        public enum SHGSI : uint
        {
            SHGSI_ICONLOCATION = 0,
            SHGSI_ICON = 0x000000100,
            SHGSI_SYSICONINDEX = 0x000004000,
            SHGSI_LINKOVERLAY = 0x000008000,
            SHGSI_SELECTED = 0x000010000,
            SHGSI_LARGEICON = 0x000000000,
            SHGSI_mediumICON = 0x000000001,
            SHGSI_SHELLICONSIZE = 0x000000004
        }

        public enum SHSTOCKICONID : uint
        {
            SIID_DOCNOASSOC = 0, // document (blank page), no associated program
            SIID_DOCASSOC = 1, // document (blank page), w/associated program
            SIID_APPLICATION = 2, // generic application with no custom icon
            SIID_FOLDER = 3, // folder (closed)
            SIID_FOLDEROPEN = 4, // folder (open)
            SIID_DRIVE525 = 5, // 5-1/4 inch disk drive
            SIID_DRIVE35 = 6, // 3-1/2 inch disk drive
            SIID_DRIVEREMOVE = 7, // removable drive
            SIID_DRIVEFIXED = 8, // fixed (hard disk) drive
            SIID_DRIVENET = 9, // network drive
            SIID_DRIVENETDISABLED = 10, // disconnected network drive
            SIID_DRIVECD = 11, // CD drive
            SIID_DRIVERAM = 12, // RAM disk drive
            SIID_WORLD = 13, // entire network
            SIID_SERVER = 15, // a computer on the network
            SIID_PRINTER = 16, // printer
            SIID_MYNETWORK = 17, // My Network Places
            SIID_FIND = 22, // Find
            SIID_HELP = 23, // Help
            SIID_SHARE = 28, // overlay for shared items
            SIID_LINK = 29, // overlay for shortcuts to items
            SIID_SLOWFILE = 30, // overlay for slow items
            SIID_RECYCLER = 31, // empty recycle bin
            SIID_RECYCLERFULL = 32, // full recycle bin
            SIID_MEDIACDAUDIO = 40, // Audio CD media
            SIID_LOCK = 47, // Security lock
            SIID_AUTOLIST = 49, // AutoList
            SIID_PRINTERNET = 50, // Network printer
            SIID_SERVERSHARE = 51, // Server share
            SIID_PRINTERFAX = 52, // Fax printer
            SIID_PRINTERFAXNET = 53, // Networked Fax Printer
            SIID_PRINTERFILE = 54, // Print to File
            SIID_STACK = 55, // Stack
            SIID_MEDIASVCD = 56, // SVCD Media
            SIID_STUFFEDFOLDER = 57, // Folder containing other items
            SIID_DRIVEUNKNOWN = 58, // Unknown drive
            SIID_DRIVEDVD = 59, // DVD Drive
            SIID_MEDIADVD = 60, // DVD Media
            SIID_MEDIADVDRAM = 61, // DVD-RAM Media
            SIID_MEDIADVDRW = 62, // DVD-RW Media
            SIID_MEDIADVDR = 63, // DVD-R Media
            SIID_MEDIADVDROM = 64, // DVD-ROM Media
            SIID_MEDIACDAUDIOPLUS = 65, // CD+ (Enhanced CD) Media
            SIID_MEDIACDRW = 66, // CD-RW Media
            SIID_MEDIACDR = 67, // CD-R Media
            SIID_MEDIACDBURN = 68, // Burning CD
            SIID_MEDIABLANKCD = 69, // Blank CD Media
            SIID_MEDIACDROM = 70, // CD-ROM Media
            SIID_AUDIOFILES = 71, // Audio files
            SIID_IMAGEFILES = 72, // Image files
            SIID_VIDEOFILES = 73, // Video files
            SIID_MIXEDFILES = 74, // Mixed files
            SIID_FOLDERBACK = 75, // Folder back
            SIID_FOLDERFRONT = 76, // Folder front
            SIID_SHIELD = 77, // Security shield. Use for UAC prompts only.
            SIID_WARNING = 78, // Warning
            SIID_INFO = 79, // Informational
            SIID_ERROR = 80, // Error
            SIID_KEY = 81, // Key / Secure
            SIID_SOFTWARE = 82, // Software
            SIID_RENAME = 83, // Rename
            SIID_DELETE = 84, // Delete
            SIID_MEDIAAUDIODVD = 85, // Audio DVD Media
            SIID_MEDIAMOVIEDVD = 86, // Movie DVD Media
            SIID_MEDIAENHANCEDCD = 87, // Enhanced CD Media
            SIID_MEDIAENHANCEDDVD = 88, // Enhanced DVD Media
            SIID_MEDIAHDDVD = 89, // HD-DVD Media
            SIID_MEDIABLURAY = 90, // BluRay Media
            SIID_MEDIAVCD = 91, // VCD Media
            SIID_MEDIADVDPLUSR = 92, // DVD+R Media
            SIID_MEDIADVDPLUSRW = 93, // DVD+RW Media
            SIID_DESKTOPPC = 94, // desktop computer
            SIID_MOBILEPC = 95, // mobile computer (laptop)
            SIID_USERS = 96, // users
            SIID_MEDIASMARTMEDIA = 97, // Smart Media
            SIID_MEDIACOMPACTFLASH = 98, // CompactFlash
            SIID_DEVICECELLPHONE = 99, // Cell phone
            SIID_DEVICECAMERA = 100, // Camera
            SIID_DEVICEVIDEOCAMERA = 101, // Video camera
            SIID_DEVICEAUDIOPLAYER = 102, // Audio player
            SIID_NETWORKCONNECT = 103, // Dial up network 
            SIID_INTERNET = 104, // Internet 
            SIID_ZIPFILE = 105, // ZIP file
            SIID_SETTINGS = 106, // Settings

            SIID_DRIVEHDDVD = 132, // HDDVD Drive (all types)
            SIID_DRIVEBD = 133, // BluRay Drive (all types)
            SIID_MEDIAHDDVDROM = 134, // HDDVD-ROM Media (all types)
            SIID_MEDIAHDDVDR = 135, // HDDVD-R Media (all types)
            SIID_MEDIAHDDVDRAM = 136, // HDDVD-RAM Media (all types)
            SIID_MEDIABDROM = 137, // BluRay ROM Media (all types)
            SIID_MEDIABDR = 138, // BluRay R Media (all types)
            SIID_MEDIABDRE = 139, // BluRay RE Media (all types)
            SIID_CLUSTEREDDRIVE = 140, // Clustered disk drive

            SIID_MAX_ICONS = 174
        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHSTOCKICONINFO
        {
            public uint cbSize;
            public IntPtr hIcon;
            public int iSysIconIndex;
            public int iIcon;
            /// <summary>
            /// SizeConst is MAX_PATH (260) UTF-16 characters, matching the native szPath buffer, so
            /// cbSize agrees with what the shell expects.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szPath;
        }

        //SendMessageを使用できるようにする
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        static extern IntPtr SendMessage(HandleRef hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        private const int MAX_PATH = 260;


        /// <summary>
        /// 戻り値はシールド画像のImageSourceです。
        /// </summary>
        private BitmapImage GetShieldImage()
        {
            // 変数の初期化
            SHSTOCKICONINFO sii = new SHSTOCKICONINFO();
            // The shell reads cbSize to check the structure layout, so it must be set before the
            // call.
            sii.cbSize = (uint)Marshal.SizeOf(typeof(SHSTOCKICONINFO));

            // 呼び出し
            Marshal.ThrowExceptionForHR(SHGetStockIconInfo(SHSTOCKICONID.SIID_SHIELD, SHGSI.SHGSI_ICON, ref sii));

            // The bitmap is copied out of the icon handle here, so the handle can be destroyed
            // straight after.
            BitmapSource bs = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(sii.hIcon, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            // 終了処理
            DestroyIcon(sii.hIcon);

            // BitmapImageのBitmapSource画像内容のゼロから新たなBitmapImageを作る
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            // The image is re-encoded as PNG into a BitmapImage with no tie to the native icon,
            // and Freeze makes it usable from any thread.
            encoder.Frames.Add(BitmapFrame.Create(bs));

            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            encoder.Save(ms);

            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            // The source is a separate copy of the encoded bytes, so closing ms below does not
            // affect the image.
            bi.StreamSource = new System.IO.MemoryStream(ms.ToArray());
            bi.EndInit();
            bi.Freeze();

            ms.Close();
            return bi;

        }

        #endregion 表示ロゴ変更専用

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            #region 表示ロゴ変更専用

            if (AdminiUpdateMode)
            {
                // UAC シールド画像の取得
                imageShield.Source = GetShieldImage();
            }
            #endregion 表示ロゴ変更専用

            // Only these two products split VerInfo into two labelled lines. Every other product
            // shows VerInfo as plain text.
            if (this.productShape == ProductShape.IxnerenDrive || this.productShape == ProductShape.AsCloud)
            {
                string driveVerInfo = "";
                string asVerInfo = "";

                // For example, "1.2\n3.4" gives driveVerInfo = "1.2" and asVerInfo = "3.4". A string
                // with no newline leaves asVerInfo empty, so the second line is skipped.
                SplitByNewline(this.VerInfo, out driveVerInfo, out asVerInfo);

                // 太字部分のRun要素を追加
                var boldRun = new System.Windows.Documents.Run { Text = "Madric Drive ", FontWeight = FontWeights.Bold };
                var normalRun = new System.Windows.Documents.Run { Text = driveVerInfo };

                // Inlinesプロパティを使用してRun要素を追加
                updateVerInfo.Inlines.Add(boldRun);
                updateVerInfo.Inlines.Add(normalRun);

                if (!string.IsNullOrEmpty(asVerInfo))
                {
                    // 太字部分のRun要素を追加
                    boldRun = new System.Windows.Documents.Run { Text = "\nA's ", FontWeight = FontWeights.Bold };
                    normalRun = new System.Windows.Documents.Run { Text = asVerInfo };

                    // Inlinesプロパティを使用してRun要素を追加
                    updateVerInfo.Inlines.Add(boldRun);
                    updateVerInfo.Inlines.Add(normalRun);
                }
             }
            else
             {
                this.updateVerInfo.Text = this.VerInfo;
            }


            image.Source = Install.GetLogoImage(productShape);
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void hyperlinkPrivacy_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Log.InstallStep("更新内容を開く");

            string text;
            // The browser opens the address that comes back through text, not the link's own Uri.
            // e.Handled stops WPF from navigating as well.
            WebLi.CallCheckSupportLicense(e.Uri.AbsoluteUri, out text);
            Process.Start(text);
            e.Handled = true;
        }


        /// <summary>
        /// Splits at the first '\n' only. Anything after it, including further newlines, goes into
        /// afterNewline. An empty input gives "" and "". A null input throws. A "\r" before the
        /// newline stays at the end of beforeNewline.
        /// </summary>
        public static void SplitByNewline(string input, out string beforeNewline, out string afterNewline)
        {
            // 改行で分割 (最大2つの要素を返す)
            string[] parts = input.Split(new[] { '\n' }, 2);

            // 初期化
            beforeNewline = parts.Length > 0 ? parts[0] : "";
            afterNewline = parts.Length > 1 ? parts[1] : "";
        }
    }

}
