using System.Windows;
using ScanWinUi.ViewModel;

namespace ScanWinUi
{
    /// <summary>
    /// The main window; its DataContext is the locator's MainViewModel.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Filter and search work on the list that Refresh loads, so it runs once the window opens.
            Loaded += (sender, args) => ((MainViewModel)DataContext).RefreshCommand.Execute(null);
        }
    }
}
