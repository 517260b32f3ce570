namespace Brimerel.MIP.UI.SessionModule.Views
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// The view of luminescence measurement 
	/// </summary>
	public partial class LuminometricMeasurementView : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the LuminometricMeasurementView class.
		/// </summary>
		public LuminometricMeasurementView()
		{
			// Builds the visual tree from XAML; all content and bindings come from the markup.
			this.InitializeComponent();
		}
	}
}
