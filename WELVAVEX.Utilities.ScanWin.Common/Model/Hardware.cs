/*
 * Holds what inventory records about a computer's hardware, operating system, disks, network
 * adapters and directory entry, and the virtual machines it hosts. Most Hardware values are
 * nullable, so "not collected" stays apart from a zero or false reading. IsVirtualString is
 * computed and not saved.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    /// <summary>
    /// A computer's hardware and operating system as last seen.
    /// </summary>
    public class Hardware
    {
        /// <summary>
        /// Computer.Domain returns this value directly.
        /// </summary>
        public string Domain { get; set; }
        public string OperatingSystem { get; set; }
        public string OsVersion { get; set; }
        public string ServicePack { get; set; }
        /// <summary>
        /// The reports filter and date rows by this value; a null leaves a computer out of the
        /// publisher serials report.
        /// </summary>
        public DateTime? LastSeenDate { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string Class { get; set; }
        public bool? IsVirtual { get; set; }
        public string IpAddress { get; set; }
        public string CpuName { get; set; }
        public int? CpuCount { get; set; }
        public int? CpuCores { get; set; }
        public int? CoreThreads { get; set; }
        public int? CpuLogical { get; set; }
        public bool? MultiThreading { get; set; }
        public int? CpuSpeed { get; set; }
        public DateTime? BiosDate { get; set; }
        public DateTime? WindowsInstallDate { get; set; }
        public string Battery { get; set; }
        /// <summary>
        /// A long, since memory above about 2 GB would overflow an int.
        /// </summary>
        public long? RamInBytes { get; set; }
        public string SerialNumber { get; set; }
        public string User { get; set; }
        public string VirtualisationType { get; set; }
        public bool? HyperVEnabled { get; set; }
        /// <summary>
        /// Lcid holds the number and LcidCode and LcidName its text forms; nothing here keeps the
        /// three consistent.
        /// </summary>
        public int? Lcid { get; set; }
        public string LcidCode { get; set; }
        public string LcidName { get; set; }
        public string TimeZone { get; set; }
        public bool? MsSCL { get; set; }
        public string SystemSku { get; set; }
        /// <summary>
        /// Both lists start empty, never null.
        /// </summary>
        public List<Disk> Disks { get; set; } = new List<Disk>();
        public List<NetworkAdapter> NetworkAdapters { get; set; } = new List<NetworkAdapter>();

        /// <summary>
        /// IsVirtual as the reports write it: "Virtual", "Physical", or null when unknown.
        /// </summary>
        [XmlIgnore]
        public string IsVirtualString
        {
            // IsVirtual false gives "Physical", and null gives null rather than "Physical", so an
            // unknown state stays apart from a physical one.
            get { return IsVirtual.HasValue ? (IsVirtual.Value ? "Virtual" : "Physical") : null; }
        }
    }

    public class Disk
    {
        public string Device { get; set; }
        public string Serial { get; set; }
        /// <summary>
        /// Unsigned; nothing here checks that Free is no larger than Size.
        /// </summary>
        public ulong Size { get; set; }
        public ulong Free { get; set; }
    }

    public class NetworkAdapter
    {
        /// <summary>
        /// Not nullable, so an adapter whose index was never set reads 0.
        /// </summary>
        public int Index { get; set; }
        public string Manufacturer { get; set; }
        public string Name { get; set; }
        public bool IsPhysical { get; set; }
        public bool IsEnabled { get; set; }
        public string MAC { get; set; }
        public string IPs { get; set; }
        public string Subnet { get; set; }
        public string Gateway { get; set; }
        public string DNS { get; set; }
        public bool DHCP { get; set; }
    }

    public class ActiveDirectory
    {
        public DateTime? CreatedDate { get; set; }
        public string Description { get; set; }
        public string DistinguishedName { get; set; }
        public bool? IsEnabled { get; set; }
        public DateTime? LastLogonDate { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// When the directory was queried, as opposed to the entry's own CreatedDate and
        /// LastLogonDate.
        /// </summary>
        public DateTime? QueryDate { get; set; }
    }

    public class VirtualMachine
    {
        public string Name { get; set; }
        /// <summary>
        /// Not nullable, so a machine with no recorded count reads 0.
        /// </summary>
        public int vCpuCount { get; set; }
        public bool Enabled { get; set; }
        public DateTime? InstallDate { get; set; }
    }
}
