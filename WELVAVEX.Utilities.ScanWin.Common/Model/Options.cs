using System.Configuration;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    /// <summary>
    /// Process-wide settings. The AppSetting_ values are read once from the program's appSettings
    /// (DataStorePath, PerComputerDataStore, ExportLastSeenDays) and can be set afterwards; a
    /// missing or unreadable value takes its default ("Default", false, 90).
    /// </summary>
    public class Options : IOptions
    {
        private static Options _instance;

        public static Options Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new Options();

                return _instance;
            }
        }

        private Options()
        {
            string dataStorePath = ConfigurationManager.AppSettings["DataStorePath"];
            this.AppSetting_DataStorePath = string.IsNullOrEmpty(dataStorePath) ? "Default" : dataStorePath;

            bool perComputer;
            this.AppSetting_PerComputerDataStore = bool.TryParse(ConfigurationManager.AppSettings["PerComputerDataStore"], out perComputer) && perComputer;

            int days;
            this.AppSetting_ExportLastSeenDays = int.TryParse(ConfigurationManager.AppSettings["ExportLastSeenDays"], out days) ? days : 90;
        }

        public string AppSetting_DataStorePath { get; set; }

        public bool AppSetting_PerComputerDataStore { get; set; }

        public int AppSetting_ExportLastSeenDays { get; set; }

        public bool InventoryRequested { get; set; }

        public bool CancelInProgressScan { get; set; }
    }
}
