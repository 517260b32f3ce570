namespace Brimerel.MIP.UI.SessionModule.Views
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// The user control of pause parameters setting
	/// </summary>
	public partial class PauseView : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the PauseView class.
		/// </summary>
		public PauseView()
		{
			// Loads the pause settings layout from XAML; this view holds no logic of its own.
			this.InitializeComponent();
		}
	}
}
