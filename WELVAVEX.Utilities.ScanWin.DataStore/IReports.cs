namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    /// <summary>
    /// Interface to define methods for data store report objects.
    /// </summary>
    public interface IReports
    {
        /// <summary>
        /// Aggregates all the collect files inside the datastore to a specified path.
        /// </summary>
        void SaveCollectedFiles(string path);

        /// <summary>
        /// Writes the data store reports, naming the output files from the given base name.
        /// </summary>
        void SaveReports(string baseFileName);
    }
}
