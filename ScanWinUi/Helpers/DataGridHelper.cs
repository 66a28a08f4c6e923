/*
 * Attached properties for DataGrid styling and selection. SelectAll drives the grid's selection
 * whenever its value changes, while the other properties only store values for styles and
 * templates to read. SelectAll is a nullable bool, so a null value can be held without changing
 * the selection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ScanWinUi.Helpers
{
    public static class DataGridHelper
    {
        /// <summary>
        /// This property and the others without a callback only hold a value; they take effect only
        /// through whatever binds to them, and their defaults are 0.0, Visible and null brushes.
        /// </summary>
        public static readonly DependencyProperty HorizontalExtentProperty = DependencyProperty
            .RegisterAttached("HorizontalExtent", typeof(double), typeof(DataGridHelper), new PropertyMetadata(0.0));

        public static void SetHorizontalExtent(DependencyObject element, double value) => element.SetValue(HorizontalExtentProperty, value);

        public static double GetHorizontalExtent(DependencyObject element) => (double) element.GetValue(HorizontalExtentProperty);

        public static readonly DependencyProperty SelectAllVisibilityProperty = DependencyProperty
            .RegisterAttached("SelectAllVisibility", typeof(Visibility), typeof(DataGridHelper), new PropertyMetadata(Visibility.Visible));

        public static void SetSelectAllVisibility(DependencyObject element, Visibility value) => element.SetValue(SelectAllVisibilityProperty, value);

        public static Visibility GetSelectAllVisibility(DependencyObject element) => (Visibility)element.GetValue(SelectAllVisibilityProperty);

        /// <summary>
        /// Defaults to false, and the callback runs only when the value actually changes, so
        /// setting true twice in a row selects all just once.
        /// </summary>
        public static readonly DependencyProperty SelectAllProperty = DependencyProperty
            .RegisterAttached("SelectAll", typeof(bool?), typeof(DataGridHelper), new PropertyMetadata(false, SelectAllCallback));

        public static void SetSelectAll(DependencyObject element, bool? value) => element.SetValue(SelectAllProperty, value);

        public static bool? GetSelectAll(DependencyObject element) => (bool?)element.GetValue(SelectAllProperty);

        /// <summary>
        /// Anything that is not a DataGrid is ignored, and so is a grid in Single selection mode.
        /// For other grids, a change from false to true calls SelectAll, a change from true to
        /// false calls UnselectAll, and a change to null leaves the current selection alone.
        /// </summary>
        private static void SelectAllCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = d as DataGrid;

            if (grid == null)
                return;

            if (grid.SelectionMode == DataGridSelectionMode.Single)
                return;

            bool? newState = (bool?)e.NewValue;

            if (newState != null)
            {
                if (newState.Value)
                {
                    grid.SelectAll();
                }
                else
                {
                    grid.UnselectAll();
                }
            }
        }

        public static readonly DependencyProperty AlternateBackgroundProperty = DependencyProperty
            .RegisterAttached("AlternateBackground", typeof(Brush), typeof(DataGridHelper), new PropertyMetadata(null));

        public static void SetAlternateBackground(DependencyObject element, Brush value) => element.SetValue(AlternateBackgroundProperty, value);

        public static Brush GetAlternateBackground(DependencyObject element) => (Brush)element.GetValue(AlternateBackgroundProperty);

        public static readonly DependencyProperty SelectedRowBackgroundProperty = DependencyProperty
            .RegisterAttached("SelectedRowBackground", typeof(Brush), typeof(DataGridHelper), new PropertyMetadata(null));
        
        public static void SetSelectedRowBackground(DependencyObject element, Brush value) => element.SetValue(SelectedRowBackgroundProperty, value);

        public static Brush GetSelectedRowBackground(DependencyObject element) => (Brush)element.GetValue(SelectedRowBackgroundProperty);

    }
}
