/*
 * Code-behind for the session root view that only builds its XAML content.
 */
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Views
{
    public partial class SessionRootView
    {
        public SessionRootView()
        {
            InitializeComponent();
        }
    }
}
