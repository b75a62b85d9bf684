// Stand-in for the MahApps.Metro window and theme manager, written as plain WPF with only the
// members the configuration tool calls. An accent is a resource dictionary registered under a
// name; changing the application's style puts the accent's and theme's dictionaries in the
// application's resources in place of the ones it had.
using System;
using System.Collections.Generic;
using System.Windows;

namespace MahApps.Metro
{
    public class Accent
    {
        public Accent(string name, Uri resourceAddress)
        {
            Name = name;
            Resources = new ResourceDictionary { Source = resourceAddress };
        }

        public string Name { get; private set; }
        public ResourceDictionary Resources { get; private set; }
    }

    public class AppTheme
    {
        public AppTheme(string name, ResourceDictionary resources)
        {
            Name = name;
            Resources = resources;
        }

        public string Name { get; private set; }
        public ResourceDictionary Resources { get; private set; }
    }

    public static class ThemeManager
    {
        private static readonly Dictionary<string, Accent> Accents = new Dictionary<string, Accent>();
        private static readonly Dictionary<Application, Tuple<AppTheme, Accent>> Styles = new Dictionary<Application, Tuple<AppTheme, Accent>>();

        public static void AddAccent(string name, Uri resourceAddress)
        {
            Accents[name] = new Accent(name, resourceAddress);
        }

        public static Accent GetAccent(string name)
        {
            Accent accent;
            return Accents.TryGetValue(name, out accent) ? accent : null;
        }

        /// <summary>The application's theme and accent; before any change, a light theme with no accent.</summary>
        public static Tuple<AppTheme, Accent> DetectAppStyle(Application application)
        {
            Tuple<AppTheme, Accent> style;
            return Styles.TryGetValue(application, out style) ? style : Tuple.Create(new AppTheme("BaseLight", new ResourceDictionary()), (Accent)null);
        }

        public static void ChangeAppStyle(Application application, Accent accent, AppTheme theme)
        {
            Tuple<AppTheme, Accent> old = DetectAppStyle(application);
            var merged = application.Resources.MergedDictionaries;
            merged.Remove(old.Item1.Resources);
            if (old.Item2 != null)
                merged.Remove(old.Item2.Resources);
            merged.Add(theme.Resources);
            if (accent != null)
                merged.Add(accent.Resources);
            Styles[application] = Tuple.Create(theme, accent);
        }
    }
}

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}

namespace MahApps.Metro.Controls.Dialogs { internal static class Namespace { } }
