using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	/// <summary>
	/// Interaction logic for KineticReductionView.xaml
	/// </summary>
	public partial class KineticReductionView
	{
		/// <summary>
		/// Only loads the XAML; no code-behind logic.
		/// </summary>
		public KineticReductionView()
		{
			InitializeComponent();
		}
	}
}
