using System.Collections.Generic;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    /// <summary>
    /// Holds the keys of a computer's Software map.
    /// </summary>
    public static class ComputerComparer
    {
        public enum Key
        {
            AutodeskSubscriptionData,
            AutodeskNetLicense
        }
    }

    /// <summary>
    /// A computer's Autodesk data by kind. A list, so that XmlSerializer writes and reads it, that
    /// answers like a dictionary: ContainsKey and an indexer by key, which throws when the key is
    /// missing.
    /// </summary>
    public class SoftwareMap : List<SoftwareData>
    {
        public bool ContainsKey(ComputerComparer.Key key)
        {
            return this.Any(a => a.Key == key);
        }

        public SoftwareData this[ComputerComparer.Key key]
        {
            get
            {
                SoftwareData data = this.FirstOrDefault(f => f.Key == key);
                if (data == null)
                    throw new KeyNotFoundException($"No software data for {key}.");

                return data;
            }
        }
    }

    public class SoftwareData
    {
        public ComputerComparer.Key Key { get; set; }
        public List<AdlmData> AdlmData { get; set; } = new List<AdlmData>();
        public NetLicense NetLicense { get; set; } = new NetLicense();
    }

    /// <summary>
    /// One decoded Autodesk licensing entry (ADLM, subscription or network licence data).
    /// </summary>
    public class AdlmData
    {
        public string Name { get; set; }
        public string Domain { get; set; }
        public string DecodedContentType { get; set; }
        public string Serial { get; set; }
        public string Product { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// The Autodesk network licence server a computer uses.
    /// </summary>
    public class NetLicense
    {
        public string NetworkFqdn { get; set; }
    }

    /// <summary>
    /// The Autodesk network licence this computer hosts: its server name and who has checked
    /// licences out.
    /// </summary>
    public class HostNetworkLicense
    {
        public string PcName { get; set; }
        public string CheckOutNameList { get; set; }
    }
}
