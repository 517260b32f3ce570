using System;

using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    /// <summary>
    /// Can convert an instance of ShakeEndTypeExtended to a <see cref="Nullable"/> <see cref="ShakeEndType"/> and vice versa.
    /// </summary>
    public class ShakeEndTypeHelper
    {
        /// <summary>
        /// Converts the specified extended type to a nullable <see cref="ShakeEndType"/>.
        /// </summary>
        /// <param name="extendedType">Extended type to convert.</param>
        /// <returns />
        public ShakeEndType? ToNullableType(ShakeEndTypeExtended extendedType)
        {
            // On maps to ShakingOn and Off to ShakingOff, while UnknownType and any unlisted value
            // become null.
            switch (extendedType)
            {
                case ShakeEndTypeExtended.On:
                    {
                        return ShakeEndType.ShakingOn;
                    }
                case ShakeEndTypeExtended.Off:
                    {
                        return ShakeEndType.ShakingOff;
                    }

                case ShakeEndTypeExtended.UnknownType:
                default:
                    return null;
            }
        }

        /// <summary>
        /// Converts the specified nullable <see cref="ShakeEndType"/> to an extended type.
        /// </summary>
        /// <param name="type">Type to convert.</param>
        /// <returns />
        /// <exception cref="System.NotImplementedException"></exception>
        public ShakeEndTypeExtended ToExtendedType(ShakeEndType? type)
        {
            // A null value round-trips to UnknownType, matching what ToNullableType produces for
            // UnknownType.
            if (type == null)
            {
                return ShakeEndTypeExtended.UnknownType;
            }

            switch (type.Value)
            {
                case ShakeEndType.ShakingOn:
                    {
                        return ShakeEndTypeExtended.On;
                    }
                case ShakeEndType.ShakingOff:
                    {
                        return ShakeEndTypeExtended.Off;
                    }
                // A ShakeEndType value with no extended counterpart throws rather than being
                // mapped.
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
