/*
 * Shared string constants for the UI: notification titles, error message texts, and small
 * separators used when joining text.
 */
namespace ScanWinUi
{
    static class ScanWinUiStringConsts
    {
        public const string SIEMENS = "Siemens";

        public const string SOFTWAREDETAIL = "Software Detail";
        public const string ERROR = "Error";
        public const string EXPORTREPORTS = "Export Reports";
        public const string SCANWIN = "ScanWin";
        /// <summary>
        /// Carriage return followed by line feed, the Windows line break.
        /// </summary>
        public const string CRLF = "\r\n";

        #region Scan Complete Notification Titles

        public const string EXPORTCOMPLETE = "Export Complete";
        public const string IMPORTCOMPLETE = "Import Complete";
        public const string RELOADCOMPLETE = "Reload Complete";
        public const string SCANCOMPLETE = "Scan Complete";
        #endregion

        public const string RELOADINGDATASTORE = "Reloading Data Store";

        /// <summary>
        /// SPACER puts a dash with a space on each side between parts, and COLONSPACE puts a colon
        /// and a space after a label.
        /// </summary>
        public const string SPACER = " - ";
        public const string COLONSPACE = ": ";

        #region Notification Error Messages

        public const string ERROREXPORTINGREPORTS = "Error exporting reports";
        public const string INVALIDPATH = "Invalid Path";
        public const string ERRORPERFORMINGSCAN = "Error performing scan";
        public const string ERRORIMPORTINGDATASTORES = "Error importing data stores";
        #endregion


    }
}
