/*
 * Code-behind for an info icon control; the constructor only loads the control's markup-defined
 * content.
 */
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.UserControls
{
    /// <summary>
    /// Interaction logic for BackgroundShakeInfoIcon.xaml
    /// </summary>
    public partial class BackgroundShakeInfoIcon
    {
        public BackgroundShakeInfoIcon()
        {
            InitializeComponent();
        }
    }
}
