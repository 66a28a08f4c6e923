/*
 * Runs the shared DataStore instance through its whole cycle: lookups, merges, removals, and the
 * files that SaveDataStore and ReloadDataStore write and read back. Each test builds Computer
 * records with Pc and puts them in the store, either through AddComputer or straight into
 * Computers, which skips AddComputer's matching. It then checks the results in memory or on disk.
 * The store is one instance shared by every class in the DataStore collection, and that collection
 * runs its tests one at a time. Dispose therefore empties the computers and the log and saves, so
 * the next test starts with an empty store file.
 */
using System;
using System.IO;
using System.Linq;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Utilities.ScanWin.Data_Store;
using Xunit;

namespace ScanWin.Tests
{
    [Collection("DataStore")]
    public class DataStoreTests : IDisposable
    {
        /// <summary>
        /// The same instance ImporterTests and ReportsTests use; no test here creates a store of
        /// its own.
        /// </summary>
        private readonly DataStore _store = DataStore.Instance;
        private readonly string _file;

        /// <summary>
        /// xUnit injects the collection fixture, so the expected file path lies in the folder
        /// Options was pointed at before the store was first touched.
        /// </summary>
        public DataStoreTests(DataStoreFolder folder)
        {
            _file = Path.Combine(folder.Folder, "DataStore.xml");
        }

        public void Dispose()
        {
            // Passes a copy of the list, so the argument does not shift while the store's own list
            // shrinks.
            _store.RemoveComputers(_store.Computers.ToList());
            _store.Log.Clear();
            // Writing the emptied store replaces this test's data on disk, so a later reload in
            // another test cannot bring these computers back.
            _store.SaveDataStore();
        }

        /// <summary>
        /// Shared with ImporterTests; fills only the fields that lookups and scan-age checks use,
        /// and every argument but the WMI name may stay null.
        /// </summary>
        internal static Computer Pc(string wmi, string discovery = null, DateTime? scanned = null, string ip = null)
        {
            return new Computer { NameFromWMI = wmi, DiscoveryName = discovery, LastSuccessfulScan = scanned, ConnectedIpAddress = ip };
        }

        /// <summary>
        /// Uses a substring match over every log message, so Logged("checksum") catches a mismatch
        /// and a missing checksum file alike.
        /// </summary>
        private bool Logged(string text)
        {
            return _store.Log.Any(a => a.Message.Contains(text));
        }

        [Fact]
        public void SaveDataStore_WritesStoreAndChecksum_KeepsPreviousAsBak()
        {
            _store.AddComputer(Pc("SAVE01"));
            _store.SaveDataStore();
            // DATASTORE reports the full path the store saves to, which must sit in the fixture
            // folder.
            Assert.Equal(_store.DATASTORE, _file);
            Assert.True(File.Exists(_file + ".md5"));
            byte[] first = File.ReadAllBytes(_file);

            _store.AddComputer(Pc("SAVE02"));
            _store.SaveDataStore();
            // The second save keeps the bytes of the first file as a .bak beside it, unchanged
            // byte for byte.
            Assert.Equal(first, File.ReadAllBytes(Path.ChangeExtension(_file, "bak")));

            _store.ReloadDataStore(false);
            Assert.NotNull(_store.GetComputer(null, "SAVE02", null));
            // Reloading a file the store itself just wrote must leave no checksum complaint in the
            // log.
            Assert.False(Logged("checksum"));

            // A save that fails keeps the changes for the next save.
            _store.AddComputer(Pc("SAVE03"));
            File.Delete(_file);
            // A directory with the store's file name makes the next write fail; once it is
            // removed, the second save must still contain SAVE03.
            Directory.CreateDirectory(_file);
            _store.SaveDataStore();
            Directory.Delete(_file);
            _store.SaveDataStore();
            Assert.Contains("SAVE03", File.ReadAllText(_file));
        }

