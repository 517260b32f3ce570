/*
 * Code-behind for a user control whose constructor just loads its markup-defined content via
 * InitializeComponent, with no other logic.
 */
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.UserControls
{
    /// <summary>
    /// Interaction logic for PipetContentControl.xaml
    /// </summary>
    public partial class PipetContentControl : UserControl
    {
        public PipetContentControl()
        {
            InitializeComponent();
        }
    }
}
