/*
 * Pins down the equality rules and the commit and reset behaviour expected of ScanConfig. Settings
 * that change what is scanned must count toward equality. Credentials, schedule, and the AdDomain
 * and Device values of scan types left off here must not.
 */
using System;
using ScanWinUi.Model;
using Xunit;

namespace ScanWinUi.Tests
{
    public class ScanConfigTests
    {
        private static ScanConfig IpRangeScan()
        {
            // Each call gets a new ScanId, so two calls comparing equal also shows that ScanId
            // takes no part in equality.
            return new ScanConfig { ScanId = Guid.NewGuid(), IsIpRangeScan = true, IpRange_Start = "10.0.0.1", IpRange_End = "10.0.0.9", IncludeAutodesk = true };
        }

        [Fact]
        public void ConfigsAreEqualWhenTheyRunTheSameScan()
        {
            var other = IpRangeScan();
            other.UserName = @"CORP\scan";
            other.IsScheduleEnabled = true;
            other.AdDomain = "corp.local";
            other.Device = "PC 1";

            Assert.Equal(IpRangeScan(), other);
        }

        [Fact]
        public void ConfigsDifferWhenTheScanDiffers()
        {
            // Each change is applied to its own fresh config, so a failure points at one setting
            // rather than a combination.
            var changes = new Action<ScanConfig>[]
            {
                c => c.IpRange_End = "10.0.0.10",
                c => c.IsDeviceListScan = true,
                c => c.ForceReScan = true,
                c => c.IncludeSiemens = true,
                c => c.IsDiscoverOnly = true
            };
            foreach (var change in changes)
            {
                var other = IpRangeScan();
                change(other);
                Assert.NotEqual(IpRangeScan(), other);
            }
        }

        [Fact]
        public void ShallowCopyHoldsTheValuesButNotTheSubscribersOrCommittedState()
        {
            var config = IpRangeScan();
            var raised = 0;
            config.PropertyChanged += (sender, e) => raised++;
            // Committing before copying lets ResetState on the copy show whether the committed
            // snapshot travelled with it.
            config.CommitState();

            var copy = config.ShallowCopy();
            Assert.Equal(config.ScanId, copy.ScanId);
            Assert.Equal(config, copy);

            copy.IpRange_End = "10.0.0.20";
            copy.ResetState();
            // Zero means the copy neither kept the handler nor reached it when its end value
            // changed.
            Assert.Equal(0, raised);
            // The new end value survives ResetState, so the copy carried no committed snapshot to
            // return to.
            Assert.Equal("10.0.0.20", copy.IpRange_End);
            Assert.Equal("10.0.0.9", config.IpRange_End);
        }

        [Fact]
        public void ResetStateReturnsToTheLastCommit()
        {
            var config = IpRangeScan();
            // With nothing committed yet, ResetState leaves the values as they are.
            config.ResetState();
            Assert.Equal("10.0.0.9", config.IpRange_End);

            config.CommitState();
            config.IpRange_End = "10.0.0.20";
            config.UserName = @"CORP\scan";
            config.ResetState();

            Assert.Equal("10.0.0.9", config.IpRange_End);
            // UserName was unset when committed, so the reset brings it back to null.
            Assert.Null(config.UserName);
        }
    }
}
