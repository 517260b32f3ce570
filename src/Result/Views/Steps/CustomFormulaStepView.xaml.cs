/*
 * Code-behind for the custom formula step view, holding only a constructor that loads its XAML.
 */
using System.Windows.Controls;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	/// <summary>
	/// Interaction logic for CustomFormulaStepView.xaml
	/// </summary>
	public partial class CustomFormulaStepView
	{
		#region Constructors

		public CustomFormulaStepView()
		{
			// Loads the markup declared in the XAML.
			InitializeComponent();
		}
		#endregion Constructors

	}
}
