/*
 * Runs the main window's device browser, scanning, import, export, scheduling and theme switching,
 * and exposes the state as bindable properties and commands. Refresh loads computers from the
 * computers service and sorts them into a master list. It then copies them into the bound
 * Computers collection and recounts each category; the filter and search commands rebuild
 * Computers from that master list. Scan, import and export each run a ScanWinRunner on a
 * BackgroundWorker with UiIsEnabled false, appending its output lines to ScanLog, and their
 * completion handlers re-enable the UI, reloading after a successful scan or any import.
 * Scheduling hands the task scheduler view model a copy of the scan config, and that view model's
 * edit event pushes a scan back into the form.
 */
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using Microsoft.Win32;
using NamedPipesHelper;
using ScanWinUi.Components.TaskScheduler;
using ScanWinUi.Helpers;
using ScanWinUi.Model;
using ScanWinUi.ThemeManager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace ScanWinUi.ViewModel
{
    /// <summary>
    /// Each bindable setter raises PropertyChanged through OnPropertyChanged, so the view follows
    /// every assignment made through a property. Assignments made to a backing field directly raise
    /// nothing.
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Carries the scan outcome from Scanner_DoWork to Scanner_Completed, because the worker
        /// sets no e.Result; Scanner_Completed reads it to decide whether to reload.
        /// </summary>
        private bool _scanWasSuccessful;
        private readonly IComputersService _dataService;
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Serves as the busy flag: it is false while a refresh, a filter change, a scan, an import
        /// or an export is running. The Refresh, Export and Import commands and CanExecuteScan
        /// require it to be true, Scan_Stop requires it to be false, and Devices_Filter_Command
        /// returns early while it is false.
        /// </summary>
        public bool UiIsEnabled
        {
            get
            {
                return _uiIsEnabled;
            }
            set
            {
                _uiIsEnabled = value;
                OnPropertyChanged();
            }
        }

        #region Properties

        /// <summary>
        /// Makes sure a stop request reaches the scanner once per scan; Scan_Stop_Command sets it
        /// and Scanner_Completed clears it.
        /// </summary>
        private bool _cancelRequested;
        private bool _uiIsEnabled;
        /// <summary>
        /// Category counts written by Refresh. The filter items built in the constructor read them
        /// through getter lambdas when ResetFilters calls UpdateDisplayValue.
        /// </summary>
        private int _totalDevices;
        private int _totalScannedDevices;
        private int _totalNotScannedDevices;
        private int _totalSqlDevices;
        private int _totalExchangeDevices;
        private int _totalSoftwareDevices;
        private int _totalSerialNumberDevices;
        private int _totalSoftwareLogDevices;
        private int _totalErrorDevices;
        private int _totalSoftwareLastUsedDevices;
        private int _totalFilesDevices;
        private int _totalRegistryDevices;
        private int _totalFilesSoftwareDetailDevices;
        private string _scanLog;
        private ScanConfig _scanConfig;
        private Computer _selectedComputer;
        /// <summary>
        /// The full sorted list from the last Refresh. The filter and search commands read from it
        /// and do not change it, and Unload replaces it with an empty list.
        /// </summary>
        private List<Computer> _computers;
        /// <summary>
        /// Backing field for Computers. One collection instance is kept and its contents are
        /// cleared and refilled, so bound views get Add and Clear notifications rather than a new
        /// collection.
        /// </summary>
        private ObservableCollection<Computer> _filteredComputers;
        /// <summary>
        /// The filter most recently applied. Devices_Filter_Command skips a request that equals it,
        /// and Refresh and ResetFilters set it back to AllDevices.
        /// </summary>
        private Enums.Filters _lastFilter;
        private int _selectedTabIndex;
        private bool _isSchedulerUiEnabled;
        private ApplicationThemes _activeTheme;
        private string _searchText;

        /// <summary>
        /// Bound to the search box. Reset_Search_Command empties it, while the search command takes
        /// its text as a command parameter instead of reading this property.
        /// </summary>
        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                _searchText = value;
                OnPropertyChanged();
            }
        }

        public int TotalDevices
        {
            get
            {
                return _totalDevices;
            }
            set
            {
                _totalDevices = value;
                OnPropertyChanged();
            }
        }


        public int TotalScannedDevices
        {
            get
            {
                return _totalScannedDevices;
            }
            set
            {
                _totalScannedDevices = value;
                OnPropertyChanged();
            }
        }


        public int TotalNotScannedDevices
        {
            get
            {
                return _totalNotScannedDevices;
            }
            set
            {
                _totalNotScannedDevices = value;
                OnPropertyChanged();
            }
        }


        public int TotalSqlDevices
        {
            get
            {
                return _totalSqlDevices;
            }
            set
            {
                _totalSqlDevices = value;
                OnPropertyChanged();
            }
        }


        public int TotalExchangeDevices
        {
            get
            {
                return _totalExchangeDevices;
            }
            set
            {
                _totalExchangeDevices = value;
                OnPropertyChanged();
            }
        }


        public int TotalSoftwareDevices
        {
            get
            {
                return _totalSoftwareDevices;
            }
            set
            {
                _totalSoftwareDevices = value;
                OnPropertyChanged();
            }
        }


        public int TotalSerialNumberDevices
        {
            get
            {
                return _totalSerialNumberDevices;
            }
            set
            {
                _totalSerialNumberDevices = value;
                OnPropertyChanged();
            }
        }


        public int TotalSoftwareLogDevices
        {
            get
            {
                return _totalSoftwareLogDevices;
            }
            set
            {
                _totalSoftwareLogDevices = value;
                OnPropertyChanged();
            }
        }


        public int TotalErrorDevices
        {
            get
            {
                return _totalErrorDevices;
            }
            set
            {
                _totalErrorDevices = value;
                OnPropertyChanged();
            }
        }


        public int TotalSoftwareLastUsedDevices
        {
            get
            {
                return _totalSoftwareLastUsedDevices;
            }
            set
            {
                _totalSoftwareLastUsedDevices = value;
                OnPropertyChanged();
            }
        }

        public int TotalFilesDevices
        {
            get
            {
                return _totalFilesDevices;
            }
            set
            {
                _totalFilesDevices = value;
                OnPropertyChanged();
            }
        }


        public int TotalRegistryDevices
        {
            get
            {
                return _totalRegistryDevices;
            }
            set
            {
                _totalRegistryDevices = value;
                OnPropertyChanged();
            }
        }


        public int TotalFilesSoftwareDetailDevices
        {
            get
            {
                return _totalFilesSoftwareDetailDevices;
            }
            set
            {
                _totalFilesSoftwareDetailDevices = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Keeps the current scan log data in memory
        /// </summary>
        public string ScanLog
        {
            get
            {
                return _scanLog;
            }
            set
            {
                _scanLog = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Keeps the current scan configuration in memory
        /// </summary>
        public ScanConfig ScanConfig
        {
            get
            {
                return _scanConfig;
            }
            set
            {
                _scanConfig = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Keeps the currently selected item from the computer list
        /// </summary>
        public Computer SelectedComputer
        {
            get
            {
                return _selectedComputer;
            }
            set
            {
                _selectedComputer = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Keeps the computer list after filtering in memory
        /// </summary>
        public ObservableCollection<Computer> Computers
        {
            get
            {
                return _filteredComputers;
            }
            // Raises no change notification; it is assigned only in the constructor, and later
            // changes go through the collection's own Add and Clear events.
            private set
            {
                _filteredComputers = value;
            }
        }

        /// <summary>
        /// Gets or sets the selected tab index.
        /// </summary>
        /// <value>
        /// The selected tab index.
        /// </value>
        public int SelectedTabIndex
        {
            // Set to 0 at construction and to 1 by the edit-scan event and the import and export
            // workers. UpdateScanSchedule sets it to 2 after adding a scheduled scan.
            get
            {
                return _selectedTabIndex;
            }
            set
            {
                _selectedTabIndex = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Scheduling

        /// <summary>
        /// Gets or sets a value indicating whether this instance is scheduler UI enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is scheduler UI enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsSchedulerUiEnabled
        {
            get
            {
                return _isSchedulerUiEnabled;
            }
            set
            {
                _isSchedulerUiEnabled = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Theme Settings

        /// <summary>
        /// Gets the switch theme command.
        /// </summary>
        /// <value>
        /// The switch theme command.
        /// </value>
        public ICommand SwitchThemeCommand { get; }

        /// <summary>
        /// Gets or sets the active theme.
        /// </summary>
        /// <value>
        /// The active theme.
        /// </value>
        public ApplicationThemes ActiveTheme
        {
            get
            {
                return _activeTheme;
            }
            // The constructor writes _activeTheme directly, so its first value raises no event;
            // SwitchTheme goes through this setter.
            set
            {
                _activeTheme = value;
                OnPropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// Property change notifier
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the name of the calling property, so each
        /// setter calls this with no argument.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// A field initializer, so it is evaluated before the constructor body runs. A fresh
        /// DependencyObject is used to ask whether the XAML designer is creating the view model,
        /// which lets the constructor skip App.Current and ViewModelLocator in that case.
        /// </summary>
        private readonly bool IsInDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
        public MainViewModel(IComputersService dataService, IDialogService dialogService)
        {
            _dataService = dataService;
            _dialogService = dialogService;
            SelectedTabIndex = 0;
            Computers = new ObservableCollection<Computer>();
            // Each filter item gets a lambda that reads its count property rather than the current
            // value, so it can show the totals that Refresh sets later.
            SelectableEnum allSelectable =
                new SelectableEnum(Enums.Filters.AllDevices, () => TotalDevices);
            SelectableEnum scannedSelectable =
                new SelectableEnum(Enums.Filters.ScannedDevices, () => TotalScannedDevices);
            SelectableEnum notScannedSelectable =
                new SelectableEnum(Enums.Filters.NotScannedDevices, () => TotalNotScannedDevices);
            SelectableEnum sqlSelectable =
                new SelectableEnum(Enums.Filters.SqlDevices, () => TotalSqlDevices);
            SelectableEnum exchangeSelectable =
                new SelectableEnum(Enums.Filters.ExchangeDevices, () => TotalExchangeDevices);
            SelectableEnum softwareSelectable =
                new SelectableEnum(Enums.Filters.SoftwareDevices, () => TotalSoftwareDevices);
            SelectableEnum serialNumberSelectable =
                new SelectableEnum(Enums.Filters.SerialNumberDevices, () => TotalSerialNumberDevices);
            SelectableEnum softwareLogSelectable =
                new SelectableEnum(Enums.Filters.SoftwareLogDevices, () => TotalSoftwareLogDevices);
            SelectableEnum errorSelectable =
                new SelectableEnum(Enums.Filters.ErrorDevices, () => TotalErrorDevices, true);
            SelectableEnum softwareLastUsedSelectable =
                new SelectableEnum(Enums.Filters.SoftwareLastUsedDevices, () => TotalSoftwareLastUsedDevices);
            SelectableEnum filesSoftwareDetailSelectable =
                new SelectableEnum(Enums.Filters.FilesSoftwareDetailDevices, () => TotalFilesSoftwareDetailDevices);
            SelectableEnum filesSelectable =
                new SelectableEnum(Enums.Filters.FilesDevices, () => TotalFilesDevices);
            SelectableEnum registrySelectable =
                new SelectableEnum(Enums.Filters.RegistryDevices, () => TotalRegistryDevices);
            // The collection starts with all thirteen items, and the five removals below leave
            // eight: all, scanned, not scanned, software, serial number, software log, error and
            // software last used. The AllDevices item has to stay first, because ResetFilters
            // selects SupportedFilters[0].
            SupportedFilters = new ObservableCollection<SelectableEnum>
            {
                allSelectable, scannedSelectable, notScannedSelectable, sqlSelectable, exchangeSelectable, softwareSelectable, serialNumberSelectable,
                softwareLogSelectable, errorSelectable, softwareLastUsedSelectable, filesSelectable, registrySelectable, filesSoftwareDetailSelectable
            };
            // Remove the more complex filters from the main screen
            SupportedFilters.Remove(sqlSelectable);
            SupportedFilters.Remove(exchangeSelectable);
            SupportedFilters.Remove(filesSelectable);
            SupportedFilters.Remove(registrySelectable);
            SupportedFilters.Remove(filesSoftwareDetailSelectable);

            // _scanLog is assigned through its field, so this initial empty value raises no change
            // event.
            ScanConfig = ScanConfig.GenerateNewConfig();
            _scanLog = string.Empty;
            UiIsEnabled = true;

            // Refresh, Export and Import are allowed only while UiIsEnabled is true, and Stop only
            // while it is false. Scan_Start and Scan_Schedule use the password-box checks in
            // CanExecuteScan and CanScheduleScan, while Filter, Search, Reset, Browse and Copy
            // have no predicate.
            RefreshCommand = new RelayCommand(async x => await ExecuteRefreshCommand(), x => UiIsEnabled);
            Scan_Schedule = new RelayCommand<PasswordBox>(UpdateScanSchedule, CanScheduleScan);
            Scan_Start = new RelayCommand<PasswordBox>(Scan_Start_Command, CanExecuteScan);
            Devices_Filter = new RelayCommand<Enums.Filters>(Devices_Filter_Command);
            Devices_Search = new RelayCommand<string>(Devices_Search_Command);
            Devices_Reset = new RelayCommand(x => Reset_Search_Command());
            Devices_Export = new RelayCommand<string>(Devices_Export_Command, x => UiIsEnabled);
            Browse_DeviceFile = new RelayCommand(x => Browse_DeviceFile_Command());
            Scan_Stop = new RelayCommand(x => Scan_Stop_Command(), x => !UiIsEnabled);
            Import_Start = new RelayCommand(x => Import_Start_Command(), x => UiIsEnabled);
            ContextMenu_CopyDeviceAttribute = new RelayCommand<string>(ContextMenu_CopyDeviceAttributeCommand);
            Launch_SetTeamcenterPassword = new RelayCommand(async x => await Launch_SetTeamcenterPasswordCommand());
            SwitchThemeCommand = new RelayCommand(x => SwitchTheme());


            // In design mode the theme is fixed to Light and nothing is read from the running
            // application or the view model locator.
            if (IsInDesignMode)
            {
                _activeTheme = ApplicationThemes.Light;
            }
            else
            {
                // Starts from the theme the theme manager already has applied, so ActiveTheme
                // matches it before any switch.
                _activeTheme = App.Current.AppThemeManager.CurrentTheme;
                // Editing a scheduled scan puts that scan in the scan form and shows the scan tab.
                ViewModelLocator.Instance.TaskScheduler.EditScanRequested += (sender, scan) =>
                {
                    ScanConfig = scan;
                    SelectedTabIndex = 1;
                };
            }

            // Assigned through the setter, so bindings receive a change event for it even during
            // construction.
            IsSchedulerUiEnabled = true;
        }


        /// <summary>
        /// Updates the scan schedule.
        /// </summary>
        public ICommand Scan_Schedule { get; private set; }

        /// <summary>
        /// Determines whether this instance [can schedule scan] the specified password box.
        /// </summary>
        /// <param name="passwordBox">The password box.</param>
        private bool CanScheduleScan(PasswordBox passwordBox)
        {
            // A null box cannot supply a password, so the scan cannot be scheduled.
            if (passwordBox == null)
            {
                return false;
            }

            // Adds one rule to CanExecuteScan: the scan cannot be scheduled while the task
            // scheduler reports that it already holds an item for the current config.
            ITaskSchedulerViewModel taskScheduler = ViewModelLocator.Instance.TaskScheduler;
            return CanExecuteScan(passwordBox) && !taskScheduler.CheckScanItemExists(_scanConfig);
        }

        /// <summary>
        /// Determines whether this instance [can execute scan] the specified password box.
        /// </summary>
        /// <param name="passwordBox">The password box.</param>
        private bool CanExecuteScan(PasswordBox passwordBox)
        {
            // Ensure fundamental structures are not null and are setup correctly
            if (_scanConfig == null || passwordBox == null || !UiIsEnabled)
            {
                return false;
            }
            // This runs on every CanExecute query, so the config holds whatever the box contains
            // at that moment. Scan_Start_Command and UpdateScanSchedule copy the password again
            // right before they use the config.
            _scanConfig.Password = passwordBox.Password;

            // Only the first mode flag found to be set is checked, in the order AD, IP range,
            // device list, individual device. If no flag is set, canEnable stays false and the
            // method returns false. For example, an IP range scan with a start address but a blank
            // end address is rejected.
            bool canEnable = false;
            if (_scanConfig.IsActiveDirectoryScan)
            {
                // Ensure the domain field has been filled out
                if (!string.IsNullOrWhiteSpace(_scanConfig.AdDomain))
                {
                    canEnable = true;
                }
            }
            else if (_scanConfig.IsIpRangeScan)
            {
                // Ensure the IP Range fields have been filled out
                if (!string.IsNullOrWhiteSpace(_scanConfig.IpRange_Start) && !string.IsNullOrWhiteSpace(_scanConfig.IpRange_End))
                {
                    canEnable = true;
                }
            }
            else if (_scanConfig.IsDeviceListScan)
            {
                // Ensure the csv device list has been filled out
                if (!string.IsNullOrWhiteSpace(_scanConfig.DeviceFile))
                {
                    canEnable = true;
                }
            }
            else if (_scanConfig.IsIndividualDeviceScan)
            {
                // Ensure the device has been filled out
                if (!string.IsNullOrWhiteSpace(_scanConfig.Device))
                {
                    canEnable = true;
                }
            }


            // With Windows integrated auth, a filled-in target is enough. Otherwise a user name is
            // required, together with either a typed password or a UserName value that
            // DecryptCredentials turns into a credential with both a user name and a password.
            if (canEnable)
            {
                // Ensure the username and password have been set correctly
                if (!_scanConfig.IsWindowsIntegrated)
                {
                    if (!string.IsNullOrWhiteSpace(_scanConfig.UserName))
                    {
                        if (!string.IsNullOrWhiteSpace(_scanConfig.Password))
                        {
                            return true;
                        }

                        // Try a decrypt
                        try
                        {
                            // UserName is passed to DecryptCredentials. A result with both parts
                            // counts as ready, and any exception from the decrypt is swallowed, so
                            // the check falls through to false.
                            NetworkCredential credentials = EncryptionHelper.DecryptCredentials(_scanConfig.UserName);
                            if (((credentials != null) &&
                                (!string.IsNullOrWhiteSpace(credentials.UserName))) &&
                                (!string.IsNullOrWhiteSpace(credentials.Password)))
                            {
                                return true;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Depends on CanScheduleScan having rejected a null box. The scheduler receives the object
        /// returned by ShallowCopy rather than the form's own config, and the view then moves to
        /// tab index 2.
        /// </summary>
        private void UpdateScanSchedule(PasswordBox passwordBox)
        {
            _scanConfig.Password = passwordBox.Password;
            ViewModelLocator.Instance.TaskScheduler.AddScanItem(_scanConfig.ShallowCopy());
            SelectedTabIndex = 2;
        }

        /// <summary>
        /// Startups the refresh.
        /// </summary>
        public ICommand RefreshCommand { get; private set; }

        /// <summary>
        /// Executes the refresh command.
        /// </summary>
        private async Task ExecuteRefreshCommand()
        {
            // Refresh catches its own exceptions, so this line runs and the UI is re-enabled even
            // when loading fails.
            UiIsEnabled = false;
            await Refresh();
            UiIsEnabled = true;
        }

        /// <summary>
        /// Does not check or change UiIsEnabled itself; its callers (the refresh command,
        /// Scanner_Completed and Importer_Completed) hold the UI disabled around the await.
        /// </summary>
        private async Task Refresh()
        {
            try
            {
                _lastFilter = Enums.Filters.AllDevices;
                // Cleared before the await, so the old rows disappear while the load is in
                // progress.
                Computers.Clear();
                IEnumerable<Computer> mainData = await _dataService.Refresh();
                // Sorts by NameFromWMI and uses DiscoveryName only when that is null; an empty
                // name is not replaced. For example, a computer with NameFromWMI "a" sorts before
                // one with a null NameFromWMI and DiscoveryName "b".
                _computers = mainData.OrderBy(o => o.NameFromWMI ?? o.DiscoveryName).ToList();
                foreach (Computer computer in _computers)
                {
                    Computers.Add(computer);
                }

                // At this point Computers holds every item of _computers, so these counts cover
                // the whole data set. TotalScannedDevices plus TotalNotScannedDevices equals
                // TotalDevices.
                TotalDevices = Computers.Count;
                TotalScannedDevices = Computers.Count(w => w.HasSuccessfulScan);
                TotalNotScannedDevices = Computers.Count(w => !w.HasSuccessfulScan);
                TotalSqlDevices = Computers.Count(w => w.HasSqlInstance);
                TotalExchangeDevices = Computers.Count(w => w.HasExchangeInstance);
                TotalSoftwareDevices = Computers.Count(w => w.HasSoftwareInstall);
                TotalSerialNumberDevices = Computers.Count(w => w.HasSerialNumbers);
                TotalSoftwareLogDevices = Computers.Count(w => w.HasSoftwareLogs);
                TotalErrorDevices = Computers.Count(w => w.HasErrors);
                TotalSoftwareLastUsedDevices = Computers.Count(w => w.HasSoftwareLastUsed);
                TotalFilesDevices = Computers.Count(w => w.HasFiles);
                TotalRegistryDevices = Computers.Count(w => w.HasRegistryKeys);


                // Has to run after the counts are set, so that UpdateDisplayValue reads the new
                // totals through the getter lambdas.
                ResetFilters();
            }
            catch (Exception ex)
            {
                // The error is shown in a dialog. Computers was already cleared and stays empty,
                // and _computers keeps its previous contents if the service call itself threw.
                _dialogService.ShowMessage(ScanWinUiStringConsts.ERROR + ScanWinUiStringConsts.COLONSPACE + ex.Message);
            }
        }

        /// <summary>
        /// Empties the view and the master list and tells the data service to unload. Until the
        /// next Refresh, filters and search therefore work over no computers.
        /// </summary>
        private void Unload()
        {
            Computers.Clear();
            _dataService.Unload();
            _computers = new List<Computer>();
        }


        /// <summary>
        /// Filters the displayed devices based on the following types:
        /// <para />Devices with Successful scans, Devices with Error Messages, IP Address, Computer Name, Serial Number
        /// </summary>
        /// <value>
        /// The device filter.
        /// </value>
        public ICommand Devices_Filter { get; set; }

        /// <summary>
        /// Get-only and filled in the constructor. Its order matters because ResetFilters selects
        /// the item at index 0.
        /// </summary>
        public ObservableCollection<SelectableEnum> SupportedFilters { get;  }

        /// <summary>
        /// Rebuilds Computers from _computers, keeping the sorted order. Filters that were removed
        /// from SupportedFilters still have cases here, so they work if the filter value arrives
        /// from elsewhere.
        /// </summary>
        private void Devices_Filter_Command(Enums.Filters filterBy)
        {
            if (!UiIsEnabled)
            {
                return;
            }

            // Leave if it's the same filter
            if (filterBy == _lastFilter)
            {
                return;
            }

            // Recorded before the switch, so a value with no case leaves Computers unchanged but
            // is still remembered.
            _lastFilter = filterBy;
            UiIsEnabled = false;
            switch (filterBy)
            {
                case Enums.Filters.AllDevices:
                    Computers.Clear();
                    foreach (Computer computer in _computers)
                    {
                        Computers.Add(computer);
                    }
                    break;
                case Enums.Filters.NotScannedDevices:
                    Computers.Clear();
                    foreach (var computer in _computers.Where(x => !x.HasSuccessfulScan))
                    {
                        Computers.Add(computer);
                    }
                    break;
                case Enums.Filters.ScannedDevices:
                    Computers.Clear();
                    foreach (var computer in _computers.Where(x => x.HasSuccessfulScan))
                    {
                        Computers.Add(computer);
                    }
                    break;
                case Enums.Filters.SqlDevices:
                    Computers.Clear();
                    foreach (var computer in _computers.Where(x => x.HasSqlInstance))
                    {
                        Computers.Add(computer);
                    }
                    break;
                case Enums.Filters.ExchangeDevices:
                    Computers.Clear();
                    foreach (var computer in _computers.Where(x => x.HasExchangeInstance))
                    {
                        Computers.Add(computer);
                    }
                    break;
                case Enums.Filters.SoftwareDevices:
                    Computers.Clear();
                    foreach (var computer in _computers.Where(x => x.HasSoftwareInstall))
                    {
                        Computers.Add(computer);
                    }
                    break;
                case Enums.Filters.SerialNumberDevices:
                    Computers.Clear();
                    foreach (var computer in _computers.Where(x => x.HasSerialNumbers))
                    {
                        Computers.Add(computer);
                    }
                    break;
                case Enums.Filters.SoftwareLogDevices:
                    Computers.Clear();
                    foreach (var computer in _computers.Where(x => x.HasSoftwareLogs))
                    {
                        Computers.Add(computer);
                    }
                    break;
                case Enums.Filters.ErrorDevices:
                    Computers.Clear();
                    foreach (var computer in _computers.Where(x => x.HasErrors))
                    {
                        Computers.Add(computer);
                    }
                    break;
                case Enums.Filters.SoftwareLastUsedDevices:
                    Computers.Clear();
                    foreach (var computer in _computers.Where(x => x.HasSoftwareLastUsed))
                    {
                        Computers.Add(computer);
                    }
                    break;
                case Enums.Filters.FilesDevices:
                    Computers.Clear();
                    foreach (var computer in _computers.Where(x => x.HasFiles))
                    {
                        Computers.Add(computer);
                    }
                    break;
                case Enums.Filters.RegistryDevices:
                    Computers.Clear();
                    foreach (var computer in _computers.Where(x => x.HasRegistryKeys))
                    {
                        Computers.Add(computer);
                    }
                    break;
                case Enums.Filters.FilesSoftwareDetailDevices:
                    Computers.Clear();
                    // Matches computers that have files and at least one file whose Publisher and
                    // Description equal the two constants, ignoring case.
                    foreach (var computer in _computers.Where(c => c.HasFiles && c.Files.Exists(x => x.Publisher.Equals(ScanWinUiStringConsts.SIEMENS, StringComparison.InvariantCultureIgnoreCase) && x.Description.Equals(ScanWinUiStringConsts.SOFTWAREDETAIL, StringComparison.InvariantCultureIgnoreCase))))
                    {
                        Computers.Add(computer);
                    }
                    break;
            }
            // The rebuild runs synchronously, and the busy flag is restored once the new list is
            // in place.
            UiIsEnabled = true;
        }

        /// <summary>
        /// Resets the device search and filters.
        /// </summary>
        /// <value>
        /// The device reset.
        /// </value>
        public ICommand Devices_Reset { get; set; }
        /// <summary>
        /// The search with an empty string keeps every computer, so the full list is shown again.
        /// The search also calls ResetFilters, so the filter selection is reset twice.
        /// </summary>
        private void Reset_Search_Command()
        {
            ResetFilters();
            SearchText = string.Empty;
            Devices_Search_Command(SearchText);
        }

        /// <summary>
        /// Searches the displayed devices by name, IP address, user, serial number, domain, operating system, make, model and class
        /// </summary>
        /// <value>
        /// The device search.
        /// </value>
        public ICommand Devices_Search { get; set; }
        /// <summary>
        /// Always searches the full master list rather than the active filter, and ResetFilters
        /// marks AllDevices as selected.
        /// </summary>
        private void Devices_Search_Command(string filterBy)
        {
            ResetFilters();
            Computers.Clear();
            foreach (Computer computer in _computers)
            {
                // Joins the fields with spaces for one case-insensitive substring test; null
                // fields become empty text in the concatenation. For example, "dell" matches a
                // Make of "Dell". Because the fields are joined, a term can also span two of them:
                // NameFromWMI "PC1" followed by DiscoveryName "pc1" gives "PC1 pc1", which matches
                // "1 pc".
                var matchingValue = computer.NameFromWMI + " " + computer.DiscoveryName + " " + computer.ConnectedIpAddress + " " +
                                                           computer.Hardware.User + " " + computer.Hardware.SerialNumber + " " +
                                                           computer.Hardware.Domain + " " + computer.Hardware.OperatingSystem + " " +
                                                           computer.Hardware.Make + " " + computer.Hardware.Model + " " + computer.Hardware.IsVirtualString + " " +
                                                           computer.Hardware.Class + " " + computer.Hardware.IpAddress;
                // An empty or null search term keeps every computer.
                if (string.IsNullOrEmpty(filterBy) || (!string.IsNullOrEmpty(filterBy) && matchingValue.Contains(filterBy, StringComparison.InvariantCultureIgnoreCase)))
                {
                    Computers.Add(computer);
                }
            }
        }

        /// <summary>
        /// Refreshes each filter item's display from its count, clears every selection, then
        /// selects the first item. It also sets _lastFilter to AllDevices, so a following pick of
        /// AllDevices does nothing.
        /// </summary>
        private void ResetFilters()
        {
            _lastFilter = Enums.Filters.AllDevices;
            foreach (SelectableEnum item in SupportedFilters)
            {
                item.UpdateDisplayValue(); 
                item.IsSelected = false;
            }
            SupportedFilters[0].IsSelected = true;
        }

        /// <summary>
        /// Exports the device reports to disk
        /// </summary>
        /// <value>
        /// The device export.
        /// </value>
        public ICommand Devices_Export { get; set; }
        /// <summary>
        /// Asks for a target .xlsx path with a default file name, then runs the export on a
        /// background worker with the UI disabled until Exporter_Completed.
        /// </summary>
        private void Devices_Export_Command(string filterBy)
        {
            // Configure save file dialog box
            SaveFileDialog dlg = new SaveFileDialog
            {
                ValidateNames = false,
                CheckFileExists = false,
                CheckPathExists = true,
                Title = ScanWinUiStringConsts.EXPORTREPORTS,
                RestoreDirectory = true
            };
            dlg.FileName = "AutodeskProducts.xlsx";
            dlg.Filter = "Excel Files (*.xlsx)|*.xlsx|All Files (*.*)|*.*";


            // Show save file dialog box
            bool? result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                // Ensure the path is valid
                string safeFileName = Path.GetFullPath(dlg.FileName);
                // GetFullPath turns the chosen name into an absolute path, and
                // FileHelpers.ValidateBaseFileName must accept it; otherwise an error dialog is
                // shown and nothing is exported.
                if (string.IsNullOrEmpty(safeFileName) ||
                    !FileHelpers.ValidateBaseFileName(safeFileName))
                {
                    _dialogService.ShowMessage(ScanWinUiStringConsts.ERROR + ScanWinUiStringConsts.COLONSPACE + ScanWinUiStringConsts.INVALIDPATH + ScanWinUiStringConsts.COLONSPACE + safeFileName);
                    return;
                }

                var bgw = new BackgroundWorker();
                bgw.DoWork += Exporter_DoWork;
                bgw.RunWorkerCompleted += Exporter_Completed;
                UiIsEnabled = false;
                // The path travels as the worker argument, which Exporter_DoWork reads from
                // e.Argument.
                bgw.RunWorkerAsync(safeFileName);
            }
        }

        /// <summary>
        /// Starts a new scan.
        /// </summary>
        public ICommand Scan_Start { get; set; }
        /// <summary>
        /// Unload runs before the worker starts, so the device list is empty during the scan.
        /// Scanner_Completed reloads only when the scan succeeded, so after a failed scan the list
        /// stays empty until a refresh.
        /// </summary>
        private void Scan_Start_Command(PasswordBox passwordBox)
        {
            _scanConfig.Password = passwordBox.Password;
            BackgroundWorker scanner = new BackgroundWorker();
            scanner.DoWork += Scanner_DoWork;
            scanner.RunWorkerCompleted += Scanner_Completed;
            UiIsEnabled = false;
            Unload();
            scanner.RunWorkerAsync();
        }


        /// <summary>
        /// Stops a running scan.
        /// </summary>
        public ICommand Scan_Stop { get; set; }
        /// <summary>
        /// Sends a quit request over the named pipe named by the SCANWIN constant. Only the first
        /// press during a scan sends it, because the flag is cleared only in Scanner_Completed. Any
        /// exception from creating the client or sending the request is swallowed.
        /// </summary>
        private void Scan_Stop_Command()
        {
            if (!(_cancelRequested))
            {
                _cancelRequested = true;
                try
                {
                    NamedPipeClient client = new NamedPipeClient(ScanWinUiStringConsts.SCANWIN);
                    client.RequestServerQuit();
                }
                catch
                {
                    // Ignore
                }
            }
        }


        /// <summary>
        /// Imports the scan command
        /// </summary>
        public ICommand Import_Start { get; set; }
        /// <summary>
        /// Uses an open-file dialog as a folder picker: CheckFileExists is false, so the
        /// placeholder file name can be accepted, and only the directory of the chosen path is
        /// used.
        /// </summary>
        private void Import_Start_Command()
        {
            // Configure open file dialog box
            OpenFileDialog dlg = new OpenFileDialog
            {
                ValidateNames = false,
                CheckFileExists = false,
                CheckPathExists = true,
                FileName = "Select Folder...",
                Filter = "XML Files|*.xml|All Files|*.*",
                Title = "Import All Files From Folder",
                RestoreDirectory = true
            };


            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                // Ensure the path is valid
                string safePath = Path.GetDirectoryName(dlg.FileName);
                // For example, accepting the placeholder while inside C:\data gives C:\data\Select
                // Folder..., whose directory is C:\data. A directory that is missing or empty is
                // reported and the import does not start.
                if (string.IsNullOrEmpty(safePath) || !Directory.Exists(safePath))
                {
                    _dialogService.ShowMessage(ScanWinUiStringConsts.ERROR + ScanWinUiStringConsts.COLONSPACE + ScanWinUiStringConsts.INVALIDPATH + ScanWinUiStringConsts.COLONSPACE + safePath);
                    return;
                }

                var bgw = new BackgroundWorker();
                bgw.DoWork += Importer_DoWork;
                bgw.RunWorkerCompleted += Importer_Completed;
                UiIsEnabled = false;
                // As with a scan, the current data is unloaded before the import worker starts.
                Unload();
                bgw.RunWorkerAsync(safePath);
            }
        }

        /// <summary>
        /// Browses for a file containing a list of devices to select
        /// </summary>
        public ICommand Browse_DeviceFile { get; set; }
        /// <summary>
        /// Stores the chosen file in the config's DeviceFile, which CanExecuteScan checks for
        /// device-list scans. A cancelled dialog changes nothing.
        /// </summary>
        private void Browse_DeviceFile_Command()
        {
            OpenFileDialog fileDialog = new OpenFileDialog { Filter = "CSV Files|*.csv;*.txt|All Files|*.*", ValidateNames = true };
            var result = fileDialog.ShowDialog();
            if (result == true)
            {
                ScanConfig.DeviceFile = fileDialog.FileName;
            }
        }

        /// <summary>
        /// Gets or sets the context menu copy device attribute.
        /// </summary>
        /// <value>
        /// The context menu copy device attribute.
        /// </value>
        public ICommand ContextMenu_CopyDeviceAttribute { get; set; }
        /// <summary>
        /// Copies one attribute of SelectedComputer, chosen by the command parameter. An unknown
        /// name or an empty value copies nothing.
        /// </summary>
        private void ContextMenu_CopyDeviceAttributeCommand(string attributeName)
        {
            if (string.IsNullOrEmpty(attributeName))
            {
                return;
            }
            string textToCopy;
            switch (attributeName)
            {
                case "DeviceName":
                    textToCopy = SelectedComputer.NameFromWMI;
                    break;
                case "DiscoveryName":
                    textToCopy = SelectedComputer.DiscoveryName;
                    break;
                case "IPAddress":
                    textToCopy = SelectedComputer.ConnectedIpAddress;
                    break;
                case "FQDN":
                    // Joins the WMI name and the domain with a dot, so "PC1" and "corp.local" give
                    // "PC1.corp.local".
                    textToCopy = SelectedComputer.NameFromWMI + "." + SelectedComputer.Hardware.Domain;
                    break;
                case "SerialNumber":
                    textToCopy = SelectedComputer.Hardware.SerialNumber;
                    break;
                default:
                    textToCopy = string.Empty;
                    break;
            }
            if (string.IsNullOrEmpty(textToCopy))
            {
                return;
            }

            try
            {
                // Any exception from Clipboard.SetText is swallowed, so a failed copy has no
                // visible effect.
                Clipboard.SetText(textToCopy);
            }
            catch
            {
                // Ignore
            }
        }

        /// <summary>
        /// Gets or sets the launch set teamcenter password command
        /// </summary>
        /// <value>
        /// The launch set teamcenter password command.
        /// </value>
        public ICommand Launch_SetTeamcenterPassword { get; set; }
        /// <summary>
        /// Static and uses no view model state; it starts a separate credentials executable through
        /// LaunchProcessHelper and awaits it.
        /// </summary>
        private static async Task Launch_SetTeamcenterPasswordCommand()
        {
            await LaunchProcessHelper.LaunchProcessAsync("TeamcenterCredentials.exe", null, true, true);
        }

        /// <summary>
        /// Handler for the progress of each scan
        /// </summary>
        /// <param name="sendingProcess">The sending process.</param>
        /// <param name="outLine">The out line.</param>
        private void OutputHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            // Collect the sort command output.
            ScanLog = ScanLog + outLine.Data + ScanWinUiStringConsts.CRLF;
        }

        /// <summary>
        /// Runs on the worker thread. The runner is given OutputHandler, which appends each output
        /// line plus CRLF to ScanLog. StartScan returning without an exception counts as success,
        /// and an exception's message is appended to the log.
        /// </summary>
        private void Scanner_DoWork(object sender, DoWorkEventArgs e)
        {
            ScanWinRunner scanWinRunner = new ScanWinRunner(OutputHandler);
            ScanLog = string.Empty;

            try
            {
                scanWinRunner.StartScan(_scanConfig);
                _scanWasSuccessful = true;
            }
            catch (Exception ex)
            {
                ScanLog = ScanLog + ScanWinUiStringConsts.ERRORPERFORMINGSCAN + ScanWinUiStringConsts.COLONSPACE + ex.Message;
                _scanWasSuccessful = false;
            }
        }

        /// <summary>
        /// async void because it is an event handler. On success it logs around the reload, and it
        /// re-enables the UI and clears the stop flag only after Refresh has finished, so no other
        /// operation can start during the reload.
        /// </summary>
        private async void Scanner_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_scanWasSuccessful)
            {
                ScanLog += ScanWinUiStringConsts.SCANCOMPLETE + ScanWinUiStringConsts.SPACER + ScanWinUiStringConsts.RELOADINGDATASTORE;
                await Refresh();
                ScanLog += ScanWinUiStringConsts.CRLF + ScanWinUiStringConsts.RELOADCOMPLETE;
            }
            UiIsEnabled = true;
            _cancelRequested = false;
        }

        /// <summary>
        /// The folder path comes from the worker argument set in Import_Start_Command. An import
        /// failure only adds a line to the log; there is no success flag here.
        /// </summary>
        private void Importer_DoWork(object sender, DoWorkEventArgs e)
        {
            string filePath = e.Argument as string;
            SelectedTabIndex = 1;

            ScanWinRunner scanWinRunner = new ScanWinRunner(OutputHandler);
            ScanLog = string.Empty;

            try
            {
                scanWinRunner.Import(filePath);
            }
            catch (Exception ex)
            {
                ScanLog = ScanLog + ScanWinUiStringConsts.ERRORIMPORTINGDATASTORES + ScanWinUiStringConsts.COLONSPACE + ex.Message;
            }
        }

        /// <summary>
        /// Appends the completion text and reloads whether or not the import logged an error, then
        /// re-enables the UI.
        /// </summary>
        private async void Importer_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            ScanLog += ScanWinUiStringConsts.IMPORTCOMPLETE + ScanWinUiStringConsts.SPACER + ScanWinUiStringConsts.RELOADINGDATASTORE;
            await Refresh();
            ScanLog += ScanWinUiStringConsts.CRLF + ScanWinUiStringConsts.RELOADCOMPLETE;
            UiIsEnabled = true;
        }

        /// <summary>
        /// Exports to the chosen file, then opens the file's folder through
        /// ScanWinRunner.OpenExplorer. A failure in either step is appended to the log.
        /// </summary>
        private void Exporter_DoWork(object sender, DoWorkEventArgs e)
        {
            string filePath = e.Argument as string;
            SelectedTabIndex = 1;

            ScanWinRunner scanWinRunner = new ScanWinRunner(OutputHandler);
            ScanLog = string.Empty;

            try
            {
                scanWinRunner.Export(filePath);
                ScanWinRunner.OpenExplorer(Path.GetDirectoryName(filePath));
            }
            catch (Exception ex)
            {
                ScanLog = ScanLog + ScanWinUiStringConsts.ERROREXPORTINGREPORTS + ScanWinUiStringConsts.COLONSPACE + ex.Message;
            }
        }

        /// <summary>
        /// Does no reload; it only adds the completion line and re-enables the UI.
        /// </summary>
        private void Exporter_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            ScanLog += ScanWinUiStringConsts.CRLF + ScanWinUiStringConsts.EXPORTCOMPLETE;
            UiIsEnabled = true;
        }

        /// <summary>
        /// Toggles between Dark and Light: Dark becomes Light and Light becomes Dark, and any other
        /// current theme becomes Light because nextTheme starts as Light.
        /// </summary>
        private void SwitchTheme()
        {
            // Light theme is default so always use that to base switching off
            ApplicationThemes nextTheme = ApplicationThemes.Light;

            switch (App.Current.AppThemeManager.CurrentTheme)
            {
                case ApplicationThemes.Dark:
                    nextTheme = ApplicationThemes.Light;
                    break;

                case ApplicationThemes.Light:
                    nextTheme = ApplicationThemes.Dark;
                    break;
            }
            // Applies the theme before updating ActiveTheme, so the bound property matches the
            // theme manager's state.
            App.Current.AppThemeManager.ApplyTheme(nextTheme);
            ActiveTheme = nextTheme;

            // Save Theme
            Properties.Settings.Default.ApplicationThemeName = nextTheme.GetDisplayName();
            Properties.Settings.Default.Save();
        }
    }
}
