/*
 * Code-behind that only loads the control's XAML content; all layout and bindings live in the
 * markup.
 */
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.Summary.Views.Misc
{
    /// <summary>
    /// Interaction logic for DoseResponseSummaryView.xaml
    /// </summary>
    public partial class DoseResponseSummaryView : UserControl
    {
        public DoseResponseSummaryView()
        {
            InitializeComponent();
        }
    }
}
