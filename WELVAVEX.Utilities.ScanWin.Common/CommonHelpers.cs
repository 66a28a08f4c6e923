using System;
using System.IO;

namespace WELVAVEX.Utilities.ScanWin.Common
{
    /// <summary>
    /// Paths shared by the ScanWin programs.
    /// </summary>
    public static class CommonHelpers
    {
        /// <summary>
        /// The machine-wide folder where ScanWinUi keeps ScanSettings.xml and StartScan.bat. The
        /// folder is not created here; callers create it before writing.
        /// </summary>
        public static string GetScanWinProgramDataFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "WELVAVEX", "ScanWin");
        }
    }
}
