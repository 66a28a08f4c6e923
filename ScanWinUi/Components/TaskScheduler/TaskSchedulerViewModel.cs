/*
 * Backs a WPF screen that edits one Windows Task Scheduler task and the list of scan
 * configurations that task runs. On construction it builds the sortable scan list and the day and
 * time lists, then loads settings from an XML file in the program data folder, falling back to
 * application settings or to defaults. It also starts a five-second timer that re-raises the task
 * status properties. Property setters mark the model dirty. Save asks for the account the task
 * runs under, rewrites a batch file with one command line per schedule-enabled scan plus an
 * optional export line, registers the task through TaskSchedulerHelper and then writes the XML
 * settings; Cancel resets each listed config and reloads from disk.
 */
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Utilities.ScanWin.Common;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Utilities.ScanWin.Data_Store;
using Microsoft.Win32.TaskScheduler;
using ScanWinUi.Helpers;
using ScanWinUi.Model;
using ScanWinUi.Properties;
using ScanWinUi.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;

namespace ScanWinUi.Components.TaskScheduler
{
    /// <summary>
    /// Schedule values live in backing fields whose setters raise PropertyChanged and set IsDirty.
    /// The task's live status is never stored: it is read from TaskSchedulerHelper each time a
    /// status property is fetched.
    /// </summary>
    public sealed class TaskSchedulerViewModel : ITaskSchedulerViewModel, INotifyPropertyChanged
    {
        #region | Event Handlers |

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised by EditScanItem with the selected config; editing happens in the subscriber, and
        /// nothing in this class changes the list when the event fires.
        /// </summary>
        public event EventHandler<ScanConfig> EditScanRequested;

        /// <summary>
        /// Every caller in this class passes nameof explicitly, so the CallerMemberName default is
        /// only used if a caller omits the argument.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region | Class Variables |

        /// <summary>
        /// The same file name is written by CreateStartBatchFile and handed to TaskSchedule as the
        /// file to start, so both uses must keep this one constant.
        /// </summary>
        private const string BatchStart = "StartScan.bat";
        /// <summary>
        /// Used only as the file name of the export output under OutputFolder, in
        /// GenerateExportCommand.
        /// </summary>
        private const string TaskName = "Autodesk_AIT";
        /// <summary>
        /// Joined with the application folder in both command generators to form the quoted
        /// executable path that starts each batch line.
        /// </summary>
        private const string TaskExeName = "AIT.exe";
        /// <summary>
        /// The duration setter enforces only this lower bound; the upper bound of 24 is checked
        /// only in CanSave.
        /// </summary>
        private const int HourlyDurationLowerLimit = 1;
        private const int HourlyDurationUpperLimit = 24;
        private const int HourlyIntervalLowerLimit = 1;

        // Value must be less than or equal to 744 (31 days)
        private const int HourlyIntervalUpperLimit = 744;
        /// <summary>
        /// Seconds between timer ticks, and so the longest delay before the UI sees a change in
        /// task state.
        /// </summary>
        private const int DispatcherTimerInterval = 5;
        private DateTime _expiryDate;
        private DateTime _startTime;
        /// <summary>
        /// True in the XAML designer; both loaders return early in that case, so the designer never
        /// reads files, settings or the task.
        /// </summary>
        private readonly bool IsInDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
        private int _hourlyDuration;
        private int _hourlyInterval;
        /// <summary>
        /// The hour and minute are kept apart from _startTime because the UI binds to them
        /// separately; Save rebuilds StartTime from these two values.
        /// </summary>
        private int _startTimeHours;
        private int _startTimeMinutes;
        private bool _isDirty;
        /// <summary>
        /// Set only as a side effect of reading LastRunResult, which the timer triggers.
        /// </summary>
        private bool _hasPreviouslyRan;
        private bool _exportAfterScanCompleted;
        /// <summary>
        /// Initialize assigns this field directly, so the first value raises no notification and
        /// does not mark the model dirty.
        /// </summary>
        private string _outputFolder;
        /// <summary>
        /// The application folder, set once in Initialize; every command line in the batch file
        /// starts with the executable path built from it.
        /// </summary>
        private string _scanWinFolder;
        private ScanConfig _selectedScheduledScan;
        /// <summary>
        /// Starts as true without calling TaskSchedulerHelper; only assignments through the
        /// property reach the scheduled task.
        /// </summary>
        private bool _toggleEnabledState = true;
        /// <summary>
        /// Only AddScanItem adds to this collection and only DeleteScanItem removes from it, and
        /// each pairs the change with subscribing or unsubscribing the dirty handler.
        /// </summary>
        private readonly ObservableCollection<ScanConfig> _scheduledScans = new ObservableCollection<ScanConfig>();

        #endregion

        #region | Constructor |

        public TaskSchedulerViewModel()
        {
            // Dispatcher timer to keep information updated on the UI
            var dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += this.DispatcherTimerTick;
            dispatcherTimer.Interval = new TimeSpan(0, 0, DispatcherTimerInterval);
            // A DispatcherTimer tick is queued on the dispatcher of the creating thread, so no
            // tick can run before this constructor returns, even though the timer starts before
            // Initialize.
            dispatcherTimer.Start();

            // Settings are loaded before the commands exist; nothing on the load path uses a
            // command.
            this.Initialize();
            this.InitializeCommands();
        }

        #endregion

        #region | Public Methods |

        /// <summary>
        /// Entry point used by both loaders to list a config; a config already listed, judged by
        /// Equals, is ignored.
        /// </summary>
        public void AddScanItem(ScanConfig scanConfig)
        {
            if (this.CheckScanItemExists(scanConfig))
            {
                return;
            }

            // Duplicates, judged by ScanConfig.Equals, are skipped before subscribing, so each
            // listed config holds exactly one handler. A reload after Cancel therefore does not
            // add configs that equal ones already listed. Committing here gives Cancel's ResetState
            // the state the config was listed in.
            scanConfig.CommitState();
            scanConfig.PropertyChanged += this.OnScanConfigOnPropertyChanged;
            this._scheduledScans.Add(scanConfig);
        }

        /// <summary>
        /// Goes through GetScanItem, so a null config counts as not present.
        /// </summary>
        public bool CheckScanItemExists(ScanConfig scanConfig)
        {
            return this.GetScanItem(scanConfig) != null;
        }

        #endregion

        #region | Public Properties |

        /// <summary>
        /// The default view of the scan collection, sorted by three display values in Initialize;
        /// bind to this view and not to the collection itself.
        /// </summary>
        public ICollectionView ScheduledScansView { get; private set; }

        /// <summary>
        /// Edit and remove commands are enabled only while this is not null.
        /// </summary>
        public ScanConfig SelectedScheduledScan
        {
            get => this._selectedScheduledScan;
            set
            {
                this._selectedScheduledScan = value;
                this.OnPropertyChanged(nameof(this.SelectedScheduledScan));
            }
        }

