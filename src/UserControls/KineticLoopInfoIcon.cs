/*
 * Code-behind for an info icon control; its constructor only loads the markup-defined content
 * through InitializeComponent, adding no logic.
 */
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.UserControls
{
    /// <summary>
    /// Interaction logic for KineticLoopInfoIcon.xaml
    /// </summary>
    public partial class KineticLoopInfoIcon : UserControl
    {
        public KineticLoopInfoIcon()
        {
            InitializeComponent();
        }
    }
}
