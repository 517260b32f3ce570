namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    /// <summary>
    /// Wavelength type extended.
    /// </summary>
    public enum WavelengthTypeExtended
    {
        /// <summary>
        /// UnknownType covers wavelength types not mapped to emission or excitation.
        /// </summary>
        Emission,

        Excitation,

        UnknownType
    }
}
