namespace Brimerel.MIP.UI.App.WpfUI.Common.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// A list view that reports the item under the mouse and under a finger, for drag selection.
    /// </summary>
    public class MultiSelectableListView : ListView
    {
        /// <summary>The item under the mouse.</summary>
        public static readonly DependencyProperty MouseOverItemProperty =
            DependencyProperty.Register("MouseOverItem", typeof(MultiSelectableListViewItem), typeof(MultiSelectableListView), new PropertyMetadata(null, OnMouseOverItemChanged));

        /// <summary>The item under a finger.</summary>
        public static readonly DependencyProperty TouchOverItemProperty =
            DependencyProperty.Register("TouchOverItem", typeof(MultiSelectableListViewItem), typeof(MultiSelectableListView), new PropertyMetadata(null, OnTouchOverItemChanged));

        /// <summary>Raised when the item under the mouse changes.</summary>
        public event EventHandler<MultiSelectableListViewItem> MouseOverItemChanged;

        /// <summary>Raised when the item under a finger changes.</summary>
        public event EventHandler<MultiSelectableListViewItem> TouchOverItemChanged;

        /// <summary>Gets the item under the mouse.</summary>
        public MultiSelectableListViewItem MouseOverItem
        {
            get { return (MultiSelectableListViewItem)this.GetValue(MouseOverItemProperty); }
            private set { this.SetValue(MouseOverItemProperty, value); }
        }

        /// <summary>Gets the item under a finger.</summary>
        public MultiSelectableListViewItem TouchOverItem
        {
            get { return (MultiSelectableListViewItem)this.GetValue(TouchOverItemProperty); }
            private set { this.SetValue(TouchOverItemProperty, value); }
        }

        /// <summary>Creates the item containers.</summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MultiSelectableListViewItem();
        }

        /// <summary>Whether an item is its own container.</summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MultiSelectableListViewItem;
        }

        /// <summary>Follows the item under the mouse.</summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            this.MouseOverItem = this.ContainerAt(e.OriginalSource as DependencyObject);
        }

        /// <summary>Clears the item under the mouse.</summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            this.MouseOverItem = null;
        }

        /// <summary>Follows the item under a finger.</summary>
        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);
            this.TouchOverItem = this.ContainerAt(this.InputHitTest(e.GetTouchPoint(this).Position) as DependencyObject);
        }

        /// <summary>Clears the item under a finger.</summary>
        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);
            this.TouchOverItem = null;
        }

        private static void OnMouseOverItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var list = (MultiSelectableListView)d;
            var handler = list.MouseOverItemChanged;
            if (handler != null)
            {
                handler(list, (MultiSelectableListViewItem)e.NewValue);
            }
        }

        private static void OnTouchOverItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var list = (MultiSelectableListView)d;
            var handler = list.TouchOverItemChanged;
            if (handler != null)
            {
                handler(list, (MultiSelectableListViewItem)e.NewValue);
            }
        }

        private MultiSelectableListViewItem ContainerAt(DependencyObject element)
        {
            return element != null ? ItemsControl.ContainerFromElement(this, element) as MultiSelectableListViewItem : null;
        }
    }

    /// <summary>
    /// The item container of a <see cref="MultiSelectableListView"/>.
    /// </summary>
    public class MultiSelectableListViewItem : ListViewItem
    {
    }

    /// <summary>
    /// Content shown over a view, e.g. a notification.
    /// </summary>
    public class OverlayPopup : ContentControl
    {
    }

    /// <summary>
    /// Picks a plate template from the templates it is given.
    /// </summary>
    public class PlateTemplateSelectorControl : ComboBox
    {
    }
}
