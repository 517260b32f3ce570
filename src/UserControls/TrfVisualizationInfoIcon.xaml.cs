/*
 * Code-behind for the TrfVisualizationInfoIcon view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.UserControls
{
    /// <summary>
    /// Interaction logic for TrfVisualizationInfoIcon.xaml
    /// </summary>
    public partial class TrfVisualizationInfoIcon : UserControl
    {
        public TrfVisualizationInfoIcon()
        {
            InitializeComponent();
        }
    }
}
