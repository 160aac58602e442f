using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WaveEngine.Editor.WPF.Toolkit.Extensions;

namespace WaveEngine.Editor.WPF.Toolkit.Controls.DragAndDrop
{
    /// <summary>
    /// Adorner drawn over a TreeView while dragging. For the item under the pointer it shows either
    /// an order indicator (drop before the item) or a parent indicator (drop as a child of the
    /// item).
    /// </summary>
    public class TreeViewItemDestinationAdorner : BaseDragDropAdorner<TreeView>
    {
        private ContentPresenter newParentIndicator;
        private ContentPresenter newOrderIndicator;
        private Canvas canvas;

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeViewItemDestinationAdorner" /> class.
        /// </summary>
        public TreeViewItemDestinationAdorner(TreeView adornedElement, DataTemplate newParentTemplate, DataTemplate newOrderTemplate)
            : base(adornedElement)
        {
            // Both indicators stay on this canvas for the adorner's whole life. Only their Opacity
            // changes to pick which one is visible, so neither is ever removed or added again.
            this.canvas = new Canvas()
            {
                Background = new SolidColorBrush(Colors.Transparent),
            };

            // NewParent indicator initialization
            this.newParentIndicator = new ContentPresenter()
            {
                ContentTemplate = newParentTemplate,
            };

            this.canvas.Children.Add(this.newParentIndicator);

            // NewOrder indicator initialization
            this.newOrderIndicator = new ContentPresenter()
            {
                ContentTemplate = newOrderTemplate,
            };

            this.canvas.Children.Add(this.newOrderIndicator);
        }

        /// <summary>
        /// Gets the target TreeViewItem.
        /// </summary>
        public TreeViewItem Target { get; private set; }

        /// <summary>
        /// Gets a value indicating if is changing the position order (else is making children).
        /// </summary>
        public bool IsPositionReordering { get; private set; }

        /// <inheritdoc />
        public override void UpdatePosition(Point point, DragEventArgs args)
        {
            // Check if there is an item that accept drop under the drop position.
            // Then find the root item of that item (item may contains childrens).
            this.Target = this.TypedAdornedElement.InputHitTest(point) is UIElement item ? item.FindAncestor<TreeViewItem>() : null;

            if (this.Target != null)
            {
                // If a target item is found the get its relative position to the adorned element.
                var relativePosition = args.GetPosition(this.Target);

                // Get the item absolute position to the adorned element.
                var absolutePostion = this.Target.TranslatePoint(default, this.TypedAdornedElement);

                // Get the item children presenter height (if the item is expanded)
                var itemsPresenterHeight = this.Target.GetItemsPresenterHeight();

                // Get the item header height
                var itemHeaderHeight = this.Target.ActualHeight - itemsPresenterHeight;

                // Check if the mouse is over the top (1/3 of the header) of the target item.
                this.IsPositionReordering = relativePosition.Y < (itemHeaderHeight / 3);

                // The split uses only the header height, not the expanded children. For example, a
                // 24 px header makes the top 8 px reorder and everything below that make the item
                // a parent.
                if (this.IsPositionReordering)
                {
                    // Draw indicator to order
                    this.HandlePositionReordering(this.Target, absolutePostion);
                }
                else
                {
                    // Draw indicator to set parent.
                    this.HandleParentReordering(this.Target, absolutePostion, itemsPresenterHeight);
                }
            }
            else
            {
                // Hide adorners
                this.HandleNoItemHover();
            }
        }

        /// <inheritdoc />
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            return base.GetDesiredTransform(transform);
        }

        /// <inheritdoc />
        public override void Destroy()
        {
            // Visual returns the canvas, so after this it is null and the adorner must not be
            // shown again.
            base.Destroy();
            this.canvas = null;
        }

        /// <inheritdoc />
        protected override Visual Visual => this.canvas;

        /// <summary>
        /// The order indicator is drawn as a line at the item's top-left, as wide as the item. The
        /// parent indicator is hidden so only one cue shows.
        /// </summary>
        private void HandlePositionReordering(TreeViewItem item, Point relativePosition)
        {
            this.newOrderIndicator.Width = item.ActualWidth;

            Canvas.SetLeft(this.newOrderIndicator, relativePosition.X);
            Canvas.SetTop(this.newOrderIndicator, relativePosition.Y);

            this.newParentIndicator.Opacity = 0;
            this.newOrderIndicator.Opacity = 1;
        }

        /// <summary>
        /// The highlight covers only the header row. For example, an expanded item that is 120 px
        /// tall with a 96 px children presenter gets a 24 px tall indicator.
        /// </summary>
        private void HandleParentReordering(TreeViewItem item, Point relativePosition, double itemsPresenterHeight)
        {
            this.newParentIndicator.Width = item.ActualWidth;
            this.newParentIndicator.Height = item.ActualHeight - itemsPresenterHeight;

            Canvas.SetLeft(this.newParentIndicator, relativePosition.X);
            Canvas.SetTop(this.newParentIndicator, relativePosition.Y);

            this.newOrderIndicator.Opacity = 0;
            this.newParentIndicator.Opacity = 1;
        }

        /// <summary>
        /// Target is already null here. Offsets are reset and both indicators are hidden, so no
        /// stale cue stays on screen.
        /// </summary>
        private void HandleNoItemHover()
        {
            this.LeftOffset = 0;
            this.TopOffset = 0;
            this.newParentIndicator.Opacity = 0;
            this.newOrderIndicator.Opacity = 0;
        }
    }
}
