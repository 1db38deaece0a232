/*
 * Shows a major-update offer for one product and closes as a dialog: true means "update now" and
 * false means "start the product without installing". On Loaded, the window reads the public
 * properties (product, version texts, AdminiUpdateMode), so the caller must set them before the
 * window loads. Loading fills the labels from the version and product name, downloads a product
 * image into the temp folder, sets the logo and the start-button text, and shows a shell shield
 * icon in AdminiUpdateMode. The update button runs a network check, a free-space check and, for
 * one product, a confirmation before it returns true. A time-estimate button blurs and disables
 * the controls while CheckInstallTime runs. A hidden key sequence, active only if Shift and Ctrl
 * are held at load, can replace the update version text.
 */
using InsMan;
using InsMan.Cmn;
using InsMan.Ctrl;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using static System.Environment;
using System.Diagnostics;

namespace GarraTia
{
    /// <summary>
    /// UpdateWindowMajor.xaml の相互作用ロジック
    /// </summary>
    public partial class UpdateWindowMajor : MetroWindow
    {
        #region デスクトップシールドアイコンの取得定義
        /// <summary>
        /// Sets the length of the inline character buffer that ByValTStr marshals for szPath.
        /// </summary>
        private const int MAX_PATH = 260;

        /// <summary>
        /// Mirrors the native shell stock-icon structure field by field with sequential Unicode
        /// layout, so the field order must not change; cbSize has to hold the marshaled size before
        /// the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHSTOCKICONINFO
        {
            public uint cbSize;
            /// <summary>
            /// Receives an icon handle only when SHGSI_ICON is requested; the caller must release
            /// it with DestroyIcon.
            /// </summary>
            public IntPtr hIcon;
            public int iSysIconIndex;
            public int iIcon;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szPath;
        }

        /// <summary>
        /// Bit flags that can be combined; SHGSI_LARGEICON is zero, so passing SHGSI_ICON alone
        /// requests the large icon.
        /// </summary>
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

