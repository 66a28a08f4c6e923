// Stand-in for MahApps.Metro (not served by NuGet here): written from ScanWinUi's callers only.
using System;

namespace MahApps.Metro
{
    /// <summary>
    /// The accent and base theme just applied to the application.
    /// </summary>
    public class OnThemeChangedEventArgs : EventArgs
    {
        public OnThemeChangedEventArgs(AppTheme appTheme, Accent accent)
        {
            AppTheme = appTheme;
            Accent = accent;
        }

        public AppTheme AppTheme { get; }

        public Accent Accent { get; }
    }
}
