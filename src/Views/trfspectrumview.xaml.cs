namespace Brimerel.MIP.UI.SessionModule.Views
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// The view of trf spectrum setting
	/// </summary>
	public partial class TrfSpectrumView : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the TrfSpectrumView class.
		/// </summary>
		public TrfSpectrumView()
		{
			// Loads the trf spectrum layout from XAML.
			this.InitializeComponent();
		}
	}
}
