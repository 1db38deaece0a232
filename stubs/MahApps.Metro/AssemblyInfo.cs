// Stand-in for MahApps.Metro: the XAML namespace under which its controls are used.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
