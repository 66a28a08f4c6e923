/*
 * Holds the scan program's per-user preferences in .NET application settings. One shared,
 * synchronized instance is reached through Default, and each property reads and writes its value
 * in the base class's store under the property's own name. A value not yet saved comes from its
 * DefaultSettingValue text, converted to the property's type; the scan-list collection has no such
 * text and starts as null. Changes stay in memory until the base class's Save is called.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;

namespace ScanWinUi.Properties
{
    /// <summary>
    /// The user's settings: the theme and the schedule values that LoadUserSettings reads when
    /// ScanSettings.xml is missing. A TaskExpiryDate of DateTime.MinValue means never saved.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks this instance so that access to its values is serialized, and returns
        /// the same object, which is why the cast back to Settings succeeds.
        /// </summary>
        private static readonly Settings _defaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Every caller shares this one instance, so a value set through it is seen everywhere in
        /// the process.
        /// </summary>
        public static Settings Default => _defaultInstance;

        [UserScopedSetting]
        [DefaultSettingValue("Light")]
        public string ApplicationThemeName
        {
            // The key is the property's name via nameof, so renaming the property changes the key,
            // and values saved under the old name are no longer read back.
            get => (string)this[nameof(ApplicationThemeName)];
            set => this[nameof(ApplicationThemeName)] = value;
        }

        /// <summary>
        /// A saved expiry is told from the default only by comparing with DateTime.MinValue,
        /// because the default text parses to exactly that value.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0001-01-01T00:00:00")]
        public DateTime TaskExpiryDate
        {
            get => (DateTime)this[nameof(TaskExpiryDate)];
            set => this[nameof(TaskExpiryDate)] = value;
        }

        /// <summary>
        /// The default has a date in year 1 and a time of 10:00, so only its time of day differs
        /// from DateTime.MinValue.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0001-01-01T10:00:00")]
        public DateTime TaskStartTime
        {
            get => (DateTime)this[nameof(TaskStartTime)];
            set => this[nameof(TaskStartTime)] = value;
        }

        /// <summary>
        /// Both hourly values default to whole numbers, 6 and 5, and nothing here checks their
        /// range, so any int can be stored.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("6")]
        public int TaskHourlyDuration
        {
            get => (int)this[nameof(TaskHourlyDuration)];
            set => this[nameof(TaskHourlyDuration)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("5")]
        public int TaskHourlyInterval
        {
            get => (int)this[nameof(TaskHourlyInterval)];
            set => this[nameof(TaskHourlyInterval)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string TaskOutputFolder
        {
            get => (string)this[nameof(TaskOutputFolder)];
            set => this[nameof(TaskOutputFolder)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool TaskExportAfterScanCompleted
        {
            get => (bool)this[nameof(TaskExportAfterScanCompleted)];
            set => this[nameof(TaskExportAfterScanCompleted)] = value;
        }

        /// <summary>
        /// The seven day flags default to Monday through Friday on and to Saturday and Sunday off.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool TaskRecuringSunday
        {
            get => (bool)this[nameof(TaskRecuringSunday)];
            set => this[nameof(TaskRecuringSunday)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool TaskRecuringMonday
        {
            get => (bool)this[nameof(TaskRecuringMonday)];
            set => this[nameof(TaskRecuringMonday)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool TaskRecuringTuesday
        {
            get => (bool)this[nameof(TaskRecuringTuesday)];
            set => this[nameof(TaskRecuringTuesday)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool TaskRecuringWednesday
        {
            get => (bool)this[nameof(TaskRecuringWednesday)];
            set => this[nameof(TaskRecuringWednesday)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool TaskRecuringThursday
        {
            get => (bool)this[nameof(TaskRecuringThursday)];
            set => this[nameof(TaskRecuringThursday)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool TaskRecuringFriday
        {
            get => (bool)this[nameof(TaskRecuringFriday)];
            set => this[nameof(TaskRecuringFriday)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool TaskRecuringSaturday
        {
            get => (bool)this[nameof(TaskRecuringSaturday)];
            set => this[nameof(TaskRecuringSaturday)] = value;
        }

        /// <summary>
        /// Scan configs, each the XML that ScanConfig.FromXml reads; null when none were saved.
        /// </summary>
        [UserScopedSetting]
        public StringCollection TaskScanItems
        {
            // The getter only casts and never creates an empty collection, so callers must check
            // for null before enumerating.
            get => (StringCollection)this[nameof(TaskScanItems)];
            set => this[nameof(TaskScanItems)] = value;
        }
    }
}
