using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
    /// <summary>
    /// Interaction logic for WaveLengthSelectorControl.xaml
    /// </summary>
    public partial class WaveLengthSelectorControl : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveLengthSelectorControl"/> class.
        /// </summary>
        public WaveLengthSelectorControl()
        {
            // Only the XAML is loaded, and the selector's choices and bindings are defined there.
            InitializeComponent();
        }
        #endregion        
    }
}
