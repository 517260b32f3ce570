namespace Brimerel.MIP.UI.SessionModule.Views
{
	using Brimerel.MIP.UI.App.WpfUI.Common.Controls;

	using System.Windows.Controls;

	/// <summary>
	/// The user control of spectrum setting
	/// </summary>
	public partial class LuminometricSpectrumView : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the LuminometricSpectrumView class.
		/// </summary>
		public LuminometricSpectrumView()
		{
			// Loads the spectrum layout; its controls come from the common controls namespace.
			this.InitializeComponent();
		}
	}
}
