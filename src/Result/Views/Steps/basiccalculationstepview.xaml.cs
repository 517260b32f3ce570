using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using DevExpress.Xpf.Grid;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
    /// <summary>
    /// Interaction logic for BasicCalculationStepView.xaml
    /// </summary>
    public partial class BasicCalculationStepView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BasicCalculationStepView"/> class.
        /// </summary>
        public BasicCalculationStepView()
        {
            // Only the XAML is loaded, and the view's layout and bindings are defined there.
            InitializeComponent();
        }
        #endregion                   
    }
}
