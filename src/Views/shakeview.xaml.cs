namespace Brimerel.MIP.UI.SessionModule.Views
{
	using System.Windows.Controls;

	/// <summary>
	/// The user control of shake setting
	/// </summary>
	public partial class ShakeView : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the ShakeView class.
		/// </summary>
		public ShakeView()
		{
			// Loads the shake settings layout from XAML.
			this.InitializeComponent();
		}
	}
}