        /// <summary>
        /// The identifiers are not contiguous (14, 18 to 21 and others are absent), so a value must
        /// be taken from its named member, never computed by position; only SIID_SHIELD is
        /// requested here.
        /// </summary>
        public enum SHSTOCKICONID : uint
        {
            SIID_DOCNOASSOC = 0,
            SIID_DOCASSOC = 1,
            SIID_APPLICATION = 2,
            SIID_FOLDER = 3,
            SIID_FOLDEROPEN = 4,
            SIID_DRIVE525 = 5,
            SIID_DRIVE35 = 6,
            SIID_DRIVEREMOVE = 7,
            SIID_DRIVEFIXED = 8,
            SIID_DRIVENET = 9,
            SIID_DRIVENETDISABLED = 10,
            SIID_DRIVECD = 11,
            SIID_DRIVERAM = 12,
            SIID_WORLD = 13,
            SIID_SERVER = 15,
            SIID_PRINTER = 16,
            SIID_MYNETWORK = 17,
            SIID_FIND = 22,
            SIID_HELP = 23,
            SIID_SHARE = 28,
            SIID_LINK = 29,
            SIID_SLOWFILE = 30,
            SIID_RECYCLER = 31,
            SIID_RECYCLERFULL = 32,
            SIID_MEDIACDAUDIO = 40,
            SIID_LOCK = 47,
            SIID_AUTOLIST = 49,
            SIID_PRINTERNET = 50,
            SIID_SERVERSHARE = 51,
            SIID_PRINTERFAX = 52,
            SIID_PRINTERFAXNET = 53,
            SIID_PRINTERFILE = 54,
            SIID_STACK = 55,
            SIID_MEDIASVCD = 56,
            SIID_STUFFEDFOLDER = 57,
            SIID_DRIVEUNKNOWN = 58,
            SIID_DRIVEDVD = 59,
            SIID_MEDIADVD = 60,
            SIID_MEDIADVDRAM = 61,
            SIID_MEDIADVDRW = 62,
            SIID_MEDIADVDR = 63,
            SIID_MEDIADVDROM = 64,
            SIID_MEDIACDAUDIOPLUS = 65,
            SIID_MEDIACDRW = 66,
            SIID_MEDIACDR = 67,
            SIID_MEDIACDBURN = 68,
            SIID_MEDIABLANKCD = 69,
            SIID_MEDIACDROM = 70,
            SIID_AUDIOFILES = 71,
            SIID_IMAGEFILES = 72,
            SIID_VIDEOFILES = 73,
            SIID_MIXEDFILES = 74,
            SIID_FOLDERBACK = 75,
            SIID_FOLDERFRONT = 76,
            SIID_SHIELD = 77,
            SIID_WARNING = 78,
            SIID_INFO = 79,
            SIID_ERROR = 80,
            SIID_KEY = 81,
            SIID_SOFTWARE = 82,
            SIID_RENAME = 83,
            SIID_DELETE = 84,
            SIID_MEDIAAUDIODVD = 85,
            SIID_MEDIAMOVIEDVD = 86,
            SIID_MEDIAENHANCEDCD = 87,
            SIID_MEDIAENHANCEDDVD = 88,
            SIID_MEDIAHDDVD = 89,
            SIID_MEDIABLURAY = 90,
            SIID_MEDIAVCD = 91,
            SIID_MEDIADVDPLUSR = 92,
            SIID_MEDIADVDPLUSRW = 93,
            SIID_DESKTOPPC = 94,
            SIID_MOBILEPC = 95,
            SIID_USERS = 96,
            SIID_MEDIASMARTMEDIA = 97,
            SIID_MEDIACOMPACTFLASH = 98,
            SIID_DEVICECELLPHONE = 99,
            SIID_DEVICECAMERA = 100,
            SIID_DEVICEVIDEOCAMERA = 101,
            SIID_DEVICEAUDIOPLAYER = 102,
            SIID_NETWORKCONNECT = 103,
            SIID_INTERNET = 104,
            SIID_ZIPFILE = 105,
            SIID_SETTINGS = 106,
            SIID_DRIVEHDDVD = 132,
            SIID_DRIVEBD = 133,
            SIID_MEDIAHDDVDROM = 134,
            SIID_MEDIAHDDVDR = 135,
            SIID_MEDIAHDDVDRAM = 136,
            SIID_MEDIABDROM = 137,
            SIID_MEDIABDR = 138,
            SIID_MEDIABDRE = 139,
            SIID_CLUSTEREDDRIVE = 140,
            SIID_MAX_ICONS = 174
        }

        /// <summary>
        /// The native call reports failure through its HRESULT return value rather than the
        /// last-error code, which is why GetShieldImage passes the result to
        /// Marshal.ThrowExceptionForHR.
        /// </summary>
        [DllImport("Shell32.dll", SetLastError = false)]
        public static extern int SHGetStockIconInfo(SHSTOCKICONID siid, SHGSI uFlags, ref SHSTOCKICONINFO psii);

        /// <summary>
        /// Frees the icon handle that SHGetStockIconInfo returns in hIcon.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// HandleRef keeps the managed owner of the window handle alive until the native call
        /// returns.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(HandleRef hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);
        #endregion

        /// <summary>
        /// When true, Window_Loaded puts the shield icon on the update button.
        /// </summary>
        public bool AdminiUpdateMode { get; set; }
        /// <summary>
        /// Passed both to the free-space check on update and to the install-time estimate.
        /// </summary>
        public List<InstallProduct> updateList { get; set; }
        /// <summary>
        /// Used only by the time estimate, wrapped in a one-element list.
        /// </summary>
        public LiInfo licenseInfo { get; set; }
        /// <summary>
        /// Selects the product name in every label, the image URL folder, the new-feature notes,
        /// and which extra steps the update click performs.
        /// </summary>
        public ProductShape productShape { get; set; } = ProductShape.As;
        /// <summary>
        /// Appears only as the "current version" text in the header line.
        /// </summary>
        public string installedVerText { get; set; } = string.Empty;
        /// <summary>
        /// Drives the major-version text, the image URL and the new-feature PDF lookup; the hidden
        /// developer input can overwrite it at runtime.
        /// </summary>
        public string updateVerText { get; set; } = string.Empty;
        /// <summary>
        /// Forwarded unchanged to CheckInstallTime.
        /// </summary>
        public string easyInstallDrive { get; set; } = string.Empty;

