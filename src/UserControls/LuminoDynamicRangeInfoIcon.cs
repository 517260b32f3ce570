/*
 * Code-behind for an info icon control whose constructor just loads its markup-defined content via
 * InitializeComponent and nothing else.
 */
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.UserControls
{
    /// <summary>
    /// Interaction logic for LuminoDynamicRangeInfoIcon.xaml
    /// </summary>
    public partial class LuminoDynamicRangeInfoIcon : UserControl
    {
        public LuminoDynamicRangeInfoIcon()
        {
            InitializeComponent();
        }
    }
}
