/*
 * Keeps one shared in-memory inventory of scanned computers and a log, and saves it as an XML file
 * with an encrypted checksum file and a backup copy beside it. The single instance resolves the
 * file path on first use, loads or recovers the file in its constructor, and then serves lookups,
 * adds and removes under one lock. Each change sets a dirty flag, and SaveDataStore writes only
 * while that flag is set. GetComputerFromWMI holds the matching rules: it tries a fixed sequence
 * of name and address comparisons, so a discovered device and a later scan of it end up as one
 * entry.
 */
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    public class DataStore : IDataStore
    {
        /// <summary>
        /// Full path of the XML file, worked out once by GetDataStorePath and then cached; an empty
        /// value makes the DATASTORE getter compute it again.
        /// </summary>
        private string _datastorePath;
       
        /// <summary>
        /// Dirty flag. Every mutating method sets it, and it is cleared only after a save has
        /// written the XML and checksum files without error, so a failed save is retried by the
        /// next one.
        /// </summary>
        private bool _datastoreChanged;

        private readonly IOptions _options;

        /// <summary>
        /// Backing field for Instance, created the first time Instance is read.
        /// </summary>
        private static DataStore _datastore;
        private readonly ILogger _logger;

        /// <summary>
        /// The constructor is private, so this getter is the only way to get the store, and the
        /// first read also loads the file from disk.
        /// </summary>
        public static DataStore Instance
        {
            get
            {
                if (_datastore == null)
                    _datastore = new DataStore();

                return _datastore;
            }
        }


        /// <summary>
        /// Resolves the path on first read. For example, with the per-computer option on and a
        /// machine named LAB7, the result is the chosen folder combined with LAB7.xml.
        /// </summary>
        public string DATASTORE
        {
            get
            {
                if (string.IsNullOrEmpty(_datastorePath))
                    GetDataStorePath();

                return _datastorePath;
            }
        }

        public string DATASTOREFOLDERPATH
        {
            get { return Path.GetDirectoryName(DATASTORE); }
        }


        /// <summary>
        /// Picks the folder and then the file name. An empty setting or "Default" chooses between a
        /// shared application-data folder and the application's own folder; any other setting is
        /// used as the folder as given.
        /// </summary>
        private void GetDataStorePath()
        {
            string dbPath = string.Empty;
            if (string.IsNullOrEmpty(_options.AppSetting_DataStorePath) ||
                _options.AppSetting_DataStorePath.Equals("Default", StringComparison.InvariantCultureIgnoreCase))
            {
                string appPath = AssemblyHelper.GetExecutingAssemblyPath();
                string programFilesx86Path =
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

                // An application path under the 32-bit program files folder selects the shared
                // folder below CommonApplicationData instead of the application's own folder.
                if (appPath.StartsWith(programFilesx86Path, StringComparison.InvariantCultureIgnoreCase))
                {
                    //We are running from progarms, so we do not have write permissions - use the common workdir instead.
                    string folderPath =
                        Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                            "Autodesk",
                            "AIT");


                    if (!Directory.Exists(folderPath))
                        Directory.CreateDirectory(folderPath);

                    //Add Users full control so ScanWin UI can save to DB File
                    try
                    {
                        DirectoryInfo directoryInfo = new DirectoryInfo(folderPath);
                        DirectorySecurity dSecurity = directoryInfo.GetAccessControl();
                        // Grants the built-in Users group full control, inherited by files and
                        // subfolders. NoPropagateInherit stops the inherited rule from passing
                        // further than the immediate children.
                        dSecurity.AddAccessRule(new FileSystemAccessRule(
                            new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                            FileSystemRights.FullControl,
                            InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                            PropagationFlags.NoPropagateInherit,
                            AccessControlType.Allow));
                        directoryInfo.SetAccessControl(dSecurity);
                    }
                    catch { }

                    dbPath = folderPath;
                }
                else
                {
                    dbPath = appPath;
                }
            }
            else
            {
                dbPath = _options.AppSetting_DataStorePath;
            }

            // The per-computer option gives each machine its own file in the same folder, so
            // several machines can share one folder without writing to the same file.
            if (_options.AppSetting_PerComputerDataStore)
            {
                //Use computer name.xml
                string pcDataStore = Environment.MachineName + ".xml";
                this._datastorePath = Path.Combine(dbPath, pcDataStore);
            }
            else
            {
                //Use DataStore.xml
                this._datastorePath = Path.Combine(dbPath, "DataStore.xml");
            }
        }

        public DataStoreModel DataStoreInstance
        {
            get
            {
                return _dataStoreInstance;
            }
        }


        public List<Computer> Computers
        {
            get { return DataStoreInstance.Computers; }
        }

        public List<DataStoreLogItem> Log
        {
            get { return DataStoreInstance.Log; }
        }


        /// <summary>
        /// Lock object used by every public method that reads or changes the model. Monitor locks
        /// are re-entrant, so the matching code can call RemoveComputers and AddComputer while it
        /// already holds this lock.
        /// </summary>
        private readonly object sync = new object();
        /// <summary>
        /// Captured once when the single instance is built, so every Active Directory entry
        /// recorded during one run gets the same QueryDate.
        /// </summary>
        private readonly DateTime _startDate = DateTime.Now;

        private DataStoreModel _dataStoreInstance;


        /// <summary>
        /// Settings and logger must be assigned before LoadDataStore, because resolving the path
        /// reads the options and loading writes log messages.
        /// </summary>
        private DataStore()
        {
            this._options = Options.Instance;
            this._logger = BasicLogger.Instance;

            this.LoadDataStore();
        }


        /// <summary>
        /// Always starts from a new empty model, so a failed read leaves an empty store in place,
        /// not the previous data.
        /// </summary>
        private void LoadDataStore()
        {
            lock (sync)
            {
                this._dataStoreInstance = new DataStoreModel();

                if (File.Exists(DATASTORE))
                {
                    try
                    {
                        _logger.LogMessage(LogTo.UI, MessageLevel.Debug, "WMI_Inventory",
                            $"Loading Data Store: {DATASTORE}");

                        try
                        {
                            // The current format is a whole DataStoreModel. XmlSerializer reports
                            // a document of the wrong shape as InvalidOperationException, which
                            // sends control to the old-format reader below.
                            this._dataStoreInstance = XmlHelper.ReadFromXmlFile<DataStoreModel>(DATASTORE);
                        }
                        catch (InvalidOperationException)
                        {
                            // The old format is a bare list of computers with no dates, so Created
                            // and Updated are set to the time of loading.
                            _logger.LogMessage(LogTo.UI, MessageLevel.Error, "WMI_Inventory",
                                "Error Loading Data Store - attempting to load old format.");

                            //Fail Attempt to load datastore v1
                            this._dataStoreInstance.Computers = XmlHelper.ReadFromXmlFile<List<Computer>>(DATASTORE);
                            this._dataStoreInstance.Created = DateTime.Now;
                            this._dataStoreInstance.Updated = DateTime.Now;
                        }

                        // The checksum file sits next to the store with .md5 added to the full
                        // name, for example DataStore.xml.md5.
                        if (File.Exists(DATASTORE + ".md5"))
                        {
                            string md5CalculatedCheckSum = FileHelpers.CalculateFileMd5(DATASTORE);

                            string md5FileCheckSum = File.ReadAllText(DATASTORE + ".md5");
                            try
                            {
                                // If decryption throws, the raw text is kept and compared as it
                                // is.
                                md5FileCheckSum = EncryptionHelper.DecryptString(md5FileCheckSum);
                            }
                            catch
                            {
                            }

                            // On a mismatch the model is marked dirty and saved at once. The save
                            // moves the file to .bak, writes the model again and writes a new
                            // checksum, so the next load compares equal.
                            if (!string.Equals(md5CalculatedCheckSum, md5FileCheckSum))
                            {
                                this._dataStoreInstance.Log.Add(new DataStoreLogItem()
                                    { TimeStamp = DateTime.Now, Message = "Data Store checksum does not match checksum file." });

                                //Could be due to a faile save, update checksum.
                                _datastoreChanged = true;
                                SaveDataStore();
                            }
                        }
                        else
                        {
                            // A missing checksum file is only recorded in the store's log; nothing
                            // is saved and the dirty flag is left as it is.
                            this._dataStoreInstance.Log.Add(new DataStoreLogItem()
                                { TimeStamp = DateTime.Now, Message = "Data Store checksum file is not present." });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Recovery path for any other failure while loading. The current file is
                        // renamed to the .bad extension, for example DataStore.xml becomes
                        // DataStore.bad, so the next save does not overwrite it.
                        _logger.LogMessage(LogTo.UI, MessageLevel.Fatal, "WMI_Inventory",
                            $"Error loading Data Store: {ex.Message}");

                        if (File.Exists(DATASTORE))
                            this.ChangeFileName(DATASTORE, Path.ChangeExtension(DATASTORE, "bad"));

                        //Check for backup
                        try
                        {
                            string backupFileName = Path.ChangeExtension(DATASTORE, "bak");
                            // The backup is the file that the previous save moved aside. Loading
                            // it sets the dirty flag, so the next save writes it back to the main
                            // path.
                            if (File.Exists(backupFileName))
                            {
                                this._dataStoreInstance =
                                    XmlHelper.ReadFromXmlFile<DataStoreModel>(backupFileName);
                                this._datastoreChanged = true;

                                _logger.LogMessage(LogTo.UI, MessageLevel.Debug, "WMI_Inventory",
                                    "Loaded Data Store from backup.");
                            }
                            else
                            {
                                _logger.LogMessage(LogTo.Console, MessageLevel.Debug, "WMI_Inventory",
                                    "Creating new Data Store.");
                            }
                        }
                        catch
                        {
                            this._logger.LogMessage(LogTo.Console, MessageLevel.Debug, "WMI_Inventory",
                                "Creating new Data Store.");
                        }
                    }
                }
                else
                {
                    // No file yet: the empty model gets a creation time. The dirty flag is not
                    // set, so nothing is written until the first change.
                    this._dataStoreInstance.Created = DateTime.Now;

                    _logger.LogMessage(LogTo.Console, MessageLevel.Debug, "WMI_Inventory",
                        "Data Store does not exist, creating new Data Store.");
                }
            }
        }

        

        /// <summary>
        /// Saves first only when asked and only when the dirty flag is set, then drops the model.
        /// Add, remove and lookup methods that check for a null model load it again on their next
        /// call.
        /// </summary>
        public void UnloadDataStore(bool saveIfChanges)
        {
            lock (sync)
            {
                if (this._dataStoreInstance != null && saveIfChanges && _datastoreChanged)
                {
                    this.SaveDataStore();
                }

                _dataStoreInstance = null;
            }
        }

        /// <summary>
        /// Optionally saves pending changes, then replaces the model with a fresh read from disk.
        /// Without the save, unsaved changes are lost.
        /// </summary>
        public void ReloadDataStore(bool saveIfChanges)
        {
            if (this._dataStoreInstance != null && saveIfChanges && _datastoreChanged)
            {
                this.SaveDataStore();
            }

            this.LoadDataStore();
        }


        /// <summary>
        /// The order of steps matters: the old file is moved to .bak before the new XML is written,
        /// and the checksum is taken from the file just written. If the rename fails it is only
        /// logged, and the write still goes ahead.
        /// </summary>
        public void SaveDataStore()
        {
            lock (sync)
            {
                if (this._dataStoreInstance != null && _datastoreChanged)
                {
                    _logger.LogMessage(LogTo.UI, MessageLevel.Debug, "WMI_Inventory",
                        $"Saving to Data Store: {DATASTORE}");

                    this._dataStoreInstance.Updated = DateTime.Now;

                    try
                    {
                        //Backup:
                        this.ChangeFileName(DATASTORE, Path.ChangeExtension(DATASTORE, "bak"));

                        //Save
                        XmlHelper.WriteToXmlFile(DATASTORE, DataStoreInstance, false);

                        //Checksum
                        string md5 = FileHelpers.CalculateFileMd5(DATASTORE);
                        File.WriteAllText(DATASTORE + ".md5", EncryptionHelper.EncryptString(md5));

                        // Reached only when all three steps succeed; after an exception the flag
                        // stays set.
                        _datastoreChanged = false;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogMessage(LogTo.UI, MessageLevel.Fatal, "WMI_Inventory",
                            $"Error Saving to Data Store: {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing if the source is missing. An existing target is deleted first, because
        /// File.Move throws when the destination file already exists. Errors are logged and not
        /// rethrown.
        /// </summary>
        private void ChangeFileName(string filename, string newFilename)
        {
            try
            {
                if (!File.Exists(filename))
                    return;

                if (File.Exists(newFilename))
                    File.Delete(newFilename);

                File.Move(filename, newFilename);
            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.UI, MessageLevel.Fatal, "WMI_Inventory",
                    $"Error Renaming Data Store file: {ex.Message}");
            }
        }

        /// <summary>
        /// Marks the store dirty even when nothing is added, because the caller may have changed an
        /// entry it got from GetComputer in place.
        /// </summary>
        public void AddComputer(Computer computer)
        {
            lock (sync)
            {
                this._datastoreChanged = true;

                if (this._dataStoreInstance == null)
                    LoadDataStore();

                Computer wmiComputer = GetComputer(computer);
                // Nothing is added when the lookup returns the object that was passed in.
                // Otherwise any stored match found by the name rules is removed, and the given
                // object takes its place.
                if (wmiComputer == null || computer != wmiComputer)
                {
                    //This is a new computer, or we did not have the original in the datastore (it could have been a computer we pinged etc), so remove it first
                    if (wmiComputer != null)
                        RemoveComputer(wmiComputer);

                    this.Computers.Add(computer);
                }
            }
        }

        /// <summary>
        /// Builds a probe holding only the discovery name, address and source. If the matching
        /// rules find a stored entry, that entry is updated in place instead, and AddComputer then
        /// only marks it dirty.
        /// </summary>
        public void AddDiscoveredDevice(DiscoveredDevice discoveredDevice)
        {
            Computer discComputer = new Computer()
            {
                DiscoveryName = discoveredDevice.Name,
                ConnectedIpAddress = discoveredDevice.IpAddress?.ToString(),
                DiscoverySource = discoveredDevice.DiscoverySource
            };

            Computer wmiComputer = GetComputer(discComputer);

            if (wmiComputer != null)
            {
                discComputer = wmiComputer;
                discComputer.DiscoveryName = discoveredDevice.Name;
                discComputer.ConnectedIpAddress = discoveredDevice.IpAddress?.ToString();
                discComputer.DiscoverySource = discoveredDevice.DiscoverySource;
            }

            // Each hardware field is overwritten only when the discovery supplied a value, so an
            // empty value does not erase data from an earlier scan.
            if (!string.IsNullOrEmpty(discoveredDevice.DnsDomain))
                discComputer.Hardware.Domain = discoveredDevice.DnsDomain;

            if (!string.IsNullOrEmpty(discoveredDevice.OperatingSystem))
                discComputer.Hardware.OperatingSystem = discoveredDevice.OperatingSystem;

            if (!string.IsNullOrEmpty(discoveredDevice.OperatingSystemVersion))
                discComputer.Hardware.OsVersion = discoveredDevice.OperatingSystemVersion;

            if (!string.IsNullOrEmpty(discoveredDevice.OperatingSystemServicePack))
                discComputer.Hardware.ServicePack = discoveredDevice.OperatingSystemServicePack;

            if (discoveredDevice.LastLogonDate.HasValue)
                discComputer.Hardware.LastSeenDate = discoveredDevice.LastLogonDate;

            // Active Directory fields are copied only for that discovery source, and they are all
            // copied as given, empty values included.
            if (discoveredDevice.DiscoverySource == DiscoverySourceType.AdComputer)
            {
                discComputer.ActiveDirectory.CreatedDate = discoveredDevice.CreatedDate;
                discComputer.ActiveDirectory.Description = discoveredDevice.Description;
                discComputer.ActiveDirectory.DistinguishedName = discoveredDevice.DistinguishedName;
                discComputer.ActiveDirectory.IsEnabled = discoveredDevice.IsEnabled;
                discComputer.ActiveDirectory.LastLogonDate = discoveredDevice.LastLogonDate;
                discComputer.ActiveDirectory.Location = discoveredDevice.Location;
                discComputer.ActiveDirectory.QueryDate = _startDate;
            }

            AddComputer(discComputer);
        }

        /// <summary>
        /// A null argument is ignored. The dirty flag is set even when the computer was not in the
        /// list.
        /// </summary>
        public void RemoveComputer(Computer computer)
        {
            lock (sync)
            {
                if (computer == null)
                    return;

                if (this._dataStoreInstance == null)
                    LoadDataStore();

                Computers.Remove(computer);

                this._datastoreChanged = true;
            }
        }


        public void RemoveComputers(IEnumerable<Computer> computers)
        {
            lock (sync)
            {
                if (computers == null)
                    return;

                if (this._dataStoreInstance == null)
                    LoadDataStore();

                // Keeps every entry not contained in the given sequence. A null sequence returns
                // before the dirty flag is set.
                Computers.RemoveAll(i => computers.Contains(i));

                this._datastoreChanged = true;
            }
        }

        /// <summary>
        /// Returns null for a null probe or an empty store; otherwise the result comes from the
        /// matching rules in GetComputerFromWMI.
        /// </summary>
        public Computer GetComputer(Computer computer)
        {
            lock (sync)
            {
                if (computer == null)
                    return null;

                if (this._dataStoreInstance == null)
                    LoadDataStore();

                if (!this.Computers.Any())
                    return null;

                return GetComputerFromWMI(computer);
            }
        }

        public Computer GetComputer(string nameFromDiscovery, string nameFromWmi, string connectedIpAddress)
        {
            lock (sync)
            {
                // At least one name is required; an address alone returns null without searching.
                if (string.IsNullOrEmpty(nameFromDiscovery) && string.IsNullOrEmpty(nameFromWmi))
                    return null;

                Computer testComputer = new Computer
                {
                    DiscoveryName = nameFromDiscovery,
                    NameFromWMI = nameFromWmi,
                    ConnectedIpAddress = connectedIpAddress
                };

                return this.GetComputer(testComputer);
            }
        }


        /// <summary>
        /// Copies only the scan-status fields and the discovery name and address onto the target,
        /// and marks the store dirty. It neither adds the target to the list nor takes the lock.
        /// </summary>
        public Computer MergeComputerHeader(Computer fromComputer, Computer toComputer)
        {
            toComputer.ErrorOccurred = fromComputer.ErrorOccurred;
            toComputer.ErrorMessage = fromComputer.ErrorMessage;
            toComputer.ScanStart = fromComputer.ScanStart;
            toComputer.ScanFinish = fromComputer.ScanFinish;
            toComputer.ConnectedIpAddress = fromComputer.ConnectedIpAddress;
            toComputer.DiscoveryName = fromComputer.DiscoveryName;

            this._datastoreChanged = true;

            return toComputer;
        }







        /// <summary>
        /// Tries match rules in a fixed order and stops at the first that finds anything. For
        /// example, a probe with NameFromWMI "PC01" first matches entries scanned as pc01, then
        /// entries discovered as PC01 that were never scanned. Several later rules need an empty
        /// NameFromWMI on the probe, so they run only for discovery-only lookups.
        /// </summary>
        private Computer GetComputerFromWMI(Computer computer)
        {
            lock (sync)
            {
                IEnumerable<Computer> items = null;

                if (this._dataStoreInstance == null)
                    LoadDataStore();

                if (!this.Computers.Any())
                    return null;

                var isLocalhost = computer.DiscoveryName != null && 
                                  (computer.DiscoveryName.Equals("localhost", StringComparison.InvariantCultureIgnoreCase) 
                                   || computer.DiscoveryName.Equals("127.0.0.1"));

                //Match on WMI Name
                if (!string.IsNullOrEmpty(computer.NameFromWMI))
                {
                    items = this.Computers.Where(w =>
                        !string.IsNullOrEmpty(w.NameFromWMI) &&
                        w.NameFromWMI.Equals(computer.NameFromWMI, StringComparison.InvariantCultureIgnoreCase));
                }

                //No Match, Match Against Discovery name instead of WMI Name
                if (items == null || !items.Any())
                {
                    if (!string.IsNullOrEmpty(computer.NameFromWMI))
                    {
                        items = this.Computers.Where(w =>
                            !string.IsNullOrEmpty(w.DiscoveryName) && string.IsNullOrEmpty(w.NameFromWMI) &&
                            w.DiscoveryName.Equals(computer.NameFromWMI, StringComparison.InvariantCultureIgnoreCase));
                    }
                }

                //No Match - Match Againt WMI Name with Discovery Name
                if (items == null || !items.Any())
                {
                    // Covers a discovered-only probe whose discovery name equals the NameFromWMI
                    // of an entry that has already been scanned.
                    if (!string.IsNullOrEmpty(computer.DiscoveryName) && string.IsNullOrEmpty(computer.NameFromWMI))
                    {
                        items = this.Computers.Where(w =>
                            !string.IsNullOrEmpty(w.NameFromWMI) &&
                            w.NameFromWMI.Equals(computer.DiscoveryName, StringComparison.InvariantCultureIgnoreCase));
                    }
                }

                //No Match - Match against both Names
                if (items == null || !items.Any())
                {
                    // With both names present, this falls back to an unscanned entry that was
                    // recorded under the same discovery name.
                    if (!string.IsNullOrEmpty(computer.DiscoveryName) && !string.IsNullOrEmpty(computer.NameFromWMI))
                    {
                        items = this.Computers.Where(w => 
                            !string.IsNullOrEmpty(w.DiscoveryName) && 
                            string.IsNullOrEmpty(w.NameFromWMI) && w.DiscoveryName.Equals(computer.DiscoveryName, StringComparison.InvariantCultureIgnoreCase));
                    }
                }

                //No Match - Match Against IP
                if (items == null || !items.Any())
                {
                    // Matches when both the discovery name and the connected address agree. The
                    // loopback address is excluded because many machines would report it.
                    if (!string.IsNullOrEmpty(computer.DiscoveryName) && string.IsNullOrEmpty(computer.NameFromWMI) &&
                        !string.IsNullOrEmpty(computer.ConnectedIpAddress) &&
                        !computer.ConnectedIpAddress.Equals("127.0.0.1")) // Don't use this IP address!!!
                    {
                        items = this.Computers.Where(w => w.DiscoveryName != null && (!string.IsNullOrEmpty(w.DiscoveryName) && 
                                                                                      w.DiscoveryName.Equals(computer.DiscoveryName, StringComparison.InvariantCultureIgnoreCase) && 
                                                                                      w.ConnectedIpAddress != null && w.ConnectedIpAddress.Equals(computer.ConnectedIpAddress, StringComparison.InvariantCultureIgnoreCase)));
                    }
                }

                //No Match, Match last match by Discovery name
                if (items == null || !items.Any())
                {
                    if (!string.IsNullOrEmpty(computer.DiscoveryName) && string.IsNullOrEmpty(computer.NameFromWMI)
                        && !isLocalhost)
                    {
                        items = this.Computers.Where(w =>
                            !string.IsNullOrEmpty(w.DiscoveryName) &&
                            w.DiscoveryName.Equals(computer.DiscoveryName, StringComparison.InvariantCultureIgnoreCase));
                    }
                }

                //No Match, and computer is localhost, so match by Discovery name only!
                if ((items == null || !items.Any()) && !string.IsNullOrEmpty(computer.DiscoveryName) && isLocalhost
                    && string.IsNullOrEmpty(computer.NameFromWMI))
                {
                    // For localhost only entries that were never scanned qualify, so a probe named
                    // localhost does not attach itself to a scanned machine.
                    items = this.Computers.Where(w =>
                           !string.IsNullOrEmpty(w.DiscoveryName) &&
                           w.DiscoveryName.Equals(computer.DiscoveryName, StringComparison.InvariantCultureIgnoreCase) &&
                           string.IsNullOrEmpty(w.NameFromWMI));
                }

                //Should never happen - just grab one?
                if (items != null && items.Any())
                {
                    // When several entries match, the one with the latest LastSuccessfulScan is
                    // kept.
                    Computer matchingComputer = items.OrderByDescending(o => o.LastSuccessfulScan).FirstOrDefault();

                    //Delete all else!
                    if (items.Count() > 1)
                    {
                        this.RemoveComputers(items);
                        this.AddComputer(matchingComputer);
                    }

                    return matchingComputer;
                }
            }

            return null;
        }
        /// <summary>
        /// Removes every entry with no NameFromWMI, that is, entries that were discovered but never
        /// scanned, and returns how many there were.
        /// </summary>
        public int RemoveNonScannedComputers()
        {
            lock (sync)
            {
                if (this._dataStoreInstance == null)
                    LoadDataStore();

                IEnumerable<Computer> items = this.Computers.Where(w => string.IsNullOrEmpty(w.NameFromWMI));
                if (items != null && items.Any())
                {
                    // Counted before removal, because items is a deferred query over the same list
                    // and would find nothing once the entries are gone.
                    var count = items.Count();
                    this.RemoveComputers(items);
                    return count;
                }
            }

            return 0;
        }

        /// <summary>
        /// A value of zero or below removes nothing and returns 0. For days = 30, entries whose
        /// LastSuccessfulScan is more than 30 days before now are removed.
        /// </summary>
        public int RemoveOldComputers(int days)
        {
            lock (sync)
            {
                if (days <= 0)
                    return 0;

                if (this._dataStoreInstance == null)
                    LoadDataStore();

                DateTime olderThanDate = DateTime.Now.AddDays(days * -1);

                IEnumerable<Computer> items = this.Computers.Where(w => w.LastSuccessfulScan < olderThanDate);
                if (items != null && items.Any())
                {
                    var count = items.Count();
                    this.RemoveComputers(items);
                    return count;
                }
            }

            return 0;
        }

        /// <summary>
        /// Checks only that the folder of the already resolved path exists; it does not create the
        /// folder or resolve the path.
        /// </summary>
        public bool ValidateDataStorePath()
        {
            return Directory.Exists(Path.GetDirectoryName(this._datastorePath));
        }

        /// <summary>
        /// Skips an item when one with exactly the same timestamp and message is already logged.
        /// This does not set the dirty flag.
        /// </summary>
        public void AddDataStoreLog(DataStoreLogItem logItem)
        {
            IEnumerable<DataStoreLogItem> logItems = this.DataStoreInstance.Log.Where(w => w.TimeStamp == logItem.TimeStamp && w.Message == logItem.Message);
            if (logItems == null || !logItems.Any())
            {
                this.DataStoreInstance.Log.Add(logItem);
            }
        }
    }



    
}
