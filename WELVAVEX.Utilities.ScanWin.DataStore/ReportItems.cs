/*
 * Plain data shapes for report output: a flat hardware row, an Autodesk Scout row and a summary
 * row, the last two with a Description text on each property, plus two key/value records with
 * value equality. The row classes hold no logic, so every value and format is decided by whatever
 * code fills them. The two key/value types compare all their fields case-insensitively under
 * invariant culture and hash the same fields, which lets duplicates collapse in hash sets or with
 * Distinct.
 */
using System;
using System.ComponentModel;
using WELVAVEX.Common.Utilities.Helpers;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    /// <summary>
    /// Hardware Report item for outputting hardware reports to CSV
    /// </summary>
    public class HardwareReportItem
    {
        /// <summary>
        /// The value-typed properties are nullable so a row can carry no value at all instead of
        /// false, zero or DateTime.MinValue.
        /// </summary>
        public string Discovery_Name { get; set; }
        public string Computer_Name { get; set; }
        public string Domain { get; set; }
        public string Operating_System { get; set; }
        public string Service_Pack { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string Class { get; set; }
        /// <summary>
        /// Is_Virtual and Is_Virtual_String are set independently; nothing in this class keeps them
        /// in step.
        /// </summary>
        public bool? Is_Virtual { get; set; }
        public string Is_Virtual_String { get; set; }
        public string IP_Address { get; set; }
        public string CPU_Name { get; set; }
        public int? CPU_Count { get; set; }
        public int? CPU_Cores { get; set; }
        public int? Core_Threads { get; set; }
        public int? CPU_Logical { get; set; }
        public bool? Multi_Threading { get; set; }
        public int? CPU_Speed { get; set; }
        public DateTime? BIOS_Date { get; set; }
        public DateTime? Windows_Install_Date { get; set; }
        public string Battery { get; set; }
        public DateTime? Last_Seen_Date { get; set; }
        /// <summary>
        /// Stored as long because an int stops at 2,147,483,647 bytes, about 2 GiB, which a count
        /// of bytes can exceed.
        /// </summary>
        public long? RAM_In_Bytes { get; set; }
        public string Serial_Number { get; set; }
        public string User { get; set; }
        public string Virtualisation_Type { get; set; }
        public bool? HyperV_Enabled { get; set; }
        public DateTime? Last_Contact_Date { get; set; }
        /// <summary>
        /// LCID, LCID_Code and LCID_Name are separate settable values; none is derived from another
        /// here.
        /// </summary>
        public int? LCID { get; set; }
        public string LCID_Code { get; set; }
        public string LCID_Name { get; set; }
        public string Time_Zone { get; set; }
        public DateTime? Last_Successful_Scan { get; set; }
        public bool? Has_Recent_Successful_Scan { get; set; }
        public bool? Error_Occurred { get; set; }
        public string Error_Message { get; set; }
        public bool? MS_Shared_Computer_Licensing { get; set; }
        public string Parent_Host { get; set; }
        public bool? Is_Enabled { get; set; }
        public bool? AD_IsEnabled { get; set; }
        public string AD_Distinguished_Name { get; set; }
        public string AD_Description { get; set; }
        public string AD_Location { get; set; }
        public DateTime? AD_Created_Date { get; set; }
        public DateTime? AD_LastLogon { get; set; }
        public DateTime? AD_Query_Date { get; set; }
        public bool? Is_Discovery_Only { get; set; }
        public bool? Is_Active_Directory_Only { get; set; }
    }

    /// <summary>
    /// Autodesk Scout Item for output to Autodesk Scout XLSX files
    /// </summary>
    public class AutodeskScoutItem
    {
        /// <summary>
        /// Every Description here repeats its property name exactly, so reading the attribute or
        /// the property name gives the same label.
        /// </summary>
        [Description("PC_Name")]
        public string PC_Name { get; set; }
        [Description("Autodesk_Products")]
        public string Autodesk_Products { get; set; }
        [Description("Version")]
        public string Version { get; set; }
        [Description("Serial_Number")] 
        public string Serial_Number { get; set; }
        [Description("Installation_Type")] 
        public string Installation_Type { get; set; }
        [Description("Installation_Location")]
       public string Installation_Location { get; set; }
        [Description("Query_Status")]
        public string Query_Status { get; set; }
        /// <summary>
        /// Query_Date, Installation_Date and the other date-like columns are strings, so their text
        /// format is fixed by whoever fills the row.
        /// </summary>
        [Description("Query_Date")]
        public string Query_Date { get; set; }
        [Description("ADSKFLEX_License_File")] 
        public string ADSKFLEX_License_File { get; set; }
        [Description("Action_Date")] 
        public string Action_Date { get; set; }
        [Description("Action")] 
        public string Action { get; set; }
        [Description("User")] 
        public string User { get; set; }
        [Description("Installation_Date")]
        public string Installation_Date { get; set; }
        [Description("Windows_Installation_Date")] 
        public string Windows_Installation_Date { get; set; }
        /// <summary>
        /// Nullable, so a row can leave the scan result unset rather than reporting false.
        /// </summary>
        [Description("Scan_Successful")]
        public bool? Scan_Successful { get; set; }
        [Description("Domain")] 
        public string Domain { get; set; }
        [Description("Source")] 
        public string Source { get; set; }
        [Description("SideCar_ID")]
        public string SideCar_ID { get; set; }
        [Description("ADLM_Data")]
        public string ADLM_Data { get; set; }
        [Description("Oxygen_User_Name")]
        public string Oxygen_User_Name { get; set; }
        [Description("Oxygen_User_ID")]
        public string Oxygen_User_ID { get; set; }
        [Description("Machine_Location")] 
        public string Machine_Location { get; set; }
        [Description("Region")] 
        public string Region { get; set; }
        [Description("Notes")] 
        public string Notes { get; set; }
        [Description("PC_Type")] 
        public string PC_Type { get; set; }
        [Description("VM_Type")] 
        public string VM_Type { get; set; }
        [Description("Product_Code")] 
        public string Product_Code { get; set; }
        [Description("Bundle_Code")] 
        public string Bundle_Code { get; set; }
        [Description("Device_ID_1")] 
        public string Device_ID_1 { get; set; }
        /// <summary>
        /// Last_Count_Date and Current_Query_Date are the only typed dates in this row.
        /// </summary>
        [Description("Last_Count_Date")]
        public DateTime? Last_Count_Date { get; set; }
        [Description("SolidWorks_Install_Status")]
        public string SolidWorks_Install_Status { get; set; }
        [Description("Current_Query_Date")]
        public DateTime? Current_Query_Date { get; set; }
        [Description("Assigned_To")]
        public string Assigned_To { get; set; }
    }

    /// <summary>
    /// Summary item for output to xlsx files
    /// </summary>
    public class SummaryItem
    {
        /// <summary>
        /// Unlike AutodeskScoutItem, these Description texts are spaced labels that differ from the
        /// property names; AssetsDiscovered carries "Assets Discovered".
        /// </summary>
        [Description("Assets Discovered")]
        public int AssetsDiscovered { get; set; }
        [Description("Assets Inventoried")]
        public int AssetsInventoried { get; set; }
        [Description("Assets Not Inventoried")]
        public int AssetsNotInventoried { get; set; }
        [Description("Assets Inventoried With Errors")]
        public int AssetsInventoriedWithErrors { get; set; }
        [Description("Assets With Installs")]
        public int AssetsWithInstalls { get; set; }
        [Description("Asset With Uninstalls")]
        public int AssetWithUninstalls { get; set; }
        [Description("Assets With Borrowed License")]
        public int AssetsWithBorrowedLicense { get; set; }
        [Description("License Servers Borrowed Count")]
        public int LicenseServersBorrowedCount { get; set; }
        [Description("Teamcenter Consumer Violations Count")]
        public int TeamcenterConsumerViolationsCount { get; set; }
        /// <summary>
        /// A plain bool, so an unset value reads as false.
        /// </summary>
        [Description("Teamcenter Reports Collected")]
        public bool TeamcenterReportsCollected { get; set; }
        /// <summary>
        /// FirstScan and LastScan are not nullable, so an unset value is DateTime.MinValue rather
        /// than empty.
        /// </summary>
        [Description("First Scan")]
        public DateTime FirstScan { get; set; }
        [Description("Last Scan")]
        public DateTime LastScan { get; set; }
        [Description("ScanWin Version")]
        public string ScanWinVersion { get; set; }
    }

    /// <summary>
    /// Sealed, so equality never has to account for subclasses with extra fields.
    /// </summary>
    public sealed class KvpReportItem : IEquatable<KvpReportItem>
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public bool Equals(KvpReportItem other)
        {
            // Key and Value of this instance must be non-null, since their Equals is called; nulls
            // in other's fields only give false. Example: Key "OS" and Value "Windows" equals Key
            // "os" and Value "WINDOWS".
            return other != null && 
                (this.Key.Equals(other.Key, StringComparison.InvariantCultureIgnoreCase) && this.Value.Equals(other.Value, StringComparison.InvariantCultureIgnoreCase));
        }

        public override bool Equals(object obj)
        {
            // Anything that is not a KvpReportItem becomes null through as and compares unequal.
            return Equals(obj as KvpReportItem);
        }

        public override int GetHashCode()
        {
            // Uses the same two fields that Equals compares.
            return ClassHelper.QuickHashCode(this.Key, this.Value);
        }
    }

    /// <summary>
    /// Same scheme as KvpReportItem with a computer name added, so the same key and value on two
    /// computers stay distinct items.
    /// </summary>
    public sealed class ComputerKvpReportItem : IEquatable<ComputerKvpReportItem>
    {
        public string Computer { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }

        public bool Equals(ComputerKvpReportItem other)
        {
            // All three fields must be non-null on this instance; case is ignored, so "PC01" and
            // "pc01" count as the same computer.
            return other != null && 
                (this.Computer.Equals(other.Computer, StringComparison.InvariantCultureIgnoreCase) &&
                this.Key.Equals(other.Key, StringComparison.InvariantCultureIgnoreCase) && 
                this.Value.Equals(other.Value, StringComparison.InvariantCultureIgnoreCase));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ComputerKvpReportItem);
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields that Equals compares.
            return ClassHelper.QuickHashCode(this.Computer, this.Key, this.Value);
        }
    }
}
