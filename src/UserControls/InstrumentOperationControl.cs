/*
 * Anchors a named popup below the clicked element, then calls the InstrumentViewModel taken from
 * that element's DataContext. The temperature and gas handlers follow the same order and share one
 * placement helper.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Brimerel.MIP.UI.SessionModule.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.UserControls
{
    /// <summary>
    /// Interaction logic for InstrumentOperationControl.xaml
    /// </summary>
    public partial class InstrumentOperationControl : UserControl
    {
        public InstrumentOperationControl()
        {
            InitializeComponent();
        }

        private void OnTemperatureMouseDown(object sender, MouseButtonEventArgs e)
        {
            var element = sender as FrameworkElement;
            var vm = element.DataContext as InstrumentViewModel;

            // Placement is set before the view-model call, so the popup is positioned against the
            // element that was just clicked.
            SetPopupPlacement("TemperaturePopup", element);
            vm.OpenTemperaturePopup();
        }

        private void OnGasMouseDown(object sender, MouseButtonEventArgs e)
        {
            var element = sender as FrameworkElement;
            var vm = element.DataContext as InstrumentViewModel;

            SetPopupPlacement("GasPopup", element);
            vm.OpenGasPopup();
        }

        private void SetPopupPlacement(string popupName, FrameworkElement element)
        {
            // The popup is looked up by name in this control's name scope, so the names passed in
            // must match the markup.
            var popup = FindName(popupName) as Popup;
            popup.PlacementTarget = element;
            popup.Placement = PlacementMode.Bottom;
        }
    }

}
