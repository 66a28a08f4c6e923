namespace WELVAVEX.Common.Utilities.Helpers.Structs
{
    /// <summary>
    /// One entry decoded from a collected file (e.g. a FlexLM log mention or an LMUTIL borrow).
    /// Plain properties, so it round-trips through XmlSerializer with the data store.
    /// </summary>
    public class FileDecodedContents
    {
        public string DecodedContentType { get; set; }

        public string Type { get; set; }

        public string Product { get; set; }

        public string Version { get; set; }

        public string Serial { get; set; }

        public string Description { get; set; }

        public override string ToString()
        {
            return string.Join(",", DecodedContentType, Type, Product, Version, Serial, Description);
        }
    }
}
