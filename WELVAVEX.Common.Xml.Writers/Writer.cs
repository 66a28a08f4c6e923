using System;
using System.Xml;
using System.Xml.XPath;

using Microsoft.Win32;
using WELVAVEX.Common.Xml.AuditData;

namespace WELVAVEX.Common.Xml.Writers
{
	/// <summary>
	/// Base for the audit writers. Subclasses track what is open through PrevBu and PrevComputer,
	/// so records must be fed grouped by business unit and then by computer.
	/// </summary>
	public abstract class Writer<T> where T : IAuditDataRecord
	{

		protected XmlTextWriter Xr;

		protected string Filename;

		protected string PrevComputer = "@prevComputer";

		/// <summary>
		/// A real business unit path equal to this sentinel would be taken as meaning no OU has
		/// been opened yet.
		/// </summary>
		protected string PrevBu = "@prevBU";
		
		protected bool RecordWritten;

		public abstract void Open(string filename, string installSource = null );
		
		public abstract void WriteRecord(T t);


		/// <summary>
		/// Ends three levels (Computer, OU, root), which suits writers that keep a Computer element
		/// open between records.
		/// </summary>
		public virtual void Close()
		{
			// Confirm whether any records written to file. Throw Exception if not.
			if (RecordWritten == false)
			{
				// Close file first
				this.Xr.Flush();
				this.Xr.Close();
				
				throw (new InvalidOperationException("No record(s) written to file."));
			}
			
			// Write closing tags
			this.Xr.WriteEndElement();
			this.Xr.WriteEndElement();
			this.Xr.WriteEndElement();
			
			// Flush & close XmlTextWriter
			this.Xr.Flush();
			this.Xr.Close();
		}
	}
}
