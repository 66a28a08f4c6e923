/*
 * Checks the PIT decoder on pipe-separated text with one product record per line. The same content
 * gives the same entries whether passed as a file path or as raw bytes. Unreadable input makes
 * both overloads return false with an empty list, and they write a parse-error message to the
 * basic logger naming the file path or, for bytes, the buffer.
 */
using System.IO;
using System.Text;
using WELVAVEX.Common.AutodeskPitFileDecoder;
using WELVAVEX.Common.Logger;
using Xunit;

namespace ScanWin.Tests
{
    public class PitDecoderTests
    {
        /// <summary>
        /// Seven fields per line; AssertTwoEntries shows their order: product id, licence name,
        /// selected key, licence type, release, serial number, and product name last.
        /// </summary>
        private const string TwoEntries =
            "P1|AutoCAD 2024 - English|001P1|Standalone|2024.0|123-45678901|AutoCAD\n" +
            "P2|Revit 2024|829P1|Network|2024.1|123-45678902|Revit\n";

        private static void AssertTwoEntries(System.Collections.Generic.List<AutodeskPitData> entries)
        {
            Assert.Equal(2, entries.Count);
            var first = entries[0];
            Assert.Equal("P1", first.ProductId);
            Assert.Equal("AutoCAD", first.ProductName);
            Assert.Equal("AutoCAD 2024 - English", first.LicenseName);
            Assert.Equal("001P1", first.SelectedLicenseKey);
            Assert.Equal("Standalone", first.LicenseType);
            Assert.Equal("2024.0", first.Release);
            Assert.Equal("123-45678901", first.SerialNumber);
            Assert.Equal("Revit", entries[1].ProductName);
        }

        [Fact]
        public void DecodesByPathAndByBytes()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, TwoEntries);
            try
            {
                var decoder = new AutodeskPitDecoder();
                Assert.True(decoder.DecodePitFile(file, out var byPath));
                AssertTwoEntries(byPath);
                Assert.True(decoder.DecodePitFile(File.ReadAllBytes(file), out var byBytes));
                AssertTwoEntries(byBytes);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void FailsOnAMissingFileAndLogsARejectedOne()
        {
            var decoder = new AutodeskPitDecoder();
            // A missing file returns false and an empty list rather than null.
            Assert.False(decoder.DecodePitFile(Path.Combine(Path.GetTempPath(), "no-such.pit"), out var missing));
            Assert.Empty(missing);

            var file = Path.GetTempFileName();
            // A line with only three fields is rejected as a parse error instead of being partly
            // decoded.
            File.WriteAllText(file, "only|three|fields\n");
            try
            {
                Assert.False(decoder.DecodePitFile(file, out var rejected));
                Assert.Empty(rejected);
                Assert.Contains($"Error loading PIT from file {file}: statusFileParseError", BasicLogger.Instance.GetAsText());

                // Three bytes with no record format fail the same way through the byte overload.
                Assert.False(decoder.DecodePitFile(Encoding.ASCII.GetBytes("bad"), out _));
                Assert.Contains("Error loading PIT from buffer: statusFileParseError", BasicLogger.Instance.GetAsText());
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