        #region キー入力受付
        /// <summary>
        /// Buffer of characters typed while the developer key handler is attached; Escape and Enter
        /// both clear it.
        /// </summary>
        public string keyDownString { get; set; } = string.Empty;

        public UpdateWindowMajor()
        {
            InitializeComponent();
        }
        #endregion

        #region 次回以降更新をしないチェックボックス返却
        /// <summary>
        /// Nullable because CheckBox.IsChecked is tri-state; it is null only when the checkbox is
        /// in its third state.
        /// </summary>
        public bool? CheckNextSkipFlg()
        {
            return checkBox_skip.IsChecked;
        }
        #endregion

        #region 起動時に製品更新のイメージファイルをurlからローカルパスにダウンロード
        /// <summary>
        /// 起動時に製品更新のイメージファイルをurlからローカルパスにダウンロード
        /// </summary>
        /// <param name="productShape">製品</param>
        /// <param name="outputPath">ローカルパス</param>
        /// <returns>結果</returns>
        private bool DownloadProductImage(ProductShape productShape, string outputPath)
        {
            // The client is disposed after the download; exceptions from DownloadFile are not
            // caught here and reach SetProductMajorUpdateImage.
            using (WebClientProxy webClient = new WebClientProxy())
            {
                webClient.DownloadFile(GetProductImageUri(), outputPath);
            }
            // Existence is checked at the path only, so a file left there by an earlier run also
            // yields true.
            return System.IO.File.Exists(outputPath);
        }
        #endregion

        #region 製品メジャーアップデート用のUri取得
        /// <summary>
        /// 製品メジャーアップデート用のUri取得
        /// </summary>
        private string GetProductImageUri()
        {
            string majorVer = updateVerText.Contains('.') ? updateVerText.Split('.')[0] : string.Empty;

            StringBuilder downFileUrl = new StringBuilder();
            // Builds InstallerServer +
            // "ImageFile/{productShape}/{updateVerText}/ProductUpdateImage.png"; for As and
            // "5.1.0" this ends in ImageFile/As/5.1.0/ProductUpdateImage.png. No separator is
            // added before "ImageFile/".
            downFileUrl.Append(Config.InstallerServer + @"ImageFile/");
            downFileUrl.Append(productShape.ToString());
            downFileUrl.Append(@"/");
            downFileUrl.Append(updateVerText);
            downFileUrl.Append(@"/");
            downFileUrl.Append(@"ProductUpdateImage.png");

            return downFileUrl.ToString();
        }
        #endregion

        #region 更新開始ボタンクリック
        private async void ButtonUpdate_Click(object sender, RoutedEventArgs e)
        {
            // For Reform and MyHomePalette, every running CmnMenu process is killed first, even if
            // a later check keeps the window open.
            if (productShape == ProductShape.Reform || productShape == ProductShape.MyHomePalette)
            {
                foreach (Process process in Process.GetProcessesByName("CmnMenu"))
                {
                    process.Kill();
                }
            }

            //ネットにつながってるか
            if (!NetWork.CheckWebliServer())
            {
                System.Windows.MessageBox.Show("ネットが切断されている等の理由により、サーバーに接続できません。");
                return;
            }

            //debug_install_path.iniでのデバッグ設定を現場に反映させます。
            Config.CheckDebugMode();

            // A non-empty result means there is not enough space; the message is shown and the
            // window stays open for another try.
            var errorString = await Install.CheckUpdateInstallFreeSpaceTaskAsync(updateList, productShape, InstallMode.Update);
            if (errorString.Length > 0)
            {
                InsMan.Cmn.MessageBox.Show(errorString.ToString());
                return;
            }

            // Only As asks for a further confirmation that names the target version; Cancel leaves
            // the window open.
            if (productShape == ProductShape.As)
            {
                if (MessageBoxResult.Cancel == InsMan.Cmn.MessageBox.ShowAlertPresenMagic(updateVerText))
                {
                    return;
                }
            }

            // Setting DialogResult closes a window shown with ShowDialog and hands true to the
            // caller; each failed check above returns before reaching this line.
            this.DialogResult = true;
        }
        #endregion

