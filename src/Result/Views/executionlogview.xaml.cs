using System.Windows;
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.Result.Views
{
    /// <summary>
    /// Interaction logic for ExectionLogView.xaml
    /// Shows the execution log grid
    /// </summary>
    public partial class ExecutionLogView : UserControl
    {
        /// <summary>
        /// The execution log grid is laid out by the XAML loaded here.
        /// </summary>
        public ExecutionLogView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Column widths are fitted once, when the grid loads, so rows added later do not resize
        /// the columns.
        /// </summary>
        private void RunLogTable_Loaded(object sender, RoutedEventArgs e)
        {
            // adjust the width of the column.
            RunLogTable.BestFitColumns();
        }
    }
}
