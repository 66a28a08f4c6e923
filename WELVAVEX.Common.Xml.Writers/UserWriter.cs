/*
 * Writes user audit records as indented UTF-8 XML under an AuditDataUsers root, grouping
 * consecutive records with the same BusinessUnitPath into one OU element and writing each record
 * as a self-closed User element. Open, then WriteRecord for each record in BU order, then Close
 * must be called in that order, because the OU and root stay open between calls and only Close
 * ends them.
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
	public class UserWriter : Writer<IUserDataRecord>
	{
		public override void Open(string filename, string installSource = null)
		{
			this.Xr = new XmlTextWriter(filename, Encoding.UTF8);
		
			// Remember filename
			this.Filename = filename;
		
			// Apply formatting
			this.Xr.Formatting = Formatting.Indented;
		
			// Write XML header
			Xr.WriteStartElement("AuditDataUsers");
			// A null installSource is written as an empty InstallSource attribute.
			Xr.WriteAttributeString("InstallSource", installSource ?? "");
		}


		/// <summary>
		/// Ends two elements instead of the base's three, since each User is closed within
		/// WriteRecord and only the current OU and the root remain open.
		/// </summary>
		public override void Close()
		{
			// Confirm whether any records written to file. Throw Exception if not.
			if (RecordWritten == false)
			{
				// Close file first
				this.Xr.Flush();
				// Closed before throwing so the file handle is released.
				this.Xr.Close();
				
				throw (new InvalidOperationException("No UserDataRecord written to file."));
			}
			
			// Write closing tags
			this.Xr.WriteEndElement();
			this.Xr.WriteEndElement();

			// Flush & close XmlTextWriter
			this.Xr.Flush();
			this.Xr.Close();
		}

		/// <summary>
		/// Records without a Name return before RecordWritten is set, so if every record lacks one,
		/// Close throws.
		/// </summary>
		public override void WriteRecord(IUserDataRecord userData)
		{
		
			// Don't write records with empty Name
			if (string.IsNullOrEmpty(userData.Name))
			{
				return;
			}
		
			// Set flag on first record written
			RecordWritten = true;
		
			// The comparison is ordinal and case-sensitive, and only against the previous path, so
			// paths A, B, A produce three OU elements.
			if (userData.BusinessUnitPath != PrevBu)
			{
				// This check detects the first time there's a write <-- fixes bug 30418
				if (PrevBu == "@prevBU")
				{
					PrevBu = userData.BusinessUnitPath;
					Xr.WriteStartElement("OU");
					Xr.WriteAttributeString("Path", userData.BusinessUnitPath);
				}
				else
				{
					// BU has changed, so close previous 'OU' element
					// Then open new 'OU' element
					PrevBu = userData.BusinessUnitPath;
					// Ends the previous OU; no User element is open at this point.
					Xr.WriteEndElement();
					Xr.WriteStartElement("OU");
					Xr.WriteAttributeString("Path", userData.BusinessUnitPath);
				}
			}

		
			// Write record
			Xr.WriteStartElement("User");
			Xr.WriteAttributeString("Name", userData.Name);
			// Optional attributes are left out when null or empty rather than written as empty
			// values.
			if (!string.IsNullOrEmpty(userData.FirstName))
				Xr.WriteAttributeString("FirstName", userData.FirstName);
			if (!string.IsNullOrEmpty(userData.LastName))
				Xr.WriteAttributeString("LastName", userData.LastName);
			if (!string.IsNullOrEmpty(userData.DistinguishedName))
				Xr.WriteAttributeString("DN", userData.DistinguishedName);
			if (!string.IsNullOrEmpty(userData.CountryOfUse))
				Xr.WriteAttributeString("Country", userData.CountryOfUse);
			if (!string.IsNullOrEmpty(userData.EmployeeId))
				Xr.WriteAttributeString("EmpID", userData.EmployeeId);
			if (!string.IsNullOrEmpty(userData.Company))
				Xr.WriteAttributeString("Company", userData.Company);
			if (!string.IsNullOrEmpty(userData.Department))
				Xr.WriteAttributeString("Dept", userData.Department);
			if (!string.IsNullOrEmpty(userData.Manager))
				Xr.WriteAttributeString("Mgr", userData.Manager);
			if (!string.IsNullOrEmpty(userData.JobTitle))
				Xr.WriteAttributeString("Job", userData.JobTitle);
			if (!string.IsNullOrEmpty(userData.EmailAddress))
				Xr.WriteAttributeString("Email", userData.EmailAddress);
			if (!string.IsNullOrEmpty(userData.TelephoneNumber))
				Xr.WriteAttributeString("Phone", userData.TelephoneNumber);
			// Only the calendar day is kept, in invariant yyyy-MM-dd form, and the time of day is
			// dropped.
			if (userData.LastSeenDate.HasValue)
				Xr.WriteAttributeString("LSD", userData.LastSeenDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
			if (!string.IsNullOrEmpty(userData.Accounts))
				Xr.WriteAttributeString("Accounts", userData.Accounts);
			if (!string.IsNullOrEmpty(userData.Address1))
				Xr.WriteAttributeString("Addr1", userData.Address1);
			if (!string.IsNullOrEmpty(userData.Address2))
				Xr.WriteAttributeString("Addr2", userData.Address2);
			if (!string.IsNullOrEmpty(userData.City))
				Xr.WriteAttributeString("City", userData.City);
			if (!string.IsNullOrEmpty(userData.PostCode))
				Xr.WriteAttributeString("PostCode", userData.PostCode);
			if (!string.IsNullOrEmpty(userData.UserSpec1))
				Xr.WriteAttributeString("US1", userData.UserSpec1);
			if (!string.IsNullOrEmpty(userData.UserSpec2))
				Xr.WriteAttributeString("US2", userData.UserSpec2);
			if (!string.IsNullOrEmpty(userData.UserSpec3))
				Xr.WriteAttributeString("US3", userData.UserSpec3);
			if (!string.IsNullOrEmpty(userData.UserSpec4))
				Xr.WriteAttributeString("US4", userData.UserSpec4);
			if (!string.IsNullOrEmpty(userData.AssetLocation))
				Xr.WriteAttributeString("Loc", userData.AssetLocation);

			Xr.WriteEndElement();
		}
	}
}
