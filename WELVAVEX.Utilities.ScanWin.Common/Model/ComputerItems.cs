/*
 * Defines the inventory items a Computer holds in its lists. They are plain settable records
 * written to and read from the data store file. SqlInstance is the only one with logic: it turns a
 * version string into a product name. Collections inside items start empty, not null.
 */
using System;
using System.Collections.Generic;
using WELVAVEX.Common.Utilities.Helpers.Structs;
using WELVAVEX.Utilities.ScanWin.Common.Model.Enums;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    /// <summary>
    /// A Microsoft SQL Server instance.
    /// </summary>
    public class SqlInstance
    {
        public string InstanceName { get; set; }
        public string Edition { get; set; }
        public string Version { get; set; }
        public string ServicePack { get; set; }
        public bool IsClustered { get; set; }
        public string LanguageCode { get; set; }
        public string InstallPath { get; set; }
        public string DataPath { get; set; }

        /// <summary>
        /// The product name for the version's major number, e.g. "15.0.2000.5" gives "SQL Server
        /// 2019"; an unknown or missing version gives "SQL Server".
        /// </summary>
        public string ProductNameFromVersion()
        {
            int major;
            // A null Version becomes "", and Split always returns at least one element, so
            // parts[0] exists even for "" or for a version with no dots.
            string[] parts = (Version ?? string.Empty).Split('.');
            // Only the text before the first dot is read: "10.50.1600.1" gives 10, while "" or
            // "v15" fail to parse and return the generic name.
            if (!int.TryParse(parts[0], out major))
                return "SQL Server";

            // Major numbers outside 8 to 17, such as 7 or a negative value, fall through to
            // default.
            switch (major)
            {
                case 8: return "SQL Server 2000";
                case 9: return "SQL Server 2005";
                case 10: return "SQL Server 2008";
                case 11: return "SQL Server 2012";
                case 12: return "SQL Server 2014";
                case 13: return "SQL Server 2016";
                case 14: return "SQL Server 2017";
                case 15: return "SQL Server 2019";
                case 16: return "SQL Server 2022";
                // Each case maps exactly one major number; a later release with no case of its own
                // reports the generic name.
                case 17: return "SQL Server 2025";
                default: return "SQL Server";
            }
        }
    }

    public class ExchangeInstance
    {
        public string Product { get; set; }
        public string Edition { get; set; }
        public string Version { get; set; }
        public DateTime? ScanDate { get; set; }
    }

    public class SoftwareInstall
    {
        public string Publisher { get; set; }
        public string Product { get; set; }
        public string Version { get; set; }
        public DateTime? InstallDate { get; set; }
        public string InstallPath { get; set; }
    }

    public class SerialNumber
    {
        public string Publisher { get; set; }
        public string Product { get; set; }
        public string Version { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// An install or uninstall found in the computer's logs.
    /// </summary>
    public class SoftwareLog
    {
        public DateTime? Date { get; set; }
        /// <summary>
        /// Free text; no fixed set of values is enforced here.
        /// </summary>
        public string Action { get; set; }
        public string Publisher { get; set; }
        public string Product { get; set; }
        public string Version { get; set; }
        public string User { get; set; }
    }

    public class AntiVirusProduct
    {
        public string Name { get; set; }
        /// <summary>
        /// Plain bools, so a state that was never read shows as false.
        /// </summary>
        public bool Enabled { get; set; }
        public bool UpToDate { get; set; }
    }

    /// <summary>
    /// A running FlexLM (FlexNet Publisher) license server and the entries of its license file.
    /// </summary>
    public class FlexLmLicenseServer
    {
        public string Process { get; set; }
        public string VendorProcess { get; set; }
        public string LicenseFile { get; set; }
        public string LogFile { get; set; }
        public DateTime? Started { get; set; }
        /// <summary>
        /// Starts empty, so a server with no parsed entries has an empty list rather than null.
        /// </summary>
        public List<LicenseFileServerEntry> LicenseFileServerEntries { get; set; } = new List<LicenseFileServerEntry>();
    }

    public class LicenseFileServerEntry
    {
        public string Value { get; set; }
        /// <summary>
        /// Server is the enum's zero value, so an entry whose type is never set is treated as
        /// Server.
        /// </summary>
        public LicenseValueType ValueType { get; set; }
    }

    public class EnvironmentVariable
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class RunningProcess
    {
        public string Name { get; set; }
        public string ExecutablePath { get; set; }
        public string CommandLine { get; set; }
        /// <summary>
        /// Unsigned, matching the 32-bit process ids Windows reports; a row's ParentProcessId can
        /// be matched against another row's ProcessId.
        /// </summary>
        public uint ProcessId { get; set; }
        public uint ParentProcessId { get; set; }
        public DateTime? CreationTime { get; set; }
    }

    /// <summary>
    /// When an executable was last run (from the prefetch files) and what it is.
    /// </summary>
    public class SoftwareLastUsedItem
    {
        public string PrefetchFileName { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public DateTime? LastUsed { get; set; }
        public bool FileExists { get; set; }
        public string Publisher { get; set; }
        public string Product { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Nullable, so an unknown size stays null instead of reading as 0.
        /// </summary>
        public long? FileSize { get; set; }
    }

    public class ComputerError
    {
        public string Source { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// A file collected from the computer. FileContents holds a string for text or a byte[] for
    /// binary contents.
    /// </summary>
    public class ComputerFile
    {
        public string Description { get; set; }
        public string FileName { get; set; }
        public string Publisher { get; set; }
        public DateTime? DateFound { get; set; }
        /// <summary>
        /// Typed as object so it can hold either form; readers must test its runtime type before
        /// use.
        /// </summary>
        public object FileContents { get; set; }
        /// <summary>
        /// Starts empty; the Files report joins these entries into one cell per file.
        /// </summary>
        public List<FileDecodedContents> DecodedContents { get; set; } = new List<FileDecodedContents>();
    }

    public class ComputerRegistryKey
    {
        public string Publisher { get; set; }
        public string Package { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// An installed or uninstalled Autodesk product.
    /// </summary>
    public class AutoCADProduct
    {
        public string DisplayName { get; set; }
        public string Version { get; set; }
        public string ProductSerialNumber { get; set; }
        public string ActiveLicense { get; set; }
        public string InstallationPath { get; set; }
        /// <summary>
        /// Kept as text, unlike the DateTime? fields below, so it is stored as found and never
        /// parsed.
        /// </summary>
        public string UninstallDate { get; set; }
        public DateTime? LastSeenOnComputer { get; set; }
        public DateTime? LastUsed { get; set; }
        public bool FileExists { get; set; }
        public string FullPath { get; set; }
    }
}
