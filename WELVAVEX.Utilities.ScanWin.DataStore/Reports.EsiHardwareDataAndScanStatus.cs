/*
 * Builds three inventory outputs from a list of scanned computers: an ESI XML file of
 * software-like records, a Hardware XML file of device records, and a Scan Status Excel workbook.
 * Each method derives its file name from baseFileName and builds lazy LINQ queries over the
 * computers. It writes a file only when a query yields rows, logs a warning instead when none do,
 * and catches and logs any exception rather than passing it to the caller. The two XML reports
 * keep only computers seen after historyDateFilter and stamp their output with the class's
 * DATAORIGIN value. The status workbook covers every computer regardless of date.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.Utilities.Helpers.ExcelHelper;
using WELVAVEX.Common.Xml.AuditData;
using WELVAVEX.Common.Xml.Writers;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Logger;
using WELVAVEX.Utilities.ScanWin.Common;
using Model = WELVAVEX.Utilities.ScanWin.Common.Model;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    public partial class Reports : IReports
    {
        /// <summary>
        /// Merges six record sources into one sorted ESI list and writes it through MsiWriter.
        /// </summary>
        private void Report_LD_EsiData(string baseFileName, List<Model.Computer> _computers, DateTime historyDateFilter)
        {
            try
            {
                var fileName = $"{baseFileName}-ESI Data.xml";

                _logger.LogMessage(LogTo.RawData, MessageLevel.Debug, "WMI_Inventory", $"Saving Report: {fileName}");

                // The ?. means computers with no Exchange instance drop out here. This source
                // alone is filtered on the instance's own ScanDate, not on Hardware.LastSeenDate.
                var exchangeData = _computers
                    .Where(w => w.ExchangeInstance?.Edition != null && w.ExchangeInstance.ScanDate > historyDateFilter)
                    .Select(s =>
                    {
                        return new MsiDataRecord
                        {
                            ComputerName = s.Name,
                            Publisher = "Microsoft",
                            Product = $"{s.ExchangeInstance.Product} {s.ExchangeInstance.Edition}",
                            Version = s.ExchangeInstance.Version,
                        };
                    });

                // Gives one record per SQL instance on each recent computer. A computer with an
                // empty SqlInstances list adds nothing. The metric is derived from the edition
                // only.
                var sqlData = _computers
                    .Where(w => w.Hardware.LastSeenDate > historyDateFilter)
                    .SelectMany(c => c.SqlInstances.Select(s =>
                    {
                        return new MsiDataRecord
                        {
                            ComputerName = c.Name,
                            Publisher = "Microsoft",
                            Product = $"{s.ProductNameFromVersion()} {s.Edition}",
                            Version = string.Empty,
                            Metric = GetSqlMetricFromProductName(s.Edition)
                        };
                    }));

                // Gives one record per software install. Publisher, product and version go through
                // WithMaxLength with limits of 255, 255 and 180.
                var softwareData = _computers
                    .Where(w => w.Hardware.LastSeenDate > historyDateFilter)
                    .SelectMany(c => c.SoftwareInstalls.Select(s =>
                    {
                        return new MsiDataRecord
                        {
                            ComputerName = c.Name,
                            Publisher = s.Publisher.WithMaxLength(255),
                            Product = s.Product.WithMaxLength(255),
                            Version = s.Version.WithMaxLength(180)
                        };
                    }));

                // Skips computers with no operating system string and those known only from Active
                // Directory.
                var oSData = _computers
                    .Where(w => !string.IsNullOrEmpty(w.Hardware.OperatingSystem) && !w.IsActiveDirectoryOnly &&
                                w.Hardware.LastSeenDate > historyDateFilter)
                    .Select(s =>
                    {
                        return new MsiDataRecord
                        {
                            ComputerName = s.Name,
                            Publisher = "Microsoft",
                            Product = s.Hardware.OperatingSystem.Replace("Microsoft ", ""),
                            Version = s.Hardware.OsVersion,
                            Metric = GetOsMetricFromProductName(s.Hardware.OperatingSystem)
                        };
                    });

                // This OrderBy on Name has no effect on output order, because the combined
                // sequence below is sorted again.
                var serialData = _computers.OrderBy(o => o.Name)
                                           .Where(w => w.Hardware.LastSeenDate > historyDateFilter && w.HasSerialNumbers)
                                           .SelectMany(c => c.SerialNumbers.Select(s =>
                                           {
                                               // The serial entry's Type is carried in the Metric
                                               // field.
                                               return new MsiDataRecord
                                               {
                                                   ComputerName = c.Name,
                                                   Publisher = s.Publisher,
                                                   Product = s.Product,
                                                   Version = s.Version,
                                                   Metric = s.Type,
                                               };
                                           }));

                // Adds a single marker record per recent computer whose MsSCL flag is true.
                var sclData = _computers.Where(w => w.Hardware.MsSCL == true && w.Hardware.LastSeenDate > historyDateFilter)
                    .Select(s =>
                    {
                        return new MsiDataRecord
                        {
                            ComputerName = s.Name,
                            Publisher = "Microsoft",
                            Product = "Shared Computer Licensing Enabled",
                            Version = string.Empty,
                        };
                    });
                // Sorting by computer, publisher, product and version groups each computer's rows
                // together in the written file, whichever source they came from.
                var esiData = softwareData.Concat(sqlData).Concat(oSData).Concat(exchangeData).Concat(serialData)
                    .Concat(sclData)
                    .OrderBy(o => o.ComputerName)
                    .ThenBy(o => o.Publisher)
                    .ThenBy(o => o.Product)
                    .ThenBy(o => o.Version)
                    .Distinct();

                // The query is deferred, so Any, the write loop and Count below each evaluate the
                // whole pipeline over _computers again.
                if (esiData.Any())
                {
                    var writer = new MsiWriter();
                    // Open must come before any WriteRecord, and Close after the last one.
                    writer.Open(fileName, DATAORIGIN);

                    foreach (var esiRecord in esiData)
                    {
                        writer.WriteRecord(esiRecord);
                    }
                    writer.Close();
                    // The exported count comes from a fresh evaluation of esiData, not from a
                    // counter kept in the loop.
                    _logger.LogStatistic("ESI Records Exported", $"{esiData.Count()}");
                }
                else
                {
                    _logger.LogMessage(LogTo.RawData, MessageLevel.Warning, "WMI_Inventory", $"No Data: {fileName}");
                }
            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.RawData, MessageLevel.Error, "WMI_Inventory",
                    $"Error saving ESI Data: {ex.Message}");
            }
        }
        /// <summary>
        /// Writes one record per qualifying scanned computer plus one per enabled Hyper-V guest,
        /// sorted by device name.
        /// </summary>
        private void Report_LD_HardwareData(string baseFileName, List<Model.Computer> _computers, DateTime historyDateFilter)
        {
            try
            {
                var fileName = $"{baseFileName}-Hardware Data.xml";

                _logger.LogMessage(LogTo.RawData, MessageLevel.Debug, "WMI_Inventory", $"Saving Report: {fileName}");

                // A computer needs a successful scan plus either a recent last-seen date or a
                // recent Active Directory logon. A successful scan with only a recent logon still
                // qualifies.
                var computerData = _computers.Where(w => w.HasSuccessfulScan &&
                                                         (w.Hardware.LastSeenDate > historyDateFilter ||
                                                          (w.ActiveDirectory.LastLogonDate != null &&
                                                           w.ActiveDirectory.LastLogonDate > historyDateFilter)))
                    .Select(c => new HardwareDataRecord
                    {
                        DeviceName = c.Name,
                        DomainName = c.Hardware.Domain,
                        OperatingSystem = c.Hardware.OperatingSystem,
                        ServicePack = c.Hardware.ServicePack,
                        Make = c.Hardware.Make,
                        Model = c.Hardware.Model,
                        DeviceType = c.Hardware.Class,
                        PhysicalOrVirtual = c.Hardware.IsVirtualString,
                        IPAddress = c.Hardware.IpAddress,
                        CPUName = c.Hardware.CpuName,
                        NumberPhysicalCPUs = c.Hardware.CpuCount,
                        CPUCores = c.Hardware.CpuCores,
                        CPUThreads = c.Hardware.CoreThreads,
                        NumberLogicalCPUs = c.Hardware.CpuLogical,
                        MultiThreadingEnabled = c.Hardware.MultiThreading,
                        CPUSpeedInMHz = c.Hardware.CpuSpeed.ToString(),
                        BIOSDate = c.Hardware.BiosDate,
                        LastSeenDate = c.Hardware.LastSeenDate,
                        RAM = c.Hardware.RamInBytes,
                        SerialNumber = c.Hardware.SerialNumber,
                        LastLoggedOnUser = c.Hardware.User,
                        VirtualisationType = c.Hardware.VirtualisationType,
                        Description = c.Hardware.SystemSku
                    });
                // Guest records come only from hosts with Hyper-V enabled, a non-empty VM list and
                // a recent last-seen date. They do not depend on the host's HasSuccessfulScan.
                // Disabled guests are dropped by the inner Where.
                var vmData = _computers.Where(w => w.Hardware.HyperVEnabled == true && w.VirtualMachines.Any() &&
                                                   w.Hardware.LastSeenDate > historyDateFilter)
                    .SelectMany(c => c.VirtualMachines.Where(w => w.Enabled)
                        .Select(v => new HardwareDataRecord
                        {
                            DeviceName = v.Name,
                            PhysicalOrVirtual = "Virtual",
                            PhysicalHost = c.Name,
                            NumberPhysicalCPUs = v.vCpuCount <= 0 ? default(int?) : v.vCpuCount,
                            VirtualisationType = "Microsoft",
                            LastSeenDate = c.Hardware.LastSeenDate,
                        }));
                // Reassigning computerData to the concatenation means the emptiness check, the
                // loop and the final count all include guest records.
                computerData = computerData.Concat(vmData);
                if (computerData.Any())
                {
                    var writer = new HardwareWriter();
                    writer.Open(fileName, DATAORIGIN);
                    foreach (var hardwareRecord in computerData.OrderBy(o => o.DeviceName))
                    {
                        // Applies to any record marked "Virtual", whether it came from a scanned
                        // computer or from a host's VM list.
                        if (hardwareRecord.PhysicalOrVirtual == "Virtual")
                        {
                            // For a scanned VM reporting 4 logical CPUs and 1 physical, the
                            // written physical count becomes 4. Guest records from vmData have no
                            // logical count, so they keep their vCpuCount.
                            if (hardwareRecord.NumberLogicalCPUs != null)
                                hardwareRecord.NumberPhysicalCPUs = hardwareRecord.NumberLogicalCPUs;
                            // The core, thread, logical-CPU and multithreading fields are reset to
                            // their type defaults for every virtual record.
                            hardwareRecord.CPUCores = default;
                            hardwareRecord.CPUThreads = default;
                            hardwareRecord.NumberLogicalCPUs = default;
                            hardwareRecord.MultiThreadingEnabled = default;
                        }
                        writer.WriteRecord(hardwareRecord);
                    }
 
                    writer.Close();
                    // Count re-runs the deferred query and builds new record objects. It reflects
                    // the number of rows written, not the objects changed in the loop.
                    _logger.LogStatistic("Hardware Records Exported", $"{computerData.Count()}");
                }
                else
                {
                    _logger.LogMessage(LogTo.RawData, MessageLevel.Warning, "WMI_Inventory", $"No Data: {fileName}");
                }
            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.RawData, MessageLevel.Error, "WMI_Inventory",
                    $"Error saving Hardware Data: {ex.Message}");
            }

        }

        /// <summary>
        /// Builds an Excel workbook with a row per computer and a row per recorded error. It has no
        /// date filter, so computers that failed or were only discovered also appear.
        /// </summary>
        private void Report_ScanStatus(string baseFileName, List<Model.Computer> _computers)
        {
            try
            {
                var fileName = $"{baseFileName}-Report-ScanStatus.xlsx";

                _logger.LogMessage(LogTo.RawData, MessageLevel.Debug, "WMI_Inventory", $"Saving Report: {fileName}");

                var computerData = _computers
                    .OrderBy(o => o.DiscoveryName)
                    .Select(s => new
                    {
                        s.DiscoveryName,
                        s.ConnectedIpAddress,
                        s.Name,
                        s.Hardware.Domain,
                        s.ScanStart,
                        ScanDurationSeconds = (s.ScanFinish > s.ScanStart ? s.ScanFinish - s.ScanStart : TimeSpan.Zero).TotalSeconds,
                        ErrorMessage = s.ErrorMessage.RemoveExtendedCharacters(),
                        s.LastSuccessfulScan,
                        s.HasRecentSuccessfulScan,
                        s.HasSoftwareInstall,
                        s.HasSqlInstance,
                        s.HasExchangeInstance,
                        s.HasSerialNumbers,
                        s.HasSoftwareLogs,
                        s.HasAntiVirusProducts,
                        s.HasEnvironmentVariables,
                        s.HasSoftwareLastUsed,
                        s.HasErrors,
                        s.HasFiles,
                        s.HasRunningProcesses,
                        s.HasRegistryKeys,
                        HasActiveDirectory = s.ActiveDirectory.QueryDate != null,
                        s.IsDiscoverOnly,
                        s.IsActiveDirectoryOnly
                    });

                // Flattens errors into one row per error, repeating the owning computer's
                // identifying columns. Computers with an empty Errors list add no rows.
                var errorData = _computers
                    .OrderBy(o => o.DiscoveryName)
                    .SelectMany(c => c.Errors.Select(e =>
                        new
                        {
                            c.DiscoveryName,
                            c.ConnectedIpAddress,
                            c.Name,
                            c.Hardware.Domain,
                            c.ScanStart,
                            e.Source,
                            e.Message
                        }));

                // The workbook is created when either sheet has rows. Each sheet is then added
                // only if its own data is non-empty, so the saved file may hold just one of the
                // two sheets.
                if (computerData.Any() || errorData.Any())
                {
                    var excel = new ExcelHelper(fileName, "ScanWin", "Scan Status Report", "Computer Scan Status");
                    if (computerData.Any())
                        excel.CreateSheet(sheetName: "Scan Status", title: "Computer Scan Status Report", computerData.ToList());
                    if (errorData.Any())
                        excel.CreateSheet(sheetName: "Scan Errors", title: "Computer Scan Errors Report", errorData.ToList());
                    // Save is called once, after all sheets have been added.
                    excel.Save();
                }
                else
                {
                    _logger.LogMessage(LogTo.RawData, MessageLevel.Warning, "WMI_Inventory", $"No Data: {fileName}");
                }
            }
            catch (Exception ex)
            {
                // Errors from building the queries, creating sheets or saving are all reported
                // here under the same message.
                _logger.LogMessage(LogTo.RawData, MessageLevel.Error, "WMI_Inventory",
                    $"Error saving Scan Status report: {ex.Message}");
            }
        }

    }
}
