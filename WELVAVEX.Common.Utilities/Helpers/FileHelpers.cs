using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace WELVAVEX.Common.Utilities.Helpers
{
    public static class FileHelpers
    {
        /// <summary>
        /// MD5 of the file's bytes as lower-case hex, e.g. "d41d8cd98f00b204e9800998ecf8427e" for an empty file.
        /// </summary>
        public static string CalculateFileMd5(string filePath)
        {
            using (MD5 md5 = MD5.Create())
            {
                using (FileStream stream = File.OpenRead(filePath))
                {
                    return Convert.ToHexString(md5.ComputeHash(stream)).ToLowerInvariant();
                }
            }
        }

        /// <summary>
        /// Writes the items as CSV: a header row of the property names, then one row per item.
        /// Fields holding a comma, quote or line break are quoted, quotes doubled.
        /// </summary>
        public static void ExportAsCSV<T>(string filePath, IEnumerable<T> items)
        {
            PropertyInfo[] properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            using (StreamWriter writer = new StreamWriter(filePath, false, new UTF8Encoding(false)))
            {
                writer.WriteLine(string.Join(",", properties.Select(p => CsvField(p.Name))));
                foreach (T item in items)
                {
                    writer.WriteLine(string.Join(",", properties.Select(p => CsvField(Convert.ToString(p.GetValue(item), CultureInfo.InvariantCulture)))));
                }
            }
        }

        /// <summary>
        /// True when the path names a file (not a folder) whose name holds no invalid character
        /// and whose folder exists, so reports can be written beside it under that base name.
        /// </summary>
        public static bool ValidateBaseFileName(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || filePath.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return false;
            }

            string fileName = Path.GetFileName(filePath);
            string folder = Path.GetDirectoryName(filePath);
            return !string.IsNullOrWhiteSpace(fileName) &&
                fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 &&
                !string.IsNullOrEmpty(folder) &&
                Directory.Exists(folder);
        }

        private static string CsvField(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }

            return value;
        }
    }
}
