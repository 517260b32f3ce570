/*
 * Code-behind for a user control that hosts a well grid of point items. It exposes the item
 * currently under the touch as the TouchOverPoint dependency property. It also turns Ctrl+A on the
 * grid into a SelectAll command sent to the control's parent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AutoMapper;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;
using Brimerel.MIP.UI.App.WpfUI.Common.Controls;

namespace Brimerel.MIP.UI.SessionModule.Protocol.UserControls
{
    /// <summary>
    /// Interaction logic for MultipointSelectionControl.xaml
    /// </summary>
    public partial class MultipointSelectionControl : UserControl
    {
        /// <summary>
        /// Defaults to null; the touch handler below sets it to the touched PointViewModel or
        /// clears it.
        /// </summary>
        public static readonly DependencyProperty TouchOverPointProperty =
         DependencyProperty.Register("TouchOverPoint", typeof(object), typeof(MultipointSelectionControl), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty IsMultipointBottomMeasOnlyProperty =
         DependencyProperty.Register("IsMultipointBottomMeasOnly", typeof(bool), typeof(MultipointSelectionControl), new FrameworkPropertyMetadata(false));

        public MultipointSelectionControl()
        {
            InitializeComponent();

            WellGrid.TouchOverItemChanged += PlateGrid_TouchOverItemChanged;
            WellGrid.PreviewKeyDown += MultiSelectableListView_PreviewKeyDown;

        }

        public object TouchOverPoint
        {
            get { return GetValue(TouchOverPointProperty); }
            set { SetValue(TouchOverPointProperty, value); }
        }

        public bool IsMultipointBottomMeasOnly
        {
            get { return (bool)GetValue(IsMultipointBottomMeasOnlyProperty); }
            set { SetValue(IsMultipointBottomMeasOnlyProperty, value); }
        }

        protected void MultiSelectableListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+Shift+A is not caught. If Parent is
            // not an IInputElement, the command runs with a null target.
            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                ApplicationCommands.SelectAll.Execute(null, Parent as IInputElement);
                // Marking the key as handled keeps the grid from processing it a second time.
                e.Handled = true;
            }
        }

        private void PlateGrid_TouchOverItemChanged(object sender, MultiSelectableListViewItem e)
        {
            // TouchOverItem is a container, so it is mapped back to its data item; when there is
            // no container, there is no item.
            object touchOverItem = WellGrid.TouchOverItem != null ? this.WellGrid.ItemContainerGenerator.ItemFromContainer(WellGrid.TouchOverItem) : null;

            // Touch leaves container
            if (touchOverItem == null && TouchOverPoint != null)
                TouchOverPoint = null;

            // Nothing to do
            if (touchOverItem == null && TouchOverPoint == null)
                return;

            // Any non-null item that is not a PointViewModel throws, so the grid is expected to
            // hold only PointViewModel items.
            if (touchOverItem is PointViewModel)
            {
                var pointViewModel = touchOverItem as PointViewModel;
                // Skips the assignment when the same point is still under the touch.
                if (!Equals(TouchOverPoint, pointViewModel))
                    TouchOverPoint = pointViewModel;
            }
            else
            {
                throw new InvalidCastException("Item type is invalid.");
            }
        }
    }
}