        #region デスクトップシールドアイコンをbitmapimageで取得
        private BitmapImage GetShieldImage()
        {
            SHSTOCKICONINFO stockIconInfo = new SHSTOCKICONINFO();
            // The native side uses cbSize to tell which structure layout it was given.
            stockIconInfo.cbSize = (uint)Marshal.SizeOf(typeof(SHSTOCKICONINFO));
            // A failing HRESULT throws here, so hIcon is read only after a successful call.
            Marshal.ThrowExceptionForHR(SHGetStockIconInfo(SHSTOCKICONID.SIID_SHIELD,
                    SHGSI.SHGSI_ICON, ref stockIconInfo));

            // Int32Rect.Empty takes the whole icon rather than a cropped part of it.
            BitmapSource myBitMapSource = Imaging.CreateBitmapSourceFromHIcon(
            stockIconInfo.hIcon,
            Int32Rect.Empty,
            BitmapSizeOptions.FromEmptyOptions());

            // Releases the native handle once the BitmapSource has been built from it.
            DestroyIcon(stockIconInfo.hIcon);

            // Encoding to PNG and decoding again turns the BitmapSource into the BitmapImage this
            // method returns.
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(myBitMapSource));

            MemoryStream memoryStream = new MemoryStream();
            encoder.Save(memoryStream);

            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            // The image is given a separate stream built from the encoded bytes, not the encoder's
            // stream.
            bmp.StreamSource = new MemoryStream(memoryStream.ToArray());
            bmp.EndInit();
            // Freezing makes the image read-only and usable from threads other than the one that
            // created it.
            bmp.Freeze();

            // Closes only the encoder's stream; the image reads from its own copy made on the line
            // that sets StreamSource.
            memoryStream.Close();

            return bmp;
        }
        #endregion

        #region 製品メジャーアップデート用のラベル線制御
        private void SetProductMajorUpdateLabel()
        { 
            // Takes the text before the first dot; a version with no dot gives an empty string.
            string majorVer = updateVerText.Contains('.') ? updateVerText.Split('.')[0] : string.Empty;
            // A numeric major part with 2017 + major above 2020 (major 4 or more) switches to year
            // naming: "5.2.1" gives 5 and shows "2022". "3.0" gives 2020, which is not above 2020,
            // so it shows "Ver3"; a non-numeric or empty part also takes the Ver branch.
            if (int.TryParse(majorVer, out int ver) && 2020 < (2017 + ver))
            {
                majorVer = (2017 + ver).ToString();
                updateMajorVerInfo.Text = string.Format(@"{0}{1}インストーラー 【現在のバージョンVer{2} → Ver{3}】"
                    , Config.GetProductName(productShape), majorVer, installedVerText, updateVerText);
                updateProductVerText.Content = string.Format(@"{0}{1}をインストールできます。", Config.GetProductName(productShape), majorVer);
                updateInfoText.Content = string.Format(@"{0}{1}新機能はこちら", Config.GetProductName(productShape), majorVer);
            }
            else
            {
                updateMajorVerInfo.Text = string.Format(@"{0}Ver{1}インストーラー 【現在のバージョンVer{2} → Ver{3}】"
                    , Config.GetProductName(productShape), majorVer, installedVerText, updateVerText);
                updateProductVerText.Content = string.Format(@"{0}Ver{1}をインストールできます。", Config.GetProductName(productShape), majorVer);
                updateInfoText.Content = string.Format(@"{0}Ver{1}新機能はこちら", Config.GetProductName(productShape), majorVer);
            }


            // All four extra feature labels repeat the text just set on updateInfoText.
            updateInfoText1.Content
                = updateInfoText2.Content
                = updateInfoText3.Content
                = updateInfoText4.Content
                = updateInfoText.Content;
            // The quoted phrase repeats the start-button caption, which
            // SetProductStartButtonSetting builds with the same product name.
            StringBuilder sb = new StringBuilder();
            sb.Append(@"お急ぎの業務がある場合は、「インストールせず、");
            sb.Append(Config.GetProductName(productShape));
            sb.Append(@"を起動」し、業務を継続してください。");
            attentionLabel2.Content = sb.ToString();
        }
        #endregion

