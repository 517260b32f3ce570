/*
 * Code-behind whose constructor just loads the XAML; the view's content and bindings are defined
 * in markup.
 */
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.Summary.Views.Replicates
{
    /// <summary>
    /// Interaction logic for ReplicateSummaryView.xaml
    /// </summary>
    public partial class ReplicateSummaryView : UserControl
    {
        public ReplicateSummaryView()
        {
            InitializeComponent();
        }
    }
}
