namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    /// <summary>
    /// Shake type extended.
    /// </summary>
    public enum ShakeTypeExtended
    {
        /// <summary>
        /// UnknownType covers shake types not mapped to the named values.
        /// </summary>
        Continuous,

        Interval,

        Background,

        UnknownType
    }
}
