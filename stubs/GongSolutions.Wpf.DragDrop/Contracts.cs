// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): the handler interfaces and drag/drop information.
namespace GongSolutions.Wpf.DragDrop
{
    using System;
    using System.Collections;
    using System.Windows;

    /// <summary>
    /// Where a drop lands relative to the item under the mouse.
    /// </summary>
    [Flags]
    public enum RelativeInsertPosition
    {
        /// <summary>No target item.</summary>
        None = 0,

        /// <summary>In the upper half of the target item.</summary>
        BeforeTargetItem = 1,

        /// <summary>In the lower half of the target item.</summary>
        AfterTargetItem = 2,

        /// <summary>In the middle of a tree item, i.e. into it.</summary>
        TargetItemCenter = 4
    }

    /// <summary>
    /// Decides whether and how data may be dropped, and performs the drop.
    /// </summary>
    public interface IDropTarget
    {
        /// <summary>
        /// Called while data is dragged over the target; sets the effects (and the adorner).
        /// </summary>
        void DragOver(IDropInfo dropInfo);

        /// <summary>
        /// Called when the data is dropped.
        /// </summary>
        void Drop(IDropInfo dropInfo);
    }

    /// <summary>
    /// Decides what a drag carries and learns how it ended.
    /// </summary>
    public interface IDragSource
    {
        /// <summary>
        /// Called when a drag starts; sets the data and the allowed effects.
        /// </summary>
        void StartDrag(IDragInfo dragInfo);

        /// <summary>
        /// Called after the data was dropped.
        /// </summary>
        void Dropped(IDropInfo dropInfo);

        /// <summary>
        /// Called when the drag ended without a drop.
        /// </summary>
        void DragCancelled();
    }

    /// <summary>
    /// Information about a drag that is starting.
    /// </summary>
    public interface IDragInfo
    {
        /// <summary>Gets or sets the dragged data.</summary>
        object Data { get; set; }

        /// <summary>Gets or sets the allowed effects.</summary>
        DragDropEffects Effects { get; set; }

        /// <summary>Gets the items the drag started from.</summary>
        IEnumerable SourceItems { get; }
    }

    /// <summary>
    /// Information about a drag over, or a drop on, a target.
    /// </summary>
    public interface IDropInfo
    {
        /// <summary>Gets the dragged data.</summary>
        object Data { get; }

        /// <summary>Gets the item under the mouse, or null.</summary>
        object TargetItem { get; }

        /// <summary>Gets where the drop lands relative to the target item.</summary>
        RelativeInsertPosition InsertPosition { get; }

        /// <summary>Gets or sets the effect of a drop here.</summary>
        DragDropEffects Effects { get; set; }

        /// <summary>Gets or sets the adorner type shown on the target, or null.</summary>
        Type DropTargetAdorner { get; set; }
    }

    /// <summary>
    /// The drop target adorners.
    /// </summary>
    public static class DropTargetAdorners
    {
        /// <summary>
        /// Gets the adorner that draws a line where the data will be inserted.
        /// </summary>
        public static Type Insert
        {
            get { return typeof(DropTargetInsertionAdorner); }
        }
    }

    /// <summary>
    /// Drag information kept by <see cref="DragDrop"/>.
    /// </summary>
    internal sealed class DragInfo : IDragInfo
    {
        public DragInfo(UIElement visualSource, Point startPosition, object sourceItem)
        {
            this.VisualSource = visualSource;
            this.StartPosition = startPosition;
            this.SourceItems = new[] { sourceItem };
        }

        public object Data { get; set; }

        public DragDropEffects Effects { get; set; }

        public IEnumerable SourceItems { get; private set; }

        public UIElement VisualSource { get; private set; }

        public Point StartPosition { get; private set; }
    }

    /// <summary>
    /// Drop information built by <see cref="DragDrop"/>.
    /// </summary>
    internal sealed class DropInfo : IDropInfo
    {
        public DropInfo(object data, object targetItem, FrameworkElement visualTargetItem, RelativeInsertPosition insertPosition)
        {
            this.Data = data;
            this.TargetItem = targetItem;
            this.VisualTargetItem = visualTargetItem;
            this.InsertPosition = insertPosition;
        }

        public object Data { get; private set; }

        public object TargetItem { get; private set; }

        public FrameworkElement VisualTargetItem { get; private set; }

        public RelativeInsertPosition InsertPosition { get; private set; }

        public DragDropEffects Effects { get; set; }

        public Type DropTargetAdorner { get; set; }
    }
}
