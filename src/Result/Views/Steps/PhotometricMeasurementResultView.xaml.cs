/*
 * Code-behind for the photometric measurement result view.
 */
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
	/// <summary>
	/// Interaction logic for PhotometricMeasurementResultView.xaml
	/// </summary>
	public partial class PhotometricMeasurementResultView
	{
		#region Constructors
		public PhotometricMeasurementResultView()
		{
			// Builds the element tree from the XAML markup.
			InitializeComponent();
		}
		#endregion Constructors
	}
}
