// Stand-in for MahApps.Metro's MetroWindow: a plain WPF Window whose title bar, title casing,
// minimize/maximize buttons and opening transition are set by dependency properties.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty ShowTitleBarProperty = DependencyProperty.Register(
            nameof(ShowTitleBar), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true, OnShowTitleBarChanged));

        public static readonly DependencyProperty TitleCharacterCasingProperty = DependencyProperty.Register(
            nameof(TitleCharacterCasing), typeof(CharacterCasing), typeof(MetroWindow),
            new PropertyMetadata(CharacterCasing.Upper, (d, e) => d.CoerceValue(TitleProperty)));

        public static readonly DependencyProperty ShowMinButtonProperty = DependencyProperty.Register(
            nameof(ShowMinButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true, OnCaptionButtonChanged));

        public static readonly DependencyProperty ShowMaxRestoreButtonProperty = DependencyProperty.Register(
            nameof(ShowMaxRestoreButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true, OnCaptionButtonChanged));

        public static readonly DependencyProperty WindowTransitionsEnabledProperty = DependencyProperty.Register(
            nameof(WindowTransitionsEnabled), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));

        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        static MetroWindow()
        {
            // The title the window shows is its Title in TitleCharacterCasing.
            TitleProperty.OverrideMetadata(typeof(MetroWindow), new FrameworkPropertyMetadata(null, CoerceTitle));
        }

        public MetroWindow()
        {
            // The content fades in when the window opens.
            Loaded += (s, e) =>
            {
                if (WindowTransitionsEnabled && Content is UIElement content)
                {
                    content.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(300)));
                }
            };
        }

        public bool ShowTitleBar
        {
            get { return (bool)GetValue(ShowTitleBarProperty); }
            set { SetValue(ShowTitleBarProperty, value); }
        }

        public CharacterCasing TitleCharacterCasing
        {
            get { return (CharacterCasing)GetValue(TitleCharacterCasingProperty); }
            set { SetValue(TitleCharacterCasingProperty, value); }
        }

        public bool ShowMinButton
        {
            get { return (bool)GetValue(ShowMinButtonProperty); }
            set { SetValue(ShowMinButtonProperty, value); }
        }

        public bool ShowMaxRestoreButton
        {
            get { return (bool)GetValue(ShowMaxRestoreButtonProperty); }
            set { SetValue(ShowMaxRestoreButtonProperty, value); }
        }

        public bool WindowTransitionsEnabled
        {
            get { return (bool)GetValue(WindowTransitionsEnabledProperty); }
            set { SetValue(WindowTransitionsEnabledProperty, value); }
        }

        private static object CoerceTitle(DependencyObject d, object value)
        {
            var title = (string)value;
            switch (((MetroWindow)d).TitleCharacterCasing)
            {
                case CharacterCasing.Upper: return title.ToUpper(CultureInfo.CurrentCulture);
                case CharacterCasing.Lower: return title.ToLower(CultureInfo.CurrentCulture);
                default: return title;
            }
        }

        // A plain window hides its title bar only with its whole caption; the border that
        // BorderThickness/BorderBrush give stays.
        private static void OnShowTitleBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Window)d).WindowStyle = (bool)e.NewValue ? WindowStyle.SingleBorderWindow : WindowStyle.None;
        }

        private static void OnCaptionButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MetroWindow)d).UpdateCaptionButtons();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            UpdateCaptionButtons();
        }

        // A shown button keeps the box its ResizeMode gives it; a hidden one loses it. Before the
        // window has a handle there is nothing to change yet: OnSourceInitialized applies them.
        private void UpdateCaptionButtons()
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            if (hwnd == IntPtr.Zero)
            {
                return;
            }
            bool minBox = ShowMinButton && ResizeMode != ResizeMode.NoResize;
            bool maxBox = ShowMaxRestoreButton && (ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip);
            int style = GetWindowLong(hwnd, GWL_STYLE) & ~(WS_MINIMIZEBOX | WS_MAXIMIZEBOX);
            SetWindowLong(hwnd, GWL_STYLE, style | (minBox ? WS_MINIMIZEBOX : 0) | (maxBox ? WS_MAXIMIZEBOX : 0));
        }
    }
}
