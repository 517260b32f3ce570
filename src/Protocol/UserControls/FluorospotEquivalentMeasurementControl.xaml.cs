/*
 * Code-behind that only loads the XAML layout for this measurement control; it has no logic or
 * state of its own.
 */
namespace Brimerel.MIP.UI.SessionModule.Protocol.UserControls
{
    #region Namespace Inclusions

    using System.Windows.Controls;

    #endregion

    /// <summary>
    /// Interaction logic for FluorospotEquivalentMeasurementControl.xaml
    /// </summary>
    public partial class FluorospotEquivalentMeasurementControl : UserControl
    {
        #region Constructors and Finalizer

        public FluorospotEquivalentMeasurementControl()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
