using System.Windows.Controls;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	/// <summary>
	/// Interaction logic for SpectralReductionView.xaml
	/// </summary>
	public partial class SpectralReductionView : UserControl
	{
		public SpectralReductionView()
		{
			// Builds the radio buttons and the Grid declared in the XAML; named elements are null
			// until this runs.
			InitializeComponent();
		}
	}
}
