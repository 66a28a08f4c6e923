namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    /// <summary>
    /// Interface to define methods for data store import objects.
    /// </summary>
    public interface IImporter
    {
        /// <summary>
        /// Imports data from the provided folder or datastore path.
        /// </summary>
        /// <param name="path">The folder or datastore path to import from.</param>
        void ImportFromFolder(string path);
    }
}
