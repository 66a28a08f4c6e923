using System.Windows.Controls;
using ScanWinUi.ThemeManager;

namespace ScanWinUi.Components.TaskScheduler
{
    /// <summary>
    /// The schedule view; its DataContext is the locator's TaskScheduler.
    /// </summary>
    public partial class TaskSchedulerView : UserControl
    {
        public TaskSchedulerView()
        {
            InitializeComponent();
            this.DetectThemeChanges();
        }
    }
}
