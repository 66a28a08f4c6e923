/*
 * Writes five sample audit XML files into the folder given as the first argument. Each writer runs
 * through Open, its WriteRecord calls, then Close before the next writer starts. The records span
 * two business unit paths, share one fixed timestamp, and reuse the same device names across
 * files. After every writer has closed, the written paths are printed and 0 is returned.
 */
using System;
using System.IO;
using WELVAVEX.Common.Xml.AuditData;
using WELVAVEX.Common.Xml.Writers;

namespace ScanWinExamples
{
    public static partial class Program
    {
        /// <summary>audit &lt;folder&gt;: writes the hardware, users, ESI, EXE and metered-data audit files.</summary>
        private static int AuditVerb(string[] args)
        {
            // Without a folder nothing is written; exit code 2 matches the usage failure that Main
            // returns.
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: audit <folder>");
                return 2;
            }
            // Creates the folder and any missing parents before a writer opens a file in it; an
            // existing folder is left as it is.
            Directory.CreateDirectory(args[0]);
            const string london = "Europe/London";
            const string boston = "America/Boston";
            // A fixed moment rather than the clock, reused as every last-seen date and as the end
            // of the metered period, so the sample values do not change between runs.
            var seen = new DateTime(2026, 12, 1, 9, 30, 0);

            var hw = new HardwareWriter();
            hw.Open(Path.Combine(args[0], "Hardware Data.xml"), "ScanWinExamples");
            hw.WriteRecord(new HardwareDataRecord { BusinessUnitPath = london, DeviceName = "LON-PC01", DomainName = "corp.example", OperatingSystem = "Windows 11 Pro", PhysicalOrVirtual = "Physical", NumberPhysicalCPUs = 1, RAM = 17179869184L, LastSeenDate = seen });
            hw.WriteRecord(new HardwareDataRecord { BusinessUnitPath = boston, DeviceName = "BOS-SRV01", OperatingSystem = "Windows Server 2022 Standard", PhysicalOrVirtual = "Virtual", LastSeenDate = seen });
            // The tests expect Close to throw InvalidOperationException when no record was
            // written, so each writer here gets at least one record with a non-empty name.
            hw.Close();

            var users = new UserWriter();
            users.Open(Path.Combine(args[0], "Users Data.xml"), "ScanWinExamples");
            users.WriteRecord(new UserDataRecord { BusinessUnitPath = london, Name = "ajones", FirstName = "Ann", LastName = "Jones", LastSeenDate = seen });
            users.WriteRecord(new UserDataRecord { BusinessUnitPath = boston, Name = "bsmith", EmailAddress = "bsmith@example.com" });
            users.Close();

            var esi = new MsiWriter();
            esi.Open(Path.Combine(args[0], "ESI Data.xml"), "ScanWinExamples");
            esi.WriteRecord(new MsiDataRecord { BusinessUnitPath = london, ComputerName = "LON-PC01", Type = "Workstation", Publisher = "Autodesk", Product = "AutoCAD 2026", Version = "25.1" });
            // Same computer and business unit path as the record above; the tests expect Typ only
            // from a computer's opening record, so this record sets no Type.
            esi.WriteRecord(new MsiDataRecord { BusinessUnitPath = london, ComputerName = "LON-PC01", Publisher = "Microsoft", Product = "Windows 11 Pro", Version = "10.0.26100", Metric = "Device" });
            esi.WriteRecord(new MsiDataRecord { BusinessUnitPath = boston, ComputerName = "BOS-SRV01", Publisher = "Microsoft", Product = "SQL Server 2022 Standard", Version = string.Empty, Metric = "Core", Quantity = 4 });
            esi.Close();

            var exe = new ExeWriter();
            exe.Open(Path.Combine(args[0], "EXE Data.xml"), "ScanWinExamples");
            exe.WriteRecord(new ExeDataRecord { BusinessUnitPath = london, ComputerName = "LON-PC01", DriveLetter = "C", FilePath = @"\Program Files\Autodesk\AutoCAD 2026\", FileName = "acad.exe", FileSize = 5242880, FileDate = new DateTime(2000, 1, 1), Product = "AutoCAD 2026", Manufacturer = "Autodesk", Version = "25.1", Description = "AutoCAD" });
            exe.WriteRecord(new ExeDataRecord { BusinessUnitPath = boston, ComputerName = "BOS-SRV01", DriveLetter = "C", FilePath = @"\Program Files\Microsoft SQL Server\", FileName = "sqlservr.exe", FileSize = 1048576, FileDate = new DateTime(2000, 1, 1), Product = "SQL Server", Manufacturer = "Microsoft", Version = "16.0", Description = "SQL Server" });
            exe.Close();

            var metered = new MeteredDataWriter();
            metered.Open(Path.Combine(args[0], "Metered Data.xml"), "ScanWinExamples");
            // FileSize is a string in this record type, unlike the numeric FileSize of the EXE
            // record; the period runs 30 days back from the fixed moment.
            metered.WriteRecord(new MeteredDataRecord { BusinessUnitPath = london, DeviceName = "LON-PC01", FileName = "acad.exe", FileSize = "5242880", FileVersion = "25.1", PeriodStart = seen.AddDays(-30), PeriodEnd = seen, LastUsageDate = seen.AddDays(-2) });
            metered.WriteRecord(new MeteredDataRecord { BusinessUnitPath = boston, DeviceName = "BOS-SRV01", FileName = "sqlservr.exe", FileSize = "1048576", FileVersion = "16.0", PeriodStart = seen.AddDays(-30), PeriodEnd = seen, UsageCount = 12 });
            metered.Close();

            // These names only repeat those passed to each Open call above; nothing here checks
            // that the files exist.
            foreach (var file in new[] { "Hardware Data.xml", "Users Data.xml", "ESI Data.xml", "EXE Data.xml", "Metered Data.xml" })
            {
                Console.WriteLine($"wrote {Path.Combine(args[0], file)}");
            }
            return 0;
        }
    }
}
