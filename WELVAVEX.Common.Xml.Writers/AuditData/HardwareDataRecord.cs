/*
 * Defines the hardware inventory record as a read-only interface for code that consumes the values
 * and a class with public setters through which a record is filled in. Numbers, flags and dates
 * are nullable, so a property that was not gathered stays null instead of reading as zero, false
 * or DateTime.MinValue. The class does no validation, and every property is a plain auto-property.
 */
using System;

namespace WELVAVEX.Common.Xml.AuditData
{
	/// <summary>
	/// What HardwareWriter reads: one Computer element per record.
	/// </summary>
	public interface IHardwareDataRecord : IAuditDataRecord
	{
		string DeviceName { get; }
		string DomainName { get; }
		string OperatingSystem { get; }
		string DeviceType { get; }
		string ServicePack { get; }
		string IPAddress { get; }
		string PhysicalOrVirtual { get; }
		string Make { get; }
		string Model { get; }
		string SerialNumber { get; }
		string CPUName { get; }
		/// <summary>
		/// Null here means the count was not collected, which is distinct from a count of 0.
		/// </summary>
		int? NumberPhysicalCPUs { get; }
		int? NumberLogicalCPUs { get; }
		/// <summary>
		/// RAM is a long, so sizes beyond int's limit of about 2.1 billion fit; this type does not
		/// fix the unit.
		/// </summary>
		long? RAM { get; }
		string LastLoggedOnUser { get; }
		DateTime? LastSeenDate { get; }
		string Environment { get; }
		string PhysicalHost { get; }
		string CountryOfUse { get; }
		/// <summary>
		/// These three-state bools leave room for unknown alongside true and false.
		/// </summary>
		bool? OSMobility { get; }
		bool? TerminalServer { get; }
		string Platform { get; }
		/// <summary>
		/// CPU speed is kept as text, unlike the other CPU figures, so nothing checks that it is a
		/// number.
		/// </summary>
		string CPUSpeedInMHz { get; }
		int? CPUCores { get; }
		int? CPUThreads { get; }
		DateTime? BIOSDate { get; }
		string UserSpec1 { get; }
		string UserSpec2 { get; }
		string UserSpec3 { get; }
		string UserSpec4 { get; }
		string IBMPVU { get; }
		string VirtualisationType { get; }
		bool? MultiThreadingEnabled { get; }
		string PrimaryUser { get; }
		string AssetLocation { get; }
		string Description { get; }
		DateTime? ShipDate { get; }
		DateTime? WarrantyStartDate { get; }
		DateTime? WarrantyEndDate { get; }
	}

	public class HardwareDataRecord : IHardwareDataRecord
	{
		/// <summary>
		/// BusinessUnitPath is not declared in IHardwareDataRecord itself, so code holding only
		/// that interface can read it only if IAuditDataRecord declares it.
		/// </summary>
		public string BusinessUnitPath { get; set; }
		public string DeviceName { get; set; }
		public string DomainName { get; set; }
		public string OperatingSystem { get; set; }
		public string DeviceType { get; set; }
		public string ServicePack { get; set; }
		public string IPAddress { get; set; }
		public string PhysicalOrVirtual { get; set; }
		public string Make { get; set; }
		public string Model { get; set; }
		public string SerialNumber { get; set; }
		public string CPUName { get; set; }
		public int? NumberPhysicalCPUs { get; set; }
		public int? NumberLogicalCPUs { get; set; }
		public long? RAM { get; set; }
		public string LastLoggedOnUser { get; set; }
		public DateTime? LastSeenDate { get; set; }
		public string Environment { get; set; }
		public string PhysicalHost { get; set; }
		public string CountryOfUse { get; set; }
		public bool? OSMobility { get; set; }
		public bool? TerminalServer { get; set; }
		public string Platform { get; set; }
		public string CPUSpeedInMHz { get; set; }
		public int? CPUCores { get; set; }
		public int? CPUThreads { get; set; }
		public DateTime? BIOSDate { get; set; }
		public string UserSpec1 { get; set; }
		public string UserSpec2 { get; set; }
		public string UserSpec3 { get; set; }
		public string UserSpec4 { get; set; }
		public string IBMPVU { get; set; }
		public string VirtualisationType { get; set; }
		public bool? MultiThreadingEnabled { get; set; }
		public string PrimaryUser { get; set; }
		public string AssetLocation { get; set; }
		public string Description { get; set; }
		public DateTime? ShipDate { get; set; }
		public DateTime? WarrantyStartDate { get; set; }
		public DateTime? WarrantyEndDate { get; set; }
	}
}
