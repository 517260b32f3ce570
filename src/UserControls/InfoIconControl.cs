/*
 * Shows the control's tooltip when the mouse is pressed on it and hides it again when the pointer
 * leaves, instead of relying on hover timing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brimerel.MIP.UI.SessionModule.UserControls
{
    /// <summary>
    /// Interaction logic for InfoIconControl.xaml
    /// </summary>
    public partial class InfoIconControl : UserControl
    {
        public InfoIconControl()
        {
            InitializeComponent();
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Acts only when the ToolTip property holds a ToolTip object; plain text or other
            // tooltip content is left alone.
            var toolTip = (sender as UserControl).ToolTip as ToolTip;
            if (toolTip == null) return;
            toolTip.IsOpen = true;
        }
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            var toolTip = (sender as UserControl).ToolTip as ToolTip;
            if (toolTip == null) return;
            toolTip.IsOpen = false;
        }

    }
}
