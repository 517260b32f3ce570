namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    /// <summary>
    /// The dispensing speed.
    /// </summary>
    public enum DispensingSpeed
    {
        /// <summary>
        /// Dispensing speed low.
        /// </summary>
        Low = 0,

        /// <summary>
        /// Dispensing speed medium.
        /// </summary>
        Medium = 1,

        /// <summary>
        /// Dispensing speed high.
        /// </summary>
        High = 2
    }
}
