/*
 * Connects the EdGrid control to a DoseResponseStepViewModel on the first load that finds one, and
 * snapshots the grid's layout into a fresh MemoryStream on the view model once the dispatcher is
 * idle. The view model's ResetGrid event makes the grid call RestoreLayout.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Printing;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	/// <summary>
	/// Interaction logic for DoseResponseStepView.xaml
	/// </summary>
	public partial class DoseResponseStepView : UserControl
	{
		#region Fields

		private DoseResponseStepViewModel _vm;
		private bool _loaded = false;

		#endregion Fields

		public DoseResponseStepView()
		{
			InitializeComponent();
		}

		private void DoseResponseControl_OnLoaded(object sender, RoutedEventArgs e)
		{
			// Loaded can fire more than once; after a successful setup this stops a second
			// ResetGrid subscription and layout save.
			if (_loaded) return;


			_vm = DataContext as DoseResponseStepViewModel;

			if (null != _vm)
			{
				EdGrid.ViewModel = _vm;

				_vm.ResetGrid += _vm_ResetGrid;

				_loaded = true;

				DispatcherHelper.ExecuteWhenIdle(SaveLayout);
			}
		}

		private void _vm_ResetGrid(object sender, EventArgs e)
		{
			EdGrid.RestoreLayout();
		}

		private void SaveLayout()
		{
			if (_vm != null)
			{
				// Each save replaces the view model's stream with a new, empty one before the grid
				// writes into it.
				_vm.LayoutStream = new MemoryStream();
				EdGrid.SaveLayoutToStream(_vm.LayoutStream);
			}
		}
	}
}
