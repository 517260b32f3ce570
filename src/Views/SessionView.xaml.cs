using Brimerel.MIP.UI.SessionModule.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Views
{
    /// <summary>
    /// Interaction logic for SessionView.xaml
    /// </summary>
    public partial class SessionView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SessionView"/> class.
        /// </summary>
        public SessionView(ISessionViewModel viewModel)
        {
            InitializeComponent();
            // The view model comes from the constructor. Setting DataContext after
            // InitializeComponent binds it once the XAML elements exist.
            DataContext = viewModel;
        }
    }
}
