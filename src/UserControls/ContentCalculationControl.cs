/*
 * Code-behind for a user control whose constructor only loads its markup-defined content through
 * InitializeComponent and adds no behaviour.
 */
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.UserControls
{
    /// <summary>
    /// Interaction logic for ContentCalculationControl.xaml
    /// </summary>
    public partial class ContentCalculationControl : UserControl
    {
        public ContentCalculationControl()
        {
            InitializeComponent();
        }
    }
}
