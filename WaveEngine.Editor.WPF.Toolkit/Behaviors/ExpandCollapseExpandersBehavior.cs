/*
 * Lets callers open or close the Expanders inside an ItemsControl one depth at a time.
 * FindExpanders walks the visual tree depth-first and tags each Expander with its depth below the
 * ItemsControl. Both public methods group those pairs by depth and change only one depth per call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Xaml.Behaviors;

namespace WaveEngine.Editor.WPF.Toolkit.Behaviors
{
    /// <summary>
    /// Provides the behavior for an <see cref="Expander"/> for collapsing and expanding
    /// all expanders of an ItemsControl.
    /// </summary>
    public sealed class ExpandCollapseExpandersBehavior : Behavior<ItemsControl>
    {
        /// <summary>
        /// Collapses the lower level's expanders until collapses it all.
        /// </summary>
        public void CollapseLevel()
        {
            if (this.AssociatedObject == null)
            {
                return;
            }

            var model = FindExpanders(this.AssociatedObject).ToLookup(x => x.Item1, x => x.Item2);
            int max = model.Count > 0 ? model.Max(x => x.Key) : -1;
            // Walks from the deepest level upward. i records the level where an expander was first
            // collapsed, and the condition j > i then ends the loop, so only that level changes.
            // Example: with expanded expanders at levels 3 and 7, the first call collapses level 7
            // and the next call collapses level 3. With no expanders, max is -1 and nothing runs.
            for (int i = int.MinValue, j = max; j >= 0 && j > i; j--)
            {
                if (model.Contains(j))
                {
                    foreach (var x in model[j])
                    {
                        if (x.IsExpanded)
                        {
                            x.IsExpanded = false;
                            i = j;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expands the nearest lower level's dependency property expanders until expands it all.
        /// </summary>
        public void ExpandLevel()
        {
            if (this.AssociatedObject == null)
            {
                return;
            }

            var model = FindExpanders(this.AssociatedObject).ToLookup(x => x.Item1, x => x.Item2);
            int max = model.Count > 0 ? model.Max(x => x.Key) : -1;

            // Works like CollapseLevel in the other direction: starting at level 0, it expands
            // every collapsed expander at the shallowest level that has one, then stops.
            for (int i = int.MaxValue, j = 0; j <= max && j < i; j++)
            {
                if (model.Contains(j))
                {
                    foreach (var x in model[j])
                    {
                        if (!x.IsExpanded)
                        {
                            x.IsExpanded = true;
                            i = j;
                        }
                    }
                }
            }
        }

        private static IEnumerable<(int, Expander)> FindExpanders(DependencyObject depObj, int level = 0)
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

                    if (child is Expander expander)
                    {
                        yield return (level, expander);
                    }

                    // The recursion also continues below an Expander, so nested expanders are
                    // given deeper levels.
                    foreach (var item in FindExpanders(child, level + 1))
                    {
                        yield return item;
                    }
                }
            }
        }
    }
}
