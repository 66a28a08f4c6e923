namespace WELVAVEX.Utilities.ScanWin.Common.Model.Enums
{
    /// <summary>
    /// The kind of line a FlexLM license file entry came from; the summary report keeps every kind
    /// but Server.
    /// </summary>
    public enum LicenseValueType
    {
        Server,
        Vendor,
        Feature,
        HostId
    }
}
