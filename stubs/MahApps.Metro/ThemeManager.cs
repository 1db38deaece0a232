// Stand-in for MahApps.Metro's ThemeManager: named accents and base themes, each a set of colour and
// brush resources that ChangeAppStyle merges into the application's resources.
using System;
using System.Linq;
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
            White = white;
            ThemeManager.AddColor(Resources, "White", white);
            ThemeManager.AddColor(Resources, "Black", black);
        }

        internal Color White { get; }
        internal ResourceDictionary Resources { get; } = new ResourceDictionary();
    }

    public static class ThemeManager
    {
        // Accents are named after WPF's named colours and take that colour.
        private static readonly Accent[] Accents =
            new[] { "Blue", "Green", "Orange", "Purple", "Red", "Teal", "Crimson" }.Select(n => new Accent(n)).ToArray();

        // The light base theme first, then the dark one.
        private static readonly AppTheme[] Themes =
        {
            new AppTheme(Colors.White, Colors.Black),
            new AppTheme(Color.FromRgb(0x25, 0x25, 0x25), Colors.White),
        };

        // "<name>Color" holds the colour, "<name>Brush" a brush of it.
        internal static void AddColor(ResourceDictionary resources, string name, Color color)
        {
            resources.Add(name + "Color", color);
            resources.Add(name + "Brush", new SolidColorBrush(color).GetAsFrozen());
        }

        // The theme and accent whose colours the application's resources hold. An application that
        // holds no base theme looks like the light one; one that holds no known accent gets null.
        public static Tuple<AppTheme, Accent> DetectAppStyle(Application app)
        {
            var white = app.Resources["WhiteColor"] as Color?;
            var accent = app.Resources["AccentColor"] as Color?;
            return Tuple.Create(Themes.FirstOrDefault(t => t.White == white) ?? Themes[0],
                                Accents.FirstOrDefault(a => a.Color == accent));
        }

        public static Accent GetAccent(string accentName)
        {
            return Accents.FirstOrDefault(a => string.Equals(a.Name, accentName, StringComparison.OrdinalIgnoreCase));
        }

        // Replaces the theme and accent resources merged by an earlier call; merged last, they win
        // over the application's own merged dictionaries.
        public static void ChangeAppStyle(Application app, Accent newAccent, AppTheme newTheme)
        {
            var merged = app.Resources.MergedDictionaries;
            foreach (var old in Themes.Select(t => t.Resources).Concat(Accents.Select(a => a.Resources)))
            {
                merged.Remove(old);
            }
            merged.Add(newTheme.Resources);
            merged.Add(newAccent.Resources);
        }
    }
}
