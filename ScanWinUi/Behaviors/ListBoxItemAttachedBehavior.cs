/*
 * An attached flag on ListBoxItem that, while true, brings the item into view each time it becomes
 * selected; setting it to false removes the Selected handler again.
 */
using System.Windows;
using System.Windows.Controls;

namespace ScanWinUi.Behaviors
{
    public static class ListBoxItemAttachedBehavior
    {
        public static readonly DependencyProperty IsScrollToOnSelectedProperty =
            DependencyProperty.RegisterAttached("IsScrollToOnSelected", typeof (bool),
                typeof (ListBoxItemAttachedBehavior),
                new UIPropertyMetadata(false, OnIsScrollToOnSelectedChanged));

        public static bool GetIsScrollToOnSelected(ListBoxItem listItem)
        {
            return (bool) listItem.GetValue(IsScrollToOnSelectedProperty);
        }

        public static void SetIsScrollToOnSelected(ListBoxItem listItem, bool value)
        {
            listItem.SetValue(IsScrollToOnSelectedProperty, value);
        }

        private static void OnIsScrollToOnSelectedChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var listBoxItem = depObj as ListBoxItem;
            if (listBoxItem == null)
            {
                return;
            }

            // Guards the bool cast below against a null new value.
            if (e.NewValue == null)
            {
                return;
            }

            // True adds the Selected handler and false removes it, so toggling keeps at most the
            // handlers that were added.
            if ((bool) e.NewValue)
            {
                //subscribe
                listBoxItem.Selected += OnListBoxItemSelected;
            }
            else
            {
                //unsubscribe
                listBoxItem.Selected -= OnListBoxItemSelected;
            }
        }

        //scroll to the item
        private static void OnListBoxItemSelected(object sender, RoutedEventArgs e)
        {
            // Selected is a routed event, so a selection raised by an element inside this item
            // also reaches this handler; only the item's own selection, where sender and original
            // source match, scrolls it.
            if (sender != e.OriginalSource)
            {
                return;
            }

            (e.OriginalSource as ListBoxItem)?.BringIntoView();
        }
    }
}