        /// <summary>
        /// Fetched from the scheduler on every read; UpdateTaskStats re-raises both properties so
        /// bindings read them again.
        /// </summary>
        public DateTime? LastRun => TaskSchedulerHelper.GetLastRunTime();
        public DateTime? NextRun => TaskSchedulerHelper.GetNextRunTime();

        public string LastRunResult
        {
            get
            {
                // Compared with TaskHasNotRun before it is turned into display text.
                var result = TaskSchedulerHelper.GetLastRunResult();

                // The task has not yet run
                this.HasPreviouslyRan = result != TaskSchedulerHelper.TaskHasNotRun;
                // The raw result is turned into display text here, after HasPreviouslyRan has been
                // updated.
                return TaskSchedulerMessageHelper.ParseMessageConstant(result);
            }
        }


        /// <summary>
        /// The setter notifies on every assignment, even when the value is unchanged, so each timer
        /// tick raises this property again.
        /// </summary>
        public bool HasPreviouslyRan
        {
            get => this._hasPreviouslyRan;
            set
            {
                this._hasPreviouslyRan = value;
                this.OnPropertyChanged(nameof(this.HasPreviouslyRan));
            }
        }

        public bool IsTaskScheduleInitialized => TaskSchedulerHelper.CheckTaskScheduleExists();             // Check task exists
        public bool IsTaskScheduleIdle => TaskSchedulerHelper.CheckTaskScheduleIsIdle();                    // Check task status
        /// <summary>
        /// Read from the helper on every get, like the two properties above it.
        /// </summary>
        public string TaskScheduleState => TaskSchedulerHelper.GetTaskScheduleState();
        /// <summary>
        /// Nearly every setter sets this to true; it is set back to false only at the end of a
        /// successful load in either loader.
        /// </summary>
        public bool IsDirty
        {
            get => this._isDirty;
            set
            {
                this._isDirty = value;
                this.OnPropertyChanged(nameof(this.IsDirty));
            }
        }

        /// <summary>
        /// Each assignment, including one with the same value, calls UpdateScheduledTask with the
        /// new value.
        /// </summary>
        public bool ToggleEnabledState
        {
            get => this._toggleEnabledState;
            set
            {
                this._toggleEnabledState = value;
                this.OnPropertyChanged(nameof(this.ToggleEnabledState));
                TaskSchedulerHelper.UpdateScheduledTask(value);
            }
        }

        /// <summary>
        /// Only the time of day matters here, because Save replaces the date with today's date.
        /// </summary>
        public DateTime StartTime
        {
            get => this._startTime;
            set
            {
                this._startTime = value;
                this.OnPropertyChanged(nameof(this.StartTime));
                // Copying the hour and minute keeps the drop-downs in step; each of those setters
                // also sets IsDirty.
                this.StartTimeHours = this.StartTime.Hour;
                this.StartTimeMinutes = this.StartTime.Minute;
                this.IsDirty = true;
            }
        }

        /// <summary>
        /// Bound to one of the hour lists built in Initialize; Save combines it with
        /// StartTimeMinutes.
        /// </summary>
        public int StartTimeHours
        {
            get => this._startTimeHours;
            set
            {
                this._startTimeHours = value;
                this.OnPropertyChanged(nameof(this.StartTimeHours));
                this.IsDirty = true;
            }
        }

        public int StartTimeMinutes
        {
            get => this._startTimeMinutes;
            set
            {
                this._startTimeMinutes = value;
                this.OnPropertyChanged(nameof(this.StartTimeMinutes));
                this.IsDirty = true;
            }
        }

        /// <summary>
        /// Hours 0 to 23, built in Initialize.
        /// </summary>
        public IList<int> TimeSlotHours { get; private set; }

        /// <summary>
        /// Hours 1 to 23, built in Initialize, so it has no zero entry.
        /// </summary>
        public IList<int> TimeSlotMinHours { get; private set; }

        /// <summary>
        /// Quarter-hour steps 0, 15, 30 and 45.
        /// </summary>
        public IList<int> TimeSlotMinutes { get; private set; }

        public int HourlyDuration
        {
            get => this._hourlyDuration;
            set
            {
                // A value below 1 is refused with a warning and the field keeps its old value;
                // values above 24 are accepted here and only block Save.
                if (value < HourlyDurationLowerLimit)
                {
                    WinForms.MessageBox.Show(@"The minimum time allowed is one minute", "Hourly Duration",
                        WinForms.MessageBoxButtons.OK, WinForms.MessageBoxIcon.Warning);
                    return;
                }

                this._hourlyDuration = value;
                this.OnPropertyChanged(nameof(this.HourlyDuration));
                this.IsDirty = true;
            }
        }

        public int HourlyInterval
        {
            get => this._hourlyInterval;
            set
            {
                // For example, 745 or 0 is refused with a warning and the field keeps its old
                // value. The check that the interval is not larger than the duration is made only
                // in CanSave.
                if (value > HourlyIntervalUpperLimit || value < HourlyIntervalLowerLimit)
                {
                    WinForms.MessageBox.Show(@"The maximum time allowed is 31 days, and the minimum time allowed is one minute", "Hourly Interval",
                        WinForms.MessageBoxButtons.OK, WinForms.MessageBoxIcon.Warning);
                    return;
                }

                this._hourlyInterval = value;
                this.OnPropertyChanged(nameof(this.HourlyInterval));
                this.IsDirty = true;
            }
        }

        /// <summary>
        /// Passed to TaskSchedule as the expiry and saved with the other settings; this setter does
        /// not validate it.
        /// </summary>
        public DateTime ExpiryDate
        {
            get => this._expiryDate;
            set
            {
                this._expiryDate = value;
                this.OnPropertyChanged(nameof(this.ExpiryDate));
                this.IsDirty = true;
            }
        }

        /// <summary>
        /// When true, CreateStartBatchFile appends the export command after the scan lines.
        /// </summary>
        public bool ExportAfterScanCompleted
        {
            get => this._exportAfterScanCompleted;
            set
            {
                this._exportAfterScanCompleted = value;
                this.OnPropertyChanged(nameof(this.ExportAfterScanCompleted));
                this.IsDirty = true;
            }
        }

        /// <summary>
        /// Holds the folder for both the per-scan output files and the export file; CanSave needs
        /// it to be non-blank, and Save needs it to exist.
        /// </summary>
        public string OutputFolder
        {
            get => this._outputFolder;
            set
            {
                this._outputFolder = value;
                this.OnPropertyChanged(nameof(this.OutputFolder));
                this.IsDirty = true;
            }
        }

        /// <summary>
        /// Always seven entries in the order Sunday to Saturday; RestoreDefaults and both loaders,
        /// as well as SaveMachineSettings, address the days by index 0 to 6.
        /// </summary>
        public IList<SelectableWeekDay> ActiveDaysOfTheWeek { get; private set; }

        #endregion

        #region | Commands |

