using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	/// <summary>
	/// Interaction logic for MultipointReductionView.xaml
	/// </summary>
	public partial class MultipointReductionView
	{
		/// <summary>
		/// Only loads the XAML; no code-behind logic.
		/// </summary>
		public MultipointReductionView()
		{
			InitializeComponent();
		}
	}
}
