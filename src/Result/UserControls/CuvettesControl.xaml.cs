/*
 * Tracks which cuvette item the mouse or a touch is over in CuvetteList and passes a few gestures
 * on to the view model. The constructor wires four list events. A change of mouse-over remembers
 * the last hovered container. A change of touch-over publishes the touched WellViewModel through
 * TouchOverWell. A mouse release over no item completes a selection on the last hovered item, and
 * Ctrl+A outside text editors runs SelectAll. The mouse-over and mouse-up handlers share
 * LastMouseOverItem, so a hover must set it before a release can use it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Controls;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection.Arguments;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.UI.SessionModule.ViewModels;

using TextEditBase = DevExpress.Xpf.Editors.TextEditBase;

namespace Brimerel.MIP.UI.SessionModule.Result.UserControls
{
    /// <summary>
    /// Interaction logic for CuvettesControl.xaml
    /// </summary>
    public partial class CuvettesControl
    {
        #region AttachedProperties

        /// <summary>
        /// Holds the last non-null container the mouse was over; the handlers here never reset it
        /// to null, so it keeps that item after the pointer leaves the list.
        /// </summary>
        public static readonly DependencyProperty LastMouseOverItemProperty =
            DependencyProperty.Register("LastMouseOverItem", typeof(MultiSelectableListViewItem), typeof(CuvettesControl), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Registered like LastMouseOverItem with a null default; the touch handler in this class
        /// reads the list's own TouchOverItem instead of this property.
        /// </summary>
        public static readonly DependencyProperty LastTouchOverItemProperty =
            DependencyProperty.Register("LastTouchOverItem", typeof(MultiSelectableListViewItem), typeof(CuvettesControl), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Holds the WellViewModel currently under touch, or null once touch leaves every item;
        /// typed as object with a null default.
        /// </summary>
        public static readonly DependencyProperty TouchOverWellProperty =
            DependencyProperty.Register("TouchOverWell", typeof(object), typeof(CuvettesControl), new FrameworkPropertyMetadata(null));

        #endregion AttachedProperties

        #region Properties

        public object TouchOverWell
        {
            get
            {
                return this.GetValue(TouchOverWellProperty);
            }
            set
            {
                this.SetValue(TouchOverWellProperty, value);
            }
        }

        public MultiSelectableListViewItem LastTouchOverItem
        {
            get { return (MultiSelectableListViewItem)this.GetValue(LastTouchOverItemProperty); }
            set { this.SetValue(LastTouchOverItemProperty, value); }
        }

        public MultiSelectableListViewItem LastMouseOverItem
        {
            get { return (MultiSelectableListViewItem)this.GetValue(LastMouseOverItemProperty); }
            set { this.SetValue(LastMouseOverItemProperty, value); }
        }

        #endregion Properties

        #region Constructors 

        /// <summary>
        /// Initializes a new instance of the <see cref="CuvettesControl" /> class.
        /// </summary>
        public CuvettesControl()
        {
            this.InitializeComponent();
            this.CuvetteList.MouseOverItemChanged += this.CuvetteList_MouseOverItemChanged;
            this.CuvetteList.PreviewMouseUp += CuvetteList_PreviewMouseUp;
            this.CuvetteList.TouchOverItemChanged += this.CuvetteList_TouchOverItemChanged;
            this.CuvetteList.PreviewKeyDown += MultiSelectableListView_PreviewKeyDown;
        }

        /// <summary>
        /// Ctrl+A selects all cuvettes only when neither the original nor the routed source is a
        /// DevExpress text editor or a TextBox, so those fields keep their own select-all; marking
        /// the event handled stops further processing of the key.
        /// </summary>
        protected void MultiSelectableListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!(e.OriginalSource is TextEditBase) && !(e.OriginalSource is System.Windows.Controls.TextBox)
                && !(e.Source is TextEditBase) && !(e.Source is System.Windows.Controls.TextBox))
            {
                // The equality test needs Ctrl alone, so Ctrl+Shift+A does not match.
                if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
                {
                    ApplicationCommands.SelectAll.Execute(null, this.Parent as IInputElement);
                    e.Handled = true;
                }
            }
        }

        #endregion Constructors

        #region Private Methods

        private void CuvetteList_TouchOverItemChanged(object sender, MultiSelectableListViewItem e)
        {
            // Maps the touched container back to its data item; a null container means touch is
            // over no list item.
            var selectedObject = this.CuvetteList.TouchOverItem != null ? this.CuvetteList.ItemContainerGenerator.ItemFromContainer(this.CuvetteList.TouchOverItem) : null;
            // With no item under touch, TouchOverWell is cleared here, so the next check returns.
            if (selectedObject == null && this.TouchOverWell != null) { this.TouchOverWell = null; }
            if (selectedObject == null && this.TouchOverWell == null)
            {
                return;
            }

            var wellViewModel = selectedObject as WellViewModel;

            if (wellViewModel != null)
            {
                // Assigning only when the well differs avoids setting the property again for the
                // same well.
                if (!Equals(this.TouchOverWell, wellViewModel))
                {
                    this.TouchOverWell = wellViewModel;
                }
            }
            else
            {
                // Any non-null item that is not a WellViewModel is treated as an error.
                throw new InvalidCastException("Item type is invalid.");
            }
        }

        private void CuvetteList_MouseOverItemChanged(object sender, MultiSelectableListViewItem item)
        {
            if (item != null)
            {
                this.LastMouseOverItem = item;
            }
        }

        private void CuvetteList_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            var resultCuvettesViewModel = this.CuvetteList.DataContext as ResultCuvettesViewModel;

            // Runs only when the release happens over no item but an item was hovered earlier,
            // e.g. a drag that ends off the items still ends on the last hovered well.
            if (resultCuvettesViewModel != null
                && this.CuvetteList.MouseOverItem == null && LastMouseOverItem != null)
            {
                var selectedItem = this.CuvetteList.ItemContainerGenerator.ItemFromContainer(this.LastMouseOverItem);
                // ItemFromContainer returns DependencyProperty.UnsetValue when the container is no
                // longer tied to an item; then nothing is sent.
                if (selectedItem != DependencyProperty.UnsetValue)
                {
                    // This is a bitwise test, so side is true whenever Ctrl is held, alone or with
                    // other modifiers, unlike the Ctrl+A check.
                    var side = (Keyboard.Modifiers & ModifierKeys.Control) > 0;
                    // Sends a left-button release carrying the Ctrl flag first, then the data item
                    // as the end of the selection.
                    resultCuvettesViewModel.SetMouseButtonCommand.Execute(new MouseArguments(MouseButton.Left, MouseAction.LeftClick, MouseButtonState.Released, side));
                    resultCuvettesViewModel.SetEndItemCommand.Execute(selectedItem);
                }
            }
        }

        #endregion Private Methods        
    }
}
