/*
 * Copies one native licence record into a plain object with readable property names, and formats
 * it as labelled lines for display or logging. Each instance holds one product entry from a PIT
 * source.
 */
using System;
using System.Text;

namespace WELVAVEX.Common.AutodeskPitFileDecoder
{
    public class AutodeskPitData
    {
        public string ProductId { get; set; }

        public string ProductName { get; set; }

        public string SelectedLicenseKey { get; set; }

        public string LicenseName { get; set; }

        public string Release { get; set; }

        public string LicenseType { get; set; }

        public string SerialNumber { get; set; }


        /// <summary>
        /// ProductName takes the base product name and LicenseName takes the native product name.
        /// </summary>
        public AutodeskPitData(AdlmPITProdLicInfo AdlmPit)
        {
            // Besides the name swap, pszLicType feeds LicenseType and pszReleaseInfo feeds
            // Release. A null source field leaves its property null.
            ProductId = AdlmPit.pszProductId;
            ProductName = AdlmPit.pszBaseProductName;
            SelectedLicenseKey = AdlmPit.pszSelectedLicKey;
            LicenseName = AdlmPit.pszProductName;
            Release = AdlmPit.pszReleaseInfo;
            LicenseType = AdlmPit.pszLicType;
            SerialNumber = AdlmPit.pszSerialNo;

        }

        /// <summary>
        /// Each property goes on its own line, with labels padded to one width so the colons line
        /// up. A null property prints as nothing after its label.
        /// </summary>
        public override string ToString()
        {
            var output = new StringBuilder();
            output.AppendLine($"Product ID : {ProductId}");
            output.AppendLine($"Product    : {ProductName}");
            output.AppendLine($"Selected   : {SelectedLicenseKey}");
            output.AppendLine($"License    : {LicenseName}");
            output.AppendLine($"Release    : {Release}");
            output.AppendLine($"Type       : {LicenseType}");
            output.AppendLine($"Serial     : {SerialNumber}");
            return output.ToString();
        }
    }
}
