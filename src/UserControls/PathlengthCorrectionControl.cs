/*
 * Code-behind for a user control; its constructor only loads the markup-defined content through
 * InitializeComponent and adds no further behaviour.
 */
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.UserControls
{
    /// <summary>
    /// Interaction logic for PathlengthCorrectionControl.xaml
    /// </summary>
    public partial class PathlengthCorrectionControl : UserControl
    {
        public PathlengthCorrectionControl()
        {
            InitializeComponent();
        }
    }
}
