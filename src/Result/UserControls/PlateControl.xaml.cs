/*
 * Shows a plate as three selectors (a well grid, a row header list and a column header list) and
 * republishes whichever item a touch is over through three bindable properties. Each selector's
 * TouchOverItemChanged event runs a handler that maps the touched container back to its data item.
 * The handler clears the matching property when nothing is touched, and otherwise stores the item,
 * throwing if it is not the expected view model type. Separately, a left-button release over a
 * well is forwarded to the grid's GridSelectorViewModel as a mouse-button state followed by an end
 * item.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection.Arguments;
using Brimerel.MIP.UI.App.WpfUI.Common.Controls;

namespace Brimerel.MIP.UI.SessionModule.Result.UserControls
{
    /// <summary>
    /// Interaction logic for PlateControl.xaml
    /// </summary>
    public partial class PlateControl : UserControl
    {
        /// <summary>
        /// Holds the WellViewModel currently under touch in the plate grid, or null;
        /// PlateGrid_TouchOverItemChanged writes it, and outside code can bind to it.
        /// </summary>
        public static readonly DependencyProperty TouchOverWellProperty = DependencyProperty.Register(nameof(TouchOverWell), typeof(object), typeof(PlateControl), new FrameworkPropertyMetadata(null, TouchOverWell_PropertyChangedCallback));
        public object TouchOverWell
        {
            get => this.GetValue(TouchOverWellProperty);
            set => this.SetValue(TouchOverWellProperty, value);
        }

        /// <summary>
        /// Holds the HeaderViewModel of the row header under touch, or null; written by
        /// RowSelector_TouchOverItemChanged.
        /// </summary>
        public static readonly DependencyProperty TouchOverRowHeaderProperty = DependencyProperty.Register(nameof(TouchOverRowHeader), typeof(object), typeof(PlateControl), new FrameworkPropertyMetadata(null, TouchOverRowHeader_PropertyChangedCallback));
        public object TouchOverRowHeader
        {
            get => this.GetValue(TouchOverRowHeaderProperty);
            set => this.SetValue(TouchOverRowHeaderProperty, value);
        }

        /// <summary>
        /// Holds the HeaderViewModel of the column header under touch, or null; written by
        /// ColumnSelector_TouchOverItemChanged.
        /// </summary>
        public static readonly DependencyProperty TouchOverColumnHeaderProperty = DependencyProperty.Register(nameof(TouchOverColumnHeader), typeof(object), typeof(PlateControl), new FrameworkPropertyMetadata(null, TouchOverColumnHeader_PropertyChangedCallback));
        public object TouchOverColumnHeader
        {
            get => this.GetValue(TouchOverColumnHeaderProperty);
            set => this.SetValue(TouchOverColumnHeaderProperty, value);
        }

        private static void TouchOverWell_PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void TouchOverColumnHeader_PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void TouchOverRowHeader_PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Handlers are attached after InitializeComponent because PlateGrid, ColumnSelector and
        /// RowSelector are the named XAML elements it creates; before that call they are null.
        /// </summary>
        public PlateControl()
        {
            InitializeComponent();
            this.PlateGrid.TouchOverItemChanged += this.PlateGrid_TouchOverItemChanged;
            this.ColumnSelector.TouchOverItemChanged += this.ColumnSelector_TouchOverItemChanged;
            this.RowSelector.TouchOverItemChanged += this.RowSelector_TouchOverItemChanged;

            // A click on a well goes to the plate's selector, as the layout's plate does.
            this.PlateGrid.PreviewMouseLeftButtonUp += this.PlateGrid_PreviewMouseLeftButtonUp;
        }

        /// <summary>
        /// Hands a click on a well to the plate's selector: the button state first (SetEndItem
        /// reads Ctrl from it), then the well as the end item.
        /// </summary>
        private void PlateGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Both the view model and the clicked item are needed, so a grid bound to another
            // DataContext type, or a release outside any well container, is ignored.
            var viewModel = this.PlateGrid.DataContext as GridSelectorViewModel;
            // ContainerFromElement walks up from the element actually hit, such as a text inside a
            // well template, to the item container holding it within PlateGrid, or returns null
            // when the hit element is in no container.
            var container = ItemsControl.ContainerFromElement(this.PlateGrid, e.OriginalSource as DependencyObject);
            if (viewModel == null || container == null)
            {
                return;
            }

            object item = this.PlateGrid.ItemContainerGenerator.ItemFromContainer(container);
            // ItemFromContainer answers UnsetValue for a container the generator did not produce,
            // so no command runs then.
            if (item == DependencyProperty.UnsetValue)
            {
                return;
            }

            // Ctrl is read from the keyboard at release time and travels inside the MouseArguments
            // along with button Left, action LeftClick and state Released.
            bool isControlPressed = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            viewModel.SetMouseButtonCommand.Execute(new MouseArguments(MouseButton.Left, MouseAction.LeftClick, MouseButtonState.Released, isControlPressed));
            // The event is not marked handled, so the release keeps routing to the grid's own
            // handling after these commands.
            viewModel.SetEndItemCommand.Execute(item);
        }

        #region TouchOver changed events

        /// <summary>
        /// Mirrors RowSelector's touched container into TouchOverRowHeader; the column and plate
        /// grid handlers below follow the same steps for their own property and item type.
        /// </summary>
        private void RowSelector_TouchOverItemChanged(object sender, MultiSelectableListViewItem e)
        {
            var rowSelector = this.RowSelector;
            // The selector exposes the touched container, not the data item, so the generator maps
            // it back; with no container the item is null.
            object touchOverItem = rowSelector.TouchOverItem != null ? rowSelector.ItemContainerGenerator.ItemFromContainer(rowSelector.TouchOverItem) : null;
            // Losing the touch clears a set header and the next check then returns, so a null item
            // never reaches the type check. Example: the touch leaves row B, the item is null,
            // TouchOverRowHeader goes from B's header to null, then the method returns.
            if (touchOverItem == null && this.TouchOverRowHeader != null)
            {
                this.TouchOverRowHeader = null;
            }
            if (touchOverItem == null && this.TouchOverRowHeader == null)
            {
                return;
            }
            HeaderViewModel header = touchOverItem as HeaderViewModel;
            if (header != null)
            {
                // The property is written only when the header differs by Equals, so moving along
                // one row header does not reassign it on every TouchOverItemChanged.
                if (!Equals(this.TouchOverRowHeader, header))
                {
                    this.TouchOverRowHeader = header;
                }
            }
            else
            {
                // Any non-null item that is not a HeaderViewModel throws, so RowSelector must hold
                // only HeaderViewModel items.
                throw new InvalidCastException("Item type is invalid.");
            }
        }

        /// <summary>
        /// Same steps as RowSelector_TouchOverItemChanged, applied to ColumnSelector and
        /// TouchOverColumnHeader.
        /// </summary>
        private void ColumnSelector_TouchOverItemChanged(object sender, MultiSelectableListViewItem e)
        {
            var columnSelector = this.ColumnSelector;
            object touchOverItem = columnSelector.TouchOverItem != null ? columnSelector.ItemContainerGenerator.ItemFromContainer(columnSelector.TouchOverItem) : null;
            if (touchOverItem == null && this.TouchOverColumnHeader != null)
            {
                this.TouchOverColumnHeader = null;
            }
            if (touchOverItem == null && this.TouchOverColumnHeader == null)
            {
                return;
            }
            HeaderViewModel header = touchOverItem as HeaderViewModel;
            if (header != null)
            {
                if (!Equals(this.TouchOverColumnHeader, header))
                {
                    this.TouchOverColumnHeader = header;
                }
            }
            else
            {
                // Every ColumnSelector item must be a HeaderViewModel, or touching it throws here.
                throw new InvalidCastException("Item type is invalid.");
            }
        }

        /// <summary>
        /// Same steps as the row handler, but plate grid items must be WellViewModel instances and
        /// the result goes to TouchOverWell.
        /// </summary>
        private void PlateGrid_TouchOverItemChanged(object sender, MultiSelectableListViewItem e)
        {
            var plateGrid = this.PlateGrid;
            object touchOverItem = plateGrid.TouchOverItem != null ? plateGrid.ItemContainerGenerator.ItemFromContainer(plateGrid.TouchOverItem) : null;
            if (touchOverItem == null && this.TouchOverWell != null)
            {
                this.TouchOverWell = null;
            }
            if (touchOverItem == null && this.TouchOverWell == null)
            {
                return;
            }
            WellViewModel well = touchOverItem as WellViewModel;
            if (well != null)
            {
                if (!Equals(this.TouchOverWell, well))
                {
                    this.TouchOverWell = well;
                }
            }
            else
            {
                // A touched grid item of any other type throws.
                throw new InvalidCastException("Item type is invalid.");
            }
        }

        #endregion
    }
}
