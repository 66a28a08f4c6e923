using System.Collections.Generic;
using WELVAVEX.Utilities.ScanWin.Common.Model;

namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    /// <summary>
    /// Interface to define methods and properties of a data store object.
    /// </summary>
    public interface IDataStore
    {

        /// <summary>
        /// The core data store instance.
        /// </summary>
        DataStoreModel DataStoreInstance { get; }

        /// <summary>
        /// Collection of computers in the data store.
        /// </summary>
        List<Computer> Computers { get; }

        /// <summary>
        /// Event log for the data store.
        /// </summary>
        List<DataStoreLogItem> Log { get; }

        /// <summary>
        /// Default data store file name.
        /// </summary>
        string DATASTORE { get; }

        /// <summary>
        /// Local data store folder.
        /// </summary>
        string DATASTOREFOLDERPATH { get; }

        /// <summary>
        /// Adds an entry to the event log.
        /// </summary>
        /// <param name="logItem">Data store log item to add.</param>
        void AddDataStoreLog(DataStoreLogItem logItem);

        /// <summary>
        /// Add or merge a computer to the data store.
        /// </summary>
        /// <param name="computer">Computer object to add/merge.</param>
        void AddComputer(Computer computer);

        /// <summary>
        /// Locates the computer in the data store.
        /// </summary>
        /// <param name="computer">Full or partial computer object to locate.</param>
        /// <returns>The computer if found; null otherwise.</returns>
        Computer GetComputer(Computer computer);

        /// <summary>
        /// Locates a computer using multiple key values.
        /// </summary>
        /// <param name="nameFromDiscovery">The name originally used to identify and discover the computer.</param>
        /// <param name="nameFromWmi">The name the computer identifies itself as remotely.</param>
        /// <param name="connectedIpAddress">The IP address where the connection exists.</param>
        /// <returns>The computer if found; null otherwise.</returns>
        Computer GetComputer(string nameFromDiscovery, string nameFromWmi, string connectedIpAddress);

        /// <summary>
        /// Merges the inventory data from one computer to another. 
        /// </summary>
        /// <param name="fromComputer">Computer containing the inventory data.</param>
        /// <param name="toComputer">Computer receiving the inventory data.</param>
        Computer MergeComputerHeader(Computer fromComputer, Computer toComputer);

        /// <summary>
        /// Forces a data store refresh.
        /// </summary>
        void ReloadDataStore(bool saveIfChanges);

        /// <summary>
        /// Removes a computer from the data store.
        /// </summary>
        /// <param name="computer">Full or partial computer object to remove.</param>
        void RemoveComputer(Computer computer);

        /// <summary>
        /// Removes multiple computers from the data store.
        /// </summary>
        /// <param name="computers">A collection of full or partial computer objects to remove.</param>
        void RemoveComputers(IEnumerable<Computer> computers);

        /// <summary>
        /// Removes computers that have been discovered, but not inventoried.
        /// </summary>
        int RemoveNonScannedComputers();

        /// <summary>
        /// Removes all computers that have not been scanned for the designated number of days.
        /// </summary>
        /// <param name="days">The number of days to retain scan data.</param>
        int RemoveOldComputers(int days);

        /// <summary>
        /// Persists the data store to file.
        /// </summary>
        void SaveDataStore();

        /// <summary>
        /// Frees up the resources for the data store.
        /// </summary>
        /// <param name="saveIfChanges">Indicates whether the data store should be saved before unloading.</param>
        void UnloadDataStore(bool saveIfChanges);

        /// <summary>
        /// Validates that path to the data store.
        /// </summary>
        bool ValidateDataStorePath();
    }
}
