/*
 * Refresh asynchronously returns a sequence of Computer items; Unload takes no arguments and
 * returns nothing.
 */
using System.Threading.Tasks;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using System.Collections.Generic;

namespace ScanWinUi.Model
{
    public interface IComputersService
    {
        Task<IEnumerable<Computer>> Refresh();
        void Unload();
    }
}
