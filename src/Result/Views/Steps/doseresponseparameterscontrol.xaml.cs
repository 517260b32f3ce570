using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
    /// <summary>
    /// Interaction logic for DoseResponseParametersControl.xaml
    /// </summary>
    public partial class DoseResponseParametersControl : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DoseResponseParametersControl"/> class.
        /// </summary>
        public DoseResponseParametersControl()
        {
            // Only the XAML is loaded, and the displayed parameters and bindings are defined
            // there.
            InitializeComponent();
        }
        #endregion        
    }
}
