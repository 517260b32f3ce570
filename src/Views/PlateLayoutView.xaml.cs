using Brimerel.MIP.UI.SessionModule.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.Views
{
    /// <summary>
    /// Interaction logic for PlateLayoutView.xaml
    /// </summary>
    public partial class PlateLayoutView : UserControl
    {
        /// <summary>
        /// The constructor only builds the control; the layout screen has no code-behind logic.
        /// </summary>
        public PlateLayoutView()
        {
            // InitializeComponent loads the XAML tree; named elements are null before this call.
            InitializeComponent() ;
   
        }
    }
}
