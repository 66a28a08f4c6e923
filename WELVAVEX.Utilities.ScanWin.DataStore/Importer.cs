/*
 * Reads every XML data store file in a folder and merges its computers and log entries into the
 * shared data store singleton. ImportFromFolder logs the path and hands it to LoadAllDataStores,
 * swallowing any exception that escapes. LoadAllDataStores deserializes each file, falling back to
 * a bare computer list, and adds a checksum note to the imported model's log. It then passes the
 * model to AddComputersToDataStore, which decides per computer whether to add, overwrite, merge or
 * keep, then forwards the imported log items, so the checksum notes reach the shared store because
 * they are added first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Utilities.ScanWin.Common.Model;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    public class Importer : IImporter
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Comes from DataStore.Instance, so imports made through any number of Importer objects
        /// all land in one shared set of computers.
        /// </summary>
        private readonly IDataStore _dataStore;

        /// <summary>
        /// Constructor
        /// </summary>
        public Importer()
        {
            _logger = BasicLogger.Instance;
            _dataStore = DataStore.Instance;
        }

        /// <summary>
        /// Import data stores from specified folder containing XML data stores
        /// </summary>
        /// <param name="path"></param>
        public void ImportFromFolder(string path)
        {
            // A missing folder, a folder with no XML files or any other failure from
            // LoadAllDataStores ends here and is only logged at Info level, so the caller gets
            // neither an exception nor a result to test.
            try
            {
                _logger.LogMessage(LogTo.File, MessageLevel.Verbose, "DataStore.Importer", "Importing data stores from: " + path);

                LoadAllDataStores(path);
            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.File, MessageLevel.Info, "DataStore.Importer", "Error importing data stores: " + ex.GetBaseException().Message);
            }
        }
        /// <summary>
        /// Loads all Data Store Files from given path
        /// </summary>
        /// <param name="path">Path to load Data Store Files from</param>
        private void LoadAllDataStores(string path)
        {
            // Both checks throw so that the caller's catch logs one message for the whole folder.
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException($"Directory not found: {path}");
            }
            string[] files = Directory.GetFiles(path, ("*.xml"));
            if ((files == null) || (files.Any() == false))
            {
                throw new FileNotFoundException("No datastores found in path: " + path);
            }

            foreach (string filePath in files)
            {
                FileInfo fi = new FileInfo(filePath);
                // A listed file can vanish before this check; such files are skipped without a log
                // entry.
                if (fi.Exists == false)
                {
                    continue;
                }
                if (fi.Length == 0)
                {
                    _logger.LogMessage(LogTo.File, MessageLevel.Info, "WMI_Inventory", "Invalid DataStore (" + Path.GetFileName(filePath) + "): File is empty");
                    continue;
                }

                // Errors are caught per file, so one unreadable file is logged and the loop moves
                // on to the next.
                try
                {
                    _logger.LogMessage(LogTo.File, MessageLevel.Verbose, "WMI_Inventory", ("Importing Data Store: " + filePath));
                    DataStoreModel importedDataStore;
                    try
                    {
                        // Only an InvalidOperationException triggers the retry as a plain
                        // List<Computer>; that format has no stored times, so Created and Updated
                        // become the import time.
                        importedDataStore = XmlHelper.ReadFromXmlFile<DataStoreModel>(filePath);
                    }
                    catch (InvalidOperationException)
                    {
                        _logger.LogMessage(LogTo.File, MessageLevel.Warning, "WMI_Inventory", "Error Loading Data Store - attempting to load old format.");
                        importedDataStore = new DataStoreModel()
                        {
                            Computers = XmlHelper.ReadFromXmlFile<List<Computer>>(filePath),
                            Created = DateTime.Now,
                            Updated = DateTime.Now
                        };
                    }

                    // The checksum only adds a note to the imported log; a mismatched or missing
                    // sidecar, named by appending .md5 (data.xml.md5), never stops the import.
                    if (File.Exists(filePath + ".md5"))
                    {
                        string calculated_hash = FileHelpers.CalculateFileMd5(filePath);

                        string compare_hash = File.ReadAllText(filePath + ".md5");
                        // The sidecar may hold encrypted or plain text; if decryption throws, the
                        // raw text is compared as is.
                        try
                        {
                            compare_hash =
                                    EncryptionHelper.DecryptString(compare_hash);
                        }
                        catch
                        {
                        }

                        // string.Equals is ordinal and case-sensitive, so undecrypted text,
                        // including any trailing newline, must match the calculated hash exactly.
                        if (!string.Equals(calculated_hash, compare_hash))
                        {
                            importedDataStore.Log.Add(new DataStoreLogItem
                            {
                                TimeStamp = DateTime.Now,
                                Message = "Imported Data Store checksum does not match checksum file: " + filePath
                            });
                        }
                    }
                    else
                    {
                        importedDataStore.Log.Add(new DataStoreLogItem
                        {
                            TimeStamp = DateTime.Now,
                            Message = "Imported Data Store checksum file is not present: " + filePath
                        });
                    }

                    _logger.LogMessage(LogTo.File, MessageLevel.Verbose, "WMI_Inventory", string.Format("Merging {0} computers.", importedDataStore.Computers.Count));
                    AddComputersToDataStore(importedDataStore);
                }
                catch (Exception ex)
                {
                    _logger.LogMessage(LogTo.File, MessageLevel.Info, "WMI_Inventory", "Error Reading DataStore (" + Path.GetFileName(filePath) + "): " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Adds/Updates computers in _dataStore
        /// </summary>
        /// <param name="importedDataStore"></param>
        private void AddComputersToDataStore(DataStoreModel importedDataStore)
        {
            if (importedDataStore == null)
            {
                return;
            }

            foreach (Computer importedComputer in importedDataStore.Computers)
            {
                Computer currentComputer = _dataStore.GetComputer(importedComputer);
                if (currentComputer == null)
                {
                    // Computer does not already exist in Datastores
                    _dataStore.AddComputer(importedComputer);
                    continue;
                }

                // A stored successful scan is never replaced by a failed one: a newer failed
                // import only triggers MergeComputerHeader. Otherwise the import replaces the
                // entry only with a strictly later ScanStart. Example: stored success at 10:00,
                // imported failure at 11:00 merges; imported failure at 09:00 or an equal start
                // changes nothing.
                if (currentComputer.HasSuccessfulScan && !importedComputer.HasSuccessfulScan)
                {
                    if (importedComputer.ScanStart > currentComputer.ScanStart)
                    {
                        _dataStore.MergeComputerHeader(importedComputer, currentComputer);
                    }
                }
                else if (importedComputer.ScanStart > currentComputer.ScanStart)
                {
                    // Overwrite existing datastore computer with imported computer
                    _dataStore.AddComputer(importedComputer);
                }
            }

            // Add any new Log events
            foreach (DataStoreLogItem logItem in importedDataStore.Log)
            {
                // Every imported log item is handed over, including checksum notes added while
                // loading.
                _dataStore.AddDataStoreLog(logItem);
            }
        }
    }
}
