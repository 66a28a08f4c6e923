/*
 * Status codes returned by the native PIT calls. Members number from 0 upward in declared order,
 * so statusOk is 0, and this order must match the native numbering.
 */
namespace WELVAVEX.Common.AutodeskPitFileDecoder
{
    public class Enums
    {
        public Enums()
        {
        }

        public enum AdlmPITStatus
        {
            statusOk,
            statusInternalError,
            statusWrongContext,
            statusFileNotFound,
            statusFileOpenError,
            statusBadInput,
            statusBadFormat,
            statusDataUnavailable,
            statusUnknownError,
            statusFileParseError,
            statusNullPointer,
            statusInvalidHandle
        }
    }
}
