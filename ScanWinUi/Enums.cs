/*
 * Holds the enumerations the UI uses for task-scheduler save results, device filters and discovery
 * methods; the filter and discovery members get their readable text from System.ComponentModel
 * Description attributes rather than from their identifiers.
 */
using System.ComponentModel;

namespace ScanWinUi
{
    public class Enums
    {
        public enum TaskSchedulerSaveResults
        {
            /// <summary>
            /// Explicit values keep these numbers fixed even if members are reordered or new ones
            /// are inserted.
            /// </summary>
            Success = 0,
            Fail = 1,
            InvalidCredentials = 2,
        }

        /// <summary>
        /// No explicit values are given, so each member's number follows declaration order from
        /// zero, and inserting or reordering members shifts the numbers of those after it.
        /// </summary>
        public enum Filters
        {
            [Description("Total Devices")]
            AllDevices,
            [Description("Scanned")]
            ScannedDevices,
            [Description("Not Scanned")]
            NotScannedDevices,
            [Description("Has SQL Instance")]
            SqlDevices,
            [Description("Has Exchange Instance")]
            ExchangeDevices,
            [Description("Has Software")]
            SoftwareDevices,
            [Description("Has Serials")]
            SerialNumberDevices,
            [Description("Has Software Log")]
            SoftwareLogDevices,
            [Description("Has Errors")]
            ErrorDevices,
            [Description("Has Last Used")]
            SoftwareLastUsedDevices,
            [Description("Has Files")]
            FilesDevices,
            [Description("Has Registry")]
            RegistryDevices,
            [Description("Has Software Details")]
            FilesSoftwareDetailDevices,
        }

        /// <summary>
        /// Identifiers use underscores; the Description text is the spaced form meant for display.
        /// </summary>
        public enum DiscoveryMethod
        {
            [Description("Active Directory")]
            Active_Directory,
            [Description("IP Range")]
            IP_Range,
            [Description("Device List")]
            Device_List,
            [Description("Specific Device")]
            Specific_Device
        }
    }
}
