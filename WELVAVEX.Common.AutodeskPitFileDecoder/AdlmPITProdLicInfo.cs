/*
 * A managed mirror of the licence record that native getProductLicenseInfoAtIndex fills, laid out
 * field by field in declared order.
 */
namespace WELVAVEX.Common.AutodeskPitFileDecoder
{
    public struct AdlmPITProdLicInfo
    {
        public string pszProductId;
        public string pszProductName;
        public string pszSelectedLicKey;
        public string pszLicType;
        public string pszReleaseInfo;
        public string pszSerialNo;
        public string pszBaseProductName;
    }
}
