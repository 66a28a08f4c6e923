/*
 * Makes a UserControl follow theme switches by subscribing to the static theme-changed event and
 * applying each new accent and base theme to the control's own Resources.
 */
using MahApps.Metro;
using System.Windows.Controls;

namespace ScanWinUi.ThemeManager
{
    public static class ThemeHelper
    {
        public static void DetectThemeChanges(this UserControl userControl)
        {
            MahApps.Metro.ThemeManager.IsThemeChanged += (sender, args) =>
            {
                MahApps.Metro.ThemeManager.ChangeAppStyle(userControl.Resources,
                                        args.Accent, args.AppTheme);
            };
        }
    }
}
