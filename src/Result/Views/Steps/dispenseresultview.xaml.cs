using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using DevExpress.Xpf.Grid;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
    /// <summary>
    /// Interaction logic for DispenseResultView.xaml
    /// </summary>
    public partial class DispenseResultView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DispenseResultView"/> class.
        /// </summary>
        public DispenseResultView()
        {
            // Only the XAML is loaded, and the view's layout and bindings are defined there.
            InitializeComponent();
        }
        #endregion
    }
}
