using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace WELVAVEX.Common.Utilities.Helpers
{
    public static class ExtensionMethods
    {
        #region String

        /// <summary>
        /// Cuts the text to at most maxLength characters; null stays null.
        /// </summary>
        public static string WithMaxLength(this string value, int maxLength)
        {
            if (value == null || value.Length <= maxLength)
            {
                return value;
            }

            return value.Substring(0, maxLength);
        }

        /// <summary>
        /// Drops every character outside 7-bit ASCII, e.g. "Zugriff verweigert – Fehler" gives
        /// "Zugriff verweigert  Fehler"; null stays null.
        /// </summary>
        public static string RemoveExtendedCharacters(this string value)
        {
            if (value == null)
            {
                return null;
            }

            return new string(value.Where(c => c <= 127).ToArray());
        }

        /// <summary>
        /// Drops the NAME=value attributes from a licence feature description, keeping its text,
        /// e.g. "AutoCAD 2020 SUPERSEDE=1 ISSUED=\"01-jan-2020\"" gives "AutoCAD 2020". Null gives "".
        /// </summary>
        public static string CleanAttributes(this string value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            return Regex.Replace(value, "[A-Za-z_][A-Za-z0-9_]*=(\"[^\"]*\"|\\S*)", string.Empty).Trim();
        }

        /// <summary>
        /// The host part of a fully qualified name, e.g. "pc1.corp.example" gives "pc1"; a name
        /// without a dot is returned unchanged, null stays null.
        /// </summary>
        public static string HostFromFqdn(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            int dot = value.IndexOf('.');
            return dot < 0 ? value : value.Substring(0, dot);
        }

        #endregion String

        #region DateTime

        /// <summary>
        /// The date as an xs:dateTime string, e.g. "2020-01-02T10:00:00".
        /// </summary>
        public static string ToXmlDateTimeString(this DateTime value)
        {
            return value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// As <see cref="ToXmlDateTimeString(DateTime)"/>; no date gives null.
        /// </summary>
        public static string ToXmlDateTimeString(this DateTime? value)
        {
            return value.HasValue ? value.Value.ToXmlDateTimeString() : null;
        }

        /// <summary>
        /// True when value is earlier than other; an unknown other gives false.
        /// </summary>
        public static bool SmallerThan(this DateTime value, DateTime? other)
        {
            return other.HasValue && value < other.Value;
        }

        #endregion DateTime

        #region Enum

        /// <summary>
        /// The value's [Description], or its name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            DescriptionAttribute attribute = GetAttribute<DescriptionAttribute>(value);
            return attribute == null ? value.ToString() : attribute.Description;
        }

        /// <summary>
        /// The value's [Display(Name)], or its name when it has none.
        /// </summary>
        public static string GetDisplayName(this Enum value)
        {
            DisplayAttribute attribute = GetAttribute<DisplayAttribute>(value);
            return attribute == null || attribute.GetName() == null ? value.ToString() : attribute.GetName();
        }

        private static TAttribute GetAttribute<TAttribute>(Enum value) where TAttribute : Attribute
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            return field == null ? null : field.GetCustomAttribute<TAttribute>();
        }

        #endregion Enum
    }
}