        [Fact]
        public void ReloadDataStore_LogsChecksumFaults_AndRecoversFromBackup()
        {
            _store.AddComputer(Pc("SUM01"));
            _store.SaveDataStore();
            _store.AddComputer(Pc("SUM02"));
            _store.SaveDataStore();

            // Editing the file after it was saved breaks its checksum, but the reload still takes
            // the edited content: SUM03 is found and the mismatch is only logged.
            File.WriteAllText(_file, File.ReadAllText(_file).Replace("SUM02", "SUM03"));
            _store.ReloadDataStore(false);
            Assert.NotNull(_store.GetComputer(null, "SUM03", null));
            Assert.True(Logged("checksum does not match"));

            // With no .md5 beside the file, the reload still goes ahead and logs only that the
            // checksum file is absent.
            File.Delete(_file + ".md5");
            _store.ReloadDataStore(false);
            Assert.True(Logged("checksum file is not present"));

            // Content that is not XML cannot load. The rejected file is kept as .bad, and the
            // store comes back from the backup, which still holds SUM01 from the first save.
            File.WriteAllText(_file, "not xml");
            _store.ReloadDataStore(false);
            Assert.Equal("not xml", File.ReadAllText(Path.ChangeExtension(_file, "bad")));
            Assert.NotNull(_store.GetComputer(null, "SUM01", null));
            // The recovered store saves normally and writes the main file again.
            _store.SaveDataStore();
            Assert.True(File.Exists(_file));
        }

        [Fact]
        public void GetComputer_MatchesByNamesIpAndLocalhost_CollapsesDuplicates()
        {
            Computer scanned = Pc("WMI01", "disc01");
            Computer discovered = Pc(null, "DISC02");
            Computer ip3 = Pc(null, "DISC03", null, "10.1.1.3");
            Computer ip4 = Pc(null, "DISC03", null, "10.1.1.4");
            Computer localScanned = Pc("REALPC", "localhost");
            Computer local = Pc(null, "localhost");
            Computer oldDup = Pc("DUP01", null, new DateTime(2026, 12, 1));
            Computer newDup = Pc("DUP01", null, new DateTime(2026, 12, 10));
            // These entries go straight into Computers, bypassing AddComputer, so the two DUP01
            // entries both stay until a lookup meets them.
            _store.Computers.AddRange(new[] { scanned, discovered, ip3, ip4, localScanned, local, oldDup, newDup });

            // Names match regardless of case, and the second argument finds a computer by its WMI
            // name or its discovery name alike.
            Assert.Same(scanned, _store.GetComputer(null, "wmi01", null));
            Assert.Same(discovered, _store.GetComputer(null, "disc02", null));
            // The first argument also matches a WMI name, not only a discovery name.
            Assert.Same(scanned, _store.GetComputer("WMI01", null, null));
            // Two entries share DISC03; the address argument decides between them and returns the
            // one whose connected address is given.
            Assert.Same(ip4, _store.GetComputer("disc03", null, "10.1.1.4"));
            // Both entries have the discovery name localhost, but the lookup skips the one that
            // has a WMI name and returns the entry known only as localhost.
            Assert.Same(local, _store.GetComputer("localhost", null, null));
            Assert.Null(_store.GetComputer("nowhere", null, null));

            // Two entries match by WMI name. The lookup returns the one with the later successful
            // scan and removes the other from Computers, which leaves a single DUP01.
            Assert.Same(newDup, _store.GetComputer(null, "DUP01", null));
            Assert.DoesNotContain(oldDup, _store.Computers);
            Assert.Same(newDup, _store.Computers.Single(s => s.NameFromWMI == "DUP01"));
        }

