/*
 * Provides the print action of the result toolbar: it finds which result view is visible near this
 * bar and asks the view model to print in that mode. A click walks up the logical parents of the
 * bar and searches the visual descendants of each ancestor. The walk stops at the first ancestor
 * that contains a visible grid or layout view.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Xpf.Bars;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;
using Brimerel.MIP.UI.SessionModule.Result.Views;
using Brimerel.MIP.UI.SessionModule.Views;

namespace Brimerel.MIP.UI.SessionModule.Result.UserControls
{
    /// <summary>
    /// Interaction logic for ResultBarManager.xaml
    /// </summary>
    public partial class ResultBarManager
    {
        public ResultBarManager()
        {
            // InitializeComponent is passed to DispatcherHelper.Execute with ContextIdle priority
            // rather than called directly in the constructor.
            DispatcherHelper.Execute(
            () =>
            {
                this.InitializeComponent();
            }, DispatcherPriority.ContextIdle);
        }

        private void BtnPrint_OnItemClick(object sender, ItemClickEventArgs e)
        {
            var fElem = this.Parent as FrameworkElement;
            while (fElem != null)
            {
                if (TryToExecute(fElem))
                {
                    return;
                }

                fElem = fElem.Parent as FrameworkElement;
            }
        }
        
        private bool TryToExecute(DependencyObject parent)
        {
            // A visible grid view is checked before a layout view, so when both are visible under
            // the same ancestor the grid view is printed.
            var gridView = parent.FindVisualChildren<ResultsGridView>().FirstOrDefault(g => g.IsVisible);
            if (gridView != null)
            {
                var vm = this.DataContext as IResultEntityViewModel;
                if (vm != null)
                {
                    vm.PrintView(ResultViewMode.GridView);
                }

                // Returns true even when the DataContext is not an IResultEntityViewModel, which
                // ends the walk without printing.
                return true;
            }

            var layoutView = parent.FindVisualChildren<ResultLayoutView>().FirstOrDefault(v => v.IsVisible);
            if (layoutView != null)
            {
                var vm = this.DataContext as IResultEntityViewModel;
                if (vm != null)
                {
                    vm.PrintView(ResultViewMode.LayoutView);
                }

                return true;
            }

            return false;
        }
    }
}
