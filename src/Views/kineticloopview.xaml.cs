namespace Brimerel.MIP.UI.SessionModule.Views
{

	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// The user control of kinetic loop setting
	/// </summary>
	public partial class KineticLoopView : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the KineticLoopView class.
		/// </summary>
		public KineticLoopView()
		{
			// InitializeComponent loads the XAML layout and wires its named elements and handlers,
			// so it must run before anything touches them.
			this.InitializeComponent();
		}
	}
}
