/*
 * Describes one user row for the writer. The interface exposes only getters, and the class adds
 * setters so a caller can build the row with an object initializer. Every field is text except
 * LastSeenDate, and the shown code requires none of them.
 */
using System;

namespace WELVAVEX.Common.Xml.AuditData
{
	/// <summary>
	/// What UserWriter reads: one User element per record.
	/// </summary>
	public interface IUserDataRecord : IAuditDataRecord
	{
		string Name { get; }
		string FirstName { get; }
		string LastName { get; }
		string DistinguishedName { get; }
		string CountryOfUse { get; }
		string EmployeeId { get; }
		string Company { get; }
		string Department { get; }
		string Manager { get; }
		string JobTitle { get; }
		string EmailAddress { get; }
		string TelephoneNumber { get; }
		/// <summary>
		/// The only date field, and nullable: null means no date is known, not a default DateTime.
		/// </summary>
		DateTime? LastSeenDate { get; }
		string Accounts { get; }
		string Address1 { get; }
		string Address2 { get; }
		string City { get; }
		string PostCode { get; }
		string UserSpec1 { get; }
		string UserSpec2 { get; }
		string UserSpec3 { get; }
		string UserSpec4 { get; }
		string AssetLocation { get; }
	}

	/// <summary>
	/// A plain property bag with no equality or validation, unlike the metered and program records,
	/// so rows with the same values stay separate objects.
	/// </summary>
	public class UserDataRecord : IUserDataRecord
	{
		public string BusinessUnitPath { get; set; }
		public string Name { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string DistinguishedName { get; set; }
		public string CountryOfUse { get; set; }
		public string EmployeeId { get; set; }
		public string Company { get; set; }
		public string Department { get; set; }
		public string Manager { get; set; }
		public string JobTitle { get; set; }
		public string EmailAddress { get; set; }
		public string TelephoneNumber { get; set; }
		public DateTime? LastSeenDate { get; set; }
		public string Accounts { get; set; }
		public string Address1 { get; set; }
		public string Address2 { get; set; }
		public string City { get; set; }
		public string PostCode { get; set; }
		public string UserSpec1 { get; set; }
		public string UserSpec2 { get; set; }
		public string UserSpec3 { get; set; }
		public string UserSpec4 { get; set; }
		public string AssetLocation { get; set; }
	}
}
