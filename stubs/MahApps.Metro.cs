// Stand-in for MahApps.Metro, which no registry here serves. It holds only the members elvoTor
// calls: an accent is the resource dictionary at its URI, and an app theme is only named, since
// the stand-in ships no base themes.
[assembly: System.Windows.Markup.XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    public class Accent
    {
        public Accent(string name, Uri resourceAddress)
        {
            Name = name;
            Resources = new ResourceDictionary { Source = resourceAddress };
        }

        public string Name { get; }

        public ResourceDictionary Resources { get; }
    }

    public class AppTheme
    {
        public AppTheme(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class ThemeManager
    {
        private static readonly Dictionary<string, Accent> accents = new();
        private static Accent appliedAccent;

        public static bool AddAccent(string name, Uri resourceAddress)
        {
            if (accents.ContainsKey(name))
            {
                return false;
            }
            accents.Add(name, new Accent(name, resourceAddress));
            return true;
        }

        public static Accent GetAccent(string accentName)
        {
            return accents.TryGetValue(accentName, out Accent accent) ? accent : null;
        }

        public static AppTheme GetAppTheme(string appThemeName)
        {
            return new AppTheme(appThemeName);
        }

        /// <summary>
        /// Merges the accent into the application's resources in place of the one before.
        /// </summary>
        public static void ChangeAppStyle(Application app, Accent newAccent, AppTheme newTheme)
        {
            var merged = app.Resources.MergedDictionaries;
            if (appliedAccent != null)
            {
                merged.Remove(appliedAccent.Resources);
            }
            merged.Add(newAccent.Resources);
            appliedAccent = newAccent;
        }
    }
}

namespace MahApps.Metro.Controls
{
    using System.Windows;

    public class MetroWindow : Window
    {
    }
}
