namespace Brimerel.MIP.UI.SessionModule.Views
{
	using Brimerel.MIP.UI.SessionModule.ViewModels.Results;

	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for ResultsLayoutViewProto.xaml
	/// </summary>
	public partial class ResultsLayoutViewProto : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the ResultsLayoutViewProto class.
		/// </summary>
		public ResultsLayoutViewProto()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Clears the busy flag once the layout has loaded, so the busy state ends after rendering
		/// rather than when the data is ready.
		/// </summary>
		private void ResultsLayoutView_OnLoaded(object sender, RoutedEventArgs e)
		{
			// Any other DataContext, including null, is ignored.
			if (this.DataContext as ResultsRootViewModel != null)
			{
				((ResultsRootViewModel)this.DataContext).IsBusy = false;
			}
		}
	}
}
