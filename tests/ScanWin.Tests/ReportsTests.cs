/*
 * Tests Reports against the shared DataStore. SaveReports turns the stored computers into one
 * protected workbook of product rows, and SaveCollectedFiles writes each computer's collected
 * files to disk. Licence-borrowing extension methods answer from registry keys and decoded utility
 * files. Computers are added with AddComputer and kept in _added, so Dispose removes just those
 * from the store. The workbook is read with ClosedXML and cells are found by header text, so only
 * the protection check depends on column letters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using WELVAVEX.Common.Utilities.Helpers.Structs;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Utilities.ScanWin.Data_Store;
using Xunit;

namespace ScanWin.Tests
{
    [Collection("DataStore")]
    public class ReportsTests : IDisposable
    {
        private readonly string _folder;
        private readonly List<Computer> _added = new List<Computer>();

        public ReportsTests(DataStoreFolder store)
        {
            // A fresh folder per test instance, inside the fixture folder, keeps the file-count
            // checks of one test clear of what another wrote.
            _folder = Path.Combine(store.Folder, "reports-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            DataStore.Instance.RemoveComputers(_added);
        }

        private Computer Add(string name)
        {
            Computer computer = new Computer { DiscoveryName = name, NameFromWMI = name, ScanStart = DateTime.Now };
            DataStore.Instance.AddComputer(computer);
            _added.Add(computer);
            return computer;
        }

        private static string Cell(IXLRow row, string header)
        {
            // Finds the column whose header in row 1 equals the given text and reads that column
            // in this row; First throws if no header matches.
            return row.Cell(row.Worksheet.Row(1).CellsUsed().First(c => c.GetString() == header).Address.ColumnNumber).GetString();
        }

        [Fact]
        public void SaveReports_WritesTheAutodeskScoutRowsOnASheetProtectedBarColumnsVToX()
        {
            DateTime now = DateTime.Now;
            Computer recent = Add("REC");
            recent.LastSuccessfulScan = now.AddDays(-1);
            recent.Hardware.Domain = "corp";
            recent.UsesSolidWorks = true;
            recent.InstalledOnboardSolidWorks = true;
            recent.DiscoverySource = DiscoverySourceType.AdComputer;
            recent.ActiveDirectory.CreatedDate = now.AddYears(-1);
            recent.ActiveDirectory.LastLogonDate = now.AddDays(-2);
            recent.ActiveDirectory.QueryDate = now;
            recent.ActiveDirectory.Location = "Berlin";
            recent.AutoCADProducts.Add(new AutoCADProduct { DisplayName = "AutoCAD", Version = "2024", ActiveLicense = "adlm", LastUsed = now, FileExists = true });
            SoftwareData subscription = new SoftwareData { Key = ComputerComparer.Key.AutodeskSubscriptionData };
            subscription.AdlmData.Add(new AdlmData { DecodedContentType = "AutodeskSidecar", Serial = "SIDECAR", Product = "sue" });
            subscription.AdlmData.Add(new AdlmData { DecodedContentType = "AutodeskOxygen", Serial = "sue.o", Version = "OXID", Product = "sue" });
            subscription.AdlmData.Add(new AdlmData { DecodedContentType = "SubscriptionInfo", Serial = "123-45678901", Product = "ACD", Version = "2024" });
            subscription.AdlmData.Add(new AdlmData { DecodedContentType = "Other", Serial = "none" });
            recent.Software.Add(subscription);
            // Only AD subscription data: its activation requests are reported, its users are not.
            Computer adOnly = Add("SUB");
            adOnly.OnlyADSubscriptionData = true;
            adOnly.Software.Add(subscription);
            // Last scanned before ExportLastSeenDays: "Not Seen", and ADLM only for an adlm licence.
            Computer old = Add("OLD");
            old.LastSuccessfulScan = now.AddDays(-400);
            old.AutoCADProducts.Add(new AutoCADProduct { DisplayName = "Revit", Version = "2020", ActiveLicense = "adlm-net" });
            old.AutoCADProducts.Add(new AutoCADProduct { DisplayName = "Inventor", Version = "2019", ActiveLicense = "flex" });
            // A licence host without network licence data still gets its share-scan row.
            Add("NET").HostServerNetworkLicense = new HostNetworkLicense { PcName = "lic01" };

            // Given a path ending in ScanWin, the test expects exactly one file,
            // AutodeskProducts.xlsx, in that folder.
            new Reports().SaveReports(Path.Combine(_folder, "ScanWin"));

            string file = Path.Combine(_folder, "AutodeskProducts.xlsx");
            Assert.Equal(new[] { file }, Directory.GetFiles(_folder));
            using (XLWorkbook workbook = new XLWorkbook(file))
            {
                IXLWorksheet sheet = workbook.Worksheet("AutodeskProducts");
                // Skips the header row and keeps the rows of the computers added here, plus rows
                // with an empty PC name, one of which is expected.
                List<IXLRow> rows = sheet.RowsUsed().Skip(1).Where(r => new[] { "", "REC", "SUB", "OLD", "NET" }.Contains(Cell(r, "PC_Name"))).ToList();
                // Each string is PC name, product, source and action joined by bars; both sides
                // are sorted before comparing, so row order is not tested. REC, scanned a day ago,
                // gets Not Seen Within 90 Days and OLD, scanned 400 days ago, gets Not Seen. Only
                // the adlm-net product gets the interim licence server row. SUB, with
                // directory-only subscription data, gets the activation request but no
                // Subscription Data rows.
                string[] expected =
                {
                    "||Active Directory|",
                    "REC||Active Directory|AD Created", "REC||Active Directory|AD Login",
                    "REC||Network Share Scan|", "REC|AutoCAD|Network Share Scan|Uninstall Date",
                    "REC|AutoCAD|Network Share Scan|Not Seen Within 90 Days", "REC|AutoCAD|Last Used|Last Used",
                    "REC||Subscription Data|", "REC||Subscription Data|", "REC|ACD|ADLM Data|Activation Request",
                    "SUB||Network Share Scan|", "SUB|ACD|ADLM Data|Activation Request",
                    "OLD||Network Share Scan|", "OLD|Revit|Network Share Scan|Uninstall Date", "OLD|Revit|Network Share Scan|Not Seen",
                    "OLD|Revit|Network Share Scan|ADLM (Interim License Server)", "OLD|Revit|Last Used|Last Used",
                    "OLD|Inventor|Network Share Scan|Uninstall Date", "OLD|Inventor|Network Share Scan|Not Seen", "OLD|Inventor|Last Used|Last Used",
                    "NET||Network Share Scan|"
                };
                Assert.Equal(expected.OrderBy(s => s, StringComparer.Ordinal), rows.Select(r => string.Join("|", Cell(r, "PC_Name"), Cell(r, "Autodesk_Products"), Cell(r, "Source"), Cell(r, "Action"))).OrderBy(s => s, StringComparer.Ordinal));
                // A share-scan row is the one with source Network Share Scan and an empty action,
                // one per computer.
                Func<string, IXLRow> shareScan = pc => rows.Single(r => Cell(r, "PC_Name") == pc && Cell(r, "Source") == "Network Share Scan" && Cell(r, "Action") == "");
                Assert.Equal("corp", Cell(shareScan("REC"), "Domain"));
                // Installed follows from both install flags being set on REC; OLD has neither and
                // shows Unknown.
                Assert.Equal("Installed", Cell(shareScan("REC"), "SolidWorks_Install_Status"));
                Assert.Equal("Unknown", Cell(shareScan("OLD"), "SolidWorks_Install_Status"));
                // The sidecar and oxygen entries put their user data on REC's subscription rows,
                // while the Other entry adds no row.
                Assert.Contains(rows, r => Cell(r, "SideCar_ID") == "SIDECAR" && Cell(r, "User") == "sue");
                Assert.Contains(rows, r => Cell(r, "Oxygen_User_Name") == "sue.o" && Cell(r, "Oxygen_User_ID") == "OXID");
                // Of the three directory rows, exactly two carry the location.
                Assert.Equal(2, rows.Count(r => Cell(r, "Source") == "Active Directory" && Cell(r, "Machine_Location") == "Berlin"));

                // The sheet is password-protected, yet columns V to X are unlocked from row 2 to
                // the last used row so those cells stay editable; their header cells and the
                // neighbouring columns U and Y stay locked.
                Assert.True(sheet.IsProtected);
                Assert.True(sheet.Protection.IsPasswordProtected);
                int last = sheet.LastRowUsed().RowNumber();
                Assert.All(new[] { "V", "W", "X" }, column =>
                {
                    Assert.True(sheet.Cell(column + "1").Style.Protection.Locked);
                    Assert.False(sheet.Cell(column + "2").Style.Protection.Locked);
                    Assert.False(sheet.Cell(column + last).Style.Protection.Locked);
                });
                Assert.True(sheet.Cell("U2").Style.Protection.Locked);
                Assert.True(sheet.Cell("Y2").Style.Protection.Locked);
            }
        }

        [Fact]
        public void SaveReports_WithoutComputers_WritesNoFile()
        {
            // No computers are in the store here, and SaveReports then creates no file or folder
            // at all.
            new Reports().SaveReports(Path.Combine(_folder, "ScanWin"));

            Assert.Empty(Directory.GetFileSystemEntries(_folder));
        }

        [Fact]
        public void SaveCollectedFiles_WritesTextAndBytesUnderTheComputerAndSkipsEscapingNames()
        {
            Computer computer = Add("FILES1");
            computer.Files.Add(new ComputerFile { Description = "FlexLM Log File", FileName = "lmgrd.log", FileContents = "licence log" });
            computer.Files.Add(new ComputerFile { Description = "Get LMUTIL", FileName = "lmutil.bin", FileContents = new byte[] { 0, 1, 255 } });
            computer.Files.Add(new ComputerFile { Description = "Bad", FileName = "../../escape.txt", FileContents = "x" });
            computer.Files.Add(new ComputerFile { Description = "Empty", FileName = "none.txt" });
            // A computer named with a parent-folder step must not get a folder outside the target.
            Add("../EVIL").Files.Add(new ComputerFile { Description = "Log", FileName = "evil.txt", FileContents = "x" });

            new Reports().SaveCollectedFiles(Path.Combine(_folder, "files"));

            string folder = Path.Combine(_folder, "files", "FILES1");
            // Each written file goes under the computer's folder, in a folder named File, a number
            // and the description without spaces. The escaping file name, the file without
            // contents and the escaping computer name produce nothing.
            Assert.Equal(new[] { Path.Combine(folder, "File2-FlexLMLogFile", "lmgrd.log"), Path.Combine(folder, "File3-GetLMUTIL", "lmutil.bin") },
                Directory.GetFiles(_folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal));
            Assert.Equal("licence log", File.ReadAllText(Path.Combine(folder, "File2-FlexLMLogFile", "lmgrd.log")));
            // String contents are written as text, and a byte array is written as raw bytes,
            // exactly as given.
            Assert.Equal(new byte[] { 0, 1, 255 }, File.ReadAllBytes(Path.Combine(folder, "File3-GetLMUTIL", "lmutil.bin")));
        }

        [Fact]
        public void LicenceBorrowing_IsCheckedAndCountedFromRegistryKeysAndLmutilFiles()
        {
            Computer client = new Computer();
            // A client counts as borrowing when its License Borrow registry value is non-empty; an
            // empty value does not count.
            client.RegistryKeys.Add(new ComputerRegistryKey { Name = "License Borrow", Value = "nx_base:2026-12-20" });
            Computer notBorrowing = new Computer();
            notBorrowing.RegistryKeys.Add(new ComputerRegistryKey { Name = "License Borrow", Value = "" });
            Computer server = new Computer();
            ComputerFile lmutil = new ComputerFile { Description = "Get LMUTIL" };
            // A server counts as borrowing when a Get LMUTIL file has FlexLMUTIL entries. Entries
            // of other types, or FlexLMUTIL entries in other files, do not count.
            lmutil.DecodedContents.Add(new FileDecodedContents { DecodedContentType = "FlexLMUTIL", Product = "nx_base" });
            lmutil.DecodedContents.Add(new FileDecodedContents { DecodedContentType = "FlexLMUTIL", Product = "nx_cam" });
            lmutil.DecodedContents.Add(new FileDecodedContents { DecodedContentType = "FlexLMLogMention" });
            server.Files.Add(lmutil);
            ComputerFile other = new ComputerFile { Description = "FlexLM Log File" };
            other.DecodedContents.Add(new FileDecodedContents { DecodedContentType = "FlexLMUTIL" });
            notBorrowing.Files.Add(other);

            Assert.True(client.HasSiemensClientLicenseBorrowing());
            Assert.False(notBorrowing.HasSiemensClientLicenseBorrowing());
            Assert.False(server.HasSiemensClientLicenseBorrowing());
            Assert.True(server.HasSiemensServerLicenseBorrowing());
            Assert.False(notBorrowing.HasSiemensServerLicenseBorrowing());
            Assert.Equal(2, server.CountSiemensServerLicenseBorrowed());
            Assert.Equal(0, notBorrowing.CountSiemensServerLicenseBorrowed());
            // The sum over a list counts a repeated computer each time, 2 + 2 + 0 + 0 = 4, and a
            // null list gives 0.
            Assert.Equal(4, new[] { server, client, notBorrowing, server }.CountSiemensServerLicenseBorrowed());
            Assert.Equal(0, ((IEnumerable<Computer>)null).CountSiemensServerLicenseBorrowed());
        }
    }
}
