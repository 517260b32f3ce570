/*
 * Code-behind for a result step view; the constructor loads the XAML markup and no other logic is
 * defined here.
 */
using System.Windows;
using System.Windows.Controls;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	/// <summary>
	/// Interaction logic for ClassificationStepView.xaml
	/// </summary>
	public partial class ClassificationStepView
	{
		#region constructors

		public ClassificationStepView()
		{
			// Without this call the control shows nothing from its markup.
			InitializeComponent();
		}
		#endregion constructors
	}
}
