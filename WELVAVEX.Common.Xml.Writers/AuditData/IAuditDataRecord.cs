using System;

namespace WELVAVEX.Common.Xml.AuditData
{
	/// <summary>
	/// A record of an audit file. The writers group records into OU elements by BusinessUnitPath.
	/// </summary>
	public interface IAuditDataRecord
	{
		string BusinessUnitPath { get; }
	}
}
