/*
 * Switches the whole application between a light and a dark MahApps theme. ApplyTheme maps the
 * requested theme to an accent name and a base-theme name, and registers the matching resource
 * dictionaries with the MahApps theme manager the first time either is missing. It then changes
 * the application style and records the theme.
 */
using System;
using System.Windows;
using MahApps.Metro;

namespace ScanWinUi.ThemeManager
{
    public class AppThemeManager
    {
        public ApplicationThemes CurrentTheme { get; private set; }

        private const string ThemeResource = "pack://application:,,,/ScanWinViewer;component/Styles/Accents/";

        public void ApplyTheme(ApplicationThemes applicationTheme)
        {
            string accent = string.Empty;
            string appTheme = string.Empty;

            // Only Dark and Light are mapped here; each name also serves as the XAML file name
            // under the accents resource folder, such as DarkAccent.xaml.
            switch (applicationTheme)
            {
                case ApplicationThemes.Dark:
                    accent = "DarkAccent";
                    appTheme = "DarkBase";
                    break;
                case ApplicationThemes.Light:
                    accent = "LightAccent";
                    appTheme = "LightBase";
                    break;
            }

            Accent nextAccent = MahApps.Metro.ThemeManager.GetAccent(accent);
            AppTheme nextTheme = MahApps.Metro.ThemeManager.GetAppTheme(appTheme);

            // A failed lookup means the dictionary is not registered yet; the lookup is repeated
            // after AddAccent, so each name is loaded only on first use.
            if (nextAccent == null)
            {
                AddAccent(accent);
                nextAccent = MahApps.Metro.ThemeManager.GetAccent(accent);
            }

            if (nextTheme == null)
            {
                AddAppTheme(appTheme);
                nextTheme = MahApps.Metro.ThemeManager.GetAppTheme(appTheme);
            }

            MahApps.Metro.ThemeManager.ChangeAppStyle(Application.Current, nextAccent, nextTheme);

            // Set last, so if applying the style throws, CurrentTheme still reports the previous
            // theme.
            CurrentTheme = applicationTheme;
        }

        private static void AddAccent(string accentName)
        {
            Uri accentUri = new Uri(ThemeResource + accentName + ".xaml", UriKind.Absolute);
            ResourceDictionary accentDictionary = new ResourceDictionary() { Source = accentUri };

            MahApps.Metro.ThemeManager.AddAccent(accentName, accentDictionary);
        }

        private static void AddAppTheme(string appThemeName)
        {
            Uri themeUri = new Uri(ThemeResource + appThemeName + ".xaml", UriKind.Absolute);
            ResourceDictionary appThemeDictionary = new ResourceDictionary() { Source = themeUri };

            MahApps.Metro.ThemeManager.AddAppTheme(appThemeName, appThemeDictionary);
        }
    }
}
