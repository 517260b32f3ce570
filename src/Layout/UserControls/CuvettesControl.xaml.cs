/*
 * Code-behind for a list of cuvettes (wells) that turns pointer and keyboard input on the list
 * into selection commands on its view model. SampleTypes exposes the four sample-type values as
 * bindable properties and can re-raise change notices for them. The control records the last item
 * under the mouse and the well under a touch point in dependency properties. On mouse release it
 * sends a left-click state and the last hovered item to the view model. Ctrl+A triggers SelectAll
 * unless the key came from a text box or editor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.Controls;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection.Arguments;
using Brimerel.MIP.UI.SessionModule.Layout.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Layout.UserControls {
    public class SampleTypes : NotifyBaseClass {
        public SampleTypes() {
            this.Blank = SampleType.Blank;
            this.Standard= SampleType.Standard;
            this.Control= SampleType.Control;
            this.Unknown= SampleType.Unknown;
        }

        public SampleType Blank { get; set; }
        public SampleType Standard { get; set; }
        public SampleType Control { get; set; }
        public SampleType Unknown { get; set; }

        /// <summary>
        /// Raises change notices for all four properties without changing them, so bindings read
        /// them again.
        /// </summary>
        public void NotifyValues() {
            this.OnPropertyChanged( () => this.Blank );
            this.OnPropertyChanged( () => this.Standard );
            this.OnPropertyChanged( () => this.Control );
            this.OnPropertyChanged( () => this.Unknown );
        }
    }

    public partial class CuvettesControl : UserControl {
        /// <summary>
        /// These registrations have no change callback and act only as storage that bindings can
        /// observe.
        /// </summary>
        public static readonly DependencyProperty LastMouseOverItemProperty = DependencyProperty.Register("LastMouseOverItem", typeof(MultiSelectableListViewItem), typeof(CuvettesControl), new FrameworkPropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty LastTouchOverItemProperty = DependencyProperty.Register("LastTouchOverItem", typeof(MultiSelectableListViewItem), typeof(CuvettesControl), new FrameworkPropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty TouchOverWellProperty = DependencyProperty.Register("TouchOverWell", typeof(object), typeof(CuvettesControl), new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public CuvettesControl() {
            InitializeComponent();
            CuvetteList.MouseOverItemChanged += CuvetteList_MouseOverItemChanged;
            CuvetteList.PreviewMouseUp += CuvetteList_PreviewMouseUp;
            CuvetteList.TouchOverItemChanged += CuvetteList_TouchOverItemChanged;
            CuvetteList.PreviewKeyDown += MultiSelectableListView_PreviewKeyDown;
        }

        public object TouchOverWell {
            get { return GetValue(TouchOverWellProperty); }
            set { SetValue(TouchOverWellProperty, value); }
        }

        public MultiSelectableListViewItem LastTouchOverItem {
            get { return (MultiSelectableListViewItem)GetValue(LastTouchOverItemProperty); }
            set { SetValue(LastTouchOverItemProperty, value); }
        }

        public MultiSelectableListViewItem LastMouseOverItem {
            get { return (MultiSelectableListViewItem)GetValue(LastMouseOverItemProperty); }
            set { SetValue(LastMouseOverItemProperty, value); }
        }

        protected void MultiSelectableListView_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Keys typed into a text box or editor are left alone, so Ctrl+A selects that field's
            // text rather than all cuvettes.
            if (e.OriginalSource is TextEditBase || e.OriginalSource is TextBox || e.Source is TextEditBase || e.Source is TextBox) {
                return;
            }

            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control) {
                // Marking the key handled stops the list from also processing Ctrl+A after
                // SelectAll has been sent to the parent element.
                ApplicationCommands.SelectAll.Execute(null, (IInputElement)this.Parent);
                e.Handled = true;
            }
        }

        private void CuvetteList_TouchOverItemChanged(object sender, MultiSelectableListViewItem e) {
            // Maps the touched container back to its data item, or gives null when nothing is
            // under the touch point.
            var item = CuvetteList.TouchOverItem != null ? CuvetteList.ItemContainerGenerator.ItemFromContainer(CuvetteList.TouchOverItem) : null;
            // With no touched item, any previous well is cleared and the method returns at the
            // next check.
            if (item == null && TouchOverWell != null) {
                TouchOverWell = null;
            }
            if (item == null && TouchOverWell == null) {
                return;
            }

            var well = item as WellViewModel;
            if (well == null) {
                // Any touched item that is not a WellViewModel throws.
                throw new InvalidCastException("Item type is invalid.");
            }

            // Assigned only when it differs, so bindings see a change just when the touched well
            // actually changes.
            if (!Equals(TouchOverWell, well)) {
                TouchOverWell = well;
            }
        }

        private void CuvetteList_MouseOverItemChanged(object sender, MultiSelectableListViewItem item) {
            // Null, when the pointer leaves every item, is ignored so the mouse-up handler still
            // knows the last cuvette hovered.
            if (item != null) {
                LastMouseOverItem = item;
            }
        }

        private void CuvetteList_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
            var viewModel = CuvetteList.DataContext as CuvettesViewModel;
            // A release over a cuvette, or after a drag that ends outside any, selects the last
            // cuvette the pointer was over (the one under it, when there is one).
            if (viewModel == null || LastMouseOverItem == null) {
                return;
            }

            // A click on a cuvette's own button (Remove) is the button's, not a selection.
            for (var source = e.OriginalSource as DependencyObject; source is Visual; source = VisualTreeHelper.GetParent(source)) {
                if (source is Button) {
                    return;
                }
            }

            var item = CuvetteList.ItemContainerGenerator.ItemFromContainer(LastMouseOverItem);
            // ItemFromContainer gives UnsetValue when the remembered container no longer belongs
            // to the list, for example after its item was removed.
            if (item == DependencyProperty.UnsetValue) {
                return;
            }

            bool isControlPressed = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            // The released state and Ctrl flag are sent before the end item, so the view model has
            // them when the end item arrives.
            viewModel.SetMouseButtonCommand.Execute(new MouseArguments(MouseButton.Left, MouseAction.LeftClick, MouseButtonState.Released, isControlPressed));
            viewModel.SetEndItemCommand.Execute(item);
        }
    }
}
