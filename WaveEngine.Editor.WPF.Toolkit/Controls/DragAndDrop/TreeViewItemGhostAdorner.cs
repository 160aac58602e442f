using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WaveEngine.Editor.WPF.Toolkit.Extensions;

namespace WaveEngine.Editor.WPF.Toolkit.Controls.DragAndDrop
{
    /// <summary>
    /// Drag ghost made from a snapshot of the dragged item's header row only. Expanded children are
    /// cropped out.
    /// </summary>
    public class TreeViewItemGhostAdorner : BaseDragDropAdorner<TreeView>
    {
        private Image image;

        public TreeViewItemGhostAdorner(TreeViewItem item, TreeView adornedElement)
            : base(adornedElement)
        {
            this.image = new Image()
            {
                Stretch = Stretch.None,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };

            // Get the parent item, if has one.
            var parentItem = item.FindAncestor<TreeViewItem>();

            // Get the relative position of the item to the parent item.
            Point? relative = parentItem != null ? item.GetRelativePositionToAncestor(parentItem) : (Point?)null;

            // Store the y prients offset (0 if has no parent).
            double parentIndent = relative != null ? relative.Value.Y : 0;

            // Get the item children presenter (if the item is expanded)
            var itemsPresenterHeight = item.GetItemsPresenterHeight();

            // The height of the item wihitout its items presenter
            var realHeight = item.ActualHeight - itemsPresenterHeight;

            // The bitmap is made taller by parentIndent, and the crop below works in those same
            // coordinates. All sizes are cut down to whole pixels.
            var renderTargetBitmap = new RenderTargetBitmap(
                (int)item.ActualWidth,
                (int)(item.ActualHeight + parentIndent),
                96.0,
                96.0,
                PixelFormats.Pbgra32);

            renderTargetBitmap.Render(item);

            // The crop starts at max(0, parentIndent - realHeight) and is realHeight tall. For
            // example, an indent of 48 and a header of 20 crop rows 28 to 48.
            this.image.Source = new CroppedBitmap(
                renderTargetBitmap,
                new Int32Rect(0, (int)Math.Max(0, parentIndent - realHeight), (int)item.ActualWidth, (int)realHeight));
        }

        protected override Visual Visual => this.image;

        public override void Destroy()
        {
            base.Destroy();
            this.image = null;
        }
    }
}
