/*
 * Code-behind for a plate view made of a well grid plus row and column header lists. It forwards
 * left clicks on wells and headers to the GridSelectorViewModel set as each list's DataContext. It
 * turns Ctrl+A in any of the three lists into a SelectAll command on the parent. It mirrors the
 * item under touch in each list into a dependency property. The three touch handlers share one
 * pattern: clear the property when nothing is under touch, otherwise set it only when the new view
 * model differs.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Brimerel.MIP.UI.App.WpfUI.Common.Controls;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection.Arguments;
using Brimerel.MIP.UI.SessionModule.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.UserControls
{
    /// <summary>
    /// Interaction logic for PlateControl.xaml
    /// </summary>
    public partial class PlateControl
    {
        #region --- Fields ---

        /// <summary>
        /// Holds the WellViewModel currently under touch in PlateGrid, or null;
        /// PlateGrid_TouchOverItemChanged sets it.
        /// </summary>
        public static readonly DependencyProperty TouchOverWellProperty =
            DependencyProperty.Register("TouchOverWell", typeof(object), typeof(PlateControl), new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Holds the HeaderViewModel under touch in RowSelector, or null.
        /// </summary>
        public static readonly DependencyProperty TouchOverRowHeaderProperty =
            DependencyProperty.Register("TouchOverRowHeader", typeof(object), typeof(PlateControl), new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Holds the HeaderViewModel under touch in ColumnSelector, or null.
        /// </summary>
        public static readonly DependencyProperty TouchOverColumnHeaderProperty =
            DependencyProperty.Register("TouchOverColumnHeader", typeof(object), typeof(PlateControl), new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        #endregion


        #region --- Constructor ---

        public PlateControl()
        {
            InitializeComponent();
            // The wiring comes after InitializeComponent, because PlateGrid, ColumnSelector and
            // RowSelector are named elements that this call creates.
            PlateGrid.TouchOverItemChanged += PlateGrid_TouchOverItemChanged;
            ColumnSelector.TouchOverItemChanged += ColumnSelector_TouchOverItemChanged;
            RowSelector.TouchOverItemChanged += RowSelector_TouchOverItemChanged;

            // One key handler serves all three lists, so Ctrl+A works whichever list has focus.
            PlateGrid.PreviewKeyDown += MultiSelectableListView_PreviewKeyDown;
            ColumnSelector.PreviewKeyDown += MultiSelectableListView_PreviewKeyDown;
            RowSelector.PreviewKeyDown += MultiSelectableListView_PreviewKeyDown;

            // A click on a well goes to the plate's selector, as CuvettesControl does for cuvettes.
            PlateGrid.PreviewMouseLeftButtonUp += PlateGrid_PreviewMouseLeftButtonUp;

            // A click on a row or column header selects, or pipettes into, the wells under it.
            ColumnSelector.PreviewMouseLeftButtonUp += HeaderSelector_PreviewMouseLeftButtonUp;
            RowSelector.PreviewMouseLeftButtonUp += HeaderSelector_PreviewMouseLeftButtonUp;
        }

        #endregion


        #region --- Properties ---

        public object TouchOverWell
        {
            get => GetValue(TouchOverWellProperty);
            set => SetValue(TouchOverWellProperty, value);
        }

        public object TouchOverRowHeader
        {
            get => GetValue(TouchOverRowHeaderProperty);
            set => SetValue(TouchOverRowHeaderProperty, value);
        }

        public object TouchOverColumnHeader
        {
            get => GetValue(TouchOverColumnHeaderProperty);
            set => SetValue(TouchOverColumnHeaderProperty, value);
        }

        #endregion


        #region --- Methods ---

        protected void MultiSelectableListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl must be the only modifier: Ctrl+Shift+A does not match, because Modifiers must
            // equal Control exactly.
            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                ApplicationCommands.SelectAll.Execute(null, (IInputElement)Parent);
                // Marking the preview event handled keeps the list itself from acting on the same
                // keystroke.
                e.Handled = true;
            }
        }

        #endregion


        #region --- Private Methods ---

        /// <summary>
        /// Hands a click on a well to the plate's selector: the button state first (SetEndItem
        /// reads Ctrl from it), then the well as the end item.
        /// </summary>
        private void PlateGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var viewModel = PlateGrid.DataContext as GridSelectorViewModel;
            // ContainerFromElement walks up from the clicked element to the item container that
            // holds it. It gives null when the click lands outside any item, such as on empty
            // space.
            var container = System.Windows.Controls.ItemsControl.ContainerFromElement(PlateGrid, e.OriginalSource as DependencyObject);
            if (viewModel == null || container == null)
            {
                return;
            }

            // The generator returns UnsetValue when the container is not mapped to an item, and
            // such clicks are dropped.
            object item = PlateGrid.ItemContainerGenerator.ItemFromContainer(container);
            if (item == DependencyProperty.UnsetValue)
            {
                return;
            }

            // This is a bitmask test, so Ctrl counts here even when Shift or Alt is also held,
            // unlike the exact match in the key handler.
            bool isControlPressed = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            viewModel.SetMouseButtonCommand.Execute(new MouseArguments(MouseButton.Left, MouseAction.LeftClick, MouseButtonState.Released, isControlPressed));
            viewModel.SetEndItemCommand.Execute(item);
        }

        /// <summary>
        /// Hands a click on a row or column header to the plate's selector with the Ctrl state, as a click on a well.
        /// </summary>
        private void HeaderSelector_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // One handler serves both header lists, so the list is taken from sender, and each
            // list supplies its own DataContext.
            var selector = (MultiSelectableListView)sender;
            var viewModel = selector.DataContext as GridSelectorViewModel;
            var container = System.Windows.Controls.ItemsControl.ContainerFromElement(selector, e.OriginalSource as DependencyObject);
            // Only IHeaderViewModel items are passed on; clicks outside an item, or on another
            // item type, are ignored without an error.
            var header = container != null ? selector.ItemContainerGenerator.ItemFromContainer(container) as IHeaderViewModel : null;
            if (viewModel != null && header != null)
            {
                viewModel.SelectHeader(header, (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control);
            }
        }

        private void RowSelector_TouchOverItemChanged(object sender, MultiSelectableListViewItem e)
        {
            // TouchOverItem is a container, so it is mapped back to its data item; the result is
            // null when nothing is under touch.
            object touchOverRowHeader = RowSelector.TouchOverItem != null ? RowSelector.ItemContainerGenerator.ItemFromContainer(RowSelector.TouchOverItem) : null;

            // Don't change if null, remove lost touch over data
            if (touchOverRowHeader == null && TouchOverRowHeader != null)
            {
                // Clears the property when touch leaves the list, so bound consumers see that no
                // header is touched.
                TouchOverRowHeader = null;
            }

            // Returns early when no header was or is touched; past this point the new item is
            // non-null.
            if (touchOverRowHeader == null && TouchOverRowHeader == null)
                return;

            // This converted instance, type should be HeaderViewModel
            HeaderViewModel touchOverRowHeaderModel = touchOverRowHeader as HeaderViewModel;

            if (touchOverRowHeaderModel != null)
            {
                // Skips the write while the same header stays under touch, so the property changes
                // only on a real move.
                if (!Equals(TouchOverRowHeader, touchOverRowHeaderModel))
                {
                    TouchOverRowHeader = touchOverRowHeaderModel;
                }
            }
            else
            {
                // Any non-null item that is not a HeaderViewModel throws, so RowSelector's items
                // must all be HeaderViewModel instances.
                throw new InvalidCastException("Item type is invalid.");
            }
        }

        private void ColumnSelector_TouchOverItemChanged(object sender, MultiSelectableListViewItem e)
        {
            // Same pattern as the row handler, applied to ColumnSelector and
            // TouchOverColumnHeader.
            object touchOverColumnHeader = ColumnSelector.TouchOverItem != null ? ColumnSelector.ItemContainerGenerator.ItemFromContainer(ColumnSelector.TouchOverItem) : null;

            if (touchOverColumnHeader == null && TouchOverColumnHeader != null)
            {
                TouchOverColumnHeader = null;
            }

            if (touchOverColumnHeader == null && TouchOverColumnHeader == null)
                return;

            // This converted instance, type should be HeaderViewModel
            HeaderViewModel touchOverColumnHeaderModel = touchOverColumnHeader as HeaderViewModel;

            if (touchOverColumnHeaderModel != null)
            {
                if (!Equals(TouchOverColumnHeader, touchOverColumnHeaderModel))
                {
                    TouchOverColumnHeader = touchOverColumnHeaderModel;
                }
            }
            else
            {
                throw new InvalidCastException("Item type is invalid.");
            }
        }

        private void PlateGrid_TouchOverItemChanged(object sender, MultiSelectableListViewItem e)
        {
            // Same pattern again for wells; here the items must be WellViewModel instances, or the
            // handler throws.
            object touchOverWell = PlateGrid.TouchOverItem != null ? PlateGrid.ItemContainerGenerator.ItemFromContainer(PlateGrid.TouchOverItem) : null;

            // Don't change if null, remove lost touch over data
            if (touchOverWell == null && TouchOverWell != null)
            {
                TouchOverWell = null;
            }

            if (touchOverWell == null && TouchOverWell == null)
                return;

            // This converted instance, type should be WellViewModel
            WellViewModel touchOverWellModel = touchOverWell as WellViewModel;

            if (touchOverWellModel != null)
            {
                if (!Equals(TouchOverWell, touchOverWellModel))
                {
                    TouchOverWell = touchOverWellModel;
                }
            }
            else
            {
                throw new InvalidCastException("Item type is invalid.");
            }
        }

        #endregion

    }
}
