using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
    /// <summary>
    /// Interaction logic for AverageSDCVStepView.xaml
    /// </summary>
    public partial class AverageSDCVStepView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AverageSDCVStepView"/> class.
        /// </summary>
        public AverageSDCVStepView()
        {
            // Only the XAML is loaded, and the view's layout and bindings are defined there.
            InitializeComponent();
        }
        #endregion
    }
}
