/*
 * Declares an attached Brush property for any Control, with a null default and no change callback;
 * it only stores a brush for bindings, styles or code to read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ScanWinUi.Behaviors
{
    public static class ProgressBarBehaviour
    {
        public static readonly DependencyProperty ProgressBrushProperty = DependencyProperty.RegisterAttached("ProgressBrush", typeof(Brush), typeof(ProgressBarBehaviour),new UIPropertyMetadata(null));

        public static Brush GetProgressBrush(Control control)
        {
            return (Brush)control.GetValue(ProgressBrushProperty);
        }

        public static void SetProgressBrush(Control control, Brush value)
        {
            control.SetValue(ProgressBrushProperty, value);
        }
    }
}
