using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Converters;
using DevExpress.Xpf.Editors;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
    /// <summary>
    /// Interaction logic for DoseResponseDiagramControl.xaml
    /// </summary>
    public partial class DoseResponseDiagramControl : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DoseResponseDiagramControl"/> class.
        /// </summary>
        public DoseResponseDiagramControl()
        {
            // Only the XAML is loaded, and the diagram's content and bindings are defined there.
            InitializeComponent();
        }
        #endregion        
    }
}
