namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    /// <summary>
    /// Program settings: the appSettings values and the flags of the current run.
    /// </summary>
    public interface IOptions
    {
        string AppSetting_DataStorePath { get; set; }
        bool AppSetting_PerComputerDataStore { get; set; }
        int AppSetting_ExportLastSeenDays { get; set; }
        bool InventoryRequested { get; set; }
        bool CancelInProgressScan { get; set; }
    }
}
