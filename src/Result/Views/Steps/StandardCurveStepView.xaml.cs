using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	/// <summary>
	/// Interaction logic for StandardCurveStepView.xaml
	/// </summary>
	public partial class StandardCurveStepView
	{
		/// <summary>
		/// Only loads the XAML; no code-behind logic.
		/// </summary>
		public StandardCurveStepView()
		{
			InitializeComponent();
		}
	}
}
