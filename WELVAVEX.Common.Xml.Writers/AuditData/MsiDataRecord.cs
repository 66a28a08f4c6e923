/*
 * Holds one installed-program row for the writer. The class gives the row value equality over all
 * ten properties, so rows with the same fields collapse to one under Distinct or in a hash set.
 * Equals and GetHashCode must read the same properties for that to hold.
 */
using System;

namespace WELVAVEX.Common.Xml.AuditData
{
	/// <summary>
	/// What MsiWriter reads: one ARP element per record. MsiWriter trims ComputerName, Product,
	/// Publisher and Version in place.
	/// </summary>
	public interface IMsiDataRecord : IAuditDataRecord
	{
		string ComputerName { get; set; }
		string Type { get; }
		string Publisher { get; set; }
		string Product { get; set; }
		string Version { get; set; }
		string Description { get; }
		string Metric { get; }
		int? Quantity { get; }
		string ApplicationInstance { get; }
	}

	/// <summary>
	/// Compares by value, so Distinct drops duplicate rows.
	/// </summary>
	public class MsiDataRecord : IMsiDataRecord, IEquatable<MsiDataRecord>
	{
		public string BusinessUnitPath { get; set; }
		public string ComputerName { get; set; }
		public string Type { get; set; }
		public string Publisher { get; set; }
		public string Product { get; set; }
		public string Version { get; set; }
		public string Description { get; set; }
		public string Metric { get; set; }
		public int? Quantity { get; set; }
		public string ApplicationInstance { get; set; }

		/// <summary>
		/// Strings compare with ==, which is ordinal and case-sensitive: Version "1.0" and "1.0 "
		/// make different rows, while two null Quantity values are equal.
		/// </summary>
		public bool Equals(MsiDataRecord other)
		{
			return other != null && BusinessUnitPath == other.BusinessUnitPath && ComputerName == other.ComputerName &&
			       Type == other.Type && Publisher == other.Publisher && Product == other.Product &&
			       Version == other.Version && Description == other.Description && Metric == other.Metric &&
			       Quantity == other.Quantity && ApplicationInstance == other.ApplicationInstance;
		}

		public override bool Equals(object obj)
		{
			// A null argument, or one of another type, becomes null through as and so compares
			// unequal.
			return Equals(obj as MsiDataRecord);
		}

		/// <summary>
		/// Mixes in the same ten fields that Equals compares. A property added to one method but
		/// not the other lets equal rows hash apart and slip past Distinct.
		/// </summary>
		public override int GetHashCode()
		{
			var hash = new HashCode();
			hash.Add(BusinessUnitPath);
			hash.Add(ComputerName);
			hash.Add(Type);
			hash.Add(Publisher);
			hash.Add(Product);
			hash.Add(Version);
			hash.Add(Description);
			hash.Add(Metric);
			hash.Add(Quantity);
			hash.Add(ApplicationInstance);
			return hash.ToHashCode();
		}
	}
}
