namespace Brimerel.MIP.UI.SessionModule.Views
{
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for ResultsRootView.xaml
	/// </summary>
	public partial class ResultsRootView : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the ResultsRootView class.
		/// </summary>
		public ResultsRootView()
		{
			// Loads the results root layout from XAML.
			this.InitializeComponent();
		}
	}
}
