namespace Brimerel.MIP.UI.SessionModule.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// The view of the dispense step step.
    /// </summary>
    public partial class DispenseView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DispenseView"/> class.
        /// </summary>
        public DispenseView()
        {
            this.InitializeComponent();
        }
    }
}
