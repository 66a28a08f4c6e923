/*
 * Writes hardware audit records as indented UTF-8 XML: an AuditDataHardware root holds one OU
 * element for each run of records that share a BusinessUnitPath, and each record becomes one
 * self-closed Computer element inside the current OU. Callers must call Open, then WriteRecord for
 * each record in BU order, then Close, because the OU and root stay open between calls and are
 * tracked through the inherited PrevBu field.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;

using Microsoft.Win32;
using WELVAVEX.Common.Xml.AuditData;

namespace WELVAVEX.Common.Xml.Writers
{
	public class HardwareWriter : Writer<IHardwareDataRecord>
	{
		/// <summary>
		/// Overrides the base Close, which ends three elements, because here only the OU and the
		/// root are still open; each Computer was already ended in WriteRecord.
		/// </summary>
		public override void Close()
		{
			// Confirm whether any records written to file. Throw Exception if not.
			if (RecordWritten == false)
			{
				// Close file first
				this.Xr.Flush();
				// The writer is closed before throwing so the file handle is released even though
				// the caller gets an exception.
				this.Xr.Close();
				
				throw (new InvalidOperationException("No HardwareDataRecord written to file."));
			}
		
			// Write closing tags
			this.Xr.WriteEndElement();
			this.Xr.WriteEndElement();
		
			// Flush & close XmlTextWriter
			this.Xr.Flush();
			this.Xr.Close();
		}

		public override void Open(string filename, string installSource = null)
		{
			// No WriteStartDocument is called, so no XML declaration is written before the root
			// element.
			this.Xr = new XmlTextWriter(filename, Encoding.UTF8);
		
			// Remember filename
			this.Filename = filename;
		
			// Apply formatting
			this.Xr.Formatting = Formatting.Indented;
		
			// Write XML header
			Xr.WriteStartElement("AuditDataHardware");
			// DateTime.Now is local time, so the "o" format carries the machine's UTC offset in
			// this stamp.
			Xr.WriteAttributeString("creationTime", System.DateTime.Now.ToString("o", CultureInfo.InvariantCulture));
			Xr.WriteAttributeString("version", "4.4");
			Xr.WriteAttributeString("dataID", "DataExtract");
			Xr.WriteAttributeString("Type", "HW");
			Xr.WriteAttributeString("InstallSource", installSource);
		}

		/// <summary>
		/// A record is skipped before RecordWritten is set, so if every record has a null or empty
		/// DeviceName the file holds no Computer elements and Close throws.
		/// </summary>
		public override void WriteRecord(IHardwareDataRecord hwData)
		{
			// Don't write records with empty DeviceName
			if (string.IsNullOrEmpty(hwData.DeviceName))
			{
				return;
			}
			
			// Set flag on first record written
			this.RecordWritten = true;
		
			// The != compares ordinally and case-sensitively, and only against the last path, so
			// records must arrive grouped by BU: paths A, A, B, A give three OU elements, with A
			// written twice.
			if (hwData.BusinessUnitPath != PrevBu)
			{
				// This check detects the first time there's a write <-- fixes bug 30418
				if (PrevBu == "@prevBU")
				{
					PrevBu = hwData.BusinessUnitPath;
					Xr.WriteStartElement("OU");
					Xr.WriteAttributeString("Path", hwData.BusinessUnitPath);
				}
				else
				{
					// BU has changed, so close previous 'OU' element
					// Then open new 'OU' element
					PrevBu = hwData.BusinessUnitPath;
					// Only one end is needed here, for the previous OU, because each Computer is
					// closed at the end of its own record.
					Xr.WriteEndElement();
					Xr.WriteStartElement("OU");
					Xr.WriteAttributeString("Path", hwData.BusinessUnitPath);
				}
			}
		
			// Write record
			Xr.WriteStartElement("Computer");
			Xr.WriteAttributeString("Name", hwData.DeviceName);
			// Each optional attribute is left out when its string is null or empty or its nullable
			// value is unset, so missing data produces no attribute rather than an empty one.
			if (!string.IsNullOrEmpty(hwData.DomainName))
				Xr.WriteAttributeString("Dom", hwData.DomainName);
			if (!string.IsNullOrEmpty(hwData.OperatingSystem))
				Xr.WriteAttributeString("OS", hwData.OperatingSystem);
			if (!string.IsNullOrEmpty(hwData.DeviceType))
				Xr.WriteAttributeString("Typ", hwData.DeviceType);
			if (!string.IsNullOrEmpty(hwData.ServicePack))
				Xr.WriteAttributeString("SP", hwData.ServicePack);
			if (!string.IsNullOrEmpty(hwData.IPAddress))
				Xr.WriteAttributeString("IP", hwData.IPAddress);
			if (!string.IsNullOrEmpty(hwData.PhysicalOrVirtual))
				Xr.WriteAttributeString("Vrt", hwData.PhysicalOrVirtual);
			if (!string.IsNullOrEmpty(hwData.Make))
				Xr.WriteAttributeString("Mke", hwData.Make);
			if (!string.IsNullOrEmpty(hwData.Model))
				Xr.WriteAttributeString("Mdl", hwData.Model);
			if (!string.IsNullOrEmpty(hwData.SerialNumber))
				Xr.WriteAttributeString("SN", hwData.SerialNumber);
			if (!string.IsNullOrEmpty(hwData.CPUName))
				Xr.WriteAttributeString("CNme", hwData.CPUName);
			// XmlConvert writes the value in culture-invariant XML form, independent of the
			// machine's number settings.
			if (hwData.NumberPhysicalCPUs.HasValue)
				Xr.WriteAttributeString("CPys", XmlConvert.ToString(hwData.NumberPhysicalCPUs.Value));
			if (hwData.NumberLogicalCPUs.HasValue)
				Xr.WriteAttributeString("CLog", XmlConvert.ToString(hwData.NumberLogicalCPUs.Value));
			if (hwData.RAM.HasValue)
				Xr.WriteAttributeString("RAM", XmlConvert.ToString(hwData.RAM.Value));
			if (!string.IsNullOrEmpty(hwData.LastLoggedOnUser))
				Xr.WriteAttributeString("Usr", hwData.LastLoggedOnUser);
			// Dates go through GetDateAsString and keep only the calendar day; the time of day is
			// dropped.
			if (hwData.LastSeenDate.HasValue)
				Xr.WriteAttributeString("LSD", GetDateAsString(hwData.LastSeenDate.Value));
			if (!string.IsNullOrEmpty(hwData.Environment))
				Xr.WriteAttributeString("Env", hwData.Environment);
			if (!string.IsNullOrEmpty(hwData.PhysicalHost))
				Xr.WriteAttributeString("PH", hwData.PhysicalHost);
			if (!string.IsNullOrEmpty(hwData.CountryOfUse))
				Xr.WriteAttributeString("Cou", hwData.CountryOfUse);
			if (hwData.OSMobility.HasValue)
				Xr.WriteAttributeString("OSm", XmlConvert.ToString(hwData.OSMobility.Value));
			if (hwData.TerminalServer.HasValue)
				Xr.WriteAttributeString("TS", XmlConvert.ToString(hwData.TerminalServer.Value));
			if (!string.IsNullOrEmpty(hwData.Platform))
				Xr.WriteAttributeString("Plt", hwData.Platform);
			if (!string.IsNullOrEmpty(hwData.CPUSpeedInMHz))
				Xr.WriteAttributeString("MHz", hwData.CPUSpeedInMHz);
			if (hwData.CPUCores.HasValue)
				Xr.WriteAttributeString("CCor", XmlConvert.ToString(hwData.CPUCores.Value));
			if (hwData.CPUThreads.HasValue)
				Xr.WriteAttributeString("CThr", XmlConvert.ToString(hwData.CPUThreads.Value));
			if (hwData.BIOSDate.HasValue)
				Xr.WriteAttributeString("BDt", GetDateAsString(hwData.BIOSDate.Value));
			if (!string.IsNullOrEmpty(hwData.UserSpec1))
				Xr.WriteAttributeString("US1", hwData.UserSpec1);
			if (!string.IsNullOrEmpty(hwData.UserSpec2))
				Xr.WriteAttributeString("US2", hwData.UserSpec2);
			if (!string.IsNullOrEmpty(hwData.UserSpec3))
				Xr.WriteAttributeString("US3", hwData.UserSpec3);
			if (!string.IsNullOrEmpty(hwData.UserSpec4))
				Xr.WriteAttributeString("US4", hwData.UserSpec4);
			if (!string.IsNullOrEmpty(hwData.IBMPVU))
				Xr.WriteAttributeString("PVU", hwData.IBMPVU);
			if (!string.IsNullOrEmpty(hwData.VirtualisationType))
				Xr.WriteAttributeString("VTp", hwData.VirtualisationType);
			if (hwData.MultiThreadingEnabled.HasValue)
				Xr.WriteAttributeString("MT", XmlConvert.ToString(hwData.MultiThreadingEnabled.Value));
			if (!string.IsNullOrEmpty(hwData.PrimaryUser))
				Xr.WriteAttributeString("PUsr", hwData.PrimaryUser);
			if (!string.IsNullOrEmpty(hwData.AssetLocation))
				Xr.WriteAttributeString("Loc", hwData.AssetLocation);
			if (!string.IsNullOrEmpty(hwData.Description))
				Xr.WriteAttributeString("Desc", hwData.Description);
			if (hwData.ShipDate.HasValue)
				Xr.WriteAttributeString("Ship", GetDateAsString(hwData.ShipDate.Value));
			if (hwData.WarrantyStartDate.HasValue)
				Xr.WriteAttributeString("WrSt", GetDateAsString(hwData.WarrantyStartDate.Value));
			if (hwData.WarrantyEndDate.HasValue)
				Xr.WriteAttributeString("WrEd", GetDateAsString(hwData.WarrantyEndDate.Value));
			
			Xr.WriteEndElement();
		}

       
		/// <summary>
		/// Uses the same invariant yyyy-MM-dd format as DateFunctions.GetXMLDate, with month and
		/// day zero-padded, so month 3 day 5 ends in -03-05.
		/// </summary>
		private string GetDateAsString(DateTime date)
		{
			return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}
	}
}
