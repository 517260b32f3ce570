/*
 * Handles the Result step's print button by finding whichever result view is currently visible
 * among this control's visual descendants and running that view's preview command with the view
 * itself as the parameter. A visible grid view takes precedence over a visible layout view, and if
 * neither is visible the click does nothing.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.Views;
using Brimerel.MIP.UI.SessionModule.Result.Views;
using System.Windows.Input;

namespace Brimerel.MIP.UI.SessionModule.Result.Views
{
    /// <summary>
    /// the view of Result step.
    /// </summary>
    public partial class ResultStepMainView : UserControl
    {
        private object _vm;

        public ResultStepMainView()
        {
            InitializeComponent();
            this._vm = this.DataContext;
        }

        private void BtnPrint_OnItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // judge whether ResultsGridView is shown or not
            var resultGridView = this.FindVisualChildren<ResultsGridView>().FirstOrDefault(g => g.IsVisible);
            if (resultGridView != null)
            {
                var cmd = resultGridView.GetValue(ResultsGridView.ShowPreviewCommandProperty) as ICommand;
                cmd.Execute(resultGridView);
                return;
            }
            ResultLayoutView layoutView = this.FindVisualChildren<ResultLayoutView>().FirstOrDefault(v => v.IsVisible);
            if (layoutView != null)
            {
                // ShowGridPreview casts its parameter back to ResultLayoutView, so the view itself
                // must be passed.
                var cmd = layoutView.GetValue(ResultLayoutView.ShowPreviewCommandProperty) as ICommand;
                cmd.Execute(layoutView);
                return;
            }
        }
    }
}
