namespace Brimerel.MIP.UI.SessionModule.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// The view of the Alpha measurement step.
    /// </summary>
    public partial class AlphaMeasurementView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AlphaMeasurementView"/> class.
        /// </summary>
        public AlphaMeasurementView()
        {
            this.InitializeComponent();
        }
    }
}
