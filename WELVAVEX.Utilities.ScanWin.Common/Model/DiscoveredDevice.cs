using System;
using System.Net;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    /// <summary>
    /// Where a computer was first found. None is a computer inventoried without discovery.
    /// </summary>
    public enum DiscoverySourceType
    {
        None,
        AdComputer
    }

    /// <summary>
    /// A device found by discovery (e.g. an Active Directory computer object) before it is
    /// inventoried; DataStore.AddDiscoveredDevice turns it into a computer.
    /// </summary>
    public class DiscoveredDevice
    {
        public string Name { get; set; }
        public IPAddress IpAddress { get; set; }
        public DiscoverySourceType DiscoverySource { get; set; }
        public string DnsDomain { get; set; }
        public string OperatingSystem { get; set; }
        public string OperatingSystemVersion { get; set; }
        public string OperatingSystemServicePack { get; set; }
        public DateTime? LastLogonDate { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string Description { get; set; }
        public string DistinguishedName { get; set; }
        public bool? IsEnabled { get; set; }
        public string Location { get; set; }
    }
}
