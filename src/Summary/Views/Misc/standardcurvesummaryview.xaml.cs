/*
 * Code-behind that only loads the control's XAML content; all layout and bindings live in the
 * markup.
 */
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.Summary.Views.Misc
{
    /// <summary>
    /// Interaction logic for StandardCurveSummaryView.xaml
    /// </summary>
    public partial class StandardCurveSummaryView : UserControl
    {
        public StandardCurveSummaryView()
        {
            InitializeComponent();
        }
    }
}
