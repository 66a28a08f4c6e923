using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using WELVAVEX.Common.Utilities.Helpers;

namespace ScanWinUi.Model
{
    /// <summary>
    /// One scan as the UI edits, runs and schedules it: the fields of ScanConfigItem with change
    /// notification, the discovery method the Is...Scan flags stand for, and the display values
    /// the schedule list sorts by. Two configs are equal when they run the same scan.
    /// </summary>
    public class ScanConfig : INotifyPropertyChanged
    {
        #region | Fields |

        private string _adDomain;
        private string _device;
        private string _deviceFile;
        private bool _forceReScan;
        private bool _includeAutodesk;
        private bool _includeSerialNumbers;
        private bool _includeSiemens;
        private bool _includeSoftwareLastUsed;
        private bool _includeSoftwareLog;
        private string _ipRangeEnd;
        private string _ipRangeStart;
        private bool _isActiveDirectoryScan;
        private bool _isDeviceListScan;
        private bool _isDiscoverOnly;
        private bool _isIndividualDeviceScan;
        private bool _isIpRangeScan;
        private bool _isWindowsIntegrated;
        private string _password;
        private Guid _scanId;
        private string _userName;
        private bool _isScheduleEnabled;

        /// <summary>
        /// The values at the last CommitState; ResetState copies them back.
        /// </summary>
        private ScanConfig _committedState;

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region | Properties |

        public string AdDomain { get => _adDomain; set => SetField(ref _adDomain, value); }
        public string Device { get => _device; set => SetField(ref _device, value); }
        public string DeviceFile { get => _deviceFile; set => SetField(ref _deviceFile, value); }
        public bool ForceReScan { get => _forceReScan; set => SetField(ref _forceReScan, value); }
        public bool IncludeAutodesk { get => _includeAutodesk; set => SetField(ref _includeAutodesk, value); }
        public bool IncludeSerialNumbers { get => _includeSerialNumbers; set => SetField(ref _includeSerialNumbers, value); }
        public bool IncludeSiemens { get => _includeSiemens; set => SetField(ref _includeSiemens, value); }
        public bool IncludeSoftwareLastUsed { get => _includeSoftwareLastUsed; set => SetField(ref _includeSoftwareLastUsed, value); }
        public bool IncludeSoftwareLog { get => _includeSoftwareLog; set => SetField(ref _includeSoftwareLog, value); }
        public string IpRange_End { get => _ipRangeEnd; set => SetField(ref _ipRangeEnd, value); }
        public string IpRange_Start { get => _ipRangeStart; set => SetField(ref _ipRangeStart, value); }
        public bool IsActiveDirectoryScan { get => _isActiveDirectoryScan; set => SetField(ref _isActiveDirectoryScan, value); }
        public bool IsDeviceListScan { get => _isDeviceListScan; set => SetField(ref _isDeviceListScan, value); }
        public bool IsDiscoverOnly { get => _isDiscoverOnly; set => SetField(ref _isDiscoverOnly, value); }
        public bool IsIndividualDeviceScan { get => _isIndividualDeviceScan; set => SetField(ref _isIndividualDeviceScan, value); }
        public bool IsIpRangeScan { get => _isIpRangeScan; set => SetField(ref _isIpRangeScan, value); }
        public bool IsWindowsIntegrated { get => _isWindowsIntegrated; set => SetField(ref _isWindowsIntegrated, value); }
        public string Password { get => _password; set => SetField(ref _password, value); }
        public Guid ScanId { get => _scanId; set => SetField(ref _scanId, value); }
        public string UserName { get => _userName; set => SetField(ref _userName, value); }
        public bool IsScheduleEnabled { get => _isScheduleEnabled; set => SetField(ref _isScheduleEnabled, value); }

        /// <summary>
        /// The method of the first discovery flag set, checked in the order of the enum (the order
        /// GenerateUniqueTaskName uses); Active_Directory when none is set. Setting it sets that
        /// flag and clears the other three.
        /// </summary>
        [XmlIgnore]
        public Enums.DiscoveryMethod DiscoveryMethod
        {
            get
            {
                if (IsActiveDirectoryScan)
                {
                    return Enums.DiscoveryMethod.Active_Directory;
                }

                if (IsIpRangeScan)
                {
                    return Enums.DiscoveryMethod.IP_Range;
                }

                if (IsDeviceListScan)
                {
                    return Enums.DiscoveryMethod.Device_List;
                }

                return IsIndividualDeviceScan ? Enums.DiscoveryMethod.Specific_Device : Enums.DiscoveryMethod.Active_Directory;
            }
            set
            {
                IsActiveDirectoryScan = value == Enums.DiscoveryMethod.Active_Directory;
                IsIpRangeScan = value == Enums.DiscoveryMethod.IP_Range;
                IsDeviceListScan = value == Enums.DiscoveryMethod.Device_List;
                IsIndividualDeviceScan = value == Enums.DiscoveryMethod.Specific_Device;
            }
        }

        /// <summary>
        /// The description of the discovery method, e.g. "IP Range".
        /// </summary>
        [XmlIgnore]
        public string DiscoveryMethodDisplayValue => DiscoveryMethod.GetDescription();

