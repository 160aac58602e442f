using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace WaveEngine.Editor.WPF.Toolkit.Controls.DragAndDrop
{
    /// <summary>
    /// Base of the drag-and-drop adorners: it puts itself in the adorned element's adorner layer,
    /// shows the <see cref="Visual"/> of the derived adorner, moved by <see cref="LeftOffset"/> and
    /// <see cref="TopOffset"/>, and leaves the layer on <see cref="Destroy"/>. It takes no input, so
    /// drag events keep reaching the elements under it.
    /// </summary>
    /// <typeparam name="T">The type of the adorned element.</typeparam>
    public abstract class BaseDragDropAdorner<T> : Adorner
        where T : UIElement
    {
        private readonly AdornerLayer adornerLayer;
        private Visual child;

        protected BaseDragDropAdorner(T adornedElement)
            : base(adornedElement)
        {
            this.TypedAdornedElement = adornedElement;
            this.IsHitTestVisible = false;
            this.adornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
            this.adornerLayer?.Add(this);
        }

        /// <summary>
        /// Gets the adorned element.
        /// </summary>
        public T TypedAdornedElement { get; }

        /// <summary>
        /// Gets or sets the horizontal move of the visual, relative to the adorned element.
        /// </summary>
        public double LeftOffset { get; set; }

        /// <summary>
        /// Gets or sets the vertical move of the visual, relative to the adorned element.
        /// </summary>
        public double TopOffset { get; set; }

        /// <summary>
        /// Gets what the adorner shows.
        /// </summary>
        protected abstract Visual Visual { get; }

        /// <inheritdoc />
        protected override int VisualChildrenCount => this.EnsureChild() == null ? 0 : 1;

        /// <summary>
        /// Moves the visual to the given point of the adorned element.
        /// </summary>
        public virtual void UpdatePosition(Point point, DragEventArgs args)
        {
            this.LeftOffset = point.X;
            this.TopOffset = point.Y;
            this.adornerLayer?.Update(this.AdornedElement);
        }

        /// <summary>
        /// Removes the adorner from its layer.
        /// </summary>
        public virtual void Destroy()
        {
            this.adornerLayer?.Remove(this);
            if (this.child != null)
            {
                this.RemoveVisualChild(this.child);
                this.child = null;
            }
        }

        /// <inheritdoc />
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(this.LeftOffset, this.TopOffset));
            return result;
        }

        /// <inheritdoc />
        protected override Visual GetVisualChild(int index) => this.EnsureChild();

        /// <inheritdoc />
        protected override Size MeasureOverride(Size constraint)
        {
            if (this.EnsureChild() is UIElement element)
            {
                element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                return element.DesiredSize;
            }

            return default;
        }

        /// <inheritdoc />
        protected override Size ArrangeOverride(Size finalSize)
        {
            (this.EnsureChild() as UIElement)?.Arrange(new Rect(finalSize));
            return finalSize;
        }

        /// <summary>
        /// The derived adorner builds its visual after this base constructor, so the visual joins
        /// the tree on first use.
        /// </summary>
        private Visual EnsureChild()
        {
            if (this.child == null && this.Visual != null)
            {
                this.child = this.Visual;
                this.AddVisualChild(this.child);
            }

            return this.child;
        }
    }
}
