/*
 * Builds inventory reports from the computers held by the shared data store and writes each one to
 * its own file, named from a base path plus a per-report suffix. SaveReports checks that there is
 * data, logs a success count when an inventory was requested, works out a last-seen cut-off date,
 * and then calls each enabled report builder in a fixed order with the same computer list.
 * Report_SqlInstances, Report_Hardware and Report_SoftwareInstalls each flatten the computers into
 * rows, write them through ExcelHelper (or to CSV when the software list is very large), log a
 * warning instead of writing when there are no rows, and catch and log their own exceptions so
 * that one failed report does not stop the next. The logger, options and data store come from
 * singleton instances, so every Reports object reads the same state.
 */
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Utilities.Helpers.ExcelHelper;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Utilities.ScanWin.Common;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    public partial class Reports : IReports
    {
        private readonly IDataStore _datastore;
        private readonly ILogger _logger;
        private const string DATAORIGIN = "WELVAVEX ScanWin";
        private readonly IOptions _options;

        /// <summary>
        /// Takes the process-wide logger, options and data store instances, so the reports always
        /// reflect whatever the data store holds when SaveReports runs.
        /// </summary>
        public Reports()
        {
            _logger = BasicLogger.Instance;
            _options = WELVAVEX.Utilities.ScanWin.Common.Model.Options.Instance;
            _datastore = DataStore.Instance;
        }

        public void SaveReports(string baseFileName)
        {
            var computers = _datastore.Computers;
            // Turns the positive day count into a step back from now. For example, an
            // ExportLastSeenDays of 90 gives a cut-off 90 days before the current local time. The
            // report builders that take a date use this one value.
            var historyDateFilter = DateTime.Now.AddDays(_options.AppSetting_ExportLastSeenDays * -1);

            // With a null or empty computer list, only an error is logged and no report files are
            // produced.
            if (computers == null || !computers.Any())
            {
                _logger.LogMessage(LogTo.Console, MessageLevel.Error, "WMI_Inventory", "No data to save...");
                return;
            }

            // Counts the computers whose ErrorOccurred flag is false, and does so only when an
            // inventory was requested.
            if (_options.InventoryRequested)
            { _logger.LogStatistic("Computers Successfully Inventoried", computers.Count(w => w.ErrorOccurred == false).ToString()); }

            // Each local flag gates one report call below, and the calls run in the order listed.
            // Changing a flag here is how a report is switched on or off.
            var reportSqlInstances = false;
            var reportHardware = false;
            var reportSoftwareInstalls = false;
            var reportLdEsiData = false;
            var reportLdHardwareData = false;
            var reportScanStatus = false;
            var reportExchangeInstances = false;
            var reportFiles = false;
            var reportPublisherSerialsAndSoftware = false;
            var reportSoftwareLog = false;
            var reportAutoDeskScout = true;
            var reportLdSoftwareLastUsed = false;
            var reportAntiVirusProducts = false;
            var reportFlexLmLicenses = false;
            var reportEnvironmentVariables = false;
            var reportRunningProcesses = false;
            var reportDisks = false;
            var reportNetworkAdapters = false;
            var reportSiemens = false;
            var reportLicenseBorrowing = false;

            if (reportSqlInstances)
            { Report_SqlInstances(baseFileName, computers); }

            if (reportHardware)
            { Report_Hardware(baseFileName, computers, historyDateFilter); }

            if (reportSoftwareInstalls)
            { Report_SoftwareInstalls(baseFileName, computers); }

            if (reportLdEsiData)
            { Report_LD_EsiData(baseFileName, computers, historyDateFilter); }

            if (reportLdHardwareData)
            { Report_LD_HardwareData(baseFileName, computers, historyDateFilter); }

            if (reportScanStatus)
            { Report_ScanStatus(baseFileName, computers); }

            if (reportExchangeInstances)
            { Report_ExchangeInstances(baseFileName, computers); }

            if (reportFiles)
            { Report_Files(baseFileName, computers); }

            if (reportPublisherSerialsAndSoftware)
            { Report_PublisherSerialsAndSoftware(baseFileName, computers, historyDateFilter); }

            if (reportSoftwareLog)
            { Report_SoftwareLog(baseFileName, computers); }

            if (reportAutoDeskScout)
            { Report_AutodeskScoutReport(baseFileName, computers, historyDateFilter); }

            if (reportLdSoftwareLastUsed)
            { Report_LD_SoftwareLastUsed(baseFileName, computers, historyDateFilter); }

            if (reportAntiVirusProducts)
            { Report_AntiVirusProducts(baseFileName, computers); }

            if (reportFlexLmLicenses)
            { Report_FlexLmLicenses(baseFileName, computers); }

            if (reportEnvironmentVariables)
            { Report_EnvironmentVariables(baseFileName, computers); }

            if (reportRunningProcesses)
            { Report_RunningProcesses(baseFileName, computers); }

            if (reportDisks)
            { Report_Disks(baseFileName, computers); }

            if (reportNetworkAdapters)
            { Report_NetworkAdapters(baseFileName, computers); }

            if (reportSiemens)
            { Report_Siemens(baseFileName, computers); }

            if (reportLicenseBorrowing)
            { Report_LicenseBorrowing(baseFileName, computers); }
        }

        /// <summary>
        /// Produces one row per SQL Server instance per computer, sorted by computer name and then
        /// by product name. Computers with no instances add no rows.
        /// </summary>
        private void Report_SqlInstances(string baseFileName, List<Computer> _computers)
        {
            try
            {
                // saveDir holds a full file name rather than a folder. For example, a baseFileName
                // of "inv" gives "inv-Report-SqlInstances.xlsx".
                var saveDir = baseFileName + "-Report-SqlInstances.xlsx";
                _logger.LogMessage(LogTo.Console, MessageLevel.Verbose, "WMI_Inventory", "Saving Report: " + saveDir);

                // Publisher is fixed to "Microsoft" and Product is derived from the instance
                // version. A computer whose SqlInstances or Hardware is null raises an exception
                // here, which the catch below logs, and no file is written.
                var recs = (from c in _computers.OrderBy(o => o.Name)
                            from s in c.SqlInstances.OrderBy(o => o.ProductNameFromVersion())
                            select new { c.DiscoveryName, c.Name, s.InstanceName, Publisher = "Microsoft", Product = s.ProductNameFromVersion(), s.Edition, s.Version, s.ServicePack, s.IsClustered, s.LanguageCode, s.InstallPath, s.DataPath, c.Hardware.LastSeenDate, c.LastSuccessfulScan, c.HasRecentSuccessfulScan }).ToList();

                // When no computer has an instance, no workbook is created and only a warning
                // naming the intended file is logged.
                if (recs.Any())
                {
                    var helper = new ExcelHelper(saveDir, "ScanWin", "SQL Instances Report", "Microsoft SQL Server Instances");
                    helper.CreateSheet("SQL Instances", "Microsoft SQL Server Instances Report", recs);
                    helper.Save();
                }
                else
                {
                    _logger.LogMessage(LogTo.Console, MessageLevel.Warning, "WMI_Inventory", "No Data: " + saveDir);
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged, and the method returns normally so
                // SaveReports continues with the next report.
                _logger.LogMessage(LogTo.Console, MessageLevel.Error, "WMI_Inventory", "Error saving SQL Instance report: " + e.Message);
            }
        }

        /// <summary>
        /// historyDateFilter is the last-seen cut-off passed in from SaveReports. Its span comes
        /// from ExportLastSeenDays.
        /// </summary>
        private void Report_Hardware(string baseFileName, List<Computer> _computers, DateTime historyDateFilter)
        {
            try
            {
                var saveDir = baseFileName + "-Report-Hardware.xlsx";
                _logger.LogMessage(LogTo.Console, MessageLevel.Verbose, "WMI_Inventory", "Saving Report: " + saveDir);

                // Keeps a computer if either its hardware last-seen date or its Active Directory
                // last logon is after the cut-off. For example, with a cut-off of 1 March, a
                // machine last seen on 10 February but with an AD logon on 5 March is kept. The
                // rows are left in list order and are not sorted.
                var records = (from w in _computers
                               where (w.Hardware.LastSeenDate > historyDateFilter) || (w.ActiveDirectory.LastLogonDate != null && w.ActiveDirectory.LastLogonDate > historyDateFilter)
                               select new HardwareReportItem
                               {
                                   // Last_Contact_Date comes from the scan start time, not from
                                   // the hardware data. The AD fields come from the computer's
                                   // ActiveDirectory record.
                                   Discovery_Name = w.DiscoveryName,
                                   Computer_Name = w.Name,
                                   Domain = w.Hardware.Domain,
                                   Operating_System = w.Hardware.OperatingSystem,
                                   Service_Pack = w.Hardware.ServicePack,
                                   Make = w.Hardware.Make,
                                   Model = w.Hardware.Model,
                                   Class = w.Hardware.Class,
                                   Is_Virtual = w.Hardware.IsVirtual,
                                   Is_Virtual_String = w.Hardware.IsVirtualString,
                                   IP_Address = w.Hardware.IpAddress,
                                   CPU_Name = w.Hardware.CpuName,
                                   CPU_Count = w.Hardware.CpuCount,
                                   CPU_Cores = w.Hardware.CpuCores,
                                   Core_Threads = w.Hardware.CoreThreads,
                                   CPU_Logical = w.Hardware.CpuLogical,
                                   Multi_Threading = w.Hardware.MultiThreading,
                                   CPU_Speed = w.Hardware.CpuSpeed,
                                   BIOS_Date = w.Hardware.BiosDate,
                                   Windows_Install_Date = w.Hardware.WindowsInstallDate,
                                   Battery = w.Hardware.Battery,
                                   Last_Seen_Date = w.Hardware.LastSeenDate,
                                   RAM_In_Bytes = w.Hardware.RamInBytes,
                                   Serial_Number = w.Hardware.SerialNumber,
                                   User = w.Hardware.User,
                                   Virtualisation_Type = w.Hardware.VirtualisationType,
                                   HyperV_Enabled = w.Hardware.HyperVEnabled,
                                   Last_Contact_Date = w.ScanStart,
                                   LCID = w.Hardware.Lcid,
                                   LCID_Code = w.Hardware.LcidCode,
                                   LCID_Name = w.Hardware.LcidName,
                                   Time_Zone = w.Hardware.TimeZone,
                                   Last_Successful_Scan = w.LastSuccessfulScan,
                                   Has_Recent_Successful_Scan = w.HasRecentSuccessfulScan,
                                   Error_Occurred = w.ErrorOccurred,
                                   Error_Message = w.ErrorMessage,
                                   MS_Shared_Computer_Licensing = w.Hardware.MsSCL,

                                   // Active Directory
                                   AD_Created_Date = w.ActiveDirectory.CreatedDate,
                                   AD_Description = w.ActiveDirectory.Description,
                                   AD_Distinguished_Name = w.ActiveDirectory.DistinguishedName,
                                   AD_IsEnabled = w.ActiveDirectory.IsEnabled,
                                   AD_LastLogon = w.ActiveDirectory.LastLogonDate,
                                   AD_Location = w.ActiveDirectory.Location,
                                   AD_Query_Date = w.ActiveDirectory.QueryDate,
                                   Is_Discovery_Only = w.IsDiscoverOnly,
                                   Is_Active_Directory_Only = w.IsActiveDirectoryOnly
                               }).ToList();

                // Builds one extra row for each virtual machine on every Hyper-V-enabled host.
                // This set is taken from all computers, not only those that passed the date filter
                // above, so an unmatched VM is added whatever its host's dates are. A vCpuCount of
                // zero or less becomes null.
                foreach (var item in _computers.Where(w => w.Hardware.HyperVEnabled == true && w.VirtualMachines.Any()).SelectMany(c => c.VirtualMachines.Select(v => new HardwareReportItem
                {
                    Computer_Name = v.Name,
                    Parent_Host = c.Name,
                    CPU_Count = v.vCpuCount > 0 ? v.vCpuCount : (int?)null,
                    Is_Enabled = v.Enabled,
                    Virtualisation_Type = "Microsoft",
                    Is_Virtual = true,
                    Is_Virtual_String = "Virtual",
                    Windows_Install_Date = v.InstallDate
                })))
                {
                    //check if computer exists then update
                    var rec = records.FirstOrDefault(w => w.Computer_Name.Equals(item.Computer_Name, StringComparison.InvariantCultureIgnoreCase));
                    // Matching is by computer name, ignoring case, and takes the first matching
                    // row. If the same VM name appears under two hosts, the first occurrence is
                    // added and the later one then matches it and overwrites its Parent_Host.
                    if (rec != null)
                    {
                        // The host link, enabled state and virtual flags from Hyper-V always
                        // replace the scanned values on a matched row.
                        rec.Parent_Host = item.Parent_Host;
                        rec.Is_Enabled = item.Is_Enabled;
                        rec.Is_Virtual = item.Is_Virtual;
                        rec.Is_Virtual_String = item.Is_Virtual_String;
                        rec.Virtualisation_Type = item.Virtualisation_Type;
                        // The install date and CPU count from Hyper-V are used only to fill gaps,
                        // so values from the machine's own scan take precedence.
                        if (rec.Windows_Install_Date == null)
                        { rec.Windows_Install_Date = item.Windows_Install_Date; }
                        if (rec.CPU_Count == null) { rec.CPU_Count = item.CPU_Count; }
                    }
                    else
                    {
                        // A VM with no scanned row becomes a row of its own in which only the
                        // Hyper-V fields are set.
                        records.Add(item);
                    }
                }

                // The list is empty only when no computer passes the date filter and no Hyper-V
                // VMs exist. In that case only a warning is logged.
                if (records.Any())
                {
                    var helper = new ExcelHelper(saveDir, "ScanWin", "Hardware Report", "Computer Hardware Report");
                    helper.CreateSheet("Hardware", "Computer Hardware Report", records);
                    helper.Save();
                }
                else
                {
                    _logger.LogMessage(LogTo.Console, MessageLevel.Warning, "WMI_Inventory", "No Data: " + saveDir);
                }
            }
            catch (Exception e)
            {
                // Any failure while filtering, merging or writing ends this report with a logged
                // message, and SaveReports moves on to the next one.
                _logger.LogMessage(LogTo.Console, MessageLevel.Error, "WMI_Inventory", "Error saving Hardware report: " + e.Message);
            }
        }

        /// <summary>
        /// Produces one row per installed product per computer, sorted by computer name, then
        /// publisher, then product.
        /// </summary>
        private void Report_SoftwareInstalls(string baseFileName, List<Computer> _computers)
        {

            try
            {
                var saveDir = baseFileName + "-Report-SoftwareInstalls.xlsx";
                _logger.LogMessage(LogTo.Console, MessageLevel.Verbose, "WMI_Inventory", "Saving Report: " + saveDir);

                var recs = (from c in _computers.OrderBy(o => o.Name)
                            from s in c.SoftwareInstalls.OrderBy(o => o.Publisher).ThenBy(o => o.Product)
                            select new { c.DiscoveryName, c.Name, s.Publisher, s.Product, s.Version, s.InstallDate, s.InstallPath, c.Hardware.LastSeenDate, c.LastSuccessfulScan, c.HasRecentSuccessfulScan }).ToList();

                if (recs.Any())
                {
                    if (_options.InventoryRequested)
                    {
                        // The statistic is the total number of install rows across all computers,
                        // not a count of distinct products.
                        _logger.LogStatistic("ESI Items Inventoried", string.Format("{0}", recs.Count()));
                    }

                    // At 1,048,574 rows or more, the report is written as CSV instead of as a
                    // workbook.
                    if (recs.Count() >= 1048574)
                    {
                        // Replaces the .xlsx extension, so "inv-Report-SoftwareInstalls.xlsx"
                        // becomes "inv-Report-SoftwareInstalls.csv".
                        saveDir = Path.ChangeExtension(saveDir, "csv");
                        FileHelpers.ExportAsCSV(saveDir, recs);
                    }
                    else
                    {
                        var helper = new ExcelHelper(saveDir, "ScanWin", "Software Installs Report",
                            "Per-Computer Software Installs");
                        helper.CreateSheet("Software Installs", "Per-Computer Software Installs Report", recs);
                        helper.Save();
                    }
                }
                else
                {
                    // This is reached when no computer has any software installs. No file of
                    // either type is written.
                    _logger.LogMessage(LogTo.Console, MessageLevel.Warning, "WMI_Inventory", "No Data: " + saveDir);
                }
            }
            catch (Exception e)
            {
                // Exceptions from both the CSV and the Excel paths end up here and are logged with
                // their message only.
                _logger.LogMessage(LogTo.Console, MessageLevel.Error, "WMI_Inventory", "Error saving Software report: " + e.Message);
            }
        }
    }
}
