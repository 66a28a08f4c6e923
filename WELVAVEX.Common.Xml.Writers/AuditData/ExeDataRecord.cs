using System;

namespace WELVAVEX.Common.Xml.AuditData
{
	/// <summary>
	/// What ExeWriter reads: one File element per record.
	/// </summary>
	public interface IExeDataRecord : IAuditDataRecord
	{
		string ComputerName { get; }
		string DriveLetter { get; }
		string FilePath { get; }
		string FileName { get; }
		long FileSize { get; }
		DateTime FileDate { get; }
		string Product { get; }
		string Manufacturer { get; }
		string Version { get; }
		string Description { get; }
	}

	public class ExeDataRecord : IExeDataRecord
	{
		public string BusinessUnitPath { get; set; }
		public string ComputerName { get; set; }
		public string DriveLetter { get; set; }
		public string FilePath { get; set; }
		public string FileName { get; set; }
		public long FileSize { get; set; }
		public DateTime FileDate { get; set; }
		public string Product { get; set; }
		public string Manufacturer { get; set; }
		public string Version { get; set; }
		public string Description { get; set; }

		/// <summary>
		/// True when the record names both its computer and its file.
		/// </summary>
		public bool IsValid()
		{
			return !string.IsNullOrEmpty(ComputerName) && !string.IsNullOrEmpty(FileName);
		}
	}
}
