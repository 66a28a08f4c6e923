/*
 * Extension methods on Computer that detect license borrowing from registry keys and from the
 * decoded contents of collected files, and count borrow entries for one computer or summed over a
 * collection.
 */
using System.Collections.Generic;
using System.Linq;
using WELVAVEX.Utilities.ScanWin.Common.Model;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    public static class ReportExtensionMethods
    {
        #region Methods

        #region Public Methods

        public static bool HasSiemensClientLicenseBorrowing(this Computer computer)
        {
            // True only when some registry key named exactly "License Borrow" (case-sensitive) has
            // a non-empty value.
            return computer.RegistryKeys.Any(w => w.Name.Equals("License Borrow") && !string.IsNullOrEmpty(w.Value));
        }

        public static bool HasSiemensServerLicenseBorrowing(this Computer computer)
        {
            // Any decoded content typed "FlexLMUTIL" under a file described "Get LMUTIL" counts as
            // server borrowing.
            var lmUtilFile = computer.Files.Where(w => w.Description.Equals("Get LMUTIL")).SelectMany(s => s.DecodedContents.Where(w => w.DecodedContentType.Equals("FlexLMUTIL"))).FirstOrDefault();

            if (lmUtilFile != null)
                return true;

            return false;
        }

        public static int CountSiemensServerLicenseBorrowed(this Computer computer)
        {
            // Counts every such content, so two "Get LMUTIL" files with one match each give 2.
            var lmUtilFile = computer.Files.Where(w => w.Description.Equals("Get LMUTIL")).SelectMany(s => s.DecodedContents.Where(w => w.DecodedContentType.Equals("FlexLMUTIL")));

            if (lmUtilFile.Any())
                return lmUtilFile.Count();

            return 0;
        }

        public static int CountSiemensServerLicenseBorrowed(this IEnumerable<Computer> computers)
        {
            // A null collection gives 0 instead of throwing.
            if (computers == null)
                return 0;
            var sum = 0;
            foreach (var computer in computers)
            {
                // Per-computer counts of 2, 0 and 1 sum to 3.
                sum += computer.CountSiemensServerLicenseBorrowed();
            }
            return sum;
        }

        #endregion

        #endregion
    }
}