        public ICommand SaveCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand SelectOutputFolderCommand { get; private set; }
        public ICommand DeleteScanItemCommand { get; private set; }
        public ICommand EditScanItemCommand { get; private set; }
        public ICommand StopScanCommand { get; private set; }
        public ICommand StartScanCommand { get; private set; }
        public ICommand DeleteScanCommand { get; private set; }
        public ICommand RestoreDefaultsCommand { get; private set; }

        #endregion

        #region | Private Methods |

        /// <summary>
        /// Order matters: the view, the day list and the time lists must exist before
        /// LoadMachineSettings, whose setters write into them by index.
        /// </summary>
        private void Initialize()
        {
            // Ensure that the selected scan has output (most users forget this step)
            this.ExportAfterScanCompleted = true;

            // Get the application and data-store folders
            this._scanWinFolder = GetApplicationFolder();
            // Assigned to the field, bypassing the setter, so this default raises no notification
            // and does not mark the model dirty.
            this._outputFolder = GetDataStoreFolder();

            // Create the ICollectionView and setup sorting where applicable
            this.ScheduledScansView = CollectionViewSource.GetDefaultView(this._scheduledScans);
            // Cleared first so only the three sort keys below apply, in order: discovery method,
            // then scan, then authentication.
            this.ScheduledScansView.SortDescriptions.Clear();
            this.ScheduledScansView.SortDescriptions.Add(
                new SortDescription(nameof(ScanConfig.DiscoveryMethodDisplayValue), ListSortDirection.Ascending));
            this.ScheduledScansView.SortDescriptions.Add(new SortDescription(nameof(ScanConfig.ScanDisplayValue), ListSortDirection.Ascending));
            this.ScheduledScansView.SortDescriptions.Add(new SortDescription(nameof(ScanConfig.ScanAuthenticationDisplayValue), ListSortDirection.Ascending));

            // Create the Day Of The Week In Both Dictionaries
            var recurringSunday = new SelectableWeekDay(DaysOfTheWeek.Sunday, false);
            // Each day's PropertyChanged, for any property, sets IsDirty.
            recurringSunday.PropertyChanged += this.SelectedDayUpdated;

            var recurringMonday = new SelectableWeekDay(DaysOfTheWeek.Monday, false);
            recurringMonday.PropertyChanged += this.SelectedDayUpdated;

            var recurringTuesday = new SelectableWeekDay(DaysOfTheWeek.Tuesday, false);
            recurringTuesday.PropertyChanged += this.SelectedDayUpdated;

            var recurringWednesday = new SelectableWeekDay(DaysOfTheWeek.Wednesday, false);
            recurringWednesday.PropertyChanged += this.SelectedDayUpdated;

            var recurringThursday = new SelectableWeekDay(DaysOfTheWeek.Thursday, false);
            recurringThursday.PropertyChanged += this.SelectedDayUpdated;

            var recurringFriday = new SelectableWeekDay(DaysOfTheWeek.Friday, false);
            recurringFriday.PropertyChanged += this.SelectedDayUpdated;

            var recurringSaturday = new SelectableWeekDay(DaysOfTheWeek.Saturday, false);
            recurringSaturday.PropertyChanged += this.SelectedDayUpdated;

            // The list order fixes the indices used elsewhere: 0 is Sunday and 6 is Saturday.
            this.ActiveDaysOfTheWeek = new List<SelectableWeekDay>
            {
                recurringSunday,
                recurringMonday,
                recurringTuesday,
                recurringWednesday,
                recurringThursday,
                recurringFriday,
                recurringSaturday
            };

            // Create the hour series
            this.TimeSlotHours = new List<int>();
            // Twenty-four entries, 0 to 23 inclusive.
            for (var i = 0; i <= 23; i++)
            {
                this.TimeSlotHours.Add(i);
            }

            // Create the min time hours
            this.TimeSlotMinHours = new List<int>();
            // Starts at 1, so 23 entries, 1 to 23.
            for (var i = 1; i <= 23; i++)
            {
                this.TimeSlotMinHours.Add(i);
            }

            // Create the interval series
            this.TimeSlotMinutes = new List<int> { 0, 15, 30, 45 };

            // Loaded last so the setters have every list to write into and the dirty flag can be
            // cleared at the end.
            this.LoadMachineSettings();
        }

        /// <summary>
        /// Does not check which property changed; any change on a day marks the model dirty.
        /// </summary>
        private void SelectedDayUpdated(object sender, PropertyChangedEventArgs e)
        {
            this.IsDirty = true;
        }

        /// <summary>
        /// Initialize the Commands
        /// </summary>
        private void InitializeCommands()
        {
            // Output Folder
            this.SelectOutputFolderCommand = new RelayCommand(
                x =>
                {
                    // No CanExecute is given, so folder selection is always available.
                    this.SelectOutputFolder();
                });

            // Restore Defaults
            this.RestoreDefaultsCommand = new RelayCommand(
                x =>
                {
                    // Enabled only while the task is idle; see CanRestoreDefaults.
                    this.RestoreDefaults();
                },
                x => this.CanRestoreDefaults());

            // Save
            this.SaveCommand = new RelayCommand(
                x =>
                {
                    // CanSave re-reads the scheduler state each time it is evaluated.
                    this.Save();
                },
                x => this.CanSave());

            // Cancel
            this.CancelCommand = new RelayCommand(
                x =>
                {
                    // Enabled only when the task is idle and there are unsaved changes.
                    this.Cancel();
                },
                x => this.CanCancel());

            // Delete Selected Scan Task
            this.DeleteScanItemCommand = new RelayCommand(
                x =>
                {
                    // Enabled only while a scan is selected; the confirmation happens inside
                    // DeleteScanItem.
                    this.DeleteScanItem();
                },
                x => this.SelectedScheduledScan != null);

            // Edit Selected Scan Task
            this.EditScanItemCommand = new RelayCommand(
                x =>
                {
                    this.EditScanItem();
                },
                x => this.SelectedScheduledScan != null);

            // Start Scan Task
            this.StartScanCommand = new RelayCommand(
                x =>
                {
                    // Start needs the task to exist and be idle; Stop below needs it to exist and
                    // not be idle, so at most one of the two is enabled at a time.
                    StartScan();
                },
                x => this.IsTaskScheduleInitialized && this.IsTaskScheduleIdle);

            // Stop Scan Task
            this.StopScanCommand = new RelayCommand(
                x =>
                {
                    StopScan();
                },
                x => this.IsTaskScheduleInitialized && !this.IsTaskScheduleIdle);

            // Delete Scan Task
            this.DeleteScanCommand = new RelayCommand(
                x =>
                {
                    // Removes the whole scheduled task, not a single scan; it needs the task to
                    // exist and be idle.
                    this.Delete();
                },
                x => this.IsTaskScheduleInitialized && this.IsTaskScheduleIdle);
        }

        /// <summary>
        /// Start a scheduled scan task
        /// </summary>
        private static void StartScan()
        {
            // Clear any pending cancellation of the scan
            Options.Instance.CancelInProgressScan = false;

            // The flag is cleared before the task starts, so a cancel request left over from an
            // earlier stop does not apply to the new run.
            TaskSchedulerHelper.StartTask();
        }

