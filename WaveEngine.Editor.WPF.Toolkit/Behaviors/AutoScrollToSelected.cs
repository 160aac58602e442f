/*
 * Lets XAML turn on a boolean attached flag on a TreeViewItem so that selecting the item scrolls
 * it into view. Setting the flag to true hooks one static handler to the item's Selected event,
 * and setting it back to false unhooks it.
 */
namespace WaveEngine.Editor.WPF.Toolkit.Behaviors
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Behavior tool to scroll a selected node into view.
    /// </summary>
    public static class AutoScrollToSelected
    {
        /// <summary>
        /// The dependency property to link to the behavior.
        /// </summary>
        public static readonly DependencyProperty ScrollOnSelectedProperty =
            DependencyProperty.RegisterAttached("ScrollOnSelected", typeof(bool), typeof(AutoScrollToSelected), new PropertyMetadata(false, EnabledChanged));

        /// <inheritdoc />
        public static bool GetScrollOnSelected(DependencyObject obj)
        {
            return (bool)obj.GetValue(ScrollOnSelectedProperty);
        }

        /// <inheritdoc />
        public static void SetScrollOnSelected(DependencyObject obj, bool value)
        {
            obj.SetValue(ScrollOnSelectedProperty, value);
        }

        /// <summary>
        /// Targets other than TreeViewItem are ignored. The old value is unsubscribed before the
        /// new one is subscribed, so a true-to-false change removes the handler.
        /// </summary>
        private static void EnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TreeViewItem treeViewItem)
            {
                if ((bool)e.OldValue)
                {
                    treeViewItem.Selected -= AssociatedObject_SelectedItemChanged;
                }

                if ((bool)e.NewValue)
                {
                    treeViewItem.Selected += AssociatedObject_SelectedItemChanged;
                }
            }
        }

        private static void AssociatedObject_SelectedItemChanged(object sender, RoutedEventArgs e)
        {
            if (sender is TreeViewItem treeViewItem)
            {
                treeViewItem.BringIntoView();
                // Selected is a bubbling routed event, so marking it handled keeps ancestor items
                // with the same flag from bringing themselves into view too.
                e.Handled = true;
            }
        }
    }
}
