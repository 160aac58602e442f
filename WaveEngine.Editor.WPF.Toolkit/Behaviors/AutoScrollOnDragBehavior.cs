using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
using WaveEngine.Editor.WPF.Toolkit.Extensions;

namespace WaveEngine.Editor.WPF.Toolkit.Behaviors
{
    /// <summary>Scroll when drag element is at the edge.</summary>
    public class AutoScrollOnDragBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty ScrollingOffsetProperty = DependencyProperty.Register(nameof(ScrollingOffset), typeof(double), typeof(AutoScrollOnDragBehavior), new PropertyMetadata(20d));

        public double ScrollingOffset
        {
            get => (double)this.GetValue(ScrollingOffsetProperty);
            set => this.SetValue(ScrollingOffsetProperty, value);
        }

        /// <inheritdoc />
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.PreviewDragOver += this.OnPreviewDragOver;
        }

        /// <inheritdoc />
        protected override void OnDetaching()
        {
            this.AssociatedObject.PreviewDragOver -= this.OnPreviewDragOver;
            base.OnDetaching();
        }

        /// <summary>
        /// Each DragOver event inside an edge band moves the view by ScrollingOffset, so scroll
        /// speed follows how often DragOver fires. For example, with a height of 400 and the
        /// default offset of 20, y from 0 to 40 scrolls up and y from 360 to 400 scrolls down.
        /// </summary>
        private void OnPreviewDragOver(object sender, DragEventArgs e)
        {
            // Get the items presenter for doing the scroll
            var scrollViewer = this.AssociatedObject.FindDescendant<ScrollViewer>();

            // Without a ScrollViewer in the visual tree there is nothing to scroll, and the drag
            // carries on unaffected.
            if (scrollViewer == null)
            {
                return;
            }

            // Get the scroll viewer heigth
            var scrollViewerHeight = scrollViewer.ActualHeight;

            // Get the y position of the DragEventArgs related to the AssociatedObject
            var yArgsPosition = e.GetPosition(this.AssociatedObject).Y;

            // The threashold between none start or end positions
            var scrollY = scrollViewerHeight * 0.1;

            if (yArgsPosition >= 0 && yArgsPosition < scrollY)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - this.ScrollingOffset);
            }
            else if (yArgsPosition <= scrollViewerHeight && yArgsPosition >= scrollViewerHeight - scrollY)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + this.ScrollingOffset);
            }
        }
    }
}
