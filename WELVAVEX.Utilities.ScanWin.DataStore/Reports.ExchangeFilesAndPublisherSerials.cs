/*
 * Builds three spreadsheet reports from a list of computers. Each method derives a file name from
 * baseFileName, flattens the matching computers into anonymous-type rows, and hands them to
 * ExcelHelper to write one sheet. An empty row set logs a warning and writes nothing. Any
 * exception is caught and logged as an error, so each method returns normally and a failure does
 * not propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Utilities.Helpers.ExcelHelper;
using WELVAVEX.Utilities.ScanWin.Common.Model;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    public partial class Reports : IReports
    {
        /// <summary>
        /// Every computer is considered here; only the Exchange test filters them, and last-seen
        /// dates play no part.
        /// </summary>
        private void Report_ExchangeInstances(string baseFileName, List<Computer> _computers)
        {
            try
            {
                // Despite its name, this is a file path: a baseFileName of "Scan" gives
                // "Scan-Report-ExchangeInstances.xlsx".
                var saveDir = baseFileName + "-Report-ExchangeInstances.xlsx";
                _logger.LogMessage(LogTo.Console, MessageLevel.Verbose, "WMI_Inventory", "Saving Report: " + saveDir);

                // One row per computer with an Exchange instance that has an edition, ordered by
                // computer name.
                var recs = (from c in _computers.Where(w => w.HasExchangeInstance).OrderBy(o => o.Name)
                            select new { c.DiscoveryName, c.Name, Publisher = "Microsoft", c.ExchangeInstance.Product, c.ExchangeInstance.Edition, c.ExchangeInstance.Version, c.ExchangeInstance.ScanDate, c.Hardware.LastSeenDate, c.LastSuccessfulScan, c.HasRecentSuccessfulScan }).ToList();

                // The rows were projected only after the HasExchangeInstance filter, so
                // c.ExchangeInstance was never null when read. HasRecentSuccessfulScan was
                // evaluated at ToList, against the clock at that moment.
                if (recs.Any())
                {
                    // Created only when there are rows, so no empty workbook is produced.
                    var helper = new ExcelHelper(saveDir, "ScanWin", "Exchange Instances Report", "Microsoft Exchange Server Instances");
                    helper.CreateSheet("Exchange Instances", "Microsoft Exchange Server Instances Report", recs);
                    helper.Save();
                }
                else
                {
                    // Logged at Warning level, apart from the Error logged when building or saving
                    // fails.
                    _logger.LogMessage(LogTo.Console, MessageLevel.Warning, "WMI_Inventory", "No Data: " + saveDir);
                }
            }
            catch (Exception e)
            {
                // Only e.Message is logged; the stack trace is dropped.
                _logger.LogMessage(LogTo.Console, MessageLevel.Error, "WMI_Inventory", "Error saving Exchange Instance report: " + e.Message);
            }
        }

        /// <summary>
        /// No date filter: every computer is considered, however long ago it was last seen.
        /// </summary>
        private void Report_Files(string baseFileName, List<Computer> _computers)
        {
            try
            {
                var saveDir = baseFileName + "-Report-Files.xlsx";
                _logger.LogMessage(LogTo.Console, MessageLevel.Verbose, "WMI_Inventory", "Saving Report: " + saveDir);

                // One row per collected file, its decoded contents joined in one cell; the
                // contents themselves are saved by SaveCollectedFiles.
                var recs = (from c in _computers.OrderBy(o => o.Name)
                            from f in c.Files.OrderBy(o => o.Description).ThenBy(o => o.FileName)
                            select new { ComputerName = c.Name, f.Description, f.Publisher, f.FileName, f.DateFound, DecodedContents = GetFileDecodedContentsAsString(f.DecodedContents), c.Hardware.LastSeenDate, c.LastSuccessfulScan, c.HasRecentSuccessfulScan }).ToList();

                // A computer with no files adds no rows, so recs is empty only when no computer
                // has any file.
                if (recs.Any())
                {
                    var helper = new ExcelHelper(saveDir, "ScanWin", "Files Report", "Collected Files");
                    helper.CreateSheet("Files", "Collected Files Report", recs);
                    helper.Save();
                }
                else
                {
                    _logger.LogMessage(LogTo.Console, MessageLevel.Warning, "WMI_Inventory", "No Data: " + saveDir);
                }
            }
            catch (Exception e)
            {
                _logger.LogMessage(LogTo.Console, MessageLevel.Error, "WMI_Inventory", "Error saving Files report: " + e.Message);
            }
        }

        /// <summary>
        /// Lists, for computers seen since historyDateFilter, their serial numbers and the software
        /// installs of every publisher that has serial numbers in the data store.
        /// </summary>
        private void Report_PublisherSerialsAndSoftware(string baseFileName, List<Computer> _computers, DateTime historyDateFilter)
        {
            try
            {
                var saveDir = baseFileName + "-Report-PublisherSerialsAndSoftware.xlsx";
                _logger.LogMessage(LogTo.Console, MessageLevel.Verbose, "WMI_Inventory", "Saving Report: " + saveDir);

                // Materialised once with ToList, because the software filter below tests it for
                // every install row. Null and empty publishers are removed, so they are never
                // tested.
                var publishers = GetPublishersFromSerialNumbers().Where(w => !string.IsNullOrEmpty(w)).ToList();
                // Deferred, so this filter runs again for each of the two queries built on it. A
                // null LastSeenDate compares false and is excluded. The test is strict, so a
                // computer last seen exactly at historyDateFilter is dropped.
                var computers = _computers.Where(w => w.Hardware.LastSeenDate > historyDateFilter);

                // Serial rows are dated by the last successful scan, software rows by their
                // install date, each falling back to the next date the computer has.
                var serials = computers.SelectMany(c => c.SerialNumbers.Select(s => new
                {
                    ComputerName = c.Name, Source = "Serial Number", Publisher = Coalesce(s.Publisher), Product = Coalesce(s.Product), Version = Coalesce(s.Version),
                    SerialType = Coalesce(s.Type), SerialDescription = Coalesce(s.Description), InstallPath = string.Empty, Date = Coalesce(c.LastSuccessfulScan, c.Hardware.LastSeenDate)
                }));

                // A software publisher matches when it is part of a serial number's publisher,
                // e.g. "Autodesk" matches "Autodesk, Inc.".
                var software = computers.SelectMany(c => c.SoftwareInstalls.Where(w => !string.IsNullOrEmpty(w.Publisher) && ContainsPublisher(w.Publisher, publishers)).Select(s => new
                {
                    ComputerName = c.Name, Source = "Software Install", Publisher = Coalesce(s.Publisher), Product = Coalesce(s.Product), Version = Coalesce(s.Version),
                    SerialType = string.Empty, SerialDescription = string.Empty, InstallPath = Coalesce(s.InstallPath), Date = Coalesce(s.InstallDate, c.LastSuccessfulScan, c.Hardware.LastSeenDate)
                }));

                // Concat needs both queries to yield the same row shape, which is why each fills
                // the other's columns with string.Empty. Within one computer and publisher,
                // "Serial Number" sorts before "Software Install", so serial rows come first.
                var recs = serials.Concat(software).OrderBy(o => o.ComputerName).ThenBy(o => o.Publisher).ThenBy(o => o.Source).ThenBy(o => o.Product).ToList();

                if (recs.Any())
                {
                    var helper = new ExcelHelper(saveDir, "ScanWin", "Publisher Serials and Software Report", "Serial Numbers and Software by Publisher");
                    helper.CreateSheet("Publisher Serials", "Serial Numbers and Software by Publisher Report", recs);
                    helper.Save();
                }
                else
                {
                    _logger.LogMessage(LogTo.Console, MessageLevel.Warning, "WMI_Inventory", "No Data: " + saveDir);
                }
            }
            catch (Exception e)
            {
                _logger.LogMessage(LogTo.Console, MessageLevel.Error, "WMI_Inventory", "Error saving Publisher Serials and Software report: " + e.Message);
            }
        }
    }
}
