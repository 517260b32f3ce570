/*
 * Code-behind for the normalization step view; its constructor only loads the XAML.
 */
using System.Windows.Controls;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	/// <summary>
	/// Interaction logic for NormalizationStepView.xaml
	/// </summary>
	public partial class NormalizationStepView
	{
		public NormalizationStepView()
		{
			InitializeComponent();
		}

	}
}
