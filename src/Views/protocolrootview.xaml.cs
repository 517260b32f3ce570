namespace Brimerel.MIP.UI.SessionModule.Views
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// The view of general protocol setting
	/// </summary>
	public partial class ProtocolRootView : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the ProtocolRootView class.
		/// </summary>
		public ProtocolRootView()
		{
			// Loads the general protocol layout from XAML before it is shown.
			this.InitializeComponent();
		}
	}
}
