using System.ComponentModel;

namespace Brimerel.MIP.UI.SessionModule.Result.Models
{
    /// <summary>
    /// Enumeration of different wavelength types.
    /// </summary>
    [TypeConverter(typeof(WavelengthTypeConverter))]
    public enum WavelengthType
    {
        /// <summary>
        /// Converted through WavelengthTypeConverter when used as text or in bindings.
        /// </summary>
        None,
        Excitation,
        Emission,
        Pair,

        /// <summary>
        /// Second name of <see cref="None"/>: no wavelength type is known yet.
        /// </summary>
        Unknown = None
    }
}
