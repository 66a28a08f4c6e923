/*
 * Builds four inventory reports, one each for environment variables, running processes, disks and
 * network adapters. Each method flattens one child collection of every computer into one row per
 * item and stamps each row with the computer's name and scan dates. Computers are ordered by name
 * ascending, and items within each computer by a key descending. A report is written as a
 * single-sheet Excel workbook, as CSV once the row count reaches 1048574, or not at all with a
 * warning when there are no rows. Errors are caught and logged, so no exception leaves these
 * methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.Utilities.Helpers.ExcelHelper;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Utilities.ScanWin.Common;

namespace WELVAVEX.Utilities.ScanWin.Data_Store {
	public partial class Reports:IReports {
		/// <summary>
		/// A computer with an empty EnvironmentVariables collection adds no rows; only computers
		/// with at least one variable appear in the report.
		/// </summary>
		private void Report_EnvironmentVariables(string baseFileName, List<Computer> _computers) {
			try {
				string reportFileName = baseFileName + "-Report-EnvironmentVariables.xlsx";

				_logger.LogMessage(LogTo.Console, MessageLevel.Debug, "WMI_Inventory", "Saving Report: " + reportFileName);

				// The query is deferred, so Any, Count and the export each enumerate it again and
				// repeat both sorts; data changed between those calls would show up in later
				// passes.
				var _report_EnvironmentVariables = from c in _computers.OrderBy(o => o.Name)
					from s in c.EnvironmentVariables.OrderByDescending(o => o.Name)
					select new {
						ComputerName = c.Name,
						Name = s.Name,
						Value = s.Value,
						LastSeenDate = c.Hardware.LastSeenDate,
						LastSuccessfulScanDate = c.LastSuccessfulScan,
						HasRecentSuccessfulScan = c.HasRecentSuccessfulScan
					};

				// Any stops at the first row, so an empty inventory is detected without a full
				// pass, and no file is created in that case.
				if (_report_EnvironmentVariables.Any())
				{
					// Past this threshold the rows go to CSV instead of a worksheet, for example
					// 1048573 rows still go to Excel while 1048574 go to CSV. ChangeExtension
					// turns "x-Report-EnvironmentVariables.xlsx" into
					// "x-Report-EnvironmentVariables.csv", and that changed name is also what the
					// warning and log lines would show.
					if(_report_EnvironmentVariables.Count() >= 1048574) {
						reportFileName = Path.ChangeExtension(reportFileName, "csv");
						FileHelpers.ExportAsCSV(reportFileName, _report_EnvironmentVariables);
					} else {
						ExcelHelper spreadSheet = new ExcelHelper(
						                                          reportFileName,
						                                          "ScanWin",
						                                          "Environment Variables Report",
						                                          "Environment Variables Report"
						                                         );
						// ToList materialises the rows once for the sheet, and Save is called only
						// after the sheet has been added.
						spreadSheet.CreateSheet("Environment Variables", "Environment Variables Report", _report_EnvironmentVariables.ToList());
						spreadSheet.Save();
					}
				} else {
					_logger.LogMessage(LogTo.Console, MessageLevel.Warning, "WMI_Inventory", "No Data: " + reportFileName);
				}
			} catch (Exception ex) {
				// Only ex.Message is logged, and the exception is not rethrown, so the caller
				// cannot tell from this method that the report failed.
				_logger.LogMessage(LogTo.Console,
				                   MessageLevel.Error,
				                   "WMI_Inventory",
				                   "Environment Variables report: "
				                 + ex.Message);
			}
		}

		/// <summary>
		/// Process rows keep both ProcessId and ParentProcessId, so parent and child links between
		/// processes on one computer can be rebuilt from the sheet.
		/// </summary>
		private void Report_RunningProcesses(string baseFileName, List<Computer> _computers) {
			try {
				string reportFileName = baseFileName + "-Report-RunningProcesses.xlsx";

				_logger.LogMessage(LogTo.Console, MessageLevel.Debug, "WMI_Inventory", "Saving Report: " + reportFileName);

				var _report_RunningProcesses = from c in _computers.OrderBy(o => o.Name)
					from s in c.RunningProcesses.OrderByDescending(o => o.Name)
					select new {
						ComputerName = c.Name,
						Name = s.Name,
						ExecutablePath = s.ExecutablePath,
						CommandLine = s.CommandLine,
						ProcessID = s.ProcessId,
						ParentProcessID = s.ParentProcessId,
						CreationTime = s.CreationTime,
						LastSeenDate = c.Hardware.LastSeenDate,
						LastSuccessfulScanDate = c.LastSuccessfulScan,
						HasRecentSuccessfulScan = c.HasRecentSuccessfulScan
					};

				if (_report_RunningProcesses.Any())
				{
					// Same row threshold and CSV fallback as the other reports; the count here is
					// over process rows across all computers.
					if(_report_RunningProcesses.Count() >= 1048574) {
						reportFileName = Path.ChangeExtension(reportFileName, "csv");
						FileHelpers.ExportAsCSV(reportFileName, _report_RunningProcesses);
					} else {
						ExcelHelper spreadSheet = new ExcelHelper(
						                                          reportFileName,
						                                          "ScanWin",
						                                          "Running Processes Report",
						                                          "Running processes details"
						                                         );

						spreadSheet.CreateSheet("Running Processes", "Running Processes Report", _report_RunningProcesses.ToList());
						spreadSheet.Save();
					}
				} else {
					_logger.LogMessage(LogTo.Console, MessageLevel.Warning, "WMI_Inventory", "No Data: " + reportFileName);
				}
			} catch (Exception ex) {
				_logger.LogMessage(LogTo.Console,
				                   MessageLevel.Error,
				                   "WMI_Inventory",
				                   "Running Processes report: "
				                 + ex.Message);
			}
		}

		/// <summary>
		/// Disks are read through c.Hardware rather than directly from the computer, unlike
		/// environment variables and processes.
		/// </summary>
		private void Report_Disks(string baseFileName, List<Computer> _computers) {
			try {
				string reportFileName = baseFileName + "-Report-Disks.xlsx";

				_logger.LogMessage(LogTo.Console, MessageLevel.Debug, "WMI_Inventory", "Saving Report: " + reportFileName);
				var _report_Disks = from c in _computers.OrderBy(o => o.Name)
					from s in c.Hardware.Disks.OrderByDescending(o => o.Device)
					select new {
						ComputerName = c.Name,
						Device = s.Device,
						Serial = s.Serial,
						TotalSizeInMBytes = (s.Size > 0) ? s.Size / 1024 / 1024 : 0,
						FreeSpaceInMBytes = (s.Free > 0) ? s.Free / 1024 / 1024 : 0,
						LastSeenDate = c.Hardware.LastSeenDate,
						LastSuccessfulScanDate = c.LastSuccessfulScan,
						HasRecentSuccessfulScan = c.HasRecentSuccessfulScan
					};

				if (_report_Disks.Any())
				{
					// The check counts disk rows over all computers, so many machines with few
					// disks each can still exceed the limit and be written as CSV.
					if(_report_Disks.Count() >= 1048574) {
						reportFileName = Path.ChangeExtension(reportFileName, "csv");
						FileHelpers.ExportAsCSV(reportFileName, _report_Disks);
					} else {
						ExcelHelper spreadSheet = new ExcelHelper(
						                                          reportFileName,
						                                          "ScanWin",
						                                          "Disks Report",
						                                          "Disks details"
						                                         );

						spreadSheet.CreateSheet("Disks", "Disks Report", _report_Disks.ToList());
						spreadSheet.Save();
					}
				} else {
					_logger.LogMessage(LogTo.Console, MessageLevel.Warning, "WMI_Inventory", "No Data: " + reportFileName);
				}
			} catch (Exception ex) {
				_logger.LogMessage(LogTo.Console,
				                   MessageLevel.Error,
				                   "WMI_Inventory",
				                   "Disks report: "
				                 + ex.Message);
			}
		}

		/// <summary>
		/// Adapters are ordered by Index descending within each computer.
		/// </summary>
		private void Report_NetworkAdapters(string baseFileName, List<Computer> _computers) {
			try {
				string reportFileName = baseFileName + "-Report-NetworkAdapters.xlsx";

				_logger.LogMessage(LogTo.Console, MessageLevel.Debug, "WMI_Inventory", "Saving Report: " + reportFileName);

				var _report_NetworkAdapter = from c in _computers.OrderBy(o => o.Name)
					from s in c.Hardware.NetworkAdapters.OrderByDescending(o => o.Index)
					select new {
						// The first column here is named Computer, not ComputerName as in the
						// other reports, and Manufacturer and Name appear as Vendor and
						// Description.
						Computer = c.Name,
						Index = s.Index,
						Vendor = s.Manufacturer,
						Description = s.Name,
						Physical = s.IsPhysical,
						Enabled = s.IsEnabled,
						MAC = s.MAC,
						IP = s.IPs,
						Subnet = s.Subnet,
						Gateway = s.Gateway,
						DNS = s.DNS,
						DHCP = s.DHCP,
						LastSeenDate = c.Hardware.LastSeenDate,
						LastSuccessfulScanDate = c.LastSuccessfulScan,
						HasRecentSuccessfulScan = c.HasRecentSuccessfulScan
					};

				if (_report_NetworkAdapter.Any())
				{
					// Same CSV fallback as the other reports once adapter rows reach 1048574.
					if(_report_NetworkAdapter.Count() >= 1048574) {
						reportFileName = Path.ChangeExtension(reportFileName, "csv");
						FileHelpers.ExportAsCSV(reportFileName, _report_NetworkAdapter);
					} else {
						ExcelHelper spreadSheet = new ExcelHelper(
						                                          reportFileName,
						                                          "ScanWin",
						                                          "Network Adapter Report",
						                                          "Network adapter details"
						                                         );

						spreadSheet.CreateSheet("Network Adapters", "Network Adapters Report", _report_NetworkAdapter.ToList());
						spreadSheet.Save();
					}
				} else {
					_logger.LogMessage(LogTo.Console, MessageLevel.Warning, "WMI_Inventory", "No Data: " + reportFileName);
				}
			} catch (Exception ex) {
				// The log prefix names the report, since the file name is not part of the error
				// message.
				_logger.LogMessage(LogTo.Console,
				                   MessageLevel.Error,
				                   "WMI_Inventory",
				                   "Network Adapters report: "
				                 + ex.Message);
			}
		}
	}
}
