/*
 * Reads every product licence entry from PIT data, given either as bytes or as a file path, and
 * returns the entries as AutodeskPitData. Each call uses a fresh AdLMPITInfoApi handle. Both
 * overloads follow the same order: create the handle, load the data, read the entry count, fetch
 * each entry by index, then delete the handle. Failures before the loop log an error and return
 * false, deleting the handle once it exists. A failed single entry is logged and skipped, so the
 * result can be true with fewer entries than the count. Exceptions are caught, logged with their
 * base message and turned into false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WELVAVEX.Common.Logger;
using LoggerEnums = WELVAVEX.Common.Logger.Enums;

namespace WELVAVEX.Common.AutodeskPitFileDecoder
{
    public class AutodeskPitDecoder : IAutodeskPitDecoder
    {
        /// <summary>
        /// The logger comes from BasicLogger.Instance; every error here goes to the file log under
        /// the source name AutodeskPitDecoder.
        /// </summary>
        ILogger _logger = BasicLogger.Instance;

        public bool DecodePitFile(byte[] fileContents, out List<AutodeskPitData> decodedPitData)
        {
            // The out list is assigned before any work, so callers always receive a non-null list.
            // It is empty on an early failure, and any entries added later land in this same list
            // object.
            var decodedData = new List<AutodeskPitData>();
            decodedPitData = decodedData;
            
            try
            {
                var ad = new AdLMPITInfoApi();
                var result = ad.CreateHandle();
                // Without a handle there is nothing to delete, so this path returns without
                // calling DeleteHandle.
                if (result != Enums.AdlmPITStatus.statusOk)
                {
                    _logger.LogMessage(LoggerEnums.LogTo.File, LoggerEnums.MessageLevel.Error, "AutodeskPitDecoder", $"Error creating Adlm handle: {result}");
                    return false;
                }

                

                // A null array fails on its Length inside LoadPitFileFromBuffer, and that
                // exception ends in the catch block below.
                result = ad.LoadPitFileFromBuffer(fileContents);
                if (result != Enums.AdlmPITStatus.statusOk)
                {
                    _logger.LogMessage(LoggerEnums.LogTo.File, LoggerEnums.MessageLevel.Error, "AutodeskPitDecoder", $"Error loading PIT from buffer: {result}");
                    ad.DeleteHandle();
                    return false;
                }

                result = ad.GetNumberOfProdLicEntries(out var licenceCount);
                if (result != Enums.AdlmPITStatus.statusOk)
                {
                    _logger.LogMessage(LoggerEnums.LogTo.File, LoggerEnums.MessageLevel.Error, "AutodeskPitDecoder", $"Error getting count of entries from PIT: {result}");
                    ad.DeleteHandle();
                    return false;
                }

                // Indices run from 0 to the count minus 1, and a count of 0 gives an empty list
                // with true. Example: a count of 3 where index 1 fails gives two entries, one
                // logged error and a true result.
                for (int i = 0; i < licenceCount; i++)
                {
                    result = ad.GetProductLicenseInfoAtIndex(i, out var info);
                    if (result == Enums.AdlmPITStatus.statusOk)
                    {
                        decodedData.Add(new AutodeskPitData(info));
                    }
                    else
                    {
                        _logger.LogMessage(LoggerEnums.LogTo.File, LoggerEnums.MessageLevel.Error, "AutodeskPitDecoder", $"Error getting license {i} from PIT: {result}");
                    }


                }

                // A failed delete is only logged; the decoded entries are still returned with
                // true.
                result = ad.DeleteHandle();
                if (result != Enums.AdlmPITStatus.statusOk)
                {
                    _logger.LogMessage(LoggerEnums.LogTo.File, LoggerEnums.MessageLevel.Error, "AutodeskPitDecoder", $"Error deleting Adlm handle: {result}");
                }

                ad = null;
                return true;
            }
            catch (Exception ex)
            {
                
                // GetBaseException reports the innermost cause, such as a DllNotFoundException
                // when AdlmPITInfo64.dll or AdlmPITInfo32.dll cannot be loaded.
                _logger.LogMessage(LoggerEnums.LogTo.File, LoggerEnums.MessageLevel.Error, "AutodeskPitDecoder", $"Error: {ex.GetBaseException().Message}");
                return false;
            }
        }

        /// <summary>
        /// Follows the same flow as the byte overload, but the native library reads the file
        /// itself. The path is first made absolute against the current directory.
        /// </summary>
        public bool DecodePitFile(string file, out List<AutodeskPitData> decodedPitData)
        {
            var decodedData = new List<AutodeskPitData>();
            decodedPitData = decodedData;
            
            var fullFile = Path.GetFullPath(file);

            // A missing file returns false with an empty list and, unlike the other failures here,
            // logs nothing.
            if (!File.Exists(fullFile))
            {
                return false;
            }

            try
            {
                var ad = new AdLMPITInfoApi();
                var result = ad.CreateHandle();
                if (result != Enums.AdlmPITStatus.statusOk)
                {
                    _logger.LogMessage(LoggerEnums.LogTo.File, LoggerEnums.MessageLevel.Error, "AutodeskPitDecoder", $"Error creating Adlm handle: {result}");
                    return false;
                }

                

                result = ad.LoadPitFile(fullFile);
                if (result != Enums.AdlmPITStatus.statusOk)
                {
                    // The log message includes the absolute path, so the failing file can be
                    // identified.
                    _logger.LogMessage(LoggerEnums.LogTo.File, LoggerEnums.MessageLevel.Error, "AutodeskPitDecoder", $"Error loading PIT from file {fullFile}: {result}");
                    ad.DeleteHandle();
                    return false;
                }

                result = ad.GetNumberOfProdLicEntries(out var licenceCount);
                if (result != Enums.AdlmPITStatus.statusOk)
                {
                    _logger.LogMessage(LoggerEnums.LogTo.File, LoggerEnums.MessageLevel.Error, "AutodeskPitDecoder", $"Error getting count of entries from PIT: {result}");
                    ad.DeleteHandle();
                    return false;
                }

                for (int i = 0; i < licenceCount; i++)
                {
                    result = ad.GetProductLicenseInfoAtIndex(i, out var info);
                    if (result == Enums.AdlmPITStatus.statusOk)
                    {
                        decodedData.Add(new AutodeskPitData(info));
                    }
                    else
                    {
                        _logger.LogMessage(LoggerEnums.LogTo.File, LoggerEnums.MessageLevel.Error, "AutodeskPitDecoder", $"Error getting license {i} from PIT: {result}");
                    }


                }

                result = ad.DeleteHandle();
                if (result != Enums.AdlmPITStatus.statusOk)
                {
                    _logger.LogMessage(LoggerEnums.LogTo.File, LoggerEnums.MessageLevel.Error, "AutodeskPitDecoder", $"Error deleting Adlm handle: {result}");
                }

                ad = null;
                return true;
            }
            catch (Exception ex)
            {
                
                _logger.LogMessage(LoggerEnums.LogTo.File, LoggerEnums.MessageLevel.Error, "AutodeskPitDecoder", $"Error: {ex.GetBaseException().Message}");
                return false;
            }
        }
    }
}