        /// <summary>
        /// What the discovery method scans: the domain, "start - end", the device file or the
        /// device.
        /// </summary>
        [XmlIgnore]
        public string ScanDisplayValue
        {
            get
            {
                switch (DiscoveryMethod)
                {
                    case Enums.DiscoveryMethod.IP_Range:
                        return IpRange_Start + " - " + IpRange_End;
                    case Enums.DiscoveryMethod.Device_List:
                        return DeviceFile;
                    case Enums.DiscoveryMethod.Specific_Device:
                        return Device;
                    default:
                        return AdDomain;
                }
            }
        }

        /// <summary>
        /// "Windows Integrated", else the user name.
        /// </summary>
        [XmlIgnore]
        public string ScanAuthenticationDisplayValue => IsWindowsIntegrated ? "Windows Integrated" : UserName;

        #endregion

        #region | Public Methods |

        /// <summary>
        /// A new scan with its own id: Active Directory discovery, Windows-integrated sign-in and
        /// the schedule enabled.
        /// </summary>
        public static ScanConfig GenerateNewConfig()
        {
            return new ScanConfig
            {
                ScanId = Guid.NewGuid(),
                IsActiveDirectoryScan = true,
                IsWindowsIntegrated = true,
                IsScheduleEnabled = true
            };
        }

        /// <summary>
        /// Reads one config as XmlSerializer writes a ScanConfig (the strings in
        /// Settings.TaskScanItems).
        /// </summary>
        public static ScanConfig FromXml(string xml)
        {
            var serializer = new XmlSerializer(typeof(ScanConfig));
            using (var reader = new StringReader(xml))
            {
                return (ScanConfig)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// A copy of every value, with no subscribers and no committed state of its own.
        /// </summary>
        public ScanConfig ShallowCopy()
        {
            var copy = (ScanConfig)MemberwiseClone();
            copy.PropertyChanged = null;
            copy._committedState = null;
            return copy;
        }

        /// <summary>
        /// Remembers the current values for ResetState.
        /// </summary>
        public void CommitState()
        {
            _committedState = ShallowCopy();
        }

        /// <summary>
        /// Returns to the values of the last CommitState; nothing changes when none was made.
        /// </summary>
        public void ResetState()
        {
            var state = _committedState;
            if (state == null)
            {
                return;
            }

            AdDomain = state.AdDomain;
            Device = state.Device;
            DeviceFile = state.DeviceFile;
            ForceReScan = state.ForceReScan;
            IncludeAutodesk = state.IncludeAutodesk;
            IncludeSerialNumbers = state.IncludeSerialNumbers;
            IncludeSiemens = state.IncludeSiemens;
            IncludeSoftwareLastUsed = state.IncludeSoftwareLastUsed;
            IncludeSoftwareLog = state.IncludeSoftwareLog;
            IpRange_End = state.IpRange_End;
            IpRange_Start = state.IpRange_Start;
            IsActiveDirectoryScan = state.IsActiveDirectoryScan;
            IsDeviceListScan = state.IsDeviceListScan;
            IsDiscoverOnly = state.IsDiscoverOnly;
            IsIndividualDeviceScan = state.IsIndividualDeviceScan;
            IsIpRangeScan = state.IsIpRangeScan;
            IsWindowsIntegrated = state.IsWindowsIntegrated;
            Password = state.Password;
            ScanId = state.ScanId;
            UserName = state.UserName;
            IsScheduleEnabled = state.IsScheduleEnabled;
        }

        /// <summary>
        /// Equal when the scan does the same: the same discovery flags with the same target for
        /// each flag set, and the same scan switches. Id, credentials and schedule state are not
        /// compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as ScanConfig;
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return IsActiveDirectoryScan == other.IsActiveDirectoryScan &&
                   IsIpRangeScan == other.IsIpRangeScan &&
                   IsDeviceListScan == other.IsDeviceListScan &&
                   IsIndividualDeviceScan == other.IsIndividualDeviceScan &&
                   (!IsActiveDirectoryScan || AdDomain == other.AdDomain) &&
                   (!IsIpRangeScan || (IpRange_Start == other.IpRange_Start && IpRange_End == other.IpRange_End)) &&
                   (!IsDeviceListScan || DeviceFile == other.DeviceFile) &&
                   (!IsIndividualDeviceScan || Device == other.Device) &&
                   ForceReScan == other.ForceReScan &&
                   IncludeAutodesk == other.IncludeAutodesk &&
                   IncludeSerialNumbers == other.IncludeSerialNumbers &&
                   IncludeSiemens == other.IncludeSiemens &&
                   IncludeSoftwareLastUsed == other.IncludeSoftwareLastUsed &&
                   IncludeSoftwareLog == other.IncludeSoftwareLog &&
                   IsDiscoverOnly == other.IsDiscoverOnly;
        }

        /// <summary>
        /// Built from the discovery method only, so equal configs hash alike (a config with no
        /// discovery flag shows its domain, which Equals does not compare).
        /// </summary>
        public override int GetHashCode()
        {
            return DiscoveryMethod.GetHashCode();
        }

        #endregion

        #region | Private Methods |

        /// <summary>
        /// Sets the field and raises PropertyChanged for it and for the values derived from it.
        /// </summary>
        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
            OnPropertyChanged(nameof(DiscoveryMethod));
            OnPropertyChanged(nameof(DiscoveryMethodDisplayValue));
            OnPropertyChanged(nameof(ScanDisplayValue));
            OnPropertyChanged(nameof(ScanAuthenticationDisplayValue));
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
