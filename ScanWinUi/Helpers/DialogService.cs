using System.Windows;

namespace ScanWinUi.Helpers
{
    /// <summary>
    /// Shows the message in a message box titled after the program.
    /// </summary>
    public class DialogService : IDialogService
    {
        public void ShowMessage(string message)
        {
            MessageBox.Show(message, ScanWinUiStringConsts.SCANWIN);
        }
    }
}
