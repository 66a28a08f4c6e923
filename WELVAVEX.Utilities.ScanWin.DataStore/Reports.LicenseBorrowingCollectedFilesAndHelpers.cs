/*
 * Builds a license-borrowing spreadsheet from scanned computers, writes each computer's collected
 * files into a folder tree, and provides small helpers for metric names, publisher lookup and
 * coalescing. Report_LicenseBorrowing and SaveCollectedFiles log their own failures instead of
 * throwing. SaveCollectedFiles and GetPublishersFromSerialNumbers read their computers from
 * _datastore.Computers rather than from a parameter. IsInsideFolder is the check
 * SaveCollectedFiles runs before building each directory or file path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.Utilities.Helpers.ExcelHelper;
using WELVAVEX.Common.Utilities.Helpers.Structs;
using WELVAVEX.Utilities.ScanWin.Common.Model;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    public partial class Reports : IReports
    {
        /// <summary>
        /// Writes "&lt;baseFileName&gt;-License Borrowing.xlsx" with three sheets, or only logs a
        /// warning when none of the three queries finds a row. Any exception is logged at Fatal
        /// level and not rethrown, so a failed report doesn't stop the caller.
        /// </summary>
        private void Report_LicenseBorrowing(string baseFileName, List<Computer> _computers)
        {
            try
            {
                var reportPath = baseFileName + "-License Borrowing.xlsx";
                _logger.LogMessage(LogTo.All, MessageLevel.Information, "WMI_Inventory", "Saving Report: " + reportPath);

                // Parse the data into client and server lists.
                var clientBorrowingComputers = _computers.Where(w => w.HasSiemensClientLicenseBorrowing()).OrderBy(o => o.Name);
                var serverBorrowingComputers = _computers.Where(w => w.HasSiemensServerLicenseBorrowing()).OrderBy(o => o.Name);

                // Client rows come from registry keys named "License Borrow" on client-borrowing
                // computers, one row per matching key, ordered by computer name.
                var clientBorrowed = clientBorrowingComputers.SelectMany(c => c.RegistryKeys.Where(w => w.Name.Equals("License Borrow")).Select(s => new {c.Name, borrowed = s.Value}));
                // Server rows flatten decoded contents of type "FlexLMUTIL" from files described
                // "Get LMUTIL", so one server can yield many product rows.
                var serverBorrowed = serverBorrowingComputers.SelectMany(c => c.Files.Where(w => w.Description.Equals("Get LMUTIL")).SelectMany(f => f.DecodedContents.Where(w => w.DecodedContentType.Equals("FlexLMUTIL")).Select(s => new {c.Name, s.Version, s.Product })));
                // Mentions are gathered from every computer that has files, not just the borrowing
                // ones. Each "T" in Description becomes a space, turning an ISO-style timestamp
                // into "date time" form.
                var clientMentions = _computers.Where(w => w.HasFiles).SelectMany(c => c.Files.Where(w => w.Description.Equals("FlexLM Log File")).SelectMany(f => f.DecodedContents.Where(w => w.Type.Equals("FlexLMLogMention")).Select(s => new { c.Name, LogDate = s.Description?.Replace("T", " "), s.Serial, s.Product })));

                // The queries are deferred, so Any() here and ToList() below each run the query
                // again.
                if (clientBorrowed.Any() || serverBorrowed.Any() || clientMentions.Any())
                {
                    var xl = new ExcelHelper(reportPath, "ScanWin", "License Borrowing Report", "License Borrowing Details");

                    // Once any query has rows, all three sheets are created, including any that
                    // are empty.
                    xl.CreateSheet("Server Borrowed", "Server Licenses Borrowed", serverBorrowed.ToList());
                    xl.CreateSheet("Client Borrowing", "Client License Borrowing", clientBorrowed.ToList());
                    xl.CreateSheet("Client Mentions", "Client Mentions In License Server Log", clientMentions.ToList());
                    xl.Save();
                }
                else
                {
                    _logger.LogMessage(LogTo.All, MessageLevel.Warning, "WMI_Inventory", "No Data: " + reportPath);
                }
            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.All, MessageLevel.Fatal, "WMI_Inventory", "License borrowing report: " + ex.Message);
            }
        }

        /// <summary>
        /// Joins each item's ToString() with ";" and no trailing separator, so three items give
        /// "a;b;c". An empty list returns an empty string.
        /// </summary>
        private string GetFileDecodedContentsAsString(List<FileDecodedContents> fileDecodedContents)
        {
            StringBuilder sb = new StringBuilder();
            int cnt = 0;

            foreach (var item in fileDecodedContents)
            {
                if (cnt > 0)
                {
                    sb.Append(string.Format(";{0}", item));
                }
                else
                {
                    sb.Append(item.ToString());
                }
                cnt++;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Any product name containing "core", in any case, maps to the 2-core metric; every other
        /// name gives null.
        /// </summary>
        private string GetSqlMetricFromProductName(string product) =>
            product.Contains("core", StringComparison.InvariantCultureIgnoreCase) ? "Microsoft - 2-Core (Physical)" : null;

        private string GetOsMetricFromProductName(string product)
        {

            // The year test runs first, so "Server 2012" gives the 2-Proc metric and "Server 2016"
            // the 2-Core metric. A name with no listed year, or without "Server", returns null.
            if (product.Contains("2008") || product.Contains("2012"))
            {
                if (product.Contains("Server", StringComparison.InvariantCultureIgnoreCase))
                {
                    return "Microsoft - 2-Proc";
                }
            }
            else if (product.Contains("2016") || product.Contains("2019"))
            {
                if (product.Contains("Server", StringComparison.InvariantCultureIgnoreCase))
                {
                    return "Microsoft - 2-Core (OS)";
                }
            }

            return null;
        }

        /// <summary>
        /// Writes to path/ComputerName/FileN-Description/FileName. Processing stops at the first
        /// I/O exception, which is logged as Fatal and not rethrown.
        /// </summary>
        public void SaveCollectedFiles(string path)
        {
            var _computers = _datastore.Computers;

            try
            {
                _logger.LogMessage(LogTo.All, MessageLevel.Information, "WMI_Inventory", "Saving Collected Files to: " + path);

                // Write out the files.
                foreach (var computer in _computers.Where(w => w.Files != null && w.Files.Any()))
                {
                    // Create path for computer.
                    var localPath = Path.Combine(path, computer.Name);
                    // The counter restarts at 1 for each computer, so folder numbers are per
                    // computer.
                    var fileCnt = 1;

                    // A computer name such as ".." or a rooted path would resolve outside path, so
                    // that computer is skipped entirely.
                    if (!IsInsideFolder(path, localPath))
                    {
                        _logger.LogMessage(LogTo.All, MessageLevel.Warning, "WMI_Inventory", "Skipping collected files, invalid computer name: " + computer.Name);
                        continue;
                    }

                    // Sorting by description then file name gives the same numbering whenever the
                    // same files are collected.
                    foreach(var file in computer.Files.OrderBy(o => o.Description).ThenBy(o => o.FileName))
                    {
                        // Files without contents are skipped before the counter advances, so they
                        // don't use a number.
                        if(file.FileContents == null)
                            continue;

                        // Create directory if missing.
                        if (!Directory.Exists(localPath))
                            Directory.CreateDirectory(localPath);

                        // The counter advances before the name check below, so a rejected file
                        // still uses its number. A null description yields a folder like "File1-".
                        var contentPath = Path.Combine(localPath, "File" + (fileCnt++) + "-" + file.Description?.Replace(" ", ""));
                        var filePath = Path.Combine(contentPath, file.FileName);

                        // Both levels are checked, since a file name can also contain ".." or be
                        // rooted.
                        if (!IsInsideFolder(localPath, contentPath) || !IsInsideFolder(contentPath, filePath))
                        {
                            _logger.LogMessage(LogTo.All, MessageLevel.Warning, "WMI_Inventory", "Skipping collected file with invalid name: " + file.FileName);
                            continue;
                        }

                        // Create directory if missing.
                        if (!Directory.Exists(contentPath))
                            Directory.CreateDirectory(contentPath);

                        if (file.FileContents is string)
                        {
                            // text content save as text file
                            File.WriteAllText(filePath, file.FileContents as string);
                        }
                        else
                        {
                            // binary content save as binary file file
                            File.WriteAllBytes(filePath, file.FileContents as byte[]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.All, MessageLevel.Fatal, "WMI_Inventory", "Error saving Files Report: " + ex.Message);
            }
        }

        /// <summary>
        /// Both paths are resolved to full paths and compared case-insensitively. The trailing
        /// separator keeps a sibling such as "C:\outX" from matching base "C:\out". An empty base
        /// is taken to mean the current directory.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string candidate)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(candidate);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Distinct on the anonymous type compares Publisher values, so each publisher is kept
        /// once, in first-seen order by computer name and then by publisher.
        /// </summary>
        private List<string> GetPublishersFromSerialNumbers()
        {
            var _computers = _datastore.Computers;
            List<string> publishers = new List<string>();

            foreach (var serial in _computers.Where(w => w.SerialNumbers != null && w.SerialNumbers.Any()).OrderBy(o => o.Name).SelectMany(c => c.SerialNumbers.OrderBy(o => o.Publisher).ThenBy(o => o.Description).Select(s => new { s.Publisher })).Distinct())
                publishers.Add(serial.Publisher);

            return publishers;
        }

        /// <summary>
        /// Matches when value is a substring of some publisher, ignoring case. For example, "soft"
        /// matches "Acme Software".
        /// </summary>
        private bool ContainsPublisher(string value, IEnumerable<string> publishers) =>
            publishers.Distinct().Any(publisher => publisher.Contains(value, StringComparison.InvariantCultureIgnoreCase));

        /// <summary>
        /// Returns the first argument that is neither null nor empty, or an empty string when there
        /// is none, including when called with no arguments.
        /// </summary>
        private string Coalesce(params string[] stringList)
        {
            if (stringList == null || !stringList.Any())
                return string.Empty;

            foreach (var item in stringList)
            {
                if (!String.IsNullOrEmpty(item))
                    return item;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the first argument that has a value, or null when none does.
        /// </summary>
        private DateTime? Coalesce(params DateTime?[] datetimeList)
        {
            if (datetimeList == null || !datetimeList.Any())
                return null;

            foreach (var item in datetimeList)
            {
                if (item.HasValue)
                    return item;
            }
            return null;
        }
    }
}