        /// <summary>
        /// Cancel's a scheduled scan task
        /// </summary>
        private static void StopScan()
        {
            // Bypass the confirmation dialog to cancel the scan
            Options.Instance.CancelInProgressScan = true;

            // The flag is set before the task is stopped.
            TaskSchedulerHelper.StopTask();
        }

        /// <summary>
        /// Update the dispatcher timer keeping the tick-tock in time
        /// </summary>
        private void DispatcherTimerTick(object sender, EventArgs e)
        {
            // Only re-raises PropertyChanged; all actual state is read by the property getters.
            this.UpdateTaskStats();
        }

        /// <summary>
        /// Open the browser and select a valid output folder
        /// </summary>
        private void SelectOutputFolder()
        {
            // The dialog opens at the current output folder and may create a new one.
            var folderBrowserDialog = new WinForms.FolderBrowserDialog
            {
                ShowNewFolderButton = true,
                SelectedPath = this.OutputFolder
            };

            // Any result other than OK leaves OutputFolder unchanged; OK goes through the setter
            // and so marks the model dirty.
            if (folderBrowserDialog.ShowDialog() == WinForms.DialogResult.OK)
            {
                this.OutputFolder = folderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Occurs when the edit link is requested for a scan
        /// </summary>
        /// <param name="scan"></param>
        private void OnEditScanRequested(ScanConfig scan)
        {
            // With no subscriber nothing happens.
            this.EditScanRequested?.Invoke(this, scan);
        }

        /// <summary>
        /// Handles updating the scan from the UI.
        /// Currently used to update if the schedule is enabled.
        /// </summary>
        /// <param name="sender">The sending <see cref="ScanConfig"/> control.</param>
        /// <param name="e">The event arguments.</param>
        private void OnScanConfigOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to IsScheduleEnabled mark the model dirty; changes to other config
            // properties do not.
            if (e.PropertyName.Equals(nameof(ScanConfig.IsScheduleEnabled)))
            {
                this.IsDirty = true;
            }
        }

        /// <summary>
        /// Gets a scan item by name
        /// </summary>
        /// <param name="scanConfig">The scan configuration.</param>
        /// <returns>A <see cref="ScanConfig"/> or <c>null</c> if not found</returns>
        private ScanConfig GetScanItem(ScanConfig scanConfig)
        {
            // A null argument returns null, so lookups never compare against null.
            if (scanConfig == null)
            {
                return null;
            }

            // Try get the match
            return this._scheduledScans.FirstOrDefault(item => item.Equals(scanConfig));
        }

        /// <summary>
        /// Edit the selected scan item
        /// </summary>
        private void EditScanItem()
        {
            // Passes the selected config itself, not a copy, to subscribers.
            this.OnEditScanRequested(this.SelectedScheduledScan);
        }

        /// <summary>
        /// Delete the selected scan item
        /// </summary>
        private void DeleteScanItem()
        {
            // The message names the selected scan by its discovery method description.
            var result = WinForms.MessageBox.Show($"Are you sure you want to remove the selected scan '{this.SelectedScheduledScan.DiscoveryMethod.GetDescription()}'?", "Delete Scan", WinForms.MessageBoxButtons.YesNo, WinForms.MessageBoxIcon.Exclamation);

            if (result != WinForms.DialogResult.Yes)
            {
                return;
            }

            // Unsubscribed before removal so the removed config can no longer mark the model
            // dirty; the removal itself does not set IsDirty.
            this.SelectedScheduledScan.PropertyChanged -= this.OnScanConfigOnPropertyChanged;
            this._scheduledScans.Remove(this.SelectedScheduledScan);
        }

        /// <summary>
        /// Restore the default settings
        /// </summary>
        private void RestoreDefaults()
        {
            // Every value here goes through its setter, so after this call IsDirty is true and
            // each change is notified.
            this.ExpiryDate = DateTime.Today.AddYears(1);
            // Today at 10:00:00; Save later keeps only the hour and minute.
            this.StartTime = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 10, 0, 0);
            // Duration is set before interval; with 6 and 5 the defaults pass CanSave's rule that
            // the interval must not exceed the duration.
            this.HourlyDuration = 6;
            this.HourlyInterval = 5;
            this.ExportAfterScanCompleted = true;
            // The defaults select Monday to Friday.
            this.ActiveDaysOfTheWeek[0].IsActive = false;       // Sun
            this.ActiveDaysOfTheWeek[1].IsActive = true;        // Mon
            this.ActiveDaysOfTheWeek[2].IsActive = true;        // Tue
            this.ActiveDaysOfTheWeek[3].IsActive = true;        // Wed
            this.ActiveDaysOfTheWeek[4].IsActive = true;        // Thu
            this.ActiveDaysOfTheWeek[5].IsActive = true;        // Fri
            this.ActiveDaysOfTheWeek[6].IsActive = false;       // Sat

            // The same data-store folder that Initialize put in the field, now assigned through
            // the setter.
            this.OutputFolder = DataStore.Instance.DATASTOREFOLDERPATH;
        }

        /// <summary>
        /// Determines if can restore defaults
        /// </summary>
        /// <returns></returns>
        private bool CanRestoreDefaults()
        {
            // Only checks that the task is idle, not whether anything has changed.
            return this.IsTaskScheduleIdle;
        }

        /// <summary>
        /// Cancel changes
        /// </summary>
        private bool CanCancel()
        {
            // Cancel needs both an idle task and unsaved changes.
            return this.IsTaskScheduleIdle && this.IsDirty;
        }

        /// <summary>
        /// Save changes
        /// </summary>
        private bool CanSave()
        {
            // Only checks that the folder is not blank; Save checks that it exists.
            var isOutputFolderValid = !string.IsNullOrWhiteSpace(this.OutputFolder);

            // Whatever rule that helper applies to the seven days has to pass before saving.
            var isDaysOfTheWeekValid = SelectableWeekDayListHelper.IsValid(this.ActiveDaysOfTheWeek);

            // Duration must be between 1 and 24 inclusive.
            var isDurationValid = this.HourlyDuration >= HourlyDurationLowerLimit && this.HourlyDuration <= HourlyDurationUpperLimit;
            // For example, with a duration of 6 an interval of 5 or 6 passes and 7 fails; the
            // interval must also be between 1 and 744.
            var isIntervalValid = this.HourlyInterval >= HourlyIntervalLowerLimit && this.HourlyInterval <= HourlyIntervalUpperLimit && this.HourlyInterval <= this.HourlyDuration;

            // Reads the scheduler state again each time CanExecute is evaluated.
            var isTaskScheduleIdle = this.IsTaskScheduleIdle;

            return isOutputFolderValid &&
                   isDaysOfTheWeekValid &&
                   isDurationValid &&
                   isIntervalValid &&
                   isTaskScheduleIdle;

        }


