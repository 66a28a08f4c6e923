/*
 * Tests the five audit writers by writing records to a temporary file and checking the XML they
 * leave. The checks use a one-line rendering of the element nesting plus attribute names and
 * values. The cases cover grouping into OU elements by business unit path, dropping records with
 * empty names, continuing or reopening a computer element, omitting unset attributes, and date
 * formats. Other cases expect Close to throw when every record was dropped and check day-first
 * then month-first date parsing.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using WELVAVEX.Common.Xml.AuditData;
using WELVAVEX.Common.Xml.Writers;
using WELVAVEX.Common.Xml.Writers.HelperUtilities;
using Xunit;

namespace ScanWin.Tests
{
    public class AuditWriterTests
    {
        /// <summary>
        /// Runs one writer through Open, the records in order and Close, then loads the file back;
        /// the finally deletes the temp file even when writing or loading throws.
        /// </summary>
        private static XElement Write<T>(Writer<T> writer, params T[] records) where T : IAuditDataRecord
        {
            var file = Path.GetTempFileName();
            try
            {
                writer.Open(file, "test");
                foreach (var record in records)
                {
                    writer.WriteRecord(record);
                }
                writer.Close();
                return XElement.Load(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        // Element name, its Path, Name or Prd, then its children: the nesting in one line.
        private static string Shape(XElement e)
        {
            // Takes the first of Path, Name or Prd that exists; an element with none of them, such
            // as the root, renders with an empty key, so the root shows as its name and a colon.
            var key = (string)e.Attribute("Path") ?? (string)e.Attribute("Name") ?? (string)e.Attribute("Prd");
            // Recurses over children in document order, so an OU A holding computers PC1 and PC2
            // renders as OU:A(Computer:PC1,Computer:PC2); an element without children gets no
            // parentheses.
            return $"{e.Name.LocalName}:{key}" + (e.HasElements ? "(" + string.Join(",", e.Elements().Select(Shape)) + ")" : "");
        }

        private static string[] AttributeNames(XElement e)
        {
            // Returns attribute names in document order, so the assertions also pin the order in
            // which a writer emits them.
            return e.Attributes().Select(a => a.Name.LocalName).ToArray();
        }

        [Fact]
        public void HardwareWriter_WritesOneClosedComputerPerRecord_GroupedByOu()
        {
            var root = Write(new HardwareWriter(),
                new HardwareDataRecord { BusinessUnitPath = "A", DeviceName = "PC1", DomainName = "dom", OperatingSystem = "", RAM = 1024, LastSeenDate = new DateTime(2021, 3, 5, 14, 7, 0) },
                new HardwareDataRecord { BusinessUnitPath = "A", DeviceName = "" },
                new HardwareDataRecord { BusinessUnitPath = "A", DeviceName = "PC2" },
                new HardwareDataRecord { BusinessUnitPath = "B", DeviceName = "PC3" });

            // The record with an empty device name is expected to leave no element, and the three
            // A records share one OU element.
            Assert.Equal("AuditDataHardware:(OU:A(Computer:PC1,Computer:PC2),OU:B(Computer:PC3))", Shape(root));
            var pc1 = root.Descendants("Computer").First();
            // Empty OperatingSystem and unset fields are expected to be left out, leaving name,
            // domain, RAM and last-seen in that order; last-seen keeps only the date part.
            Assert.Equal(new[] { "Name", "Dom", "RAM", "LSD" }, AttributeNames(pc1));
            Assert.Equal("2021-03-05", (string)pc1.Attribute("LSD"));
        }

        [Fact]
        public void UserWriter_WritesOneClosedUserPerRecord_GroupedByOu()
        {
            var root = Write(new UserWriter(),
                new UserDataRecord { BusinessUnitPath = "A", Name = "ann", FirstName = "Ann", LastName = "", LastSeenDate = new DateTime(2021, 3, 5, 14, 7, 0) },
                new UserDataRecord { BusinessUnitPath = "A", Name = null },
                new UserDataRecord { BusinessUnitPath = "A", Name = "bob" },
                new UserDataRecord { BusinessUnitPath = "B", Name = "cy" });

            Assert.Equal("AuditDataUsers:(OU:A(User:ann,User:bob),OU:B(User:cy))", Shape(root));
            var ann = root.Descendants("User").First();
            // A LastName set to empty is expected to be omitted rather than written as an empty
            // attribute; a null Name drops the record as an empty one does.
            Assert.Equal(new[] { "Name", "FirstName", "LSD" }, AttributeNames(ann));
            Assert.Equal("2021-03-05", (string)ann.Attribute("LSD"));
        }

        [Fact]
        public void MsiWriter_TrimsFields_WritesTypOnlyOnOpeningRecord_AndReopensComputerInNewOu()
        {
            var first = new MsiDataRecord { BusinessUnitPath = "A", ComputerName = " PC1 ", Type = "WS", Publisher = " Pub ", Product = " P1 ", Version = " 1.0 " };
            var root = Write(new MsiWriter(),
                first,
                new MsiDataRecord { BusinessUnitPath = "A", ComputerName = "pc1", Type = "Other", Product = "P2", Description = "" },
                new MsiDataRecord { BusinessUnitPath = "A", ComputerName = "   ", Product = "dropped" },
                new MsiDataRecord { BusinessUnitPath = "A", ComputerName = "PC2", Product = "P3", Quantity = 4 },
                new MsiDataRecord { BusinessUnitPath = "B", ComputerName = "PC2", Product = "P4" });

            // " PC1 " and "pc1" are expected in one Computer element, so names match after
            // trimming and regardless of case. The whitespace-only name is dropped, and PC2 under
            // B gets a new Computer element because the OU changed.
            Assert.Equal("AuditDataEsi:(OU:A(Computer:PC1(ARP:P1,ARP:P2),Computer:PC2(ARP:P3)),OU:B(Computer:PC2(ARP:P4)))", Shape(root));
            Assert.Equal("WS", (string)root.Descendants("Computer").First().Attribute("Typ"));
            Assert.Equal(new[] { "Name" }, AttributeNames(root.Descendants("Computer").ElementAt(1)));
            // The second ARP has no Publisher or Version yet still gets Pub and Ver, while its
            // empty Description is left out; its Other Type never reaches the computer.
            Assert.Equal(new[] { "Pub", "Prd", "Ver" }, AttributeNames(root.Descendants("ARP").ElementAt(1)));
            // The writer is expected to trim the record object it was given, so the caller's
            // record itself changes.
            Assert.Equal("Pub|P1|1.0", string.Join("|", first.Publisher, first.Product, first.Version));
            // Quantity 4 is expected as Qty; a record without a quantity gets no Qty, as the
            // second ARP's attribute list shows.
            Assert.Equal("4", (string)root.Descendants("ARP").ElementAt(2).Attribute("Qty"));
            // The ESI data report (Reports.EsiHardwareDataAndScanStatus.cs) drops duplicate rows through Distinct.
            Assert.Single(new[] { new MsiDataRecord { ComputerName = "PC1", Product = "P1" }, new MsiDataRecord { ComputerName = "PC1", Product = "P1" } }.Distinct());
        }

        [Fact]
        public void ExeWriter_NestsFilesInComputersInOus()
        {
            var root = Write(new ExeWriter(),
                new ExeDataRecord { BusinessUnitPath = "A", ComputerName = "PC1", DriveLetter = "C", FileName = "a.exe", FileSize = 42, FileDate = new DateTime(2000, 1, 1) },
                new ExeDataRecord { BusinessUnitPath = "A", ComputerName = "pc1", FileName = "b.exe" },
                new ExeDataRecord { BusinessUnitPath = "A", ComputerName = "", FileName = "dropped.exe" },
                new ExeDataRecord { BusinessUnitPath = "A", ComputerName = "PC2", FileName = "c.exe" },
                new ExeDataRecord { BusinessUnitPath = "B", ComputerName = "PC2", FileName = "d.exe" });

            // Same grouping as the ESI writer: computer names match regardless of case, an empty
            // name is dropped, and a new Computer element starts when the OU changes.
            Assert.Equal("AuditDataExe:(OU:A(Computer:PC1(File:a.exe,File:b.exe),Computer:PC2(File:c.exe)),OU:B(Computer:PC2(File:d.exe)))", Shape(root));
            var file = root.Descendants("File").First();
            Assert.Equal("42", (string)file.Attribute("Sz"));
            // File dates are expected in round-trip format with the time and seven fractional
            // digits, unlike the date-only LSD of the hardware and user files.
            Assert.Equal("2000-01-01T00:00:00.0000000", (string)file.Attribute("Dt"));
        }

        [Fact]
        public void MeteredDataWriter_NestsMeterDataInComputersInOus_AndWritesOnlyGivenDates()
        {
            var root = Write(new MeteredDataWriter(),
                new MeteredDataRecord { BusinessUnitPath = "A", DeviceName = "PC1", FileName = "a.exe", FileSize = "42", PeriodStart = new DateTime(2021, 3, 5, 14, 7, 0), LastUsageDate = new DateTime(2021, 3, 6) },
                new MeteredDataRecord { BusinessUnitPath = "A", DeviceName = "PC1", FileName = "b.exe", UsageCount = 3 },
                new MeteredDataRecord { BusinessUnitPath = "A", DeviceName = "PC2", FileName = "c.exe" },
                new MeteredDataRecord { BusinessUnitPath = "B", DeviceName = "PC2", FileName = "d.exe" });

            // The root carries the hardware element name, so the Type attribute checked next is
            // what marks the file as metered.
            Assert.Equal("AuditDataHardware:(OU:A(Computer:PC1(MeterData:a.exe,MeterData:b.exe),Computer:PC2(MeterData:c.exe)),OU:B(Computer:PC2(MeterData:d.exe)))", Shape(root));
            Assert.Equal("MET", (string)root.Attribute("Type"));
            var first = root.Descendants("MeterData").First();
            // Ver is expected even though FileVersion is unset, while the unset PeriodEnd and
            // UsageCount are left out.
            Assert.Equal(new[] { "Name", "Sz", "Ver", "Srt", "Lu" }, AttributeNames(first));
            Assert.Equal("2021-03-05T14:07:00.0000000", (string)first.Attribute("Srt"));
            Assert.Equal("2021-03-06T00:00:00.0000000", (string)first.Attribute("Lu"));
            Assert.Equal("3", (string)root.Descendants("MeterData").ElementAt(1).Attribute("Uc"));
        }

        [Fact]
        public void Close_WithNoRecordWritten_Throws()
        {
            // Each case gives a writer one record it drops, so Close finds nothing written.
            AssertCloseThrows(new HardwareWriter(), new HardwareDataRecord { DeviceName = "" });
            AssertCloseThrows(new UserWriter(), new UserDataRecord { Name = "" });
            AssertCloseThrows(new MsiWriter(), new MsiDataRecord { ComputerName = " ", Product = "P" });
            AssertCloseThrows(new ExeWriter(), new ExeDataRecord { ComputerName = "" });
            AssertCloseThrows(new MeteredDataWriter(), new MeteredDataRecord { DeviceName = "" });
        }

        private static void AssertCloseThrows<T>(Writer<T> writer, T skipped) where T : IAuditDataRecord
        {
            var file = Path.GetTempFileName();
            try
            {
                writer.Open(file);
                writer.WriteRecord(skipped);
                Assert.Throws<InvalidOperationException>(() => writer.Close());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void DateFunctions_TryEnGbThenEnUs()
        {
            // Day-first is tried first, so 03/05 reads as the 3rd day of the 5th month.
            Assert.Equal(new DateTime(2021, 5, 3), DateFunctions.StringToDateTimeOrDefault("03/05/2021"));
            // As day-first, 13 is no valid month, so parsing falls back to month-first.
            Assert.Equal(new DateTime(2021, 5, 13), DateFunctions.StringToDateTimeOrDefault("05/13/2021"));
            // Empty and unparseable text both give the same fixed fallback in the OrDefault form.
            Assert.Equal(new DateTime(1900, 1, 1), DateFunctions.StringToDateTimeOrDefault(""));
            Assert.Equal(new DateTime(1900, 1, 1), DateFunctions.StringToDateTimeOrDefault("not a date"));
            Assert.Equal(new DateTime(2021, 5, 3), DateFunctions.StringToDateTimeOrNull("03/05/2021"));
            Assert.Equal(new DateTime(2021, 5, 13), DateFunctions.StringToDateTimeOrNull("05/13/2021"));
            // The OrNull form returns null for null and unparseable input instead of a fallback
            // date.
            Assert.Null(DateFunctions.StringToDateTimeOrNull(null));
            Assert.Null(DateFunctions.StringToDateTimeOrNull("not a date"));
        }
    }
}
