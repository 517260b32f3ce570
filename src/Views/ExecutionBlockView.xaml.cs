namespace Brimerel.MIP.UI.SessionModule.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// The view of the well loop (execution block) step.
    /// </summary>
    public partial class ExecutionBlockView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutionBlockView"/> class.
        /// </summary>
        public ExecutionBlockView()
        {
            this.InitializeComponent();
        }
    }
}
