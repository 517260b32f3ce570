namespace Brimerel.MIP.UI.SessionModule.Views
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// The view of multi wavelengths measurement 
	/// </summary>
	public partial class PhotometricMultiWavelengthMeasurementView : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the PhotometricMultiWavelengthMeasurementView class.
		/// </summary>
		public PhotometricMultiWavelengthMeasurementView()
		{
			// Loads the XAML layout; any named elements exist only after this call returns.
			this.InitializeComponent();
		}
	}
}