        /// <summary>
        /// Saving the scan task settings
        /// </summary>
        private void Save()
        {
            // The loop runs again only when registration reports invalid credentials; each pass
            // re-checks the folder, asks for the account again and rewrites the batch file.
            while (true)
            {
                // Ensure the output directory exists before even trying to save or we may lose the scan task information
                if (!Directory.Exists(this.OutputFolder))
                {
                    // Save stops here without registering the task or writing any settings.
                    var message = $"The following output folder does not exist " + Environment.NewLine + Environment.NewLine;
                    message += this.OutputFolder + Environment.NewLine + Environment.NewLine;
                    message += "Please enter a valid output path";

                    WinForms.MessageBox.Show(message, ScanWinUiStringConsts.INVALIDPATH, WinForms.MessageBoxButtons.OK, WinForms.MessageBoxIcon.Warning);
                    return;
                }

                string username;
                string password;
                // The dialog is owned by the main window; the account it returns is passed to the
                // task and is not written to the settings file.
                var authenticationDialog = new AuthenticationDialog { Owner = Application.Current.MainWindow };
                // ShowDialog returns a nullable bool, so closing the dialog or cancelling (false
                // or null) ends Save.
                if (authenticationDialog.ShowDialog() == true)
                {
                    username = authenticationDialog.Username;
                    password = authenticationDialog.Password;
                }
                else
                {
                    return;
                }

                // The batch file is written before the task is registered, so a failed
                // registration still leaves the new batch file on disk.
                var scanFolder = this.CreateStartBatchFile();

                // Starts from every day and removes the ones that are not active.
                var selectedDays = DaysOfTheWeek.AllDays;
                foreach (var weekDay in this.ActiveDaysOfTheWeek)
                {
                    // XOR clears a day's bits only if AllDays includes them; each day is visited
                    // once, so no bit is toggled back on.
                    if (weekDay.IsActive == false)
                    {
                        // Remove the day if not enabled
                        selectedDays ^= weekDay.DayOfTheWeek;
                    }
                }

                // Uses today's date with the chosen hour and minute and zero seconds, for example
                // 10 and 30 give today at 10:30:00. Going through the setter marks the model dirty
                // again.
                this.StartTime = new DateTime(
                    DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day,
                    this.StartTimeHours, this.StartTimeMinutes, 0, DateTimeKind.Unspecified);

                // Create the scheduled task
                var taskSchedule = new TaskSchedule(
                this.GenerateTaskDescription(),
                    selectedDays,
                    this.StartTime,
                    this.HourlyInterval,
                    this.HourlyDuration,
                    this.ExpiryDate,
                    scanFolder,
                    BatchStart,
                    username,
                    password);

                // The result decides whether to finish, ask again or give up.
                var result = TaskSchedulerHelper.AddScheduledTask(taskSchedule);

                switch (result)
                {
                    case Enums.TaskSchedulerSaveResults.Success:
                        break;

                    case Enums.TaskSchedulerSaveResults.InvalidCredentials:
                        // Goes back to the top of the loop to ask for the account again.
                        continue;

                    default:
                        // Any other result leaves Save without writing machine settings.
                        return;
                }

                // Reached only after Success; the break inside the switch leaves just the switch,
                // and this one leaves the loop.
                break;
            }

            // Settings are written only after the task has been registered; this step also commits
            // each config's state.
            this.SaveMachineSettings();
        }

        /// <summary>
        /// Cancel any changes
        /// </summary>
        private void Cancel()
        {
            // Days are cleared first; every load path that reaches the days sets all seven, but in
            // design mode they stay cleared.
            foreach (var selectableWeekDay in this.ActiveDaysOfTheWeek)
            {
                selectableWeekDay.IsActive = false;
            }

            // Each config goes back to the state last committed by AddScanItem or
            // SaveMachineSettings before the reload.
            foreach (var config in this._scheduledScans)
            {
                config.ResetState();
            }

            // The reload reassigns every field; configs from the file that equal ones already
            // listed are skipped by AddScanItem.
            this.LoadMachineSettings();
        }

        /// <summary>
        /// Delete any schedules
        /// </summary>
        private void Delete()
        {
            // Only FileNotFoundException is caught; other exceptions from the helper reach the
            // caller.
            try
            {
                TaskSchedulerHelper.DeleteScheduledTask();
            }
            catch (FileNotFoundException fileNotFoundException)
            {
                // The exception's message is shown, and finally still runs after this return.
                WinForms.MessageBox.Show(fileNotFoundException.Message, "Delete Task", WinForms.MessageBoxButtons.OK, WinForms.MessageBoxIcon.Error);
                return;
            }
            finally
            {
                // Runs whether deletion succeeded or failed, so the model is always left dirty and
                // Cancel can be used.
                this.IsDirty = true;
            }
        }

        /// <summary>
        /// Saves the current scan settings.
        /// </summary>
        private void SaveMachineSettings()
        {
            // The seven days and the scan list are filled in after this initializer.
            var scanSettingsStore = new ScanSettingsStore
            {
                TaskExpiryDate = this.ExpiryDate,
                TaskStartTime = this.StartTime,
                TaskHourlyDuration = this.HourlyDuration,
                TaskHourlyInterval = this.HourlyInterval,
                TaskOutputFolder = this.OutputFolder,
                TaskExportAfterScanCompleted = this.ExportAfterScanCompleted
            };

            // Indices 0 to 6 map Sunday to Saturday, matching the order in Initialize.
            scanSettingsStore.RecuringDays.TaskRecuringSunday = this.ActiveDaysOfTheWeek[0].IsActive;
            scanSettingsStore.RecuringDays.TaskRecuringMonday = this.ActiveDaysOfTheWeek[1].IsActive;
            scanSettingsStore.RecuringDays.TaskRecuringTuesday = this.ActiveDaysOfTheWeek[2].IsActive;
            scanSettingsStore.RecuringDays.TaskRecuringWednesday = this.ActiveDaysOfTheWeek[3].IsActive;
            scanSettingsStore.RecuringDays.TaskRecuringThursday = this.ActiveDaysOfTheWeek[4].IsActive;
            scanSettingsStore.RecuringDays.TaskRecuringFriday = this.ActiveDaysOfTheWeek[5].IsActive;
            scanSettingsStore.RecuringDays.TaskRecuringSaturday = this.ActiveDaysOfTheWeek[6].IsActive;

            // Built in the same order as the collection, not the sorted view.
            var scanConfigItems = new List<ScanConfigItem>();

            foreach (var scanConfig in this._scheduledScans)
            {
                // Committing here makes this saved state the one a later Cancel returns to.
                scanConfig.CommitState();

                var scanConfigItem = new ScanConfigItem
                {
                    AdDomain = scanConfig.AdDomain,
                    Device = scanConfig.Device,
                    DeviceFile = scanConfig.DeviceFile,
                    ForceReScan = scanConfig.ForceReScan,
                    IncludeAutodesk = scanConfig.IncludeAutodesk,
                    IncludeSerialNumbers = scanConfig.IncludeSerialNumbers,
                    IncludeSiemens = scanConfig.IncludeSiemens,
                    IncludeSoftwareLastUsed = scanConfig.IncludeSoftwareLastUsed,
                    IncludeSoftwareLog = scanConfig.IncludeSoftwareLog,
                    IpRange_End = scanConfig.IpRange_End,
                    IpRange_Start = scanConfig.IpRange_Start,
                    IsActiveDirectoryScan = scanConfig.IsActiveDirectoryScan,
                    IsDeviceListScan = scanConfig.IsDeviceListScan,
                    IsDiscoverOnly = scanConfig.IsDiscoverOnly,
                    IsIndividualDeviceScan = scanConfig.IsIndividualDeviceScan,
                    IsIpRangeScan = scanConfig.IsIpRangeScan,
                    IsScheduleEnabled = scanConfig.IsScheduleEnabled,
                    IsWindowsIntegrated = scanConfig.IsWindowsIntegrated,
                };

                // If encryption throws, the fields not yet assigned are left unset and the item is
                // still saved.
                try
                {
                    scanConfigItem.UserName = EncryptionHelper.EncryptString(scanConfig.UserName);
                    scanConfigItem.Password = EncryptionHelper.EncryptString(scanConfig.Password);
                }
                catch
                {
                    // Ignore
                }

                // Copied outside the try, so the ID is kept even when encryption fails.
                scanConfigItem.ScanId = scanConfig.ScanId;

                scanConfigItems.Add(scanConfigItem);
            }

            scanSettingsStore.ScanConfigs = scanConfigItems;

            // Written to the same path that LoadMachineSettings reads.
            XmlHelper.WriteToXmlFile(Path.Combine(CommonHelpers.GetScanWinProgramDataFolder(), "ScanSettings.xml"), scanSettingsStore,
                false);
        }

