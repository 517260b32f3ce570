using System;

using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    /// <summary>
    /// Can convert an instance of ShakeTypeExtended to a Nullable ShakeType and vice versa.
    /// </summary>
    public class ShakeTypeHelper
    {
        /// <summary>
        /// Converts the specified extended type to a nullable ShakeType.
        /// </summary>
        /// <param name="extendedType">Extended type to convert.</param>
        /// <returns />
        public ShakeType? ToNullableType(ShakeTypeExtended extendedType)
        {
            // Continuous maps to ShakeAndMeasure, Interval to ShakeInIntervals and Background to
            // ShakeInBackground; every other value, UnknownType included, gives null.
            switch (extendedType)
            {
                case ShakeTypeExtended.Continuous:
                    {
                        return ShakeType.ShakeAndMeasure;
                    }
                case ShakeTypeExtended.Interval:
                    {
                        return ShakeType.ShakeInIntervals;
                    }
                case ShakeTypeExtended.Background:
                    {
                        return ShakeType.ShakeInBackground;
                    }

                default:
                    return null;
            }
        }

        /// <summary>
        /// Converts the specified nullable <see cref="ShakeType"/> to an extended type.
        /// </summary>
        /// <param name="type">Type to convert.</param>
        /// <returns />
        /// <exception cref="System.NotImplementedException"></exception>
        public ShakeTypeExtended ToExtendedType(ShakeType? type)
        {
            // A null shake type is shown as UnknownType, so an unset model value round-trips
            // through null.
            if (type == null)
            {
                return ShakeTypeExtended.UnknownType;
            }

            switch (type.Value)
            {
                case ShakeType.ShakeAndMeasure:
                    {
                        return ShakeTypeExtended.Continuous;
                    }
                case ShakeType.ShakeInIntervals:
                    {
                        return ShakeTypeExtended.Interval;
                    }
                case ShakeType.ShakeInBackground:
                    {
                        return ShakeTypeExtended.Background;
                    }
                // Any ShakeType added without a mapping here throws when the getter runs.
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
