/*
 * Code-behind for the pathlength correction step view, with no logic besides loading its XAML.
 */
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	/// <summary>
	/// Interaction logic for PathlengthCorrectionStepView.xaml
	/// </summary>
	public partial class PathlengthCorrectionStepView
	{
		#region Constructors
		public PathlengthCorrectionStepView()
		{
			InitializeComponent();
		}
		#endregion Constructors
	}
}
