/*
 * Attached properties that add two behaviours to a ListBox. AutoCopy binds Ctrl+C to copy the text
 * of the selected items to the clipboard, one line per item. AutoScrollToBottom watches the
 * ItemsSource property, hooks the source's collection-changed event and scrolls the last item into
 * view whenever nothing is selected. The hook delegate is kept per list box in a private attached
 * property, so the Unloaded handler can remove it along with the ItemsSource watch. The Loaded
 * handler then re-runs the property-changed logic to attach everything again.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Specialized;
using System.ComponentModel;
using System;

namespace ScanWinUi.Behaviors
{
    public static class ListBoxBehavior
    {
       public static readonly DependencyProperty AutoCopyProperty = DependencyProperty.RegisterAttached("AutoCopy",typeof(bool),typeof(ListBoxBehavior),
                new UIPropertyMetadata(AutoCopyChanged));

        public static bool GetAutoCopy(DependencyObject obj)
        {
            return (bool) obj.GetValue(AutoCopyProperty);
        }

        public static void SetAutoCopy(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoCopyProperty, value);
        }

        /// <summary>
        /// Ignores any target that is not a ListBox; only a change to true does work, adding a
        /// command binding on that list box.
        /// </summary>
        static void AutoCopyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var listBox = obj as ListBox;
            if (listBox == null)
            {
                return;
            }


            if ((bool) e.NewValue)
            {
                // A new RoutedCommand is made for each list box and carries the Ctrl+C gesture;
                // binding it on the list box makes the gesture act while focus is inside it.
                var copyCommand = new RoutedCommand("Copy", typeof(ListBox));
                copyCommand.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Control,"Copy"));
                listBox.CommandBindings.Add(new CommandBinding(copyCommand, (s, args) =>
                {
                    // With no selection the clipboard is left as it was. Each item's ToString text
                    // ends in a line break, so selected items A and B give two lines with a
                    // trailing break.
                    if (listBox.SelectedItems.Count > 0)
                    {
                        StringBuilder clipboardString = new StringBuilder();
                        foreach (var item in listBox.SelectedItems)
                        {
                            clipboardString.AppendLine(item.ToString());
                        }

                        Clipboard.SetText(clipboardString.ToString());
                    }
                }));
            }
        }

        //AutoSCrollToBottom
        public static readonly DependencyProperty AutoScrollToBottomProperty = DependencyProperty.RegisterAttached("AutoScrollToBottom",typeof(bool),typeof(ListBoxBehavior), new UIPropertyMetadata(false, AutoScrollToBottomPropertyChanged));

        /// <summary>
        /// Stores the exact collection-changed delegate given to the source, because a lambda can
        /// only be unsubscribed with the same instance.
        /// </summary>
        private static readonly DependencyProperty OnListItemChangeProperty = DependencyProperty.RegisterAttached("OnListItemChange", typeof (NotifyCollectionChangedEventHandler), typeof (ListBoxBehavior), new PropertyMetadata(null));

        public static bool GetAutoScrollToBottom(ListBox listBox)
        {
            return (bool)listBox.GetValue(AutoScrollToBottomProperty);
        }

        public static void SetAutoScrollToBottom(ListBox listBox, bool value)
        {
            listBox.SetValue(AutoScrollToBottomProperty, value);
        }

        /// <summary>
        /// Acts only when the value becomes true and the target is a ListBox. The ItemsSource
        /// descriptor calls ListBox_ItemsSourceChanged on later source changes, and a source that
        /// is already set is handled at once.
        /// </summary>
        private static void AutoScrollToBottomPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                var listBox = depObj as ListBox;
                if (listBox != null)
                {
                    var dpd = TypeDescriptor.GetProperties(listBox)["ItemsSource"];
                    dpd.AddValueChanged(listBox, ListBox_ItemsSourceChanged);
                    if (listBox.ItemsSource != null)
                    {
                        ListBox_ItemsSourceChanged(listBox, EventArgs.Empty);
                    }
                }
            }
        }
        //scrolls the last item into view when nothing is selected
        static void ScrollBottomItemIntoView(ListBox listbox)
        {
            // A selected item stops the auto-scroll, so the user's choice is not scrolled away. An
            // empty list is skipped so that Items[Count - 1] stays in range; with 5 items, index 4
            // is shown.
            if (listbox.SelectedItem == null && listbox.Items.Count > 0)
            {
                listbox.ScrollIntoView(listbox.Items[listbox.Items.Count - 1]);
            }
        }

        private static void ListBox_ItemsSourceChanged(object sender,EventArgs e)
        {
            var listbox = sender as ListBox;
            if (listbox != null)
            {
                // A source that does not raise collection changes gets no hook.
                var newValue = listbox.ItemsSource as INotifyCollectionChanged;
                if (newValue != null)
                {
                    //Listener For Changes
                    NotifyCollectionChangedEventHandler onChange = (s, args) => ScrollBottomItemIntoView(listbox);

                    // Saved before subscribing so that Listbox_Unloaded can find and remove this
                    // same delegate.
                    listbox.SetValue(OnListItemChangeProperty, onChange);
                    newValue.CollectionChanged += onChange;
                    // Removing first keeps a single Unloaded handler when this runs more than
                    // once.
                    listbox.Unloaded -= Listbox_Unloaded;
                    listbox.Unloaded += Listbox_Unloaded;
                }
            }
        }

        /// <summary>
        /// Detaches everything on unload so that the collection and the descriptor do not keep
        /// holding the list box, and attaches it again when the list box is loaded again.
        /// </summary>
        private static void Listbox_Unloaded(object sender,RoutedEventArgs e)
        {
            var listbox = sender as ListBox;
            if (listbox != null)
            {
                listbox.Unloaded -= Listbox_Unloaded;
                listbox.Loaded += Listbox_Loaded;
                var dpd = TypeDescriptor.GetProperties(listbox)["ItemsSource"];
                dpd.RemoveValueChanged(listbox, ListBox_ItemsSourceChanged);

                var collection = listbox.ItemsSource as INotifyCollectionChanged;
                if (collection != null)
                {
                    var onChange = listbox.GetValue(OnListItemChangeProperty) as NotifyCollectionChangedEventHandler;
                    collection.CollectionChanged -= onChange;
                    listbox.SetValue(OnListItemChangeProperty, null);
                }
            }
        }

        private static void Listbox_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooks itself so it runs once per unload, then replays a change from false to the
            // current value; if AutoScrollToBottom is still true, the watch and the hook are
            // attached again.
            var listbox = (ListBox)sender;
            listbox.Loaded -= Listbox_Loaded;
            AutoScrollToBottomPropertyChanged(listbox, new DependencyPropertyChangedEventArgs(AutoScrollToBottomProperty, false, GetAutoScrollToBottom(listbox)));
        }
    }
}
