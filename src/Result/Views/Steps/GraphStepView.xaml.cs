/*
 * When a popup closes and its data context is a WellPopupViewModel, calls Close(false) on that
 * view model.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Graph;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	/// <summary>
	/// Interaction logic for GraphStepView.xaml
	/// </summary>
	public partial class GraphStepView
	{
		#region Constructors
		public GraphStepView()
		{
			InitializeComponent();
		}
		#endregion Constructors

		#region Methods

		private void Well_Popup_Closed(object sender, EventArgs e)
		{
			Popup _popup = sender as Popup;
			WellPopupViewModel _vm = _popup.DataContext as WellPopupViewModel;

			// A popup bound to any other data context closes without any view model being
			// notified.
			if (_vm != null)
			{
				_vm.Close(false);
			}
		}

		#endregion Methods

	}
}
