using System.ComponentModel;
using Microsoft.Win32.TaskScheduler;

namespace ScanWinUi.Components.TaskScheduler
{
    /// <summary>
    /// One day of the week in the schedule and whether the task runs on it.
    /// </summary>
    public class SelectableWeekDay : INotifyPropertyChanged
    {
        private bool _isActive;

        public event PropertyChangedEventHandler PropertyChanged;

        public SelectableWeekDay(DaysOfTheWeek dayOfTheWeek, bool isActive)
        {
            DayOfTheWeek = dayOfTheWeek;
            _isActive = isActive;
        }

        public DaysOfTheWeek DayOfTheWeek { get; }

        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                _isActive = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsActive)));
            }
        }
    }
}
