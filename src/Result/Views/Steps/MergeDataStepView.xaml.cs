/*
 * Refreshes merge data state when parts of the view become visible: a shown check box makes its
 * ResultItem update its result step name, and a shown list box makes the view model's DataSource
 * set its checked items.
 */
using System.Windows;
using System.Windows.Controls;
using Brimerel.MIP.UI.SessionModule._Result.ViewModels.Steps.MergeData;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	/// <summary>
	/// Interaction logic for MergeDataStepView.xaml
	/// </summary>
	public partial class MergeDataStepView
	{
		public MergeDataStepView()
		{
			InitializeComponent();
		}

		private void CheckBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			CheckBox _checkBox = sender as CheckBox;
			// IsVisibleChanged also fires when the control is hidden; a false NewValue skips the
			// refresh.
			if ((bool)e.NewValue)
			{
				((ResultItem)_checkBox.DataContext).UpdateResultStepName();
			}
		}

		private void ListBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			ListBox _listBox = sender as ListBox;
			if ((bool)e.NewValue)
			{
				((MergeDataStepViewModel)_listBox.DataContext).DataSource.SetCheckedItems();
			}
		}
	}
}
