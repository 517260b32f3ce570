namespace Brimerel.MIP.UI.SessionModule.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// The view of the TRF filter measurement step.
    /// </summary>
    public partial class TrfFilterMeasurementView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TrfFilterMeasurementView"/> class.
        /// </summary>
        public TrfFilterMeasurementView()
        {
            this.InitializeComponent();
        }
    }
}
