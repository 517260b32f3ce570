/*
 * Code-behind whose constructor just loads the XAML; the view's content and bindings are defined
 * in markup.
 */
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.Summary.Views.Misc
{
    /// <summary>
    /// Interaction logic for MiscSummaryView.xaml
    /// </summary>
    public partial class MiscSummaryView : UserControl
    {
        public MiscSummaryView()
        {
            InitializeComponent();
        }
    }
}
