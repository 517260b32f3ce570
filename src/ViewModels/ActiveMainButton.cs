namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    /// <summary>
    /// Which of the three "main buttons" on the left is active/visible.
    /// Exactly one of these should be visible at a time.
    /// </summary>
    public enum ActiveMainButton
    {
        /// <summary>
        /// Run.
        /// </summary>
        Run,

        /// <summary>
        /// Abort.
        /// </summary>
        Abort,

        /// <summary>
        /// Rerun.
        /// </summary>
        Rerun,

        /// <summary>
        /// Nothing visible. Should never happen.
        /// </summary>
        None
    }
}
