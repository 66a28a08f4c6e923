/*
 * Builds two spreadsheet reports from a list of scanned computers: an Autodesk product report and
 * a software install/uninstall log. Report_AutodeskScoutReport runs a series of LINQ passes over
 * the computers and appends every row to one list of AutodeskScoutItem. Each pass tags its rows
 * with a Source and usually an Action label, and then the list is sorted and written to a
 * protected sheet. Report_SoftwareLog flattens each computer's SoftwareLogs into rows and writes
 * them to a workbook, or to CSV when the row count is too large. Both methods log and swallow any
 * exception instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Common.Utilities.Helpers.ExcelHelper;
using WELVAVEX.Utilities.ScanWin.Common.Model;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
public partial class Reports : IReports
{
	/// <summary>
	/// Collects rows from product, subscription, license, activation, last-used and Active
	/// Directory data into allItems, in that order, and writes them to AutodeskProducts.xlsx beside
	/// baseFileName. Row order in the file comes only from the final sort, not from the order of
	/// the passes.
	/// </summary>
	private void Report_AutodeskScoutReport(string baseFileName, List<Computer> _computers, DateTime historyDateFilter)
	{
		try
		{
			//Autodesk Products
			List<AutodeskScoutItem> allItems = new List<AutodeskScoutItem>();

			// Gives each computer one base row, even when it has no AutoCAD products.
			// SolidWorks_Install_Status is "Installed" only when UsesSolidWorks is true and at
			// least one install flag is set; every other case is "Unknown".
			allItems.AddRange(_computers.OrderBy(o => o.Name).Select(c => new AutodeskScoutItem()
		{
			PC_Name = c.Name, Domain = c.Domain, Source = "Network Share Scan", Last_Count_Date = c.Hardware.LastSeenDate, Query_Date = c.LastSuccessfulScan.ToXmlDateTimeString(),
            SolidWorks_Install_Status = c.UsesSolidWorks && (c.InstalledOnboardSolidWorks || c.InstalledOnExternalPathSolidWorks) ? "Installed" : "Unknown"
			}));

		//AutoCAD Products
		allItems.AddRange(_computers.OrderBy(o => o.Name).SelectMany(c => c.AutoCADProducts.OrderBy(o => o.Version).Select(o => new AutodeskScoutItem()
		{
			PC_Name = c.Name, Domain = c.Domain, Source = "Network Share Scan", Last_Count_Date = c.Hardware.LastSeenDate, Query_Date = c.LastSuccessfulScan.ToXmlDateTimeString(),
			Autodesk_Products = o.DisplayName, Version = o.Version, Action_Date = o.UninstallDate, Serial_Number = o.ProductSerialNumber,
			ADSKFLEX_License_File = o.ActiveLicense, Installation_Location = o.InstallationPath, Action = "Uninstall Date"
		})));

		// This filter is the negation of the one in the next pass, so each computer's products
		// land in exactly one of the "Not Seen" or "Not Seen Within 90 Days" groups.
		allItems.AddRange(_computers.Where(o => !historyDateFilter.SmallerThan(o.LastSuccessfulScan)).OrderBy(o => o.Name).SelectMany(c =>
		c.AutoCADProducts.OrderBy(o => o.Version).Select(o => new AutodeskScoutItem()
		{
			PC_Name = c.Name, Domain = c.Domain, Source = "Network Share Scan", Last_Count_Date = c.Hardware.LastSeenDate, Query_Date = c.LastSuccessfulScan.ToXmlDateTimeString(),
			Autodesk_Products = o.DisplayName, Version = o.Version, Current_Query_Date = o.LastSeenOnComputer, Serial_Number = o.ProductSerialNumber,
			ADSKFLEX_License_File = o.ActiveLicense, Installation_Location = o.InstallationPath, Action = "Not Seen"
		})));

		allItems.AddRange(_computers.Where(o => historyDateFilter.SmallerThan(o.LastSuccessfulScan)).OrderBy(o => o.Name).SelectMany(c =>
		c.AutoCADProducts.OrderBy(o => o.Version).Select(o => new AutodeskScoutItem()
		{
			PC_Name = c.Name, Domain = c.Domain, Source = "Network Share Scan", Last_Count_Date = c.Hardware.LastSeenDate, Query_Date = c.LastSuccessfulScan.ToXmlDateTimeString(),
			Autodesk_Products = o.DisplayName, Version = o.Version, Current_Query_Date = o.LastSeenOnComputer, Serial_Number = o.ProductSerialNumber,
			ADSKFLEX_License_File = o.ActiveLicense, Installation_Location = o.InstallationPath, Action = "Not Seen Within 90 Days"
		})));

		// Uses the same date filter as the "Not Seen" pass and keeps only products whose
		// ActiveLicense contains "adlm". Checking for null first stops Contains from throwing.
		allItems.AddRange(_computers.Where(o => !historyDateFilter.SmallerThan(o.LastSuccessfulScan)).OrderBy(o => o.Name).SelectMany(c =>
		c.AutoCADProducts.OrderBy(o => o.Version).Where(o => o.ActiveLicense != null && o.ActiveLicense.Contains("adlm")).Select(o => new AutodeskScoutItem()
		{
			PC_Name = c.Name, Domain = c.Domain, Source = "Network Share Scan", Last_Count_Date = c.Hardware.LastSeenDate, Query_Date = c.LastSuccessfulScan.ToXmlDateTimeString(),
			Autodesk_Products = o.DisplayName, Version = o.Version, Current_Query_Date = o.LastSeenOnComputer, Serial_Number = o.ProductSerialNumber,
			ADSKFLEX_License_File = o.ActiveLicense, Installation_Location = o.InstallationPath, Action = "ADLM (Interim License Server)"
		})));

		// Skips computers flagged OnlyADSubscriptionData. Each AdlmData entry is projected with
		// its computer's name, domain and scan date so the loop can read them together.
		foreach (var subscription in _computers.Where(o => o.OnlyADSubscriptionData == false && o.Software.ContainsKey(ComputerComparer.Key.AutodeskSubscriptionData)).OrderBy(o => o.Name).SelectMany(c => c.Software[ComputerComparer.Key.AutodeskSubscriptionData].AdlmData.Select(a => new
		{
			c.Name, c.Domain, LastSuccessfulScan = c.LastSuccessfulScan.ToXmlDateTimeString(), a.DecodedContentType, a.Serial, a.Product, a.Version, a.Description
		})))
		{
			AutodeskScoutItem item = new AutodeskScoutItem()
			{
				 PC_Name = subscription.Name, Domain = subscription.Domain, Source = "Subscription Data", Query_Date = subscription.LastSuccessfulScan
			};
			bool add = false;
			// Only Sidecar and Oxygen entries become rows. The same Serial/Product/Version fields
			// are mapped to different columns for each, and any other content type is dropped.
			if (subscription.DecodedContentType == "AutodeskSidecar")
			{
				item.SideCar_ID = subscription.Serial;
				item.User = subscription.Product;
				add = true;
			}
			else if (subscription.DecodedContentType == "AutodeskOxygen")
			{
				item.Oxygen_User_Name = subscription.Serial;
				item.Oxygen_User_ID = subscription.Version;
				item.User = subscription.Product;
				add = true;
			}
			if (add)
			{
				allItems.Add(item);
			}
		}

		// Adds a "Paid Seat Data" row for every AutodeskNetLicense entry, whether or not the
		// computer has a host license server.
		allItems.AddRange(_computers.Where(o => o.Software.ContainsKey(ComputerComparer.Key.AutodeskNetLicense)).OrderBy(o => o.Name).SelectMany(c => c.Software[ComputerComparer.Key.AutodeskNetLicense].AdlmData.Select(
		o => new AutodeskScoutItem()
		{
			PC_Name = c.Name, Domain = c.Domain, Source = "Paid Seat Data", Query_Date = c.LastSuccessfulScan.ToXmlDateTimeString(), ADSKFLEX_License_File = o.Product
		})));

		// Anonymous types compare by all their properties, so Distinct removes entries repeated
		// with the same name, domain, date, product and version. Entries with an empty product are
		// dropped after that.
		foreach (var server in _computers.Where(o => o.HostServerNetworkLicense != null && o.Software.ContainsKey(ComputerComparer.Key.AutodeskNetLicense)).OrderBy(o => o.Name).SelectMany(c => c.Software[ComputerComparer.Key.AutodeskNetLicense].AdlmData.Select(a => new
		{
			c.Name, c.Domain, LastSuccessfulScan = c.LastSuccessfulScan.ToXmlDateTimeString(), a.Product, a.Version
		})).Distinct().Where(w => !string.IsNullOrEmpty(w.Product)))
		{
			allItems.Add(new AutodeskScoutItem()
			{
				PC_Name = server.Name, Domain = server.Domain, Source = "Network License Server", Query_Date = server.LastSuccessfulScan, ADSKFLEX_License_File = server.Product
			});
		}

		// Groups each computer's net license entries, cleans the description and keeps only
		// descriptions longer than three characters. Serial joins the distinct serials that match
		// on Name, Product and Version. Status is "Server" when the license's NetworkFqdn equals
		// the host's PcName, otherwise "Client". For example, Product "A\nB", Version "2020" and
		// Description "Float" give "A B (Float)" and "A B 2020". A Version of "Unknown" gives "A B
		// " instead.
		IEnumerable<AutodeskScoutItem> ns =
	_computers.Where(o => o.HostServerNetworkLicense != null && o.Software.ContainsKey(ComputerComparer.Key.AutodeskNetLicense))
	.OrderBy(o => o.Name).SelectMany(c => c.Software[ComputerComparer.Key.AutodeskNetLicense].AdlmData
	.GroupBy(o => new { o.Name, o.Domain, o.Product, o.Version, o.Description })
	.Select(s => new
	{
		s.Key.Name, s.Key.Domain, s.Key.Product, s.Key.Version,
		Description = s.Key.Description.CleanAttributes()
	}).Where(w => w.Description.Length > 3).Select(o => new
	{
		 o.Name, o.Domain, o.Product, o.Version, o.Description,
		Serial = string.Join(",", c.Software[ComputerComparer.Key.AutodeskNetLicense].AdlmData.Where(w => w.Name == o.Name && w.Product == o.Product && w.Version == o.Version).Select(s => s.Serial).Distinct()),
		Status = c.Software[ComputerComparer.Key.AutodeskNetLicense].NetLicense.NetworkFqdn == c.HostServerNetworkLicense.PcName ? "Server" : "Client",
		c.LastSuccessfulScan, c.HostServerNetworkLicense.CheckOutNameList
	}).Select(o => new AutodeskScoutItem()
	{
		 PC_Name = o.Name, Domain = o.Domain, Source = "Paid Seat Data - " + o.Status, Query_Date = o.LastSuccessfulScan.ToXmlDateTimeString(),
		ADSKFLEX_License_File = string.Concat(o.Product.Replace("\n", " "), " (", o.Description.Replace("\n", " "), ")"), Serial_Number = o.Serial, Autodesk_Products = string.Concat(
		o.Product.Replace("\n", " "), " ", o.Version != "Unknown" ? o.Version : ""), Action_Date = o.CheckOutNameList, Action = "Checked Out", Assigned_To = o.CheckOutNameList
	})).Distinct();
	// ns is a deferred query, so Any runs it once and AddRange runs it again.
	if (ns.Any())
	{
		allItems.AddRange(ns);
	}

		// Turns "SubscriptionInfo" entries into "Activation Request" rows. Serial fills both
		// ADLM_Data and Serial_Number, and Description goes into Action_Date.
		foreach (var activation in _computers.Where(o => o.Software.ContainsKey(ComputerComparer.Key.AutodeskSubscriptionData) && o.Software[ComputerComparer.Key.AutodeskSubscriptionData].AdlmData.Any()).OrderBy(o => o.Name).SelectMany(c => c.Software[ComputerComparer.Key.AutodeskSubscriptionData].AdlmData.Select(a => new
		{
			c.Name, c.Domain, LastSuccessfulScan = c.LastSuccessfulScan.ToXmlDateTimeString(), a.DecodedContentType, a.Serial, a.Product, a.Version, a.Description
		})).Where(w => w.DecodedContentType == "SubscriptionInfo"))
		{
		allItems.Add(new AutodeskScoutItem()
		{
		PC_Name = activation.Name, Domain = activation.Domain, Source = "ADLM Data", Query_Date = activation.LastSuccessfulScan, ADLM_Data = activation.Serial, Serial_Number = activation.Serial, Autodesk_Products = activation.Product, Version = activation.Version,
		Action_Date = activation.Description, 
        Action = "Activation Request"
		});
		}

		// Adds a second row per AutoCAD product for last use. FileExists is reported as
		// Scan_Successful.
		foreach (var used in _computers.Where(o => o.AutoCADProducts.Any()).OrderBy(o => o.Name).SelectMany(c => c.AutoCADProducts.Select(o => new
		{
			c.Name, c.Domain, LastSuccessfulScan = c.LastSuccessfulScan.ToXmlDateTimeString(), Product = o.DisplayName, o.LastUsed, o.FileExists, o.FullPath, o.Version
		})))
		{
		allItems.Add(new AutodeskScoutItem()
		{
		PC_Name = used.Name, Domain = used.Domain, Source = "Last Used", Query_Date = used.LastSuccessfulScan, Autodesk_Products = used.Product, Version = used.Version,
		Action_Date = used.LastUsed.ToXmlDateTimeString(), Action = "Last Used", Scan_Successful = used.FileExists, Installation_Location = used.FullPath
		});
		}

		// A single summary row records the latest AD query date across AD computers. It is added
		// only when that date has a value.
		DateTime? lastAdUpdate = _computers.Where(c => c.IsActiveDirectoryObject).Max(c => c.ActiveDirectory.QueryDate);
		if (lastAdUpdate.HasValue)
		{
		allItems.Add(new AutodeskScoutItem()
		{
		Source = "Active Directory", Query_Date = lastAdUpdate.ToXmlDateTimeString()
		});
		}

		// Each AD computer can yield a "AD Created" row and a "AD Login" row, each kept only when
		// its date is present. These rows carry the host part of the name and no Domain.
		foreach (Computer c in _computers.Where(c => c.IsActiveDirectoryObject))
		{
		AutodeskScoutItem created = new AutodeskScoutItem()
		{
		Source = "Active Directory", PC_Name = c.Name.HostFromFqdn(), Action = "AD Created"
		};
		created.Action_Date = c.ActiveDirectory.CreatedDate.HasValue ? c.ActiveDirectory.CreatedDate.GetValueOrDefault().ToXmlDateTimeString() : null;
		created.Machine_Location = c.ActiveDirectory.Location;
		if (!string.IsNullOrEmpty(created.Action_Date))
		{
		allItems.Add(created);
		}
		AutodeskScoutItem login = new AutodeskScoutItem()
		{
		Source = "Active Directory", PC_Name = c.Name.HostFromFqdn(), Action = "AD Login"
		};
		DateTime? lastLogon = c.ActiveDirectory.LastLogonDate;
		login.Action_Date = lastLogon.HasValue ? lastLogon.GetValueOrDefault().ToXmlDateTimeString() : null;
		login.Machine_Location = c.ActiveDirectory.Location;
		if (!string.IsNullOrEmpty(login.Action_Date))
		{
		allItems.Add(login);
		}
		}

		// The fixed file name sits in baseFileName's directory, unlike the software log, which
		// appends a suffix to baseFileName itself.
		string AutodeskProducts = Path.Combine(Path.GetDirectoryName(baseFileName),
		"AutodeskProducts.xlsx");

		//Write to excel
		if (allItems.Any())
		{
		// The sheet protection value is produced at run time by decrypting the embedded string.
		string password = EncryptionHelper.DecryptString("C/1Dpg4RhSr/B0mJeKKKyDiCo50Z7e1ixGkdopqH0aNedItfNNm/nhi6AWWLFlQuHrHEkG3Lt2u2+DI7k6O6B2j15kATSUnMnJoqsu9GozjOft3swfu2SgH/HKeQkxJG");

		ExcelHelper xls = new ExcelHelper(AutodeskProducts, "ScanWin", "Autodesk Scout", "Autodesk Scout Report");
		// Rows are sorted by PC_Name, then Version, then Domain. The default string comparer puts
		// null first, so the AD summary row with no PC_Name comes first.
		xls.CreateSheet("AutodeskProducts", allItems.OrderBy(o => o.PC_Name).ThenBy(o => o.Version).ThenBy(o => o.Domain).ToList(), password);
		// Columns 22 to 24 are left editable on the protected sheet. V1, W1 and X1 are the first
		// cells of those columns by letter, so their header cells are locked again.
		xls.UnlockColumn("AutodeskProducts", 22);
		xls.UnlockColumn("AutodeskProducts", 23);
		xls.UnlockColumn("AutodeskProducts", 24);
		xls.LockCell("AutodeskProducts", "V1");
		xls.LockCell("AutodeskProducts", "W1");
		xls.LockCell("AutodeskProducts", "X1");
		xls.Save();

		_logger.LogMessage(LogTo.Both, MessageLevel.Info, "WMI_Inventory",
		$"Saving Report: {AutodeskProducts}");
		}
		else
		{
		_logger.LogMessage(LogTo.Both, MessageLevel.Warning, "WMI_Inventory", $"No Data: {AutodeskProducts}");
		}
		}
		catch (Exception e)
		{
		// The error is logged and not rethrown, so a failure here does not stop the caller from
		// running other reports.
		_logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", $"Error saving Autodesk Scout report: {e.Message}");
		}
	}

	/// <summary>
	/// Writes one row per software log entry to "&lt;baseFileName&gt;-Report-SoftwareLog.xlsx", or
	/// to a .csv with the same base name.
	/// </summary>
	private void Report_SoftwareLog(string baseFileName, List<Computer> _computers)
	{
		try
		{
			string softwareLog = baseFileName + "-Report-SoftwareLog.xlsx";
			_logger.LogMessage(LogTo.Both, MessageLevel.Info, "WMI_Inventory",
				$"Saving Report: {softwareLog}");

			// Rows are ordered by computer name, then newest date first, then publisher and
			// product. The query is deferred, so Any, Count and ToList each enumerate it again.
			var softwareLogRows = _computers.OrderBy(o => o.Name).SelectMany(c => c.SoftwareLogs.OrderByDescending(o => o.Date).ThenBy(o => o.Publisher).ThenBy(o => o.Product)
				.Select(s => new
				{
					c.Name, s.Date, s.Action, s.Publisher, s.Product, s.Version, s.User, c.Hardware.LastSeenDate, c.LastSuccessfulScan,
					c.HasRecentSuccessfulScan
				}));
			if (softwareLogRows.Any())
			{
				// At 1048574 rows or more, the extension is switched to .csv and the rows are
				// exported as CSV instead of a sheet.
				if (softwareLogRows.Count() >= 1048574)
				{
					softwareLog = Path.ChangeExtension(softwareLog, ".csv");
					FileHelpers.ExportAsCSV(softwareLog, softwareLogRows);
				}
				else
				{
					WELVAVEX.Common.Utilities.Helpers.ExcelHelper.ExcelHelper xls = new ExcelHelper(softwareLog, "ScanWin", "Software Log Report", "Software Installs and Uninstalls");
					// This overload takes a sheet title and no protection value, so the log sheet
					// is not locked.
					xls.CreateSheet("Software Log", "Software Installs and Uninstalls", softwareLogRows.ToList());
					xls.Save();
				}

			}
			else
			{
				_logger.LogMessage(LogTo.Both, MessageLevel.Warning, "WMI_Inventory", $"No Data: {softwareLog}");
			}
		}
		catch (Exception e)
		{
			// As in the other report, the exception is logged and not rethrown.
			_logger.LogMessage(LogTo.Both, MessageLevel.Error, "WMI_Inventory", $"Error saving Software Uninstalls report: {e.Message}");
		}
	}



}
}