        /// <summary>
        /// Resets the dirty status on the model and user interface.
        /// </summary>
        private void ResetDirtyFlag()
        {
            // Called last in both loaders so the setter calls made while loading do not count as
            // unsaved changes.
            this.IsDirty = false;
        }

        /// <summary>
        /// Load the last used scheduler settings.
        /// </summary>
        private void LoadUserSettings()
        {
            // This loader is called only from LoadMachineSettings, when the XML settings file is
            // missing.
            if (this.IsInDesignMode)
            {
                return;
            }

            // Defaults apply when no task exists or when the stored expiry is DateTime.MinValue;
            // in that case the dirty flag is not cleared.
            if (!this.IsTaskScheduleInitialized || Settings.Default.TaskExpiryDate == DateTime.MinValue)
            {
                this.RestoreDefaults();
                return;
            }

            // These setters can show warning boxes if the stored duration or interval is out of
            // range, and that field then keeps its previous value.
            this.ExpiryDate = Settings.Default.TaskExpiryDate;
            this.StartTime = Settings.Default.TaskStartTime;
            this.HourlyDuration = Settings.Default.TaskHourlyDuration;
            this.HourlyInterval = Settings.Default.TaskHourlyInterval;
            this.OutputFolder = Settings.Default.TaskOutputFolder;
            this.ExportAfterScanCompleted = Settings.Default.TaskExportAfterScanCompleted;
            this.ActiveDaysOfTheWeek[0].IsActive = Settings.Default.TaskRecuringSunday;
            this.ActiveDaysOfTheWeek[1].IsActive = Settings.Default.TaskRecuringMonday;
            this.ActiveDaysOfTheWeek[2].IsActive = Settings.Default.TaskRecuringTuesday;
            this.ActiveDaysOfTheWeek[3].IsActive = Settings.Default.TaskRecuringWednesday;
            this.ActiveDaysOfTheWeek[4].IsActive = Settings.Default.TaskRecuringThursday;
            this.ActiveDaysOfTheWeek[5].IsActive = Settings.Default.TaskRecuringFriday;
            this.ActiveDaysOfTheWeek[6].IsActive = Settings.Default.TaskRecuringSaturday;

            // A null list just means no scans are loaded.
            if (Settings.Default.TaskScanItems != null)
            {
                // An item that fails to parse is skipped, and the exception is only written to the
                // console.
                foreach (var scanItem in Settings.Default.TaskScanItems)
                {
                    try
                    {
                        // Create the config and add to scans
                        this.AddScanItem(ScanConfig.FromXml(scanItem));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }
            }

            // A blank stored folder is replaced by the data-store folder.
            if (string.IsNullOrWhiteSpace(this.OutputFolder))
            {
                this.OutputFolder = DataStore.Instance.DATASTOREFOLDERPATH;
            }

            // Only reached on the path that loaded stored values.
            this.ResetDirtyFlag();
        }

        /// <summary>
        /// Loads the machine-wide settings.
        /// </summary>
        private void LoadMachineSettings()
        {
            // Called from Initialize and Cancel; every other path ends by clearing the dirty flag
            // or by restoring defaults.
            if (this.IsInDesignMode)
            {
                return;
            }

            // The same path SaveMachineSettings writes.
            var scanSettingsFilePath = Path.Combine(CommonHelpers.GetScanWinProgramDataFolder(), "ScanSettings.xml");

            // Without a scheduled task the file is ignored and defaults are used; the dirty flag
            // is then not cleared.
            if (!this.IsTaskScheduleInitialized)
            {
                this.RestoreDefaults();
                return;
            }

            // Falls back to the older application settings when no XML file exists.
            if (!File.Exists(scanSettingsFilePath))
            {
                this.LoadUserSettings();
                return;
            }

            // A null result is treated as an unreadable file.
            var scanSettingStore = XmlHelper.ReadFromXmlFile<ScanSettingsStore>(scanSettingsFilePath);

            if (scanSettingStore == null)
            {
                // The file is deleted before defaults are restored, so the next load goes to the
                // application-settings fallback.
                File.Delete(scanSettingsFilePath);
                this.RestoreDefaults();
                return;
            }

            // The setters can show range warnings as in LoadUserSettings, and each one marks the
            // model dirty until the reset at the end.
            this.ExpiryDate = scanSettingStore.TaskExpiryDate;
            this.StartTime = scanSettingStore.TaskStartTime;
            this.HourlyDuration = scanSettingStore.TaskHourlyDuration;
            this.HourlyInterval = scanSettingStore.TaskHourlyInterval;
            this.OutputFolder = scanSettingStore.TaskOutputFolder;
            this.ExportAfterScanCompleted = scanSettingStore.TaskExportAfterScanCompleted;
            this.ActiveDaysOfTheWeek[0].IsActive = scanSettingStore.RecuringDays.TaskRecuringSunday;
            this.ActiveDaysOfTheWeek[1].IsActive = scanSettingStore.RecuringDays.TaskRecuringMonday;
            this.ActiveDaysOfTheWeek[2].IsActive = scanSettingStore.RecuringDays.TaskRecuringTuesday;
            this.ActiveDaysOfTheWeek[3].IsActive = scanSettingStore.RecuringDays.TaskRecuringWednesday;
            this.ActiveDaysOfTheWeek[4].IsActive = scanSettingStore.RecuringDays.TaskRecuringThursday;
            this.ActiveDaysOfTheWeek[5].IsActive = scanSettingStore.RecuringDays.TaskRecuringFriday;
            this.ActiveDaysOfTheWeek[6].IsActive = scanSettingStore.RecuringDays.TaskRecuringSaturday;

            // A null list just means no scans are loaded.
            if (scanSettingStore.ScanConfigs != null)
            {
                foreach (var scanConfigItem in scanSettingStore.ScanConfigs)
                {
                    // Builds a new config from the stored item, field by field, mirroring
                    // SaveMachineSettings.
                    var config = new ScanConfig
                    {
                        AdDomain = scanConfigItem.AdDomain,
                        Device = scanConfigItem.Device,
                        DeviceFile = scanConfigItem.DeviceFile,
                        ForceReScan = scanConfigItem.ForceReScan,
                        IncludeAutodesk = scanConfigItem.IncludeAutodesk,
                        IncludeSerialNumbers = scanConfigItem.IncludeSerialNumbers,
                        IncludeSiemens = scanConfigItem.IncludeSiemens,
                        IncludeSoftwareLastUsed = scanConfigItem.IncludeSoftwareLastUsed,
                        IncludeSoftwareLog = scanConfigItem.IncludeSoftwareLog,
                        IpRange_End = scanConfigItem.IpRange_End,
                        IpRange_Start = scanConfigItem.IpRange_Start,
                        IsActiveDirectoryScan = scanConfigItem.IsActiveDirectoryScan,
                        IsDeviceListScan = scanConfigItem.IsDeviceListScan,
                        IsDiscoverOnly = scanConfigItem.IsDiscoverOnly,
                        IsIndividualDeviceScan = scanConfigItem.IsIndividualDeviceScan,
                        IsIpRangeScan = scanConfigItem.IsIpRangeScan,
                        IsScheduleEnabled = scanConfigItem.IsScheduleEnabled,
                        IsWindowsIntegrated = scanConfigItem.IsWindowsIntegrated,
                    };

                    // If decryption throws, the fields not yet assigned stay unset and the config
                    // is still added.
                    try
                    {
                        config.UserName = EncryptionHelper.DecryptString(scanConfigItem.UserName);
                        config.Password = EncryptionHelper.DecryptString(scanConfigItem.Password);
                    }
                    catch
                    {
                        // Ignore
                    }

                    // Assigned outside the try so the ID survives a decryption failure.
                    config.ScanId = scanConfigItem.ScanId;

                    // AddScanItem commits the config's state and skips it if an equal config is
                    // already listed, as happens on a reload after Cancel.
                    this.AddScanItem(config);
                }
            }

            // A blank stored folder falls back to the data-store folder.
            if (string.IsNullOrWhiteSpace(this.OutputFolder))
            {
                this.OutputFolder = DataStore.Instance.DATASTOREFOLDERPATH;
            }

            // Clears the flag set by the setters above.
            this.ResetDirtyFlag();
        }

        /// <summary>
        /// Create the start batch file whenever schedule settings are changed
        /// </summary>
        private string CreateStartBatchFile()
        {
            // The program data folder is both where the batch file goes and the folder returned
            // for the task to use.
            var scanFolder = CommonHelpers.GetScanWinProgramDataFolder();

            var startBatchFilePath = Path.Combine(scanFolder, BatchStart);

            // Creates the folder first so the StreamWriter below can open the file.
            if (!Directory.Exists(scanFolder))
            {
                Directory.CreateDirectory(scanFolder);
            }

            // Create a batch file which represents the scan command arguments
            using (var outputFile = new StreamWriter(startBatchFilePath))
            {
                // The StreamWriter overwrites any earlier file, so each save writes it from
                // scratch in collection order; with nothing enabled and no export the file is
                // empty.
                foreach (var config in this._scheduledScans)
                {
                    // Configs with scheduling turned off get no line.
                    if (!config.IsScheduleEnabled)
                    {
                        continue;
                    }

                    // An exception here, for example from a config with no scan type, escapes
                    // before the task is registered.
                    var command = this.GenerateScanWinCommand(config);
                    outputFile.WriteLine(command);
                }

                // After running all of the scans, run the export command 
                if (this.ExportAfterScanCompleted)
                {
                    // Written last so the export runs after every scan line.
                    var command = this.GenerateExportCommand();
                    outputFile.WriteLine(command);
                }
            }

            // Returns the folder, not the file path; Save passes it with the batch file name to
            // TaskSchedule.
            return scanFolder;
        }

        /// <summary>
        /// Generate a description used for the task scheduler.
        /// </summary>
        /// <returns>The generated description.</returns>
        private string GenerateTaskDescription()
        {
            // For enabled scans AD corp.local and SD pc1 the result is "Configured Scans (2)  --
            // AD-corplocal  -- SD-pc1 ".
            var allTasks = new StringBuilder();

            foreach (var scanConfig in this._scheduledScans)
            {
                if (!scanConfig.IsScheduleEnabled)
                {
                    continue;
                }

                // Throws if an enabled config has no scan type set.
                var taskName = GenerateUniqueTaskName(scanConfig);
                allTasks.Append(" -- " + taskName + " ");
            }

            // Counts only enabled configs, matching the names appended above.
            var totalCount = this._scheduledScans.Count(x => x.IsScheduleEnabled);

            return $"Configured Scans ({totalCount}) {allTasks}";
        }

        /// <summary>
        /// Generates a name for the ScanWin task used in identifying the scan.
        /// </summary>
        /// <param name="scanConfig">The scan config.</param>
        /// <returns>A name string.</returns>
        private static string GenerateUniqueTaskName(ScanConfig scanConfig)
        {
            // The first matching type wins, checked in the order AD, IP range, device list, single
            // device.
            if (scanConfig.IsActiveDirectoryScan)
            {
                return "AD-" + StripCharsFromUniqueName(scanConfig.AdDomain);
            }

            if (scanConfig.IsIpRangeScan)
            {
                return "IP-" + StripCharsFromUniqueName(scanConfig.IpRange_Start) + StripCharsFromUniqueName(scanConfig.IpRange_End);
            }

            if (scanConfig.IsDeviceListScan)
            {
                // Only the device file's name without folder or extension is used.
                var deviceFileName = Path.GetFileNameWithoutExtension(scanConfig.DeviceFile);
                return "DL-" + StripCharsFromUniqueName(deviceFileName);
            }

            if (scanConfig.IsIndividualDeviceScan)
            {
                return "SD-" + StripCharsFromUniqueName(scanConfig.Device);
            }

            // Reached when no scan type flag is set; the exception reaches Save through the batch
            // file or description code.
            throw new InvalidOperationException("No valid scan type defined");
        }

        /// <summary>
        /// Removes unused characters from a unique name.
        /// </summary>
        /// <param name="str">The string</param>
        /// <returns>A string without the invalid characters.</returns>
        private static string StripCharsFromUniqueName(string str)
        {
            // Null or empty gives an empty string, so the name is just the prefix.
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }

            // Dots are removed before commas become dots, so "a, b" gives "a._b" and commas
            // survive as dots.
            return str
                .Replace("\"", "")
                .Replace(" ", "_")
                .Replace("=", "-")
                .Replace(".", "")
                .Replace(",", ".");
        }

