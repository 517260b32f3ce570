// Stand-in for DevExpress.Xpf.Bars (BarItem, BarButtonItem, BarCheckItem, ItemClickEventArgs, ToolBarControl): bar items are
// WPF buttons that sit in a tool bar or any panel, and that the grid mirrors into its context menus.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DevExpress.Xpf.Bars
{
    /// <summary>
    /// Arguments of a bar item click.
    /// </summary>
    public class ItemClickEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A tool bar holding bar items.
    /// </summary>
    public class ToolBarControl : ToolBar
    {
    }

    /// <summary>
    /// A clickable bar item showing its content.
    /// </summary>
    public abstract class BarItem : ButtonBase
    {
        private static readonly ControlTemplate ItemTemplate;

        static BarItem()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, Brushes.Transparent);
            border.SetValue(Border.PaddingProperty, new Thickness(4, 2, 4, 2));
            border.SetValue(Border.BorderBrushProperty, SystemColors.HighlightBrush);
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BarItem), new FrameworkPropertyMetadata(typeof(BarItem)));
            ItemTemplate = new ControlTemplate(typeof(BarItem)) { VisualTree = border };
        }

        /// <summary>
        /// Creates the item with the bordered content template.
        /// </summary>
        protected BarItem()
        {
            this.Template = ItemTemplate;
        }

        /// <summary>
        /// Raised when the item is clicked.
        /// </summary>
        public event EventHandler<ItemClickEventArgs> ItemClick;

        /// <summary>
        /// Shows or hides the item (also in menus).
        /// </summary>
        public new bool IsVisible
        {
            get { return this.Visibility == Visibility.Visible; }
            set { this.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        internal void PerformClick()
        {
            this.OnClick();
        }

        /// <summary>
        /// Runs the command and raises <see cref="ItemClick"/>.
        /// </summary>
        protected override void OnClick()
        {
            base.OnClick();
            if (this.ItemClick != null)
            {
                this.ItemClick(this, new ItemClickEventArgs());
            }
        }
    }

    /// <summary>
    /// A push button item.
    /// </summary>
    public class BarButtonItem : BarItem
    {
    }

    /// <summary>
    /// A two-state item; a click toggles it.
    /// </summary>
    public class BarCheckItem : BarItem
    {
        /// <summary>
        /// Whether the item is checked.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked",
            typeof(bool?),
            typeof(BarCheckItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((BarCheckItem)d).OnIsCheckedChanged()));

        /// <summary>
        /// Raised when IsChecked changes.
        /// </summary>
        public event EventHandler<ItemClickEventArgs> CheckedChanged;

        /// <summary>
        /// Whether the item is checked; a checked item is outlined.
        /// </summary>
        public bool? IsChecked
        {
            get { return (bool?)this.GetValue(IsCheckedProperty); }
            set { this.SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Toggles the item, then raises the click.
        /// </summary>
        protected override void OnClick()
        {
            this.IsChecked = this.IsChecked != true;
            base.OnClick();
        }

        private void OnIsCheckedChanged()
        {
            this.BorderThickness = new Thickness(this.IsChecked == true ? 1 : 0);
            if (this.CheckedChanged != null)
            {
                this.CheckedChanged(this, new ItemClickEventArgs());
            }
        }
    }
}
