using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;

using Microsoft.Win32;
using WELVAVEX.Common.Xml.AuditData;

namespace WELVAVEX.Common.Xml.Writers
{
	public class MsiWriter : Writer<IMsiDataRecord>
	{

		public override void Open(string filename, string installSource = null)
		{
			this.Xr = new XmlTextWriter(filename, Encoding.UTF8);
		
			// Remember filename
			this.Filename = filename;
		
			// Apply formatting
			this.Xr.Formatting = Formatting.Indented;
		
			// Write XML header
			Xr.WriteStartElement("AuditDataEsi");
			Xr.WriteAttributeString("InstallSource", installSource ?? "");
		}

		public override void WriteRecord(IMsiDataRecord msiData)
		{
			bool splitted = false;
			
			// Trimming happens before the empty check, so a whitespace-only computer name is
			// dropped. A null record throws ArgumentNullException.
			TrimMsiFields(msiData);

			// Don't write records with empty computer name
			if (string.IsNullOrEmpty(msiData.ComputerName))
			{
				return;
			}
		
			// Set flag on first record written
			RecordWritten = true;
		
			if (msiData.BusinessUnitPath != PrevBu)
			{
				// BU has changed, so close previous 'ESI' element
				// and decide whether to close previous 'OU' element
				// This check detects the first time there's a write <-- fixes bug 30418
				splitted = true;
				if (PrevBu == "@prevBU")
				{
					PrevBu = msiData.BusinessUnitPath;
					Xr.WriteStartElement("OU");
					Xr.WriteAttributeString("Path", msiData.BusinessUnitPath);
				}
				else
				{
					PrevBu = msiData.BusinessUnitPath;
					Xr.WriteEndElement(); // End Computer element
					Xr.WriteEndElement(); // End OU element
					Xr.WriteStartElement("OU");
					Xr.WriteAttributeString("Path", msiData.BusinessUnitPath);
				}
			}
		
			// The non-short-circuit | evaluates both sides. After a BU change a new Computer is
			// always opened, even when the name matches the previous one, because the old Computer
			// was ended together with its OU.
			if (!string.Equals(msiData.ComputerName, PrevComputer, StringComparison.OrdinalIgnoreCase) | splitted)
			{
				// This check detects if the previous 'OU' element has been closed - if so, no need to close 'Computer' element
				if (splitted==false)
				{
					// Current Computer has changed, so close the previous 'Computer' node
					Xr.WriteEndElement();
				}
			
				// Open new 'Computer' element
				Xr.WriteStartElement("Computer");
				Xr.WriteAttributeString("Name", msiData.ComputerName);
				// Typ is written only on the record that opens a Computer element; Type values on
				// later records for the same computer are not written.
				if (!string.IsNullOrEmpty(msiData.Type))
					Xr.WriteAttributeString("Typ", msiData.Type);
			
				// Remember latest Computer
				PrevComputer = msiData.ComputerName;
			}
				
			// Write record
			Xr.WriteStartElement("ARP");
			Xr.WriteAttributeString("Pub", msiData.Publisher);
			Xr.WriteAttributeString("Prd", msiData.Product);
			Xr.WriteAttributeString("Ver", msiData.Version);
			if (!string.IsNullOrEmpty(msiData.Description))
				Xr.WriteAttributeString("Dsc", msiData.Description);
			if (!string.IsNullOrEmpty(msiData.Metric))
				Xr.WriteAttributeString("Mtr", msiData.Metric);
			if (msiData.Quantity.HasValue)
				Xr.WriteAttributeString("Qty", XmlConvert.ToString(msiData.Quantity.Value));
			if (!string.IsNullOrEmpty(msiData.ApplicationInstance))
				Xr.WriteAttributeString("Inst", msiData.ApplicationInstance);
		
			Xr.WriteEndElement();
		}

		private void TrimMsiFields(IMsiDataRecord msiData)
		{
			if (msiData == null) 
			{
				throw new ArgumentNullException("msiData");
			}
			// ComputerName and Product are trimmed without a null check, so both must be non-null.
			msiData.ComputerName = msiData.ComputerName.Trim();
			msiData.Product = msiData.Product.Trim();
			if (!string.IsNullOrEmpty(msiData.Publisher))
				msiData.Publisher = msiData.Publisher.Trim();
			if (!string.IsNullOrEmpty(msiData.Version))
				msiData.Version = msiData.Version.Trim();
		}
	}
}