        #region 製品メジャーアップデート用の画像表示制御
        private void SetProductMajorUpdateImage()
        {
            try
            {
                // The file name in the temp folder is fixed, so each load writes over the same
                // file.
                string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ProductUpdateImage.png");
                DownloadProductImage(productShape, path);

                BitmapImage bmi = new BitmapImage();
                bmi.BeginInit();
                // The image is loaded from the downloaded file through a file URI.
                bmi.UriSource = new Uri(path);
                bmi.EndInit();
                productImage.Source = bmi;
            }
            catch(Exception ex)
            {
                // Any download or load failure is logged with the error flag, and the window
                // carries on without the product image.
                Log.InstallStep("画像ファイル設定に失敗しました。：" + ex.Message ,true);
                return;
            }
            
        }
        #endregion

        #region 製品起動ボタンのテキスト変更
        private void SetProductStartButtonSetting()
        {
            StringBuilder sb = new StringBuilder();
            // AppendLine breaks the caption into two lines; the spaces pad the second line on both
            // sides.
            sb.AppendLine(@"インストールせず");
            sb.Append(@"  ");
            sb.Append(Config.GetProductName(productShape));
            sb.Append(@"を起動  ");
            
            buttonCancelText.Text = sb.ToString();
        }
        #endregion

        #region ロゴ
        private void SetQuateNixImage()
        {
            // Always shows the ProductShape.Non logo, whatever the product.
            quateNix.Source = Install.GetLogoImage(ProductShape.Non);
        }
        #endregion

        #region ウインドウロード
        /// <summary>
        /// ウインドウロード
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //シールドアイコンを設定
            if (AdminiUpdateMode)
            {
                // The shield icon marks the update button only in AdminiUpdateMode.
                this.imageShield.Source = GetShieldImage();
            }

            // Every setup step below reads properties set by the caller, so those properties must
            // be assigned before the window loads.
            SetProductMajorUpdateLabel();

            SetProductMajorUpdateImage();

            SetProductStartButtonSetting();

            SetQuateNixImage();