        /// <summary>
        /// Escapes a value written unquoted into the batch file so it cannot run further commands.
        /// </summary>
        private static string EscapeBatchValue(string value)
        {
            // Null or empty comes back unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // Line breaks are dropped so a value cannot begin a new batch line. The caret is
            // doubled first so carets added for &, |, < and > are not doubled again, and % becomes
            // %% because cmd expands single percent signs in batch files; for example a&b becomes
            // a^&b.
            return value
                .Replace("\r", "")
                .Replace("\n", "")
                .Replace("\"", "")
                .Replace("^", "^^")
                .Replace("&", "^&")
                .Replace("|", "^|")
                .Replace("<", "^<")
                .Replace(">", "^>")
                .Replace("%", "%%");
        }

        /// <summary>
        /// Escapes a value written between quotes into the batch file so it cannot run further commands.
        /// </summary>
        private static string EscapeQuotedBatchValue(string value)
        {
            // Null or empty comes back unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // Inside quotes, cmd treats &, |, < and > literally, so only line breaks, quotes and
            // percent signs need handling; removing quotes keeps a value from closing the quoted
            // argument.
            return value
                .Replace("\r", "")
                .Replace("\n", "")
                .Replace("\"", "")
                .Replace("%", "%%");
        }

        /// <summary>
        /// Generate the application command.
        /// </summary>
        /// <returns>The generated command used when the ScanWin is invoked from the command line.</returns>
        private string GenerateExportCommand()
        {
            // The export line has the quoted executable, /export, and an output path built from
            // OutputFolder and TaskName.
            var exePath = Path.Combine(this._scanWinFolder, TaskExeName);
            var command = new StringBuilder("\"" + exePath + "\" ");

            command.Append("/export ");

            // The output file name is the TaskName constant under the current output folder.
            var outputFilePath = Path.Combine(this.OutputFolder, TaskName);
            // The escaped path is quoted so spaces in the folder are kept.
            command.Append("/output=\"" + EscapeQuotedBatchValue(outputFilePath) + "\"");

            return command.ToString();
        }

