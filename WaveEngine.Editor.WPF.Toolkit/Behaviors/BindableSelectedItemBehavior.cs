using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Xaml.Behaviors;

namespace WaveEngine.Editor.WPF.Toolkit.Behaviors
{
    /// <summary>
    /// Provides the behavior for bind TreeView.SelectedItem from ViewModel.
    /// It bidnds the TreeView.SelectedItem with behavior SelectedItem after update
    /// it, sets ItemContainerGeneratorProperty.IsSelected to true for the
    /// TreeViewItem according to ModelComparer.
    /// </summary>
    public class BindableSelectedItemBehavior : Behavior<TreeView>
    {
        /// <summary>
        /// Changes to this property push the view-model selection into the tree. Selections made in
        /// the tree come back through OnTreeViewSelectedItemChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
                DependencyProperty.Register("SelectedItem", typeof(object), typeof(BindableSelectedItemBehavior), new UIPropertyMetadata(null, OnSelectedItemChanged));

        /// <summary>
        /// When this is null, SearchViewItem falls back to the default object equality.
        /// </summary>
        public static readonly DependencyProperty ModelComparerProperty = DependencyProperty.Register("ModelComparer", typeof(IEqualityComparer), typeof(BindableSelectedItemBehavior), new PropertyMetadata(null));

        // This is a dependency property, the reason is that TreeView.SelectedItem
        // is read-only so can not use the ItemContainerGeneratorProperty.TwoWay binding mode.
        // One way binding mode fails to update TreeView.SelectedItem when we change
        // the SelectedItem here because the TreeView can not recognize any property changes here.
        // Adding a property changed callback to this property can notify TreeView that it was changed.
        public object SelectedItem
        {
            get
            {
                return this.GetValue(SelectedItemProperty);
            }

            set
            {
                this.SetValue(SelectedItemProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the comparer HashCode.
        /// </summary>
        public IEqualityComparer ModelComparer
        {
            get => (IEqualityComparer)this.GetValue(ModelComparerProperty);
            set => this.SetValue(ModelComparerProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.SelectedItemChanged += this.OnTreeViewSelectedItemChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            if (this.AssociatedObject != null)
            {
                this.AssociatedObject.SelectedItemChanged -= this.OnTreeViewSelectedItemChanged;
            }
        }

        private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // This assignment runs OnSelectedItemChanged, which selects the same item again. That
            // callback unhooks this handler while it works, so the two do not call each other in a
            // loop.
            this.SelectedItem = e.NewValue;
        }

        // TreeView's SelectedItemProperty DependencyProperty has changed its original value
        private static void OnSelectedItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (BindableSelectedItemBehavior)sender;
            behavior.AssociatedObject.Focus();

            // We should unregister the event callback here first because changing TreeViewItem.IsSelected will bubble
            // an event raising from TreeView to trigger its OnTreeViewSelectedItemChanged event.
            // This event callback is not meant to desired as we hope it should only work when user clicks on an
            // item in a ModelTreeView derectly.
            behavior.AssociatedObject.SelectedItemChanged -= behavior.OnTreeViewSelectedItemChanged;

            // The search may expand items and force a layout to get containers generated, so
            // selecting can change how much of the tree is open.
            TreeViewItem treeViewItem = behavior.SearchViewItem(e.NewValue, behavior.AssociatedObject);
            // A null value, or one that no generated container matches, clears the selection from
            // every generated item.
            if (treeViewItem != null)
            {
                treeViewItem.SetValue(TreeViewItem.IsSelectedProperty, true);
            }
            else
            {
                // Make sure all items are not selected so that
                // we don't have two items selected at same time, it sometimes happens as we add new items in runtime.
                behavior.DisableAllItems(behavior.AssociatedObject.ItemContainerGenerator);
            }

            // The handler is subscribed again on both paths. Without this, clicks in the tree
            // would stop reaching SelectedItem.
            behavior.AssociatedObject.SelectedItemChanged += behavior.OnTreeViewSelectedItemChanged;
        }

        /// <summary>
        /// Disable all items from the container generator.
        /// </summary>
        /// <param name="itemContainerGenerator">The container generator.</param>
        private void DisableAllItems(ItemContainerGenerator itemContainerGenerator)
        {
            // Only generated containers are visited. Items that were never realized are skipped,
            // along with their children.
            for (int i = 0; i < itemContainerGenerator.Items.Count; i++)
            {
                if (itemContainerGenerator.ContainerFromIndex(i) is TreeViewItem treeViewItem)
                {
                    treeViewItem.SetValue(TreeViewItem.IsSelectedProperty, false);
                    this.DisableAllItems(treeViewItem.ItemContainerGenerator);
                }
            }
        }

        private TreeViewItem SearchViewItem(object data, ItemsControl itemsControl)
        {
            var gen = itemsControl.ItemContainerGenerator;
            var comparer = this.ModelComparer ?? EqualityComparer<object>.Default;

            // The first pass checks only this level's items, so a direct match is found before any
            // deeper search.
            for (int i = 0; i < gen.Items.Count; i++)
            {
                var item = gen.Items[i];
                if (comparer.Equals(item, data))
                {
                    // The container is not generated yet, so the parent is expanded and a layout
                    // is forced. After that, ContainerFromIndex can still return null.
                    if (gen.Status != GeneratorStatus.ContainersGenerated)
                    {
                        // If the ContainerFromIndex method could not find the
                        // corresponding UI item to a model item, that means the treeViewItem has
                        // never been expanded. Therefore we should expand it at first and refetch
                        // the new model item.
                        if (itemsControl is TreeViewItem control)
                        {
                            control.SetValue(TreeViewItem.IsExpandedProperty, true);
                        }

                        itemsControl.UpdateLayout();
                    }

                    return gen.ContainerFromIndex(i) as TreeViewItem;
                }
            }

            // The second pass goes depth-first into generated containers only. Every ancestor on
            // the path to a match is expanded so the selected item can be seen.
            for (int i = 0; i < gen.Items.Count; i++)
            {
                if (gen.ContainerFromIndex(i) is TreeViewItem treeViewItem)
                {
                    TreeViewItem child = this.SearchViewItem(data, treeViewItem);
                    if (child != null)
                    {
                        // After successfully finding the treeViewItem, we should expand its parent node to make the newly added
                        // items being selected visable to users.
                        treeViewItem.SetValue(TreeViewItem.IsExpandedProperty, true);
                        return child;
                    }
                }
            }

            return null;
        }
    }
}
