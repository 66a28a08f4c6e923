/*
 * Models one computer as stored in the data store file and read by the reports. Identity and scan
 * fields come from discovery and inventory. Hardware, ActiveDirectory and the inventory lists
 * start as empty objects so readers can use them without null checks, while ExchangeInstance and
 * HostServerNetworkLicense start null. The XmlIgnore members are computed on each read from the
 * stored fields and from Options.Instance, so they can change between reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    /// <summary>
    /// One computer of the data store: how it was found, its last scan and its inventory. The
    /// collections start empty, never null; the derived members are not written to the file.
    /// </summary>
    public class Computer
    {
        #region Identity

        public string DiscoveryName { get; set; }
        public string NameFromWMI { get; set; }
        public string ConnectedIpAddress { get; set; }
        /// <summary>
        /// Defaults to None, the enum's first member, when never set.
        /// </summary>
        public DiscoverySourceType DiscoverySource { get; set; }

        /// <summary>
        /// The name the computer gave itself, else the name it was discovered by.
        /// </summary>
        [XmlIgnore]
        public string Name
        {
            // ?? only skips null: an empty NameFromWMI is returned as "" with no fallback, even
            // though IsDiscoverOnly treats empty as unnamed.
            get { return NameFromWMI ?? DiscoveryName; }
        }

        [XmlIgnore]
        public string Domain
        {
            // Reads through Hardware, so it throws if Hardware has been set to null.
            get { return Hardware.Domain; }
        }

        #endregion

        #region Scan

        public DateTime ScanStart { get; set; }
        public DateTime ScanFinish { get; set; }
        /// <summary>
        /// Null until a scan succeeds. HasSuccessfulScan and HasRecentSuccessfulScan both depend on
        /// this value, not on ScanFinish.
        /// </summary>
        public DateTime? LastSuccessfulScan { get; set; }
        public bool ErrorOccurred { get; set; }
        public string ErrorMessage { get; set; }

        #endregion

        #region Inventory

        public Hardware Hardware { get; set; } = new Hardware();
        public ActiveDirectory ActiveDirectory { get; set; } = new ActiveDirectory();
        public List<SqlInstance> SqlInstances { get; set; } = new List<SqlInstance>();
        /// <summary>
        /// Unlike the lists, this starts null, so HasExchangeInstance checks it before use.
        /// </summary>
        public ExchangeInstance ExchangeInstance { get; set; }
        public List<SoftwareInstall> SoftwareInstalls { get; set; } = new List<SoftwareInstall>();
        public List<SerialNumber> SerialNumbers { get; set; } = new List<SerialNumber>();
        public List<SoftwareLog> SoftwareLogs { get; set; } = new List<SoftwareLog>();
        public List<AntiVirusProduct> AntiVirusProducts { get; set; } = new List<AntiVirusProduct>();
        public List<FlexLmLicenseServer> FlexLmLicenseServers { get; set; } = new List<FlexLmLicenseServer>();
        public List<EnvironmentVariable> EnvironmentVariables { get; set; } = new List<EnvironmentVariable>();
        public List<RunningProcess> RunningProcesses { get; set; } = new List<RunningProcess>();
        public List<SoftwareLastUsedItem> SoftwareLastUsed { get; set; } = new List<SoftwareLastUsedItem>();
        public List<ComputerError> Errors { get; set; } = new List<ComputerError>();
        public List<ComputerFile> Files { get; set; } = new List<ComputerFile>();
        public List<ComputerRegistryKey> RegistryKeys { get; set; } = new List<ComputerRegistryKey>();
        public List<VirtualMachine> VirtualMachines { get; set; } = new List<VirtualMachine>();
        public List<AutoCADProduct> AutoCADProducts { get; set; } = new List<AutoCADProduct>();

        #endregion

        #region Autodesk and SolidWorks

        /// <summary>
        /// Autodesk data by kind (ComputerComparer.Key).
        /// </summary>
        public SoftwareMap Software { get; set; } = new SoftwareMap();

        /// <summary>
        /// Set when this computer serves Autodesk network licences; null otherwise.
        /// </summary>
        public HostNetworkLicense HostServerNetworkLicense { get; set; }

        public bool OnlyADSubscriptionData { get; set; }
        public bool UsesSolidWorks { get; set; }
        public bool InstalledOnboardSolidWorks { get; set; }
        public bool InstalledOnExternalPathSolidWorks { get; set; }

        #endregion

        #region Derived

        [XmlIgnore]
        public bool HasSuccessfulScan
        {
            get { return LastSuccessfulScan.HasValue; }
        }

        /// <summary>
        /// The last successful scan lies within Options' ExportLastSeenDays.
        /// </summary>
        [XmlIgnore]
        public bool HasRecentSuccessfulScan
        {
            // Compares against the local clock at read time: with ExportLastSeenDays at 90, a scan
            // 89 days ago counts and one 91 days ago does not. The first read also creates
            // Options.Instance, which reads appSettings.
            get { return LastSuccessfulScan.HasValue && LastSuccessfulScan.Value >= DateTime.Now.AddDays(-Options.Instance.AppSetting_ExportLastSeenDays); }
        }

        /// <summary>
        /// Discovered, never inventoried: the computer has not given its own name.
        /// </summary>
        [XmlIgnore]
        public bool IsDiscoverOnly
        {
            get { return string.IsNullOrEmpty(NameFromWMI); }
        }

        [XmlIgnore]
        public bool IsActiveDirectoryObject
        {
            get { return DiscoverySource == DiscoverySourceType.AdComputer; }
        }

        [XmlIgnore]
        public bool IsActiveDirectoryOnly
        {
            // True for a directory computer object that was found but never inventoried, e.g.
            // DiscoverySource AdComputer with NameFromWMI null.
            get { return IsActiveDirectoryObject && IsDiscoverOnly; }
        }

        [XmlIgnore]
        public bool IsServer
        {
            // Case-insensitive substring test, so "Windows Server 2019 Standard" and "windows
            // server" both count, and a null operating system means not a server.
            get { return Hardware.OperatingSystem != null && Hardware.OperatingSystem.Contains("Server", StringComparison.InvariantCultureIgnoreCase); }
        }

        [XmlIgnore]
        public bool HasExchangeInstance
        {
            // An instance with a product but a null or empty Edition counts as none, which also
            // keeps it out of the Exchange report.
            get { return ExchangeInstance != null && !string.IsNullOrEmpty(ExchangeInstance.Edition); }
        }

        /// <summary>
        /// These Any() checks assume the lists have not been replaced with null; the initializers
        /// only protect the default state.
        /// </summary>
        [XmlIgnore]
        public bool HasSqlInstance => SqlInstances.Any();

        [XmlIgnore]
        public bool HasSoftwareInstall => SoftwareInstalls.Any();

        [XmlIgnore]
        public bool HasSerialNumbers => SerialNumbers.Any();

        [XmlIgnore]
        public bool HasSoftwareLogs => SoftwareLogs.Any();

        [XmlIgnore]
        public bool HasAntiVirusProducts => AntiVirusProducts.Any();

        [XmlIgnore]
        public bool HasEnvironmentVariables => EnvironmentVariables.Any();

        [XmlIgnore]
        public bool HasRunningProcesses => RunningProcesses.Any();

        [XmlIgnore]
        public bool HasSoftwareLastUsed => SoftwareLastUsed.Any();

        [XmlIgnore]
        public bool HasErrors => Errors.Any();

        [XmlIgnore]
        public bool HasFiles => Files.Any();

        [XmlIgnore]
        public bool HasRegistryKeys => RegistryKeys.Any();

        #endregion
    }
}
