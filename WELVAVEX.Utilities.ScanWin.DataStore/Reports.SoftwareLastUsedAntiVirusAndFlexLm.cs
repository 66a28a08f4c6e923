/*
 * Turns a list of scanned computers into report files: metered-usage and executable XML files from
 * software last-used records, and spreadsheets of anti-virus products and FlexNet license server
 * entries. Each method builds its rows as a LINQ query over the computers and hands them to an XML
 * writer or to ExcelHelper. When a query yields nothing, the method logs a "No Data" message
 * naming the file it would have written. Each method catches and logs its own exceptions rather
 * than rethrowing them. All three share the class's _logger, and the XML writers are opened with
 * DATAORIGIN.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.Utilities.Helpers.ExcelHelper;
using WELVAVEX.Common.Xml.AuditData;
using WELVAVEX.Common.Xml.Writers;
using WELVAVEX.Utilities.ScanWin.Common.Model;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    public partial class Reports : IReports
    {
        /// <summary>
        /// Writes two XML files from the same selection of last-used entries. A computer is
        /// included only if its LastSeenDate is strictly after historyDateFilter, so one seen
        /// exactly at the filter date is left out.
        /// </summary>
        private void Report_LD_SoftwareLastUsed(string baseFileName, List<Computer> _computers, DateTime historyDateFilter)
        {
            try
            {
                var currentFile = baseFileName + "-Metered Data.xml";
                // If no computer has last-used data, the method returns before either file is
                // written. Only the metered file's "No Data" message is logged, and the EXE file
                // gets none.
                if (!_computers.Any(w => w.HasSoftwareLastUsed))
                {
                    _logger.LogMessage(LogTo.Everything, MessageLevel.Information, "WMI_Inventory", $"No Data: {currentFile}");
                    return;
                }

                // This is the oldest LastUsed across all computers (unknown dates aside), taken
                // before the last-seen filter, so the period covers every usage date. It is stamped on
                // every record as PeriodStart.
                var periodStart = _computers.Where(w => w.HasSoftwareLastUsed).SelectMany(s => s.SoftwareLastUsed).Min(o => o.LastUsed);
                // PeriodEnd is the latest LastSuccessfulScan of any computer, including computers
                // left out by the last-seen filter below.
                var periodEnd = _computers.OrderByDescending(o => o.LastSuccessfulScan).FirstOrDefault()?.LastSuccessfulScan;
                // This query is deferred. It runs once for Any and again for the foreach. It keeps
                // only entries whose file exists, ordered by computer name, then publisher, then
                // product.
                var mdr = _computers.Where(w => w.Hardware.LastSeenDate > historyDateFilter && w.HasSoftwareLastUsed)
                                    .OrderBy(o => o.Name)
                                    .SelectMany(c => c.SoftwareLastUsed.Where(w => w.FileExists).OrderBy(o => o.Publisher).ThenBy(o => o.Product), (c, s) =>
                                                                                                                     new MeteredDataRecord
                                                                                                                     {
                                                                                                                         DeviceName = c.Name,
                                                                                                                         FileName = s.FileName,
                                                                                                                         FileSize =s.FileSize.ToString(),
                                                                                                                         FileVersion = s.Version,
                                                                                                                         PeriodStart = periodStart,
                                                                                                                         PeriodEnd = periodEnd,
                                                                                                                                  LastUsageDate =s.LastUsed
                                                                                                                     }
                           );



                if (mdr != null && mdr.Any())
                {
                    var mdw = new MeteredDataWriter();
                    mdw.Open(currentFile, DATAORIGIN);
                    // Records that fail IsValid are skipped without logging. If every record
                    // fails, the file is still opened and closed with no records in it.
                    foreach (var x in mdr.Where(w => w.IsValid()))
                    {
                        mdw.WriteRecord(x);
                    }

                    mdw.Close();
                }
                else
                {
                    _logger.LogMessage(LogTo.Everything, MessageLevel.Information, "WMI_Inventory", $"No Data: {currentFile}");
                }

                // Uses the same filter and ordering as the metered query, so both files list the
                // same entries in the same order, apart from IsValid filtering. The path is split
                // at fixed positions: "C:\Tools\app.exe" gives DriveLetter "C" and FilePath
                // "\Tools\app.exe". FileSize.Value is read directly, so an entry with no size
                // throws InvalidOperationException while the query runs at the Any below. That
                // happens after the metered file is already written, and the outer catch logs it.
                var exd = _computers.Where(w => w.Hardware.LastSeenDate > historyDateFilter && w.HasSoftwareLastUsed)
                                    .OrderBy(o => o.Name)
                                    .SelectMany(c => c.SoftwareLastUsed.Where(w => w.FileExists).OrderBy(o => o.Publisher).ThenBy(o => o.Product), (c, s) =>
                                           new ExeDataRecord
                                           {
                                               ComputerName = c.Name,
                                               DriveLetter = s.FilePath?.Substring(0, 1),
                                               FilePath = s.FilePath?.Substring(2),
                                               FileName = s.FileName,
                                               FileSize = s.FileSize.Value,
                                               FileDate =new DateTime(2000,01,01),
                                               Manufacturer =s.Publisher,
                                               Product =s.Product,
                                               Version =s.Version,
                                               Description =s.Description
                                           }
                           );
                // The name is reassigned only after the metered file is done, so the "No Data"
                // message below names the EXE file.
                currentFile = baseFileName + "-EXE Data.xml";
                if (exd != null && exd.Any())
                {
                    var exdw = new ExeWriter();
                    exdw.Open(currentFile, DATAORIGIN);
                    foreach (var x in exd.Where(w => w.IsValid()))
                    {
                        exdw.WriteRecord(x);
                    }

                    exdw.Close();
                }
                else
                {
                    _logger.LogMessage(LogTo.Everything, MessageLevel.Information, "WMI_Inventory", $"No Data: {currentFile}");
                }
            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.Everything, MessageLevel.Error, "WMI_Inventory", $"Error saving Software Last Used Data: {ex.Message}");
            }
        }
        /// <summary>
        /// Builds one spreadsheet row per anti-virus product per computer. Computers with a
        /// successful scan but no product also get a row, so a missing product shows up in the
        /// report.
        /// </summary>
        private void Report_AntiVirusProducts(string baseFileName, List<Computer> _computers)
        {
            try
            {
                var report = baseFileName + "-Report-AntiVirusProducts.xlsx";
                _logger.LogMessage(LogTo.Everything, MessageLevel.Debug, "WMI_Inventory", $"Saving Report: {report}");
                // The descending product order here is replaced by the final sort below.
                var productRows = _computers.OrderBy(o => o.Name).
                                        SelectMany(
                                             c => c.AntiVirusProducts.OrderByDescending(o => o.Name),
                                             (c, s) => new
                                             {
                                                 Computer_Name = c.Name,
                                                 Product = s.Name,
                                                 Enabled = (bool?)s.Enabled,
                                                 UpToDate = (bool?)s.UpToDate,
                                                 c.Hardware.LastSeenDate,
                                                 c.LastSuccessfulScan,
                                                 c.HasRecentSuccessfulScan
                                             });
                // Servers are excluded from the placeholder rows. Their Product is an empty string
                // and Enabled and UpToDate are null. The (bool?) casts in both projections give
                // the two anonymous types the same shape, which Concat needs.
                var placeholderRows = _computers.Where(w => (w.HasSuccessfulScan && !w.HasAntiVirusProducts) &&
                                                   !w.IsServer)
                                       .Select(c => new
                                       {
                                           Computer_Name = c.Name,
                                           Product = string.Empty,
                                           Enabled = (bool?)null,
                                           UpToDate = (bool?)null,
                                           c.Hardware.LastSeenDate,
                                           c.LastSuccessfulScan,
                                           c.HasRecentSuccessfulScan
                                       });

                // The final order is by computer name, then product name. An empty Product sorts
                // before any non-empty name. The sequence stays deferred, so Any, Count and the
                // export each run the whole query again.
                var data = productRows.Concat(placeholderRows).AsEnumerable().OrderBy(o => o.Computer_Name).ThenBy(o => o.Product);

                if (data.Any())
                {
                    // An Excel worksheet holds at most 1,048,576 rows. At 1,048,574 data rows or
                    // more, the rows go to a CSV file instead, at the same path with a .csv
                    // extension, for example "base-Report-AntiVirusProducts.csv".
                    if (data.Count() >= 1048574) //Excel has these limits
                    {
                        report = Path.ChangeExtension(report, "csv");
                        FileHelpers.ExportAsCSV(report, data);
                    }
                    else
                    {
                        // The strings passed here and to CreateSheet become the workbook's labels.
                        // The sheet's columns follow the anonymous type's properties, in order.
                        var excel = new ExcelHelper(report, "ScanWin", "Anti-Virus Products Report", "Workstation Deployed Anti-Virus Products and State");
                        excel.CreateSheet("Anti-Virus Products", "Anti-Virus Products Report", data.ToList());
                        excel.Save();
                    }
                }
                else
                {
                    _logger.LogMessage(LogTo.Everything, MessageLevel.Information, "WMI_Inventory", $"No Data: {report}");
                }
            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.Everything, MessageLevel.Error, "WMI_Inventory", $"Anti-Virus Products report: {ex.Message}");
            }
        }
        /// <summary>
        /// Flattens each computer's license servers into one row per license file server entry. The
        /// row carries the server's process, vendor process, files and start time. Unlike the
        /// anti-virus report, computers with no servers and servers with no entries produce no rows
        /// at all.
        /// </summary>
        private void Report_FlexLmLicenses(string baseFileName, List<Computer> _computers)
        {
            try
            {
                var report = baseFileName + "-Report-FlexNetPublisherLicenses.xlsx";
                _logger.LogMessage(LogTo.Everything, MessageLevel.Debug, "WMI_Inventory", $"Saving Report: {report}");
                // Rows are ordered by computer name, then by Process descending. Entries within a
                // server keep their source order, since nothing re-sorts this sequence.
                var data = _computers.OrderBy(o => o.Name).
                                      SelectMany(
                                          c => c.FlexLmLicenseServers
                                                .OrderByDescending(o => o.Process)
                                                .SelectMany(l => l.LicenseFileServerEntries.
                                                                 Select(s => new
                                                                              {
                                                                                  ComputerName = c.Name,
                                                                                  l.Process,
                                                                                  l.VendorProcess,
                                                                                  l.LicenseFile,
                                                                                  l.LogFile,
                                                                                  s.Value,
                                                                                  s.ValueType,
                                                                                  l.Started,
                                                                                  c.Hardware.LastSeenDate,
                                                                                  c.LastSuccessfulScan,
                                                                                  c.HasRecentSuccessfulScan
                                                                              })));
                
                if (data.Any())
                {
                    // This is the same row threshold and CSV fallback as the anti-virus report,
                    // giving "base-Report-FlexNetPublisherLicenses.csv".
                    if (data.Count() >= 1048574) //Excel has these limits
                    {
                        report = Path.ChangeExtension(report, "csv");
                        FileHelpers.ExportAsCSV(report, data);
                    }
                    else
                    {
                        var excel = new ExcelHelper(report, "ScanWin", "FlexNet Publisher License Report", "FlexNet Publisher (FlexLM) license server and license file details");
                        excel.CreateSheet("FlexNet Publisher", "FlexNet Publisher License Report", data.ToList());
                        excel.Save();
                    }
                }
                else
                {
                    _logger.LogMessage(LogTo.Everything, MessageLevel.Information, "WMI_Inventory", $"No Data: {report}");
                }
            }
            catch (Exception ex)
            {
                // Any exception from building or saving the report ends up here. The report is
                // abandoned and only the message is logged.
                _logger.LogMessage(LogTo.Everything, MessageLevel.Error, "WMI_Inventory", $"FlexNet Publisher License report: {ex.Message}");
            }
        }
    }
}
