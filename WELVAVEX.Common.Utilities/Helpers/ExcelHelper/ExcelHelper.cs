using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;

namespace WELVAVEX.Common.Utilities.Helpers.ExcelHelper
{
    /// <summary>
    /// Builds an .xlsx workbook (ClosedXML) of one sheet per list; Save writes the file.
    /// </summary>
    public class ExcelHelper
    {
        private readonly string _fileName;
        private readonly XLWorkbook _workbook;

        public ExcelHelper(string fileName, string author, string title, string subject)
        {
            _fileName = fileName;
            _workbook = new XLWorkbook();
            _workbook.Properties.Author = author;
            _workbook.Properties.Title = title;
            _workbook.Properties.Subject = subject;
        }

        /// <summary>
        /// Adds a sheet: the title in row 1, the header in row 2, the rows from row 3.
        /// </summary>
        public void CreateSheet<T>(string sheetName, string title, List<T> rows)
        {
            IXLWorksheet sheet = _workbook.Worksheets.Add(sheetName);
            sheet.Cell(1, 1).Value = title;
            sheet.Cell(1, 1).Style.Font.Bold = true;
            WriteRows(sheet, 2, rows);
        }

        /// <summary>
        /// Adds a sheet: the header in row 1, the rows from row 2, protected with the password.
        /// </summary>
        public void CreateSheet<T>(string sheetName, List<T> rows, string password)
        {
            IXLWorksheet sheet = _workbook.Worksheets.Add(sheetName);
            WriteRows(sheet, 1, rows);
            sheet.Protect(password);
        }

        /// <summary>
        /// Unlocks the data cells (below the header row) of the 1-based column.
        /// </summary>
        public void UnlockColumn(string sheetName, int column)
        {
            IXLWorksheet sheet = _workbook.Worksheet(sheetName);
            IXLRow lastRow = sheet.LastRowUsed();
            if (lastRow != null && lastRow.RowNumber() > 1)
            {
                sheet.Range(2, column, lastRow.RowNumber(), column).Style.Protection.Locked = false;
            }
        }

        /// <summary>
        /// Locks one cell given by its address, e.g. "V1".
        /// </summary>
        public void LockCell(string sheetName, string cellAddress)
        {
            _workbook.Worksheet(sheetName).Cell(cellAddress).Style.Protection.Locked = true;
        }

        public void Save()
        {
            _workbook.SaveAs(_fileName);
        }

        /// <summary>
        /// Writes the header (a property's [Description], else its name) in headerRow and one row
        /// per item below it.
        /// </summary>
        private static void WriteRows<T>(IXLWorksheet sheet, int headerRow, List<T> rows)
        {
            PropertyInfo[] properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            for (int col = 0; col < properties.Length; col++)
            {
                DescriptionAttribute description = properties[col].GetCustomAttribute<DescriptionAttribute>();
                sheet.Cell(headerRow, col + 1).Value = description == null ? properties[col].Name : description.Description;
                sheet.Cell(headerRow, col + 1).Style.Font.Bold = true;
            }

            int row = headerRow + 1;
            foreach (T item in rows)
            {
                for (int col = 0; col < properties.Length; col++)
                {
                    sheet.Cell(row, col + 1).Value = ToCellValue(properties[col].GetValue(item));
                }
                row++;
            }
        }

        private static XLCellValue ToCellValue(object value)
        {
            switch (value)
            {
                case null:
                    return Blank.Value;
                case string text:
                    return text;
                case bool flag:
                    return flag;
                case DateTime date:
                    return date;
                case TimeSpan span:
                    return span;
                case Enum:
                    return value.ToString();
                case IConvertible number when number.GetTypeCode() >= TypeCode.SByte && number.GetTypeCode() <= TypeCode.Decimal:
                    return number.ToDouble(null);
                default:
                    return value.ToString();
            }
        }
    }
}
