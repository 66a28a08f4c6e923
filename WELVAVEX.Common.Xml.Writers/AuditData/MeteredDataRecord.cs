/*
 * Carries one metered-usage row to the writer. The read-only interface is what the writer
 * consumes, and the class is the settable form a caller fills in and can check with IsValid.
 */
using System;

namespace WELVAVEX.Common.Xml.AuditData
{
	/// <summary>
	/// What MeteredDataWriter reads: one MeterData element per record.
	/// </summary>
	public interface IMeteredDataRecord : IAuditDataRecord
	{
		string DeviceName { get; }
		string FileName { get; }
		string FileSize { get; }
		string FileVersion { get; }
		DateTime? PeriodStart { get; }
		DateTime? PeriodEnd { get; }
		DateTime? FirstUsageDate { get; }
		DateTime? LastUsageDate { get; }
		/// <summary>
		/// Nullable, so a row with no count stays apart from one whose count is zero.
		/// </summary>
		int? UsageCount { get; }
		string UsageTime { get; }
		string LastUserName { get; }
	}

	public class MeteredDataRecord : IMeteredDataRecord
	{
		public string BusinessUnitPath { get; set; }
		public string DeviceName { get; set; }
		public string FileName { get; set; }
		public string FileSize { get; set; }
		public string FileVersion { get; set; }
		public DateTime? PeriodStart { get; set; }
		public DateTime? PeriodEnd { get; set; }
		public DateTime? FirstUsageDate { get; set; }
		public DateTime? LastUsageDate { get; set; }
		public int? UsageCount { get; set; }
		public string UsageTime { get; set; }
		public string LastUserName { get; set; }

		/// <summary>
		/// True when the record names both its device and its file.
		/// </summary>
		public bool IsValid()
		{
			// Whitespace passes: a DeviceName of " " counts as named, because only null and ""
			// fail IsNullOrEmpty.
			return !string.IsNullOrEmpty(DeviceName) && !string.IsNullOrEmpty(FileName);
		}
	}
}
