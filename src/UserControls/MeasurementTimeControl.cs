/*
 * Code-behind whose constructor only loads the control's markup-defined content via
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Brimerel.MIP.UI.SessionModule.UserControls
{
    public partial class MeasurementTimeControl : UserControl
    {
        public MeasurementTimeControl()
        {
            InitializeComponent();
        }
    }
}
