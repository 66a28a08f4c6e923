// Stand-in for MahApps.Metro (not served by NuGet here): only the theme members that ScanWinUi's
// AppThemeManager and ThemeHelper call, written from those callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MahApps.Metro
{
    /// <summary>
    /// Keeps the registered accents and base themes by name and merges the chosen pair into a
    /// resource dictionary, replacing the pair merged before.
    /// </summary>
    public static class ThemeManager
    {
        private static readonly List<Accent> _accents = new List<Accent>();
        private static readonly List<AppTheme> _appThemes = new List<AppTheme>();

        /// <summary>
        /// Raised after ChangeAppStyle has restyled the application; not raised when only a
        /// resource dictionary is restyled, so handlers may restyle their own resources.
        /// </summary>
        public static event EventHandler<OnThemeChangedEventArgs> IsThemeChanged;

        /// <summary>
        /// Returns null when no accent of that name is registered.
        /// </summary>
        public static Accent GetAccent(string accentName)
        {
            return _accents.FirstOrDefault(x => string.Equals(x.Name, accentName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns null when no base theme of that name is registered.
        /// </summary>
        public static AppTheme GetAppTheme(string appThemeName)
        {
            return _appThemes.FirstOrDefault(x => string.Equals(x.Name, appThemeName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Registers an accent; false when the name is already taken.
        /// </summary>
        public static bool AddAccent(string name, ResourceDictionary resources)
        {
            if (name == null || resources == null)
            {
                throw new ArgumentNullException(name == null ? nameof(name) : nameof(resources));
            }

            if (GetAccent(name) != null)
            {
                return false;
            }

            _accents.Add(new Accent(name, resources));
            return true;
        }

        /// <summary>
        /// Registers a base theme; false when the name is already taken.
        /// </summary>
        public static bool AddAppTheme(string name, ResourceDictionary resources)
        {
            if (name == null || resources == null)
            {
                throw new ArgumentNullException(name == null ? nameof(name) : nameof(resources));
            }

            if (GetAppTheme(name) != null)
            {
                return false;
            }

            _appThemes.Add(new AppTheme(name, resources));
            return true;
        }

        /// <summary>
        /// Restyles the application's resources, then raises IsThemeChanged.
        /// </summary>
        public static void ChangeAppStyle(Application app, Accent newAccent, AppTheme newTheme)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            ChangeAppStyle(app.Resources, newAccent, newTheme);
            IsThemeChanged?.Invoke(app, new OnThemeChangedEventArgs(newTheme, newAccent));
        }

        /// <summary>
        /// Removes every registered accent and base theme merged into the resources, then merges
        /// the new accent and theme.
        /// </summary>
        public static void ChangeAppStyle(ResourceDictionary resources, Accent newAccent, AppTheme newTheme)
        {
            if (resources == null || newAccent == null || newTheme == null)
            {
                throw new ArgumentNullException(resources == null ? nameof(resources) : newAccent == null ? nameof(newAccent) : nameof(newTheme));
            }

            var known = _accents.Select(x => x.Resources).Concat(_appThemes.Select(x => x.Resources)).ToList();
            foreach (var merged in resources.MergedDictionaries.ToList())
            {
                if (known.Any(x => ReferenceEquals(x, merged) || (x.Source != null && x.Source == merged.Source)))
                {
                    resources.MergedDictionaries.Remove(merged);
                }
            }

            resources.MergedDictionaries.Add(newAccent.Resources);
            resources.MergedDictionaries.Add(newTheme.Resources);
        }
    }
}
