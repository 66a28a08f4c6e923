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
	/// <summary>
	/// Writes MeterData elements nested as root &gt; OU &gt; Computer &gt; MeterData.
	/// </summary>
	public class MeteredDataWriter : Writer<IMeteredDataRecord>
	{
		public override void Open(string filename, string installSource = null)
		{
			this.Xr = new XmlTextWriter(filename, Encoding.UTF8);
		
			// Remember filename
			this.Filename = filename;
		
			// Apply formatting
			this.Xr.Formatting = Formatting.Indented;
		
			// Write XML header
			Xr.WriteStartElement("AuditDataHardware");
			Xr.WriteAttributeString("creationTime", System.DateTime.Now.ToString("o", CultureInfo.InvariantCulture));
			Xr.WriteAttributeString("version", "4.4");
			Xr.WriteAttributeString("dataID", "DataExtract");
			Xr.WriteAttributeString("Type", "MET");
			Xr.WriteAttributeString("InstallSource", installSource);
		}

		public override void WriteRecord(IMeteredDataRecord mdRec)
		{
			bool splitted = false;
		
			// Don't write records with empty DeviceName
			if (string.IsNullOrEmpty(mdRec.DeviceName))
			{
				return;
			}
		
			// Set flag on first record written
			RecordWritten = true;
		
			if (mdRec.BusinessUnitPath != PrevBu)
			{
				// This check detects the first time there's a write <-- fixes bug 30418
				if (PrevBu == "@prevBU")
				{
					PrevBu = mdRec.BusinessUnitPath;
					Xr.WriteStartElement("OU");
					Xr.WriteAttributeString("Path", mdRec.BusinessUnitPath);
				}
				else
				{
					// BU has changed, so decide which approach to take
					splitted = true;
					PrevBu = mdRec.BusinessUnitPath;
					Xr.WriteEndElement(); // End Computer element
					Xr.WriteEndElement(); // End previous OU element
					Xr.WriteStartElement("OU");
					Xr.WriteAttributeString("Path", mdRec.BusinessUnitPath);
				}
			}
		
			// Case-insensitive match. The "@prevComputer" sentinel marks the very first Computer,
			// which has nothing before it to close.
			// After a BU change a new Computer is always opened, since the old one was ended with its OU.
			if (!string.Equals(mdRec.DeviceName, PrevComputer, StringComparison.OrdinalIgnoreCase) | splitted)
			{	
				// This check detects the first time there's a write <-- fixes bug 30418
				if (PrevComputer == "@prevComputer")
				{
					PrevComputer = mdRec.DeviceName;
					Xr.WriteStartElement("Computer");
					Xr.WriteAttributeString("Name", mdRec.DeviceName);	
				}
				else
				{
					// This check detects whether a new 'OU' element has already been started
					if (splitted == false)
					{
						// Existing 'OU' element can be used, so close the previous 'Computer' node
						Xr.WriteEndElement();
					}
					
					// Current Computer has changed, so open a new 'Computer' node
					PrevComputer = mdRec.DeviceName;
					Xr.WriteStartElement("Computer");
					Xr.WriteAttributeString("Name", mdRec.DeviceName);
				}
			}


			// Write record
			Xr.WriteStartElement("MeterData");
			Xr.WriteAttributeString("Name", mdRec.FileName);
			// FileSize is written as supplied, with no numeric formatting.
			Xr.WriteAttributeString("Sz", mdRec.FileSize);
			Xr.WriteAttributeString("Ver", mdRec.FileVersion);
	
			if( mdRec.PeriodStart != null ) 
			{
				Xr.WriteAttributeString("Srt", HelperUtilities.DateFunctions.GetXMLDateTime(mdRec.PeriodStart));
			}

			if( mdRec.PeriodEnd != null ) 
			{
				Xr.WriteAttributeString("End", HelperUtilities.DateFunctions.GetXMLDateTime(mdRec.PeriodEnd));
			}
	
			if( mdRec.FirstUsageDate != null ) 
			{
				Xr.WriteAttributeString("Fu", HelperUtilities.DateFunctions.GetXMLDateTime(mdRec.FirstUsageDate));
			}

			if( mdRec.LastUsageDate != null ) 
			{
				Xr.WriteAttributeString("Lu", HelperUtilities.DateFunctions.GetXMLDateTime(mdRec.LastUsageDate));
			}

			if( mdRec.UsageCount.HasValue )
			{
				Xr.WriteAttributeString("Uc", XmlConvert.ToString(mdRec.UsageCount.Value));
			}

			if (!string.IsNullOrEmpty(mdRec.UsageTime))
			{
				Xr.WriteAttributeString("Uts", mdRec.UsageTime);
			}

			if (!string.IsNullOrEmpty(mdRec.LastUserName))
			{
				Xr.WriteAttributeString("Usr", mdRec.LastUserName);
			}
	
			Xr.WriteEndElement();

		}
	}
}
