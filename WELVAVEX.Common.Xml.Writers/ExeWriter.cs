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
	/// Writes File elements nested as AuditDataExe &gt; OU &gt; Computer &gt; File. Records must
	/// arrive grouped by business unit and then by computer, because an OU or Computer element is
	/// closed only when the incoming value differs from the previous one.
	/// </summary>
	public class ExeWriter : Writer<IExeDataRecord>
	{
		public override void WriteRecord(IExeDataRecord exeRec)
		{
		
			bool splitted = false;
		
			// Don't write records with empty computer name
			if (string.IsNullOrEmpty(exeRec.ComputerName))
			{
				return;
			}
		
			// Set flag on first record written
			RecordWritten = true;
		
			// PrevBu starts as the "@prevBU" sentinel, so the first record kept always opens an OU
			// without closing anything.
			if (exeRec.BusinessUnitPath != PrevBu)
			{
				// BU has changed, so decide how to handle
				splitted = true;
			
				// This check detects the first time there's a write <-- fixes bug 30418
				if (PrevBu == "@prevBU")
				{
					PrevBu = exeRec.BusinessUnitPath;
					Xr.WriteStartElement("OU");
					Xr.WriteAttributeString("Path", exeRec.BusinessUnitPath);
				}
				else
				{
					// BU has changed, so close previous 'OU' and 'AuditDataExe' elements
					// Then open new 'OU' element
					PrevBu = exeRec.BusinessUnitPath;
					// On a later BU change, both the open Computer and the open OU must be ended
					// before the new OU starts, or the new OU would nest inside the old Computer.
					Xr.WriteEndElement(); // End Computer element
					Xr.WriteEndElement(); // End OU element
					Xr.WriteStartElement("OU");
					Xr.WriteAttributeString("Path", exeRec.BusinessUnitPath);
				}
			}
		
			// Case is ignored here, so "PC1" followed by "pc1" stays in one Computer element. After a
			// BU change a new Computer is always opened, since the old one was ended with its OU.
			if (!string.Equals(exeRec.ComputerName, PrevComputer, StringComparison.OrdinalIgnoreCase) | splitted)
			{
				// This check detects the first time there's a write <-- fixes bug 30418
				if (splitted == false)
				{
					// Current Computer has changed, so close the previous 'Computer' node
					Xr.WriteEndElement();
				}
			
				// Open new 'Computer' element
				Xr.WriteStartElement("Computer");
				Xr.WriteAttributeString("Name", exeRec.ComputerName);
			
				// Remember latest Computer
				PrevComputer = exeRec.ComputerName;
			}
		
			// Write record
			Xr.WriteStartElement("File");
			Xr.WriteAttributeString("Drv", exeRec.DriveLetter);
			Xr.WriteAttributeString("Pth", exeRec.FilePath);
			Xr.WriteAttributeString("Name", exeRec.FileName);
			Xr.WriteAttributeString("Sz", XmlConvert.ToString(exeRec.FileSize));
			// Round-trip "o" format keeps fractional seconds and any offset, e.g.
			// 2021-03-05T14:07:00.0000000.
			Xr.WriteAttributeString("Dt", exeRec.FileDate.ToString("o", CultureInfo.InvariantCulture));
			Xr.WriteAttributeString("Prd", exeRec.Product);
			Xr.WriteAttributeString("Mnf", exeRec.Manufacturer);
			Xr.WriteAttributeString("Ver", exeRec.Version);
			Xr.WriteAttributeString("Dsc", exeRec.Description);
			Xr.WriteEndElement();
		}

		public override void Open(string filename, string installSource = null)
		{
			this.Xr = new XmlTextWriter(filename, Encoding.UTF8);
		
			this.Filename = filename;
		
			// Apply formatting
			this.Xr.Formatting = Formatting.Indented;
		
			// Write XML header
			Xr.WriteStartElement("AuditDataExe");
			Xr.WriteAttributeString("InstallSource", installSource);
		}
	}
}
