/*
 * Tests Importer.ImportFromFolder, which reads the store files in a folder and merges their
 * computers and log entries into the shared DataStore. It sits in the DataStore collection, so it
 * shares the store with DataStoreTests and runs one test at a time. The tests write DataStoreModel
 * files with XmlHelper into a folder of their own, run the import, then inspect the store's
 * computers and log and the basic logger's text. Dispose empties and saves the store and deletes
 * the folder.
 */
using System;
using System.IO;
using System.Linq;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Utilities.ScanWin.Data_Store;
using Xunit;

namespace ScanWin.Tests
{
    [Collection("DataStore")]
    public class ImporterTests : IDisposable
    {
        private readonly DataStore _store = DataStore.Instance;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ScanWinImport-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            _store.RemoveComputers(_store.Computers.ToList());
            _store.Log.Clear();
            _store.SaveDataStore();
            Directory.Delete(_folder, true);
        }

        private static Computer Scan(string name, int day, bool successful, string os)
        {
            // The discovery name is the WMI name in lower case. A failed scan gets a start time
            // but no last successful scan, and that difference decides how the import treats it.
            Computer computer = DataStoreTests.Pc(name, name.ToLowerInvariant(), successful ? new DateTime(2026, 12, day) : (DateTime?)null);
            computer.ScanStart = new DateTime(2026, 12, day);
            computer.Hardware.OperatingSystem = os;
            return computer;
        }

        [Fact]
        public void ImportFromFolder_AddsNewer_MergesFailedHeaders_LogsOnce_SkipsEmptyFiles()
        {
            // Both stored computers were scanned successfully before the imported files' scans.
            _store.Computers.AddRange(new[] { Scan("IMP01", 5, true, "old"), Scan("IMP02", 5, true, "kept") });
            Directory.CreateDirectory(_folder);
            DataStoreLogItem logItem = new DataStoreLogItem { TimeStamp = new DateTime(2026, 12, 10), Message = "site scanned" };
            // site.xml holds a newer successful IMP01, a failed IMP02 and an unknown IMP03.
            // older.xml holds an IMP01 older than the stored one. Both files carry the same log
            // item.
            DataStoreModel site = new DataStoreModel { Computers = { Scan("IMP01", 10, true, "new"), Scan("IMP02", 10, false, "none"), Scan("IMP03", 10, true, "added") }, Log = { logItem } };
            site.Computers[1].ErrorMessage = "Access denied";
            XmlHelper.WriteToXmlFile(Path.Combine(_folder, "site.xml"), site, false);
            XmlHelper.WriteToXmlFile(Path.Combine(_folder, "older.xml"), new DataStoreModel { Computers = { Scan("IMP01", 1, true, "older") }, Log = { logItem } }, false);
            // An empty file sits among the valid ones to show it is reported and skipped without
            // stopping the import.
            File.WriteAllText(Path.Combine(_folder, "empty.xml"), string.Empty);

            new Importer().ImportFromFolder(_folder);

            // Newer successful scans replace stored ones and unknown computers are added. The
            // older IMP01 is not applied, so IMP01 keeps the newer data.
            Assert.Equal(new[] { "new", "kept", "added" }, new[] { "IMP01", "IMP02", "IMP03" }.Select(s => _store.GetComputer(null, s, null).Hardware.OperatingSystem));
            Computer merged = _store.GetComputer(null, "IMP02", null);
            // The failed IMP02 merges only its header: its error message and later scan start land
            // on the stored entry, while its hardware and last successful scan stay as stored.
            Assert.Equal(new object[] { "Access denied", new DateTime(2026, 12, 10), new DateTime(2026, 12, 5) }, new object[] { merged.ErrorMessage, merged.ScanStart, merged.LastSuccessfulScan });
            Assert.Equal(3, _store.Computers.Count);
            // The log item found in two files is added once. Each readable file without a .md5
            // adds its own checksum warning, two here, while the empty file is reported in the
            // basic logger instead.
            Assert.Single(_store.Log, s => s.Message == "site scanned");
            Assert.Equal(2, _store.Log.Count(s => s.Message.StartsWith("Imported Data Store checksum file is not present")));
            Assert.Contains("Invalid DataStore (empty.xml): File is empty", BasicLogger.Instance.GetAsText());
        }

        [Fact]
        public void ImportFromFolder_ChecksTheChecksumOfAStoreItSaved()
        {
            Directory.CreateDirectory(_folder);
            string file = Path.Combine(_folder, "saved.xml");
            XmlHelper.WriteToXmlFile(file, new DataStoreModel { Computers = { Scan("SUMPC", 10, true, "os") } }, false);
            // Writes the checksum as the store does, an encrypted MD5 of the file. Appending a
            // space to the copy after copying means only changed.xml fails the check against its
            // copied .md5.
            File.WriteAllText(file + ".md5", EncryptionHelper.EncryptString(FileHelpers.CalculateFileMd5(file)));
            File.Copy(file, Path.Combine(_folder, "changed.xml"));
            File.AppendAllText(Path.Combine(_folder, "changed.xml"), " ");
            File.Copy(file + ".md5", Path.Combine(_folder, "changed.xml.md5"));

            new Importer().ImportFromFolder(_folder);

            // The file that fails its checksum is still imported. The single log entry names
            // changed.xml, and the intact file adds nothing.
            Assert.NotNull(_store.GetComputer(null, "SUMPC", null));
            Assert.Equal("Imported Data Store checksum does not match checksum file: " + Path.Combine(_folder, "changed.xml"), Assert.Single(_store.Log).Message);
        }
    }
}
