/*
 * Decodes PIT licence entries from bytes or a path, reporting success and handing back the entries
 * through an out list.
 */
using System.Collections.Generic;

namespace WELVAVEX.Common.AutodeskPitFileDecoder
{
    public interface IAutodeskPitDecoder
    {
        bool DecodePitFile(byte[] fileContents, out List<AutodeskPitData> decodedPitData);

        bool DecodePitFile(string file, out List<AutodeskPitData> decodedPitData);

    }
}
