using System;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
	/// <summary>
	///     Converts WavelengthType to the extended version and vice versa.
	/// </summary>
	public class WavelengthTypeHelper
	{
		/// <summary>
		///     Convert a WavelengthTypeExtended value to nullable type.
		/// </summary>
		/// <param name="extendedType">WavelengthTypeExtended value.</param>
		/// <returns>A nullable type conversion.</returns>
		public WavelengthType? ToNullableType(WavelengthTypeExtended extendedType)
		{
			// Only Emission and Excitation have a plain form; every other extended value gives
			// null.
			switch (extendedType)
			{
				case WavelengthTypeExtended.Emission:
					return WavelengthType.Emission;
				case WavelengthTypeExtended.Excitation:
					return WavelengthType.Excitation;
				default:
					return null;
			}
		}

        /// <summary>
        ///     Convert nullable type to extended version.
        /// </summary>
        /// <param name="type">Nullable WavelengthType.</param>
        /// <returns>WavelengthTypeExtended conversion.</returns>
	    public WavelengthTypeExtended ToExtendedType(WavelengthType? type)
	    {
		    // A null type maps to UnknownType, the reverse of the default case above.
		    if (!type.HasValue)
		    {
		       return WavelengthTypeExtended.UnknownType;
		    }

            switch (type.Value)
            {
                case WavelengthType.Excitation:
                    return WavelengthTypeExtended.Excitation;
                case WavelengthType.Emission:
                    return WavelengthTypeExtended.Emission;
            }

		    // Only reached for a WavelengthType value that has no case above.
		    throw new NotImplementedException();
	    }
	}
}
