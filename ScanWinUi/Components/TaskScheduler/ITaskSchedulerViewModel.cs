/*
 * Contract for the view model behind the scheduled-scan screen. It exposes settings for start
 * time, weekdays, hourly interval and duration, expiry and output folder, and commands for saving,
 * running, stopping and managing scans. Read-only members report the last and next run and the
 * schedule state. A view of scheduled ScanConfig items has a current selection. EditScanRequested
 * passes a ScanConfig to its handler, and AddScanItem and CheckScanItemExists add a configuration
 * or test whether one is already present.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using ScanWinUi.Model;

namespace ScanWinUi.Components.TaskScheduler
{
    public interface ITaskSchedulerViewModel
    {
        event EventHandler<ScanConfig> EditScanRequested;
        IList<SelectableWeekDay> ActiveDaysOfTheWeek { get; }
        DateTime StartTime { get; set; }
        DateTime ExpiryDate { get; set; }
        ICommand SaveCommand { get; }
        ICommand CancelCommand { get; }
        ICommand StartScanCommand { get; }
        ICommand StopScanCommand { get; }
        ICommand DeleteScanCommand { get; }
        ICommand RestoreDefaultsCommand { get; }
        ICommand SelectOutputFolderCommand { get; }
        ICommand DeleteScanItemCommand { get; }
        ICommand EditScanItemCommand { get; }
        /// <summary>
        /// Nullable, so a missing run time can be held as null.
        /// </summary>
        DateTime? LastRun { get; }
        DateTime? NextRun { get; }
        string LastRunResult { get; }
        string OutputFolder { get; set; }
        int StartTimeHours { get; set; }
        int StartTimeMinutes { get; set; }
        int HourlyDuration { get; set; }
        int HourlyInterval { get; set; }
        bool ExportAfterScanCompleted { get; set; }
        bool ToggleEnabledState { get; set; }
        bool IsTaskScheduleIdle { get; }
        bool IsTaskScheduleInitialized { get; }
        ScanConfig SelectedScheduledScan { get; set; }
        ICollectionView ScheduledScansView { get; }
        string TaskScheduleState { get; }
        bool HasPreviouslyRan { get; set; }
        IList<int> TimeSlotHours { get; }
        IList<int> TimeSlotMinutes { get; }
        IList<int> TimeSlotMinHours { get; }
        void AddScanItem(ScanConfig scanConfig);
        bool CheckScanItemExists(ScanConfig scanConfig);
    }
}
