/*
 * Single-method abstraction for showing a text message to the user.
 */
using System.Windows;
using WELVAVEX.Utilities.ScanWin.Common.Model;

namespace ScanWinUi.Helpers
{
    public interface IDialogService
    {
        void ShowMessage(string message);
    }
}
