namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    /// <summary>
    /// The luminometric instrument type determing the available emission settings.
    /// </summary>
    public enum LuminometricOpticsType
    {
        /// <summary>
        /// Normal instruments have no wavelength settings
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Filter based instruments have cutoff filters for emission
        /// </summary>
        Filter = 1,

        /// <summary>
        /// Monochromator based instruments have wavelength settings for emission
        /// </summary>
        Monochromator = 2
    }
}
