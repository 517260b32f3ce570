/*
 * Code-behind for an info icon control; its constructor just loads the markup-defined content via
 * InitializeComponent, nothing more.
 */
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.UserControls
{
    /// <summary>
    /// Interaction logic for FluoroDynamicRangeInfoIcon.xaml
    /// </summary>
    public partial class FluoroDynamicRangeInfoIcon : UserControl
    {
        public FluoroDynamicRangeInfoIcon()
        {
            InitializeComponent();
        }
    }
}
