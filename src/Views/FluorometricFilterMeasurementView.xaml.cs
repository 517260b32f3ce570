namespace Brimerel.MIP.UI.SessionModule.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// The view of the fluorometric filter measurement step.
    /// </summary>
    public partial class FluorometricFilterMeasurementView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FluorometricFilterMeasurementView"/> class.
        /// </summary>
        public FluorometricFilterMeasurementView()
        {
            this.InitializeComponent();
        }
    }
}
