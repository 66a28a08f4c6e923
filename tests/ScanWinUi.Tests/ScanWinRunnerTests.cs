/*
 * Drives ScanWinRunner against a program that echoes each argument on its own line, then compares
 * the captured lines with the expected switches in order. StartScan is expected to end with an
 * /output switch built from the shared DataStore folder. Export and Import send only their own
 * paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ScanWin.Tests;
using ScanWinUi.Model;
using WELVAVEX.Common.Utilities.Helpers;
using Xunit;

namespace ScanWinUi.Tests
{
    /// <summary>
    /// Runs the scanner stand-in (stubs/AIT.exe), which prints each argument it receives on a line.
    /// </summary>
    [Collection("DataStore")]
    public class ScanWinRunnerTests
    {
        private readonly string _output;

        public ScanWinRunnerTests(DataStoreFolder store)
        {
            // This is the expected last argument of each StartScan call, naming an Output folder
            // under the fixture's folder.
            _output = "/output=" + Path.Combine(store.Folder, "Output");
        }

        /// <summary>
        /// Gathers the runner's output lines and returns them only after job returns. Null Data is
        /// skipped, and the lock keeps concurrent callbacks from corrupting the list.
        /// </summary>
        private static List<string> Run(Action<ScanWinRunner> job)
        {
            var lines = new List<string>();
            var runner = new ScanWinRunner((sender, e) =>
            {
                if (e.Data != null)
                {
                    lock (lines)
                    {
                        lines.Add(e.Data);
                    }
                }
            });
            job(runner);
            return lines;
        }

        [Fact]
        public void StartScanSendsEverySwitchTheConfigSets()
        {
            // Windows integrated sign-in is left unset, so UserName goes out unchanged as the
            // /cred value, and no password is supplied.
            var config = new ScanConfig
            {
                UserName = "ENCRYPTED-BY-CLI",
                IsActiveDirectoryScan = true, AdDomain = "corp.local",
                IsIpRangeScan = true, IpRange_Start = "10.0.0.1", IpRange_End = "10.0.0.9",
                IsDeviceListScan = true, DeviceFile = @"C:\My Lists\devices.txt",
                IsIndividualDeviceScan = true, Device = "PC 1",
                ForceReScan = true, IncludeAutodesk = true, IncludeSiemens = true,
                IncludeSoftwareLog = true, IncludeSoftwareLastUsed = true, IsDiscoverOnly = true
            };

            Assert.Equal(new[]
            {
                "/cred=ENCRYPTED-BY-CLI", "/domain=corp.local", "/exchange=corp.local", "/iprange=10.0.0.1-10.0.0.9",
                @"/file=C:\My Lists\devices.txt", "/computer=PC 1", "/scanall", "/autodesk", "/siemens", "/sl", "/lu", "/do", _output
            }, Run(r => r.StartScan(config)));
        }

        [Fact]
        public void StartScanSendsCredentialsOnlyWithoutWindowsIntegratedSignIn()
        {
            var config = new ScanConfig { IsWindowsIntegrated = true, UserName = @"CORP\scan", Password = "p w" };
            // With integrated sign-in, both user name and password are dropped and only /output
            // remains.
            Assert.Equal(new[] { _output }, Run(r => r.StartScan(config)));

            config.IsWindowsIntegrated = false;
            // The expected value comes from the same helper, so this checks that the credentials
            // reach /cred, not the encryption format.
            var cred = "/cred=" + EncryptionHelper.EncryptCredentialsCmdSafe(@"CORP\scan", "p w");
            Assert.Equal(new[] { cred, _output }, Run(r => r.StartScan(config)));
        }

        [Fact]
        public void ExportSendsItsOutputAndTheExportSwitch()
        {
            // Export's path becomes the only /output, with none added from the store folder.
            Assert.Equal(new[] { @"/output=C:\My Exports\report", "/export" }, Run(r => r.Export(@"C:\My Exports\report")));
        }

        [Fact]
        public void OpenExplorerHandsTheFolderToTheShell()
        {
            // Without a desktop the shell launch may fail for its own reason, but never because a
            // folder was started as a program.
            var error = Record.Exception(() => ScanWinRunner.OpenExplorer(Path.GetTempPath()));
            Assert.DoesNotContain("UseShellExecute", error?.Message ?? string.Empty);
        }

        [Theory]
        [InlineData(@"C:\Data Stores\")]
        [InlineData(@"C:\a\""b")]
        [InlineData(null)]
        public void ImportSendsThePathAsGiven(string path)
        {
            // A trailing backslash after a space or an embedded quote must still come back as one
            // unchanged argument. Null concatenates as an empty string, giving a bare /import=.
            Assert.Equal(new[] { "/import=" + path }, Run(r => r.Import(path)));
        }
    }
}
