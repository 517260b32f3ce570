namespace Brimerel.MIP.UI.SessionModule.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// The view of the fluorometric measurement step.
    /// </summary>
    public partial class FluorometricMeasurementView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FluorometricMeasurementView"/> class.
        /// </summary>
        public FluorometricMeasurementView()
        {
            this.InitializeComponent();
        }
    }
}
