using System;
using System.Windows;
using ScanWinUi.Properties;
using ScanWinUi.ThemeManager;
using WELVAVEX.Common.Utilities.Helpers;

namespace ScanWinUi
{
    /// <summary>
    /// The application: holds the theme manager and applies the saved theme at start.
    /// </summary>
    public partial class App : Application
    {
        public static new App Current => (App)Application.Current;

        public AppThemeManager AppThemeManager { get; } = new AppThemeManager();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            AppThemeManager.ApplyTheme(GetSavedTheme());
        }

        /// <summary>
        /// The theme whose display name SwitchTheme saved; Light when none matches.
        /// </summary>
        private static ApplicationThemes GetSavedTheme()
        {
            foreach (ApplicationThemes theme in Enum.GetValues(typeof(ApplicationThemes)))
            {
                if (theme.GetDisplayName() == Settings.Default.ApplicationThemeName)
                {
                    return theme;
                }
            }

            return ApplicationThemes.Light;
        }
    }
}
