namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    /// <summary>
    /// Shake end type extended.
    /// </summary>
    public enum ShakeEndTypeExtended
    {
        /// <summary>
        /// UnknownType covers values not mapped to On or Off.
        /// </summary>
        On,

        Off,

        UnknownType
    }
}
