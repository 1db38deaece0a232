// Stand-in for MahApps.Metro's MetroProgressBar: a ProgressBar drawn in the application's accent.
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class MetroProgressBar : ProgressBar
    {
        public MetroProgressBar()
        {
            // Follows the accent that ThemeManager.ChangeAppStyle puts into the application's resources.
            SetResourceReference(ForegroundProperty, "AccentBrush");
        }
    }
}
