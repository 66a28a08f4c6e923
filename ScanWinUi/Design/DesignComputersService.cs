using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ScanWinUi.Model;
using WELVAVEX.Utilities.ScanWin.Common.Model;

namespace ScanWinUi.Design
{
    /// <summary>
    /// Sample computers for the designer, so design-time views show data without the data store.
    /// </summary>
    public class DesignComputersService : IComputersService
    {
        public Task<IEnumerable<Computer>> Refresh()
        {
            // Task.FromResult hands back a completed task, so an awaiting view model continues at
            // once with no I/O.
            return Task.FromResult<IEnumerable<Computer>>(CreateComputers());
        }

        public void Unload()
        {
            // Nothing is loaded
        }

        private static List<Computer> CreateComputers()
        {
            // The three computers cover the states a view shows: fully scanned today, scanned a
            // day earlier, and found but never scanned.
            var scanned = new Computer
            {
                DiscoveryName = "PC01",
                NameFromWMI = "PC01",
                ConnectedIpAddress = "10.0.0.11",
                LastSuccessfulScan = DateTime.Today,
                Hardware = new Hardware
                {
                    Domain = "corp.local",
                    OperatingSystem = "Windows 11 Pro",
                    Make = "Dell Inc.",
                    Model = "Precision 3660",
                    Class = "Workstation",
                    IpAddress = "10.0.0.11",
                    SerialNumber = "5CD1234XYZ",
                    User = @"CORP\jsmith",
                    LastSeenDate = DateTime.Today
                }
            };

            var server = new Computer
            {
                DiscoveryName = "SRV01",
                NameFromWMI = "SRV01",
                ConnectedIpAddress = "10.0.0.2",
                LastSuccessfulScan = DateTime.Today.AddDays(-1),
                Hardware = new Hardware
                {
                    Domain = "corp.local",
                    OperatingSystem = "Windows Server 2022 Standard",
                    Make = "HPE",
                    Model = "ProLiant DL380 Gen10",
                    Class = "Server",
                    IpAddress = "10.0.0.2",
                    SerialNumber = "CZ20310ABC",
                    LastSeenDate = DateTime.Today.AddDays(-1)
                }
            };

            // With no NameFromWMI, scan date or Hardware, views get the nulls of a device that
            // could not be scanned.
            var failed = new Computer
            {
                DiscoveryName = "LAPTOP07",
                ConnectedIpAddress = "10.0.0.57"
            };
            // Errors is added to without being assigned here, so Computer must create the list
            // itself or this throws.
            failed.Errors.Add(new ComputerError { Source = "WMI", Message = "The RPC server is unavailable." });

            return new List<Computer> { scanned, server, failed };
        }
    }
}
