// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): the adorners shown on a drop target.
namespace GongSolutions.Wpf.DragDrop
{
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;

    /// <summary>
    /// Base of the adorners drawn over a drop target during a drag.
    /// </summary>
    internal abstract class DropTargetAdorner : Adorner
    {
        private DropInfo dropInfo;

        protected DropTargetAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            this.IsHitTestVisible = false;
        }

        /// <summary>
        /// Gets or sets the drop information drawn; setting redraws.
        /// </summary>
        public DropInfo DropInfo
        {
            get
            {
                return this.dropInfo;
            }

            set
            {
                this.dropInfo = value;
                this.InvalidateVisual();
            }
        }
    }

    /// <summary>
    /// Draws a line above or below the target item where the data will be inserted.
    /// </summary>
    internal sealed class DropTargetInsertionAdorner : DropTargetAdorner
    {
        private static readonly Pen LinePen = CreatePen();

        public DropTargetInsertionAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var target = this.DropInfo == null ? null : this.DropInfo.VisualTargetItem;
            if (target == null || !target.IsDescendantOf(this.AdornedElement))
            {
                return;
            }

            var bounds = target.TransformToAncestor(this.AdornedElement).TransformBounds(new Rect(target.RenderSize));
            var y = this.DropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem) ? bounds.Bottom : bounds.Top;
            drawingContext.DrawLine(LinePen, new Point(bounds.Left, y), new Point(bounds.Right, y));
        }

        private static Pen CreatePen()
        {
            var pen = new Pen(Brushes.Red, 2);
            pen.Freeze();
            return pen;
        }
    }
}
