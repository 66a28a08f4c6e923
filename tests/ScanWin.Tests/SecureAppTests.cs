/*
 * Checks that SecureApp refuses to validate, with or without the argument, both when its key file
 * is missing and when the file holds Base64 data that does not decrypt. In both cases Diagnostics
 * reports that the key file failed to load and never that the key is valid. The test writes the
 * key file at the path SecureApp reports and deletes it in finally, so the next run again starts
 * without one.
 */
using System;
using System.IO;
using Xunit;

namespace ScanWin.Tests
{
    public class SecureAppTests
    {
        [Fact]
        public void RefusesWithoutAValidKeyFileAndSaysWhy()
        {
            var secureApp = new WELVAVEX.Common.SecureApp.SecureApp();
            var keyFile = secureApp.GetKeyFilePath();
            // The first part needs no key file at that path, so a leftover file would fail the
            // test here.
            Assert.False(File.Exists(keyFile));

            Assert.False(secureApp.IsValid());
            Assert.False(secureApp.IsValid("Demo"));
            Assert.Contains("Key File Failed To Load", secureApp.Diagnostics());

            // A key file that does not decrypt is refused as well.
            File.WriteAllText(keyFile, Convert.ToBase64String(new byte[64]));
            try
            {
                // A new instance is created after the file is written, so the result comes from
                // the bad file and not from the first instance's state.
                var withBadKey = new WELVAVEX.Common.SecureApp.SecureApp();
                Assert.False(withBadKey.IsValid());
                Assert.False(withBadKey.IsValid("Demo"));
                var diagnostics = withBadKey.Diagnostics();
                Assert.Contains("Key File Failed To Load", diagnostics);
                Assert.DoesNotContain("Key Is Valid", diagnostics);
            }
            finally
            {
                File.Delete(keyFile);
            }
        }
    }
}
