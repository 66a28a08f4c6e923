using System;
using System.ComponentModel;
using WELVAVEX.Common.Utilities.Helpers;

namespace ScanWinUi.ViewModel
{
    /// <summary>
    /// One entry of the device filter list: the filter, its description, the count shown beside it
    /// and whether it is the selected filter.
    /// </summary>
    public class SelectableEnum : INotifyPropertyChanged
    {
        private readonly Func<int> _getDisplayValue;
        private int _displayValue;
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The count is read through getDisplayValue whenever UpdateDisplayValue runs.
        /// </summary>
        /// <param name="value">The filter the entry applies.</param>
        /// <param name="getDisplayValue">Gives the current count of the filter.</param>
        /// <param name="isAlert">Marks an entry the view shows as an alert, such as the error filter.</param>
        public SelectableEnum(Enums.Filters value, Func<int> getDisplayValue, bool isAlert = false)
        {
            Value = value;
            _getDisplayValue = getDisplayValue;
            IsAlert = isAlert;
            UpdateDisplayValue();
        }

        public Enums.Filters Value { get; }

        public string Description => Value.GetDescription();

        public bool IsAlert { get; }

        /// <summary>
        /// The count read at the last UpdateDisplayValue.
        /// </summary>
        public int DisplayValue
        {
            get
            {
                return _displayValue;
            }
            private set
            {
                _displayValue = value;
                OnPropertyChanged(nameof(DisplayValue));
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Reads the count again from the lambda given at construction.
        /// </summary>
        public void UpdateDisplayValue()
        {
            DisplayValue = _getDisplayValue == null ? 0 : _getDisplayValue();
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
