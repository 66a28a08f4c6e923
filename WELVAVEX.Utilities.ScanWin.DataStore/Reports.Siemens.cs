/*
 * Builds a Siemens-focused Excel summary workbook from a list of scanned computers and the data
 * store's run log. Each worksheet's rows come from a LINQ query over the computers, and the
 * summary counts are the only values computed eagerly. Most queries run only when their `ToList`
 * call feeds `CreateSheet`. The sheets are written in call order and the workbook is saved once at
 * the end. Any exception along the way is logged through the shared `_logger` and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.Utilities.Helpers.ExcelHelper;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Utilities.ScanWin.Common.Model.Enums;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    public partial class Reports : IReports
    {
        /// <summary>
        /// Writes the workbook to the base name plus a fixed suffix, so a base name of
        /// "C:\out\scan" produces "C:\out\scan-Report-Summary.xlsx".
        /// </summary>
        private void Report_Siemens(string baseFileName, List<Computer> _computers)
		{
			// A single try covers both the queries and the file write, so one failing computer
			// record stops the whole report and no partial workbook is saved.
			try
			{
				var fileName = baseFileName + "-Report-Summary.xlsx";
				_logger.LogMessage(LogTo.Logger, MessageLevel.Information, "WMI_Inventory", "Saving Report: " + fileName);

				#region Generate Counts

				var currentVersion = AssemblyHelper.GetCallingAssemblyVersion();
				// Counts matching decoded-content entries rather than files or computers, so one
				// file holding two consumer-violation entries adds 2. It uses the same filter as
				// the consumer-violations tab, so this number matches that tab's row count.
				var teamcenterConsumerViolationsCount = _computers
					.Where(w => w.HasFiles)
					.SelectMany(c => c.Files
						.Where(w => w.DecodedContents.Any())
						.SelectMany(f =>
							f.DecodedContents.Where(w =>
								w.DecodedContentType.Equals("SiemensTeamcenter", StringComparison.InvariantCultureIgnoreCase) &&
								w.Type.Equals("ConsumerViolation", StringComparison.InvariantCultureIgnoreCase)))).Count();
				// True as soon as any computer has a Siemens-published file whose name begins with
				// "TC_", compared case-insensitively.
				var hasTeamcenterReports = _computers
					.Where(w => w.HasFiles)
					.SelectMany(c => c.Files
						.Where(w => w.Publisher.Equals("Siemens", StringComparison.InvariantCultureIgnoreCase) && w.FileName.StartsWith("TC_", StringComparison.InvariantCultureIgnoreCase)))
					.Any();
				// Holds one item because `CreateSheet` takes a list, and this gives the Summary
				// sheet a single row.
				var summary = new List<SummaryItem>
				{
					new SummaryItem
					{
						// Inventoried plus not-inventoried always equals discovered. The error and
						// install counts include only successful scans, while the uninstall and
						// borrowing counts include every computer.
						AssetsDiscovered = _computers.Count,
						AssetsInventoried = _computers.Count(w => w.HasSuccessfulScan),
						AssetsNotInventoried = _computers.Count(w => !w.HasSuccessfulScan),
						AssetsInventoriedWithErrors = _computers.Count(w => w.HasSuccessfulScan && w.Errors.Any()),
						AssetsWithInstalls = _computers.Count(w => w.HasSuccessfulScan && w.HasSoftwareInstall),
						AssetWithUninstalls = _computers.Count(w => w.HasSoftwareLogs),
						AssetsWithBorrowedLicense = _computers.Count(w => w.HasSiemensClientLicenseBorrowing()),
						LicenseServersBorrowedCount = _computers.CountSiemensServerLicenseBorrowed(),
						TeamcenterConsumerViolationsCount = teamcenterConsumerViolationsCount,
						TeamcenterReportsCollected = hasTeamcenterReports,
						FirstScan = _computers.Select(s => s.ScanStart).Min(),
						LastScan = _computers.Select(s => s.ScanStart).Max(),
						ScanWinVersion = currentVersion
					}
				};

				#region Summary Tab

				// Lists only computers with a successful scan. MACs are deduplicated, sorted and
				// joined with ";", and blanks are skipped, so two adapters sharing a MAC plus one
				// empty adapter give a single value.
				var deviceSummary = _computers
					.Where(w => w.HasSuccessfulScan)
					.OrderBy(o => o.Name)
					.Select(s => new
					{
						Name = s.Name,
						Domain = s.Hardware.Domain,
						OperatingSystem = s.Hardware.OperatingSystem,
						IpAddress = s.Hardware.IpAddress,
						Class = s.Hardware.Class,
						IsVirtual = s.Hardware.IsVirtualString,
						User = s.Hardware.User,
						MacAddress = string.Join(";", s.Hardware.NetworkAdapters.Where(w => !string.IsNullOrEmpty(w.MAC)).Select(n => n.MAC).Distinct().OrderBy(o => o)),
						LcidCode = s.Hardware.LcidCode,
						TimeZone = s.Hardware.TimeZone,
					});

				#endregion Summary Tab

				#region Product Summary Tab

				// Produces one row per Publisher/Product/Version and counts install entries across
				// computers. For example, three computers with the same product version give Count
				// 3. Groups appear in the order their key is first met.
				var productSummary = _computers
					.Where(w => w.HasSuccessfulScan && w.HasSoftwareInstall)
					.SelectMany(s => s.SoftwareInstalls
						.OrderBy(o => o.Publisher)
						.ThenBy(o => o.Product)
						.ThenBy(o => o.Version)
						.Select(i => new
						{
							Computer = s.Name,
							Publisher = i.Publisher,
							Product = i.Product,
							Version = i.Version
						}))
					.GroupBy(
						g => new { g.Publisher, g.Product, g.Version },
						(key, group) => new
						{
							key.Publisher,
							key.Product,
							key.Version,
							Count = group.Count()
						});

				#endregion Product Summary Tab

				#region Software Installs Tab

				// Includes every computer, not just successfully scanned ones, and repeats each
				// computer's last-seen and scan details on every install row.
				var swInventory = _computers
					.OrderBy(o => o.Name)
					.SelectMany(c => c.SoftwareInstalls
						.OrderBy(o => o.Publisher)
						.ThenBy(o => o.Product)
						.Select(s => new
						{
							ComputerName = c.Name,
							Publisher = s.Publisher,
							Product = s.Product,
							Version = s.Version,
							Installed = s.InstallDate,
							Folder = s.InstallPath,
							LastSeen = c.Hardware.LastSeenDate,
							ScanStart = c.LastSuccessfulScan,
							RecentlyScanned = c.HasRecentSuccessfulScan
						}));
				#endregion Software Installs Tab

				#region License Servers Tab

				// Produces one row per license-file entry, so a license server with no entries
				// adds no rows. Within each computer, servers are ordered by `Process` descending.
				var licenseServerInventory = _computers
					.OrderBy(o => o.Name)
					.SelectMany(c =>
						c.FlexLmLicenseServers.OrderByDescending(o => o.Process)
							.SelectMany(l =>
								l.LicenseFileServerEntries
									.Select(s => new
									{
										Computer = c.Name,
										Process = l.Process,
										VendorProcess = l.VendorProcess,
										LicenseFile = l.LicenseFile,
										LogFile = l.LogFile,
										License_Value = s.Value,
										License_Value_Type = s.ValueType,
										Started = l.Started
									})));

				#endregion License Servers Tab

				#region Summary Tab KVP's

				// Re-enumerates the license-server query and drops server-type entries and the
				// literal values "ANY" and "DEMO". Unlike most filters here, that comparison is
				// case-sensitive. `Distinct` removes duplicates only if `KvpReportItem` defines
				// value equality.
				var configurationSummary = licenseServerInventory
					.Where(w => w.License_Value_Type != LicenseValueType.Server && !w.License_Value.Equals("ANY") && !w.License_Value.Equals("DEMO"))
					.Select(s => new KvpReportItem
					{
						Key = s.License_Value_Type.ToString(),
						Value = s.License_Value
					})
					.OrderBy(o => o.Key)
					.ThenBy(o => o.Value)
					.Distinct();

				// Each decoded entry of a "Get Client Files" file becomes one row, with the
				// entry's description as the key and its product as the value.
				var summaryKvps = _computers.Where(w => w.HasFiles)
					.SelectMany(c => c.Files
						.Where(w => w.Description.Equals("Get Client Files", StringComparison.InvariantCultureIgnoreCase))
						.SelectMany(f => f.DecodedContents
							.Select(d => new ComputerKvpReportItem
							{
								Computer = c.Name,
								Key = d.Description,
								Value = d.Product
							})));

				#endregion Summary Tab KVP's

				#region Environment Variables Tab

				// Within each computer, variables are sorted by value, not by name.
				var environmentVariables = _computers
					.Where(w => w.HasEnvironmentVariables)
					.OrderBy(o => o.Name)
					.SelectMany(c => c.EnvironmentVariables
						.OrderBy(o => o.Value)
						.Select(s => new
						{
							ComputerName = c.Name,
							Name = s.Name,
							Value = s.Value
						}));

				#endregion Environment Variables Tab

				#region Siemens Uninstalls Tab

				// Covers every computer's software log, with the newest entry first and ties
				// broken by publisher and then product.
				var siemensUninstalls = _computers
					.OrderBy(o => o.Name)
					.SelectMany(c => c.SoftwareLogs
						.OrderByDescending(o => o.Date)
						.ThenBy(o => o.Publisher)
						.ThenBy(o => o.Product)
						.Select(s => new
						{
							ComputerName = c.Name,
							Date = s.Date,
							Action = s.Action,
							Publisher = s.Publisher,
							Product = s.Product,
							Version = s.Version,
							UserName = s.User,
							LastSeen = c.Hardware.LastSeenDate,
							ScanStart = c.LastSuccessfulScan,
							RecentlyScanned = c.HasRecentSuccessfulScan
						}));

				#endregion Siemens Uninstalls Tab

				#region WindowsSmartLastUsed Tab

				// Keeps only last-used records whose file still exists, so the `FileExists` column
				// is always true in this sheet.
				var windowsSmartLastUsed = _computers
					.Where(w => w.HasSoftwareLastUsed)
					.OrderBy(o => o.Name)
					.SelectMany(c => c.SoftwareLastUsed
						.Where(w => w.FileExists)
						.OrderBy(o => o.Publisher)
						.ThenBy(o => o.Product)
						.Select(s => new
						{
							ComputerName = c.Name,
							PrefetchFileName = s.PrefetchFileName,
							FilePath = s.FilePath,
							FileName = s.FileName,
							LastUsed = s.LastUsed,
							FileExists = s.FileExists,
							Publisher = s.Publisher,
							Product = s.Product,
							Version = s.Version,
							FileSize = s.FileSize
						}));

				#endregion WindowsSmartLastUsed Tab

				#region Registry Keys Tab

				// Sorts by publisher, package and name, but outputs only name and value.
				var registryKeys = _computers
					.Where(w => w.HasRegistryKeys)
					.OrderBy(o => o.Name)
					.SelectMany(c => c.RegistryKeys
						.OrderBy(o => o.Publisher)
						.ThenBy(o => o.Package)
						.ThenBy(o => o.Name)
						.Select(s => new
						{
							ComputerName = c.Name,
							Name = s.Name,
							Value = s.Value
						}));

				#endregion Registry Keys Tab

				#region Composite IDs Tab

				// Uses an exact, case-sensitive `==` to match the content type, unlike the
				// case-insensitive Teamcenter filters.
				var clientID = _computers
					.Where(w => w.HasFiles)
					.OrderBy(o => o.Name)
					.SelectMany(c => c.Files
						.Where(w => w.DecodedContents.Any())
						.SelectMany(f => f.DecodedContents
							.Where(w => w.DecodedContentType == "SiemensGetCID")
							.OrderBy(o => o.Serial)
							.Select(s => new
							{
								ComputerName = c.Name,
								Serial = s.Serial,
								Type = s.Type
							})));

				#endregion Composite IDs Tab

				#region Teamcenter Consumer Violations Tab

				// Same filter as the count above, producing one row per matching entry with its
				// computer and product.
				var teamcenterConsumerViolations = _computers
					.Where(w => w.HasFiles)
					.SelectMany(c => c.Files
						.Where(w => w.DecodedContents.Any())
						.SelectMany(f =>
							f.DecodedContents.Where(w => 
								w.DecodedContentType.Equals("SiemensTeamcenter", StringComparison.InvariantCultureIgnoreCase) &&
								w.Type.Equals("ConsumerViolation", StringComparison.InvariantCultureIgnoreCase))
							.Select(d => new
							{
								ComputerName = c.Name,
								Product = d.Product
							})));

				#endregion Teamcenter Consumer Violations Tab

				#region KK Files Tab

				// Matches files whose names start with "KK" in any letter case, listed per
				// computer by file name.
				var clientENVInventory = _computers
					.Where(w => w.HasFiles)
					.OrderBy(o => o.Name)
					.SelectMany(c => c.Files
						.Where(w => w.FileName.StartsWith("KK", StringComparison.InvariantCultureIgnoreCase))
						.OrderBy(o => o.FileName)
						.Select(s => new
						{
							ComputerName = c.Name,
							FileName = s.FileName,
							DateFound = s.DateFound
						}));

				#endregion KK Files Tab

				#region Last Run Log Information Tab

				// Orders the data store's log newest first.
				var dataStoreLogSorted = _datastore.DataStoreInstance.Log.OrderByDescending(o => o.TimeStamp);

				#endregion Last Run Log Information Tab

				#endregion Generate Counts
				// Sheets are added in the order of the calls below, so this sequence sets the tab
				// order. The deferred queries execute here, so a bad record raises its error at
				// its `ToList` call.
				var report = new ExcelHelper(fileName, "ScanWin", "Summary Report", "Summary Report");
				report.CreateSheet("Summary", "Summary", summary);
				report.CreateSheet("Device Summary", "Device Summary", deviceSummary.ToList());
				report.CreateSheet("Product Summary", "Product Summary", productSummary.ToList());
				report.CreateSheet("Software Installs", "Software Installs", swInventory.ToList());
				report.CreateSheet("License Servers", "License Servers", licenseServerInventory.ToList());
				report.CreateSheet("Configuration Summary", "Configuration Summary", configurationSummary.ToList());
				report.CreateSheet("Client Config File", "Client Config File", summaryKvps.ToList());
				report.CreateSheet("Environment Variables", "Environment Variables", environmentVariables.ToList());
				report.CreateSheet("Registry Keys", "Registry Keys", registryKeys.ToList());
				report.CreateSheet("Software Last Used", "Software Last Used", windowsSmartLastUsed.ToList());
				report.CreateSheet("Uninstalls", "Uninstalls", siemensUninstalls.ToList());
				report.CreateSheet("Composite IDs", "Composite IDs", clientID.ToList());
				report.CreateSheet("TC Consumer Violations", "Teacmcenter Consumer Violations", teamcenterConsumerViolations.ToList());
				report.CreateSheet("KK Files", "KK Files", clientENVInventory.ToList());
				// `Save` runs only after every sheet is built without error.
				report.CreateSheet("DataStore Log", "DataStore Log", dataStoreLogSorted.ToList());				
				report.Save();
			}
			catch (Exception ex)
			{
				// Records only the exception message. The method then returns normally, so the
				// caller receives no signal that the report failed.
				_logger.LogMessage(LogTo.Logger, MessageLevel.Exception, "WMI_Inventory", "Error saving Siemens report: " + ex.Message);
			}
		}
    }
}