            // The developer key handler is attached only if Shift and Ctrl are both held when the
            // window loads; otherwise typed keys are never collected.
            if(WinCtrl.IsShiftKeyPressed() && WinCtrl.IsCtrlKeyPressed())
            {
                this.KeyDown += OnKeyDownHandler;
            }
        }
        #endregion

        #region 入力キーから入力文字にコンバート
        private void OnKeyDownHandler(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape throws away whatever has been typed so far.
            if (e.Key == Key.Escape)
            {
                keyDownString = string.Empty;
                return;
            }

            if (e.Key == Key.Enter)
            {
                // Enter passes the whole buffer on and then starts a new buffer.
                DevInputTargetVersionText(keyDownString);
                keyDownString = string.Empty;
                return;
            }

            // Digit keys D5 or NumPad5 add "5", OemPeriod and Decimal add ".", and letter keys add
            // their name, so typing D-E-V-V-E-R-S-I-O-N builds "DEVVERSION".
            keyDownString = keyDownString + GetKeyPressString(e.Key.ToString());
        }
        #endregion

        #region 入力キーから入力文字にコンバート
        private string GetKeyPressString(string numberKey)
        {
            char? inputChar = null;
            // The period keys are tested first so that "Decimal", which starts with "D", gives "."
            // instead of its last letter.
            if (numberKey.StartsWith("OemPeriod") || numberKey.StartsWith("Decimal"))
            {
                inputChar = '.';
            }
            else if ((numberKey.StartsWith("NumPad") || numberKey.StartsWith("D")))
            {
                // For key names such as "D7" or "NumPad7" the last character is the digit; the
                // letter key "D" itself yields "D".
                inputChar = numberKey[numberKey.Length - 1];
            }

            // Any key not matched above is appended under its full Key enum name.
            return inputChar != null ? inputChar.ToString() : numberKey;
        }
        #endregion

        #region 開発用入力モード
        /// <summary>
        /// Set by an Enter after "DEVVERSION"; the next Enter consumes it.
        /// </summary>
        public bool targetVersionInputMode { get; set; }
        private void DevInputTargetVersionText(string keyDownString)
        {

            // Two steps: Enter on "DEVVERSION" arms the mode, and the next Enter takes the buffer
            // as the version. For example, "5.1.0" becomes updateVerText and the labels are
            // redrawn as "2022".
            if (keyDownString == @"DEVVERSION")
            {
                targetVersionInputMode = true;
                return;
            }
            // An Enter on any other text while the mode is not armed is ignored.
            if (!targetVersionInputMode)
            {
                return;
            }

            targetVersionInputMode = false;
            updateVerText = keyDownString;
            // Only the labels are refreshed; the image is not downloaded again for the new
            // version.
            SetProductMajorUpdateLabel();
        }
        #endregion

        #region 製品起動ボタンクリック
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // False closes the dialog and tells the caller to start the product without
            // installing, as the button caption says.
            this.DialogResult = false;
        }
        #endregion

        #region 最新機能説明書URLを取得する
        /// <summary>
        /// 最新機能説明書URLを取得する
        /// </summary>
        private string GetNewFeatureNoteUrl()
        {
            // An empty notes list gives an empty string, so the click handler opens nothing.
            List<NewFeatureNoteData> productNewFeatureNoteList = Config.DownloadNewFeatureNotes(productShape);
            if (0 >= productNewFeatureNoteList.Count)
            {
                return string.Empty;
            }
                
            // Only the first note entry is searched for a PDF whose pdfVer equals updateVerText
            // exactly; with no match the null-conditional yields null, which the caller also
            // skips.
            return productNewFeatureNoteList[0]?.pdfDataList.Find(data => data.pdfVer == updateVerText)?.pdfUrl;
        }
        #endregion

        private void updateInfoButton_Click(object sender, RoutedEventArgs e)
        {
            Log.InstallStep(@"更新内容を開く", false);
            string url = GetNewFeatureNoteUrl();
            if (!String.IsNullOrEmpty(url))
            {
                // Process.Start on a URL opens it with the system's default handler.
                System.Diagnostics.Process.Start(url);
            }
            // Marks the click handled so it does not travel further through routed-event handling.
            e.Handled = true;
        }

        #region 時間予測ボタン

        private async void buttonCalcTime_ClickAsync(object sender, RoutedEventArgs e)
        {
            Log.InstallStep(@"時間予測の開始", false);
            try
            {
                // Disables and blurs the inputs and shows the running progress bar while the
                // estimate is computed.
                EnableInputCtrl(false, true);

                // The estimator takes lists, so the single product and license are each wrapped in
                // one.
                List<ProductShape> productShapes = new List<ProductShape>();
                productShapes.Add(productShape);
                List<LiInfo> liInfos = new List<LiInfo>();
                liInfos.Add(licenseInfo);
                CheckInstallTime activeCheckInstallTime = new CheckInstallTime()
                {
                    installProductShapeList = productShapes,
                    installProductList = updateList,
                    liList = liInfos,
                    easyInstallDrive = easyInstallDrive,
                    overwritePaths = new OverwriteADPaths(),
                    optionType = OptionInstall.Non,
                    localInstallMode = false

                };
                // On true, the estimated text is shown and calcTimeText becomes visible only if
                // that text is not empty; on false, the estimator's ErrorMessage is shown in the
                // same text box.
                if (await activeCheckInstallTime.CalcInstallTime())
                {
                    this.calcInstallTimeText.Text = activeCheckInstallTime.calcInstallTimeText;
                    this.calcTimeText.Visibility = (string.IsNullOrEmpty(this.calcInstallTimeText.Text)
                    ? Visibility.Hidden : Visibility.Visible);
                    Log.InstallStep(@"時間予測の成功", false);
                }
                else
                {
                    this.calcInstallTimeText.Text = activeCheckInstallTime.ErrorMessage;
                    Log.InstallStep(@"時間予測の失敗", true);
                }
                // Inputs are re-enabled and the progress bar hidden on success, on failure, and
                // again in the exception path below.
                EnableInputCtrl(true, false);
            }
            catch (Exception ec)
            {
                Log.InstallStep(@"時間予測の失敗：" + ec.Message, true);
                EnableInputCtrl(true, false);
            }
        }
        #endregion

        //コントロールの使用可能不可
        #region コントロールの使用可能不可
        /// <summary>
        /// コントロールの使用可能不可
        /// </summary>
        /// <param name="enable"></param>
        /// <param name="progressBarEnable">プログレスバー使用有無</param>
        public void EnableInputCtrl(bool enable, bool progressBarEnable)
        {
            // The start, update, estimate and skip controls all follow the same enable flag, so
            // nothing can be clicked while the inputs are disabled.
            this.Button_Cancel.IsEnabled = enable;
            this.buttonUpdate.IsEnabled = enable;
            this.buttonCalcTime.IsEnabled = enable;
            this.checkBox_skip.IsEnabled = enable;
            this.scrollViewer_calcInstallTimeText.IsEnabled = enable;

            // The progress bar animates exactly while inputs are disabled.
            progressBar.IsIndeterminate = !enable;

            // A single BlurEffect instance is shared by every control listed below.
            BlurEffect eff = CtrlEffect(enable);
            this.Button_Cancel.Effect = eff;
            this.Button_Cancel.Effect = eff;
            this.buttonCalcTime.Effect = eff;
            this.updateProductVerText.Effect = eff;
            this.attentionLabel1.Effect = eff;
            this.attentionLabel2.Effect = eff;
            this.calcInstallTimeLabel.Effect = eff;
            this.updateMajorVerInfo.Effect = eff;
            this.checkBox_skip.Effect = eff;
            this.buttonUpdate.Effect = eff;
            this.buttonUpdateText.Effect = eff;
            this.productImage.Effect = eff;
            this.quateNix.Effect = eff;
            this.ralroVo.Effect = eff;
            this.calcInstallTimeText.Effect = eff;
            this.calcTimeText.Effect = eff;
            this.scrollViewer_calcInstallTimeText.Effect = eff;
            this.updateInfoText1.Effect = eff;
            this.updateInfoText2.Effect = eff;
            this.updateInfoText3.Effect = eff;
            this.updateInfoText4.Effect = eff;
            this.updateInfoText.Effect = eff;

            // Visibility follows its own flag and does not depend on enable.
            this.progressBar.Visibility = (progressBarEnable ? Visibility.Visible : Visibility.Hidden);
        }
        protected BlurEffect CtrlEffect(bool enable)
        {
            // A radius of 0 leaves the controls sharp when enabled; 5 blurs them while disabled.
            return new BlurEffect
            {
                Radius = enable ? 0 : 5,
                KernelType = KernelType.Gaussian
            };
        }
        #endregion

    }
}
