/*
 * Converts between strings and DateTime for the XML writers. Parsing tries en-GB day-first and
 * then en-US month-first, and formatting gives invariant round-trip or yyyy-MM-dd text; the
 * nullable overloads return an empty string for null.
 */
using System;
using System.Globalization;

namespace WELVAVEX.Common.Xml.Writers.HelperUtilities
{
	public static class DateFunctions
	{
        public static DateTime StringToDateTimeOrDefault(string date)
		{
			CultureInfo culture = new CultureInfo("en-GB");
			DateTime dt;
			if (string.IsNullOrEmpty(date))
			{
				dt = new DateTime(1900, 1, 1);
			}
			else
			{
				// en-GB is tried first, so 01/02 reads as 1 February; 02/13 fails here because 13
				// is no month, and then parses under en-US as 13 February.
				if (DateTime.TryParse(date, culture, DateTimeStyles.None, out dt))
				{
					return dt;
				}

				// Try en-US
				culture = new CultureInfo("en-US");
				if (!DateTime.TryParse(date, culture, DateTimeStyles.None, out dt))
				{
					dt = new DateTime(1900, 1, 1);
				}
			}
			return dt;
		}

		/// <summary>
		/// Unlike StringToDateTimeOrDefault, empty or unparseable input yields null instead of the
		/// 1900-01-01 fallback.
		/// </summary>
		public static DateTime? StringToDateTimeOrNull(string date)
		{
			CultureInfo culture = new CultureInfo("en-GB");
			if (string.IsNullOrEmpty(date))
			{
				return null;
			}
			else
			{
				DateTime dt;
				if (DateTime.TryParse(date, culture, DateTimeStyles.None, out dt))
				{
					return dt;
				}
				
				// Try en-US
				culture = new CultureInfo("en-US");
				if (!DateTime.TryParse(date, culture, DateTimeStyles.None, out dt))
				{
					return null;
				}
				return dt;
			}
		}

		public static string GetXMLDateTime(DateTime date)
		{
			return date.ToString("o", CultureInfo.InvariantCulture);
		}

		public static string GetXMLDate(DateTime date)
		{
			return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}
		
		public static string GetXMLDateTime(DateTime? date)
		{
			return date?.ToString("o", CultureInfo.InvariantCulture) ?? string.Empty;
		}

		public static string GetXMLDate(DateTime? date)
		{
			return date?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;
		}
	}
}
