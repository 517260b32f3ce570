/*
 * Converts between this module's WavelengthType and Reader.Domain.WavelengthType, including their
 * nullable forms, for TypeConverter-based conversion. ConvertTo returns a value unchanged when it
 * already has the target type. Otherwise ConvertTo goes through ConvertFrom, which turns a value
 * of either enum into the other one.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Brimerel.MIP.UI.SessionModule.Result.Models
{
    public class WavelengthTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(Reader.Domain.WavelengthType))
            {
                return true;
            }
            if (sourceType == typeof(Reader.Domain.WavelengthType?))
            {
                return true;
            }
            if (sourceType == typeof(WavelengthType))
            {
                return true;
            }
            if (sourceType == typeof(WavelengthType?))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(Reader.Domain.WavelengthType))
            {
                return true;
            }
            if (destinationType == typeof(WavelengthType))
            {
                return true;
            }
            if (destinationType == typeof(Reader.Domain.WavelengthType?))
            {
                return true;
            }
            if (destinationType == typeof(WavelengthType?))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(Reader.Domain.WavelengthType) ||
                destinationType == typeof(Reader.Domain.WavelengthType?) ||
                destinationType == typeof(WavelengthType) ||
                destinationType == typeof(WavelengthType?))
            {
                // Nullable.GetUnderlyingType strips the nullable wrapper so that a plain enum
                // value matches a nullable target. For example, a WavelengthType requested as
                // WavelengthType? is returned unchanged.
                Type targetType = Nullable.GetUnderlyingType(destinationType) ?? destinationType;
                if (value != null && targetType.IsInstanceOfType(value))
                {
                    return value;
                }
                // ConvertFrom chooses the output type from the input's type, not from the
                // destination. A null value comes back as this module's WavelengthType.None
                // whatever destination was asked for.
                return ConvertFrom(context, culture, value);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value == null)
            {
                return WavelengthType.None;
            }
            if (value is Reader.Domain.WavelengthType)
            {
                // Reader's Emission becomes Emission, and every other Reader value becomes
                // Excitation.
                return (((Reader.Domain.WavelengthType)value) == Reader.Domain.WavelengthType.Emission)
                           ? WavelengthType.Emission
                           : WavelengthType.Excitation;
            }
            if (value is WavelengthType)
            {
                // Emission and Excitation map to their Reader counterparts. Pair and None have no
                // Reader counterpart and give null.
                if (((WavelengthType) value) == WavelengthType.Emission)
                {
                    return Reader.Domain.WavelengthType.Emission;
                }
                return ((WavelengthType)value) == WavelengthType.Excitation ? 
                    Reader.Domain.WavelengthType.Excitation : (Reader.Domain.WavelengthType?)null;
            }
            // Any other input type goes to the base TypeConverter, which throws
            // NotSupportedException for values it cannot convert.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
