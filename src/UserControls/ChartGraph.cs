using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.UserControls
{
    /// <summary>
    /// Interaction logic for ChartGraph.xaml
    /// </summary>
    public partial class ChartGraph : Grid
    {
        /// <summary>
        /// Derives from Grid, not UserControl, so the XAML root must stay a Grid.
        /// </summary>
        public ChartGraph()
        {
            InitializeComponent();
        }
    }
}
