// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): the attached properties that run a WPF drag between items controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]
[assembly: XmlnsPrefix("urn:gong-wpf-dragdrop", "dd")]

namespace GongSolutions.Wpf.DragDrop
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Attached properties that make an items control a drag source and/or a drop target.
    /// </summary>
    public static class DragDrop
    {
        #region Fields

        private const string DataFormat = "GongSolutions.Wpf.DragDrop";

        private static DragInfo pendingDrag;

        private static DropInfo lastDrop;

        private static DropTargetAdorner adorner;

        #endregion

        #region Attached properties

        /// <summary>Identifies the IsDragSource attached property.</summary>
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDragSourceChanged));

        /// <summary>Identifies the IsDropTarget attached property.</summary>
        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDropTargetChanged));

        /// <summary>Identifies the DragHandler attached property.</summary>
        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached(
            "DragHandler", typeof(IDragSource), typeof(DragDrop));

        /// <summary>Identifies the DropHandler attached property.</summary>
        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        /// <summary>
        /// Gets the drag handler used when an element sets none: it drags the source items.
        /// </summary>
        public static IDragSource DefaultDragHandler { get; } = new DefaultDragHandler();

        /// <summary>Gets whether drags start from the element's items.</summary>
        public static bool GetIsDragSource(UIElement target)
        {
            return (bool)target.GetValue(IsDragSourceProperty);
        }

        /// <summary>Sets whether drags start from the element's items.</summary>
        public static void SetIsDragSource(UIElement target, bool value)
        {
            target.SetValue(IsDragSourceProperty, value);
        }

        /// <summary>Gets whether data may be dropped on the element.</summary>
        public static bool GetIsDropTarget(UIElement target)
        {
            return (bool)target.GetValue(IsDropTargetProperty);
        }

        /// <summary>Sets whether data may be dropped on the element.</summary>
        public static void SetIsDropTarget(UIElement target, bool value)
        {
            target.SetValue(IsDropTargetProperty, value);
        }

        /// <summary>Gets the element's drag handler.</summary>
        public static IDragSource GetDragHandler(UIElement target)
        {
            return (IDragSource)target.GetValue(DragHandlerProperty);
        }

        /// <summary>Sets the element's drag handler.</summary>
        public static void SetDragHandler(UIElement target, IDragSource value)
        {
            target.SetValue(DragHandlerProperty, value);
        }

        /// <summary>Gets the element's drop handler.</summary>
        public static IDropTarget GetDropHandler(UIElement target)
        {
            return (IDropTarget)target.GetValue(DropHandlerProperty);
        }

        /// <summary>Sets the element's drop handler.</summary>
        public static void SetDropHandler(UIElement target, IDropTarget value)
        {
            target.SetValue(DropHandlerProperty, value);
        }

        #endregion

        #region Drag source

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= OnDragSourceMouseDown;
            element.PreviewMouseMove -= OnDragSourceMouseMove;
            element.PreviewMouseLeftButtonUp -= OnDragSourceMouseUp;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += OnDragSourceMouseDown;
                element.PreviewMouseMove += OnDragSourceMouseMove;
                element.PreviewMouseLeftButtonUp += OnDragSourceMouseUp;
            }
        }

        private static void OnDragSourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            var source = (UIElement)sender;
            object item;
            // This stub always drags only the clicked item, unlike the library, which drags all of
            // a multi-select control's selected items when the pressed item is one of them.
            pendingDrag = FindItemContainer(source, e.OriginalSource as DependencyObject, out item) != null
                ? new DragInfo(source, e.GetPosition(source), item)
                : null;
        }

        private static void OnDragSourceMouseUp(object sender, MouseButtonEventArgs e)
        {
            pendingDrag = null;
        }

        private static void OnDragSourceMouseMove(object sender, MouseEventArgs e)
        {
            var dragInfo = pendingDrag;
            if (dragInfo == null || dragInfo.VisualSource != sender)
            {
                return;
            }

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                pendingDrag = null;
                return;
            }

            var offset = e.GetPosition(dragInfo.VisualSource) - dragInfo.StartPosition;
            if (Math.Abs(offset.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(offset.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            pendingDrag = null;
            var handler = GetDragHandler(dragInfo.VisualSource) ?? DefaultDragHandler;
            handler.StartDrag(dragInfo);
            if (dragInfo.Data == null || dragInfo.Effects == DragDropEffects.None)
            {
                return;
            }

            lastDrop = null;
            var result = System.Windows.DragDrop.DoDragDrop(dragInfo.VisualSource, new DataObject(DataFormat, dragInfo.Data), dragInfo.Effects);
            if (result == DragDropEffects.None || lastDrop == null)
            {
                handler.DragCancelled();
            }
            else
            {
                handler.Dropped(lastDrop);
            }

            lastDrop = null;
        }

        #endregion

        #region Drop target

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewDragOver -= OnDropTargetDragOver;
            element.PreviewDragLeave -= OnDropTargetDragLeave;
            element.PreviewDrop -= OnDropTargetDrop;
            element.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                element.PreviewDragOver += OnDropTargetDragOver;
                element.PreviewDragLeave += OnDropTargetDragLeave;
                element.PreviewDrop += OnDropTargetDrop;
            }
        }

        private static void OnDropTargetDragOver(object sender, DragEventArgs e)
        {
            var target = (UIElement)sender;
            var dropInfo = QueryDrop(target, e);
            e.Effects = dropInfo == null ? DragDropEffects.None : dropInfo.Effects;
            e.Handled = true;
            ShowAdorner(target, dropInfo);
        }

        private static void OnDropTargetDragLeave(object sender, DragEventArgs e)
        {
            ShowAdorner(null, null);
        }

        private static void OnDropTargetDrop(object sender, DragEventArgs e)
        {
            ShowAdorner(null, null);
            var target = (UIElement)sender;
            var dropInfo = QueryDrop(target, e);
            e.Effects = DragDropEffects.None;
            e.Handled = true;
            if (dropInfo != null && dropInfo.Effects != DragDropEffects.None)
            {
                GetHandler(target).Drop(dropInfo);
                e.Effects = dropInfo.Effects;
                lastDrop = dropInfo;
            }
        }

        private static IDropTarget GetHandler(UIElement target)
        {
            var element = target as FrameworkElement;
            // When neither a DropHandler nor an IDropTarget data context is set, this stub returns
            // no handler, so the target refuses the drop. The library instead falls back to its
            // default drop handler, which inserts the data into the target's items source.
            return GetDropHandler(target) ?? (element == null ? null : element.DataContext as IDropTarget);
        }

        private static DropInfo QueryDrop(UIElement target, DragEventArgs e)
        {
            var handler = GetHandler(target);
            if (handler == null)
            {
                return null;
            }

            object item;
            var container = FindItemContainer(target, e.OriginalSource as DependencyObject, out item);
            var visual = container;
            var position = RelativeInsertPosition.None;
            if (container != null)
            {
                var treeViewItem = container as TreeViewItem;
                var header = treeViewItem == null ? null : treeViewItem.Template.FindName("PART_Header", treeViewItem) as FrameworkElement;
                visual = header ?? container;
                var y = e.GetPosition(visual).Y;
                var height = visual.ActualHeight;
                // This stub always splits the item by height, unlike the library, which splits
                // items in a horizontal panel by width and gives before or after from the mouse's
                // X position.
                position = y > height / 2 ? RelativeInsertPosition.AfterTargetItem : RelativeInsertPosition.BeforeTargetItem;
                if (treeViewItem != null && y > height * 0.25 && y < height * 0.75)
                {
                    position |= RelativeInsertPosition.TargetItemCenter;
                }
            }

            var data = e.Data.GetDataPresent(DataFormat) ? e.Data.GetData(DataFormat) : e.Data;
            var dropInfo = new DropInfo(data, item, visual, position);
            handler.DragOver(dropInfo);
            return dropInfo;
        }

        private static void ShowAdorner(UIElement target, DropInfo dropInfo)
        {
            var type = dropInfo == null || dropInfo.Effects == DragDropEffects.None ? null : dropInfo.DropTargetAdorner;
            if (adorner != null && (type != adorner.GetType() || target != adorner.AdornedElement))
            {
                var oldLayer = AdornerLayer.GetAdornerLayer(adorner.AdornedElement);
                if (oldLayer != null)
                {
                    oldLayer.Remove(adorner);
                }

                adorner = null;
            }

            if (type == null)
            {
                return;
            }

            if (adorner == null)
            {
                var layer = AdornerLayer.GetAdornerLayer(target);
                if (layer == null)
                {
                    return;
                }

                adorner = (DropTargetAdorner)Activator.CreateInstance(type, target);
                layer.Add(adorner);
            }

            adorner.DropInfo = dropInfo;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Walks up from an element, below the root given, to the nearest item container and returns it with its item.
        /// </summary>
        private static FrameworkElement FindItemContainer(UIElement root, DependencyObject element, out object item)
        {
            for (var current = element; current != null && current != root; current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current))
            {
                var owner = ItemsControl.ItemsControlFromItemContainer(current);
                if (owner != null && current is FrameworkElement)
                {
                    item = owner.ItemContainerGenerator.ItemFromContainer(current);
                    if (item == DependencyProperty.UnsetValue)
                    {
                        item = null;
                    }

                    return (FrameworkElement)current;
                }
            }

            item = null;
            return null;
        }

        #endregion
    }

    /// <summary>
    /// The default drag handler: drags the source items (one item alone) as copy or move.
    /// </summary>
    internal sealed class DefaultDragHandler : IDragSource
    {
        /// <summary>
        /// Puts the source items in the data and allows copy and move.
        /// </summary>
        public void StartDrag(IDragInfo dragInfo)
        {
            var items = dragInfo.SourceItems.Cast<object>().ToList();
            dragInfo.Data = items.Count == 1 ? items[0] : items.Count > 1 ? items : null;
            dragInfo.Effects = dragInfo.Data != null ? DragDropEffects.Copy | DragDropEffects.Move : DragDropEffects.None;
        }

        /// <summary>
        /// Does nothing after a drop: the drop target has moved or copied the data.
        /// </summary>
        public void Dropped(IDropInfo dropInfo)
        {
        }

        /// <summary>
        /// Does nothing when a drag is cancelled.
        /// </summary>
        public void DragCancelled()
        {
        }
    }
}
