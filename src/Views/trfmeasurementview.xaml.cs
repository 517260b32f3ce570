namespace Brimerel.MIP.UI.SessionModule.Views
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// The view of trf measurement 
	/// </summary>
	public partial class TrfMeasurementView : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the TrfMeasurementView class.
		/// </summary>
		public TrfMeasurementView()
		{
			// Loads the trf measurement layout from XAML.
			this.InitializeComponent();
		}
	}
}
