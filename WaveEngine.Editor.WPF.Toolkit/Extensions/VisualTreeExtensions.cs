using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WaveEngine.Editor.WPF.Toolkit.Extensions
{
    /// <summary>
    /// Searches of the visual tree used by the behaviors and the drag-and-drop adorners.
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The nearest descendant of type <typeparamref name="T"/>, searched level by level, so an
        /// element's own parts are found before those of nested elements; null when none.
        /// </summary>
        public static T FindDescendant<T>(this DependencyObject element)
            where T : DependencyObject
        {
            var pending = new Queue<DependencyObject>();
            pending.Enqueue(element);
            while (pending.Count > 0)
            {
                var current = pending.Dequeue();
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (child is T found)
                    {
                        return found;
                    }

                    pending.Enqueue(child);
                }
            }

            return null;
        }

        /// <summary>
        /// The nearest ancestor of type <typeparamref name="T"/>, the element itself left out; null
        /// when none.
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject element)
            where T : DependencyObject
        {
            var current = VisualTreeHelper.GetParent(element);
            while (current != null && !(current is T))
            {
                current = VisualTreeHelper.GetParent(current);
            }

            return (T)current;
        }

        /// <summary>
        /// The height taken by the item's children: its items presenter when it is expanded, else 0.
        /// </summary>
        public static double GetItemsPresenterHeight(this TreeViewItem item)
        {
            return item.IsExpanded ? item.FindDescendant<ItemsPresenter>()?.ActualHeight ?? 0 : 0;
        }

        /// <summary>
        /// The element's top-left corner in the ancestor's coordinates.
        /// </summary>
        public static Point GetRelativePositionToAncestor(this UIElement element, UIElement ancestor)
        {
            return element.TranslatePoint(default, ancestor);
        }
    }
}
