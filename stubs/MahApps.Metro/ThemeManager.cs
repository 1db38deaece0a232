// Stand-in for MahApps.Metro's ThemeManager: the accent and base theme GarraTia asks for (Crimson and
// the light theme), each a set of colour and brush resources that ChangeAppStyle merges into the
// application's resources.
using System;
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro
{
    public class Accent
    {
        internal Accent(string name)
        {
            Name = name;
            Color = (Color)ColorConverter.ConvertFromString(name);
            ThemeManager.AddColor(Resources, "Accent", Color);
        }

        internal string Name { get; }
        internal Color Color { get; }
        internal ResourceDictionary Resources { get; } = new ResourceDictionary();
    }

    public class AppTheme
    {
        internal AppTheme(Color white, Color black)
        {
            ThemeManager.AddColor(Resources, "White", white);
            ThemeManager.AddColor(Resources, "Black", black);
        }

        internal ResourceDictionary Resources { get; } = new ResourceDictionary();
    }

    public static class ThemeManager
    {
        // The accent is named after WPF's named colour and takes that colour.
        private static readonly Accent Crimson = new Accent("Crimson");

        private static readonly AppTheme Light = new AppTheme(Colors.White, Colors.Black);

        // "<name>Color" holds the colour, "<name>Brush" a brush of it.
        internal static void AddColor(ResourceDictionary resources, string name, Color color)
        {
            resources.Add(name + "Color", color);
            resources.Add(name + "Brush", new SolidColorBrush(color).GetAsFrozen());
        }

        // The theme and accent whose colours the application's resources hold. Every application looks
        // like the light theme; one that holds no known accent gets null.
        public static Tuple<AppTheme, Accent> DetectAppStyle(Application app)
        {
            var accent = app.Resources["AccentColor"] as Color?;
            return Tuple.Create(Light, accent == Crimson.Color ? Crimson : null);
        }

        public static Accent GetAccent(string accentName)
        {
            return string.Equals(Crimson.Name, accentName, StringComparison.OrdinalIgnoreCase) ? Crimson : null;
        }

        // Replaces the theme and accent resources merged by an earlier call; merged last, they win
        // over the application's own merged dictionaries.
        public static void ChangeAppStyle(Application app, Accent newAccent, AppTheme newTheme)
        {
            var merged = app.Resources.MergedDictionaries;
            merged.Remove(Light.Resources);
            merged.Remove(Crimson.Resources);
            merged.Add(newTheme.Resources);
            merged.Add(newAccent.Resources);
        }
    }
}
