/*
 * Loads the computer list from the shared data store on a thread-pool task. The first Refresh
 * takes the store's singleton instance, later calls reload it, and Unload releases it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Utilities.ScanWin.Data_Store;

namespace ScanWinUi.Model
{
    public class ComputersService : IComputersService
    {
        private IDataStore _datastore;

        public Task<IEnumerable<Computer>> Refresh()
        {
            return Task.Run(() =>
            {
                return LoadDataSource();
            });
        }

        /// <summary>
        /// Requires a prior Refresh, since _datastore stays null until the first load.
        /// </summary>
        public void Unload()
        {
            _datastore.UnloadDataStore(true);
        }

        private IEnumerable<Computer> LoadDataSource()
        {
            if (_datastore == null)
            {
                _datastore = DataStore.Instance;
            }
            else
            {
                _datastore.ReloadDataStore(false);
            }

            return _datastore.Computers;
        }
    }
}