        [Fact]
        public void AddComputer_ReplacesTheMatch_MergeComputerHeaderCopiesOnlyTheHeader()
        {
            _store.AddComputer(Pc("ADD01", "add01"));
            Computer newer = Pc("add01", "ADD01.corp", new DateTime(2026, 12, 10));
            newer.Hardware.OperatingSystem = "Windows 11";
            // The new record matches ADD01 through its names, case aside. AddComputer puts the new
            // object in its place instead of copying fields into the old one, so the list holds
            // exactly that instance.
            _store.AddComputer(newer);
            Assert.Same(newer, _store.Computers.Single());

            // Stands for a failed scan, which has only header data: a discovery name, an address,
            // the error state and the scan times.
            Computer failed = new Computer { DiscoveryName = "add01.corp.local", ConnectedIpAddress = "10.0.0.9", ErrorOccurred = true, ErrorMessage = "Access denied", ScanStart = new DateTime(2026, 12, 12), ScanFinish = new DateTime(2026, 12, 12, 0, 1, 0) };
            // MergeComputerHeader writes the failed scan's header onto the target and returns the
            // target itself.
            Assert.Same(newer, _store.MergeComputerHeader(failed, newer));
            Assert.Equal(new object[] { "add01.corp.local", "10.0.0.9", true, "Access denied", failed.ScanStart, failed.ScanFinish },
                new object[] { newer.DiscoveryName, newer.ConnectedIpAddress, newer.ErrorOccurred, newer.ErrorMessage, newer.ScanStart, newer.ScanFinish });
            // Fields outside the header, namely the WMI name, the hardware data and the last
            // successful scan, keep the target's values.
            Assert.Equal(new object[] { "add01", "Windows 11", new DateTime(2026, 12, 10) },
                new object[] { newer.NameFromWMI, newer.Hardware.OperatingSystem, newer.LastSuccessfulScan });
        }

        [Fact]
        public void AddDiscoveredDevice_FromActiveDirectory_UpdatesTheScannedComputerOrAddsOne()
        {
            Computer scanned = Pc("ADPC01");
            _store.AddComputer(scanned);
            DateTime logon = new DateTime(2026, 12, 1);
            // A directory device whose name matches a scanned computer updates that computer in
            // place. Discovery name, address, source, domain and operating system are filled, and
            // the last logon date goes into both the hardware last-seen date and the directory
            // data.
            _store.AddDiscoveredDevice(new DiscoveredDevice { Name = "adpc01", IpAddress = System.Net.IPAddress.Parse("10.0.0.5"), DiscoverySource = DiscoverySourceType.AdComputer, DnsDomain = "corp.local", OperatingSystem = "Windows 11", LastLogonDate = logon, Location = "Berlin" });
            // A device with no match is added as a new, directory-only computer that keeps the
            // device's disabled flag.
            _store.AddDiscoveredDevice(new DiscoveredDevice { Name = "ADPC02", DiscoverySource = DiscoverySourceType.AdComputer, IsEnabled = false });

            Assert.Equal(2, _store.Computers.Count);
            Assert.Same(scanned, _store.Computers[0]);
            Assert.Equal(new object[] { "adpc01", "10.0.0.5", DiscoverySourceType.AdComputer, "corp.local", "Windows 11", logon, logon, "Berlin" },
                new object[] { scanned.DiscoveryName, scanned.ConnectedIpAddress, scanned.DiscoverySource, scanned.Hardware.Domain, scanned.Hardware.OperatingSystem, scanned.Hardware.LastSeenDate, scanned.ActiveDirectory.LastLogonDate, scanned.ActiveDirectory.Location });
            // The update also stamps the time the directory was queried.
            Assert.NotNull(scanned.ActiveDirectory.QueryDate);
            Computer added = _store.Computers[1];
            Assert.True(added.IsActiveDirectoryOnly);
            Assert.False(added.ActiveDirectory.IsEnabled);
        }

        [Fact]
        public void RemoveNonScannedAndOldComputers_RemoveOnlyTheirOwn()
        {
            Computer recent = Pc("NEW01", null, DateTime.Now.AddDays(-1));
            Computer old = Pc("OLD01", null, DateTime.Now.AddDays(-40));
            Computer neverScanned = Pc("NOSCAN01");
            // The added computers are: one scanned a day ago, one scanned 40 days ago, one with a
            // WMI name but no scan, and one with only a discovery name.
            _store.Computers.AddRange(new[] { recent, old, neverScanned, Pc(null, "DISC01") });

            // Only the entry without a WMI name is removed; the computer that has a WMI name but
            // was never scanned stays.
            Assert.Equal(1, _store.RemoveNonScannedComputers());
            // A limit of 0 days removes nothing, even though two computers have scan dates.
            Assert.Equal(0, _store.RemoveOldComputers(0));
            // With 30 days, the 40-day-old scan is removed and the 1-day-old one is kept. Each
            // call returns how many entries it removed.
            Assert.Equal(1, _store.RemoveOldComputers(30));
            Assert.Equal(new[] { recent, neverScanned }, _store.Computers);
        }
    }
}
