// Stand-in for MahApps.Metro's MetroWindow: a plain WPF Window with the five properties GarraTia
// sets. Only ShowTitleBar changes it: GarraTia sets the others to what a plain window already does
// (the title as it is, no minimize/maximize button on its NoResize windows, no opening transition).
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        // A plain window hides its title bar only with its whole caption; the border that
        // BorderThickness/BorderBrush give stays.
        public bool ShowTitleBar
        {
            get { return WindowStyle != WindowStyle.None; }
            set { WindowStyle = value ? WindowStyle.SingleBorderWindow : WindowStyle.None; }
        }

        public CharacterCasing TitleCharacterCasing { get; set; }

        public bool ShowMinButton { get; set; }

        public bool ShowMaxRestoreButton { get; set; }

        public bool WindowTransitionsEnabled { get; set; }
    }
}