        /// <summary>
        /// Builds one batch line in a fixed order: executable, credentials, scan-type switches,
        /// option switches, then /output last.
        /// </summary>
        private string GenerateScanWinCommand(ScanConfig scanConfig)
        {
            var exePath = Path.Combine(this._scanWinFolder, TaskExeName);
            var command = new StringBuilder("\"" + exePath + "\" ");

            // Configs using Windows integrated authentication get no /cred switch.
            if (!scanConfig.IsWindowsIntegrated)
            {
                string credentials;

                // A user name with an empty password is passed as plain text; any other pair,
                // including both empty, goes through the encryption helper.
                if (!string.IsNullOrEmpty(scanConfig.UserName) && string.IsNullOrEmpty(scanConfig.Password))
                {
                    credentials = scanConfig.UserName;
                }
                else
                {
                    // The result is still escaped and quoted below.
                    credentials = EncryptionHelper.EncryptCredentialsCmdSafe(scanConfig.UserName, scanConfig.Password);
                }

                // Quoted, so it uses the quoted-value escape.
                command.Append("/cred=\"" + EscapeQuotedBatchValue(credentials) + "\" ");
            }

            // The domain is passed to both /domain and /exchange, unquoted, so it uses the full
            // escape.
            if (scanConfig.IsActiveDirectoryScan)
            {
                command.Append("/domain=" + EscapeBatchValue(scanConfig.AdDomain) + " /exchange=" + EscapeBatchValue(scanConfig.AdDomain) + " ");
            }

            if (scanConfig.IsIpRangeScan)
            {
                command.Append("/iprange=" + EscapeBatchValue(scanConfig.IpRange_Start) + "-" + EscapeBatchValue(scanConfig.IpRange_End) + " ");
            }

            if (scanConfig.IsDeviceListScan)
            {
                // The device file path is quoted so spaces in it are kept.
                command.Append("/file=\"" + EscapeQuotedBatchValue(scanConfig.DeviceFile) + "\" ");
            }

            if (scanConfig.IsIndividualDeviceScan)
            {
                // Unquoted, so it uses the full escape.
                command.Append("/computer=" + EscapeBatchValue(scanConfig.Device) + " ");
            }

            // Each option flag adds its own switch; the switches are independent of one another.
            if (scanConfig.ForceReScan)
            {
                command.Append("/scanall ");
            }

            if (scanConfig.IncludeAutodesk)
            {
                command.Append("/autodesk ");
            }

            if (scanConfig.IncludeSiemens)
            {
                command.Append("/siemens ");
            }

            if (scanConfig.IncludeSoftwareLog)
            {
                command.Append("/sl ");
            }

            if (scanConfig.IncludeSoftwareLastUsed)
            {
                command.Append("/lu ");
            }

            if (scanConfig.IsDiscoverOnly)
            {
                command.Append("/do ");
            }

            // Each scan writes to OutputFolder joined with its generated name, for example
            // AD-corplocal, so two configs with the same name share an output path.
            var outputFilePath = Path.Combine(this.OutputFolder, GenerateUniqueTaskName(scanConfig));
            command.Append("/output=\"" + EscapeQuotedBatchValue(outputFilePath) + "\"");

            return command.ToString();
        }

        /// <summary>
        /// Update the task stats
        /// </summary>
        private void UpdateTaskStats()
        {
            // Raises change notifications for every task status property so bindings fetch them
            // again; reading LastRunResult also updates HasPreviouslyRan.
            this.OnPropertyChanged(nameof(this.NextRun));
            this.OnPropertyChanged(nameof(this.LastRun));
            this.OnPropertyChanged(nameof(this.LastRunResult));
            this.OnPropertyChanged(nameof(this.IsTaskScheduleIdle));
            this.OnPropertyChanged(nameof(this.IsTaskScheduleInitialized));
            this.OnPropertyChanged(nameof(this.TaskScheduleState));
        }

        /// <summary>
        /// Get the application folder path
        /// </summary>
        private static string GetApplicationFolder()
        {
            // Stored once in Initialize as the folder the executable path is built from.
            return AssemblyHelper.GetExecutingAssemblyPath();
        }

        /// <summary>
        /// Get the data-store folder
        /// </summary>
        private static string GetDataStoreFolder()
        {
            // The same data-store folder used as the fallback output folder by RestoreDefaults and
            // both loaders.
            return DataStore.Instance.DATASTOREFOLDERPATH;
        }

        #endregion
    }
}
