/*
 * Makes the generated MenuItem children of a MenuItem act as a single-choice group bound to
 * SelectedValue. Each time the container generator's items or status change, ChildrenChanged
 * rebuilds the list of containers, checks the one whose DataContext equals SelectedValue and hooks
 * its Checked and Unchecked events. Checking an item unchecks every other tracked item and pushes
 * its DataContext into SelectedValue. An uncheck is reverted, so clicking a checked item again
 * does not clear it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Xaml.Behaviors;

namespace WaveEngine.Editor.WPF.Toolkit.Behaviors
{
    /// <summary>
    /// Behavior to Bind a Checked/Uncked Menuitems Container.
    /// </summary>
    public class CheckeableMenuItemsBehavior : Behavior<MenuItem>
    {
        /// <summary>
        /// Selected value property.
        /// </summary>
        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register(nameof(SelectedValue), typeof(object), typeof(CheckeableMenuItemsBehavior), new PropertyMetadata(null, SelectedValueChanged));

        /// <summary>
        /// Current menu items.
        /// </summary>
        private List<MenuItem> currentItems;

        public object SelectedValue
        {
            get => this.GetValue(SelectedValueProperty);
            set => this.SetValue(SelectedValueProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.ItemContainerGenerator.ItemsChanged += this.ItemContainerGenerator_ItemsChanged;
            this.AssociatedObject.ItemContainerGenerator.StatusChanged += this.ItemContainerGenerator_StatusChanged;
            // Runs once at attach so that containers which already exist are tracked before any
            // generator event fires.
            this.ChildrenChanged();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.ItemContainerGenerator.ItemsChanged -= this.ItemContainerGenerator_ItemsChanged;
            this.AssociatedObject.ItemContainerGenerator.StatusChanged -= this.ItemContainerGenerator_StatusChanged;
        }

        private void ItemContainerGenerator_StatusChanged(object sender, System.EventArgs e)
        {
            this.ChildrenChanged();
        }

        /// <summary>
        /// Update the checked menu items.
        /// </summary>
        /// <param name="d">Sender.</param>
        /// <param name="e">Event Args.</param>
        private static void SelectedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (CheckeableMenuItemsBehavior)d;

            // SelectedValue can be set before OnAttached has built the list; in that case
            // ChildrenChanged applies the value when it runs.
            if (behavior.currentItems == null)
            {
                return;
            }

            foreach (var item in behavior.currentItems)
            {
                // Compared with object.Equals, as in ChildrenChanged, so a boxed value matches.
                if (object.Equals(item.DataContext, e.NewValue))
                {
                    // Setting IsChecked raises Checked, so Item_Checked is the step that unchecks
                    // the other items.
                    item.IsChecked = true;
                }
            }
        }

        private void ItemContainerGenerator_ItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            this.ChildrenChanged();
        }

        private void ChildrenChanged()
        {
            // Remove events
            if (this.currentItems != null)
            {
                foreach (var item in this.currentItems)
                {
                    item.Checked -= this.Item_Checked;
                    item.Unchecked -= this.Item_Unchecked;
                }
            }

            // Only containers that exist at this moment are tracked. Items whose containers are
            // not generated yet return null and are skipped until a later generator event runs
            // this method again.
            this.currentItems = new List<MenuItem>();

            // Set default value
            foreach (var needsContainer in this.AssociatedObject.ItemContainerGenerator.Items)
            {
                var container = (MenuItem)this.AssociatedObject.ItemContainerGenerator.ContainerFromItem(needsContainer);

                if (container != null)
                {
                    container.IsChecked = object.Equals(container.DataContext, this.SelectedValue);
                    this.currentItems.Add(container);

                    // Bind events
                    container.Checked += this.Item_Checked;
                    container.Unchecked += this.Item_Unchecked;
                }
            }
        }

        private void Item_Unchecked(object sender, RoutedEventArgs e)
        {
            var item = (MenuItem)sender;
            // Reverting the uncheck keeps one item checked.
            item.IsChecked = true;
        }

        private void Item_Checked(object sender, RoutedEventArgs e)
        {
            var item = (MenuItem)sender;

            foreach (var currentItem in this.currentItems)
            {
                if (currentItem != item)
                {
                    // The Unchecked handler is detached around this change; otherwise
                    // Item_Unchecked would immediately check again each item being cleared.
                    currentItem.Unchecked -= this.Item_Unchecked;
                    currentItem.IsChecked = false;
                    currentItem.Unchecked += this.Item_Unchecked;
                }
            }

            // This calls SelectedValueChanged again, which sets IsChecked on the matching item.
            // That item is already checked, so no further Checked event follows.
            this.SelectedValue = item.DataContext;
        }
    }
}
