namespace Brimerel.MIP.UI.SessionModule.Result.UserControls
{
    /// <summary>
    /// Interaction logic for CutoffLimitsControl.xaml
    /// </summary>
    public partial class CutoffLimitsControl
    {
        #region Constructors 

        /// <summary>
        /// Initializes a new instance of the <see cref="CutoffLimitsControl" /> class.
        /// </summary>
        public CutoffLimitsControl()
        {
            // Only loads the XAML, with no code-behind logic.
            this.InitializeComponent();
        }

        #endregion
    }
}
