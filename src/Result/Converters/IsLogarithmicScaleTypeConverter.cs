/*
 * Maps a ScaleType to a flag that is true only for Logarithmic, and maps the flag back, so a
 * boolean control can switch an axis between logarithmic and linear scale.
 */
using System;
using System.Windows.Data;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.Converters
{
    /// <summary>
    /// Convert ScaleType to Boolean and vice versa
    /// </summary>
    public class IsLogarithmicScaleTypeConverter : IValueConverter
    {
        /// <summary>
        /// Convert ScaleType to Boolean
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ScaleType)
            {
                if ((ScaleType)value == ScaleType.Logarithmic)
                {
                    return true;
                }

                return false;
            }
            return false;
        }
        /// <summary>
        /// Convert Boolean to ScaleType
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything other than a boolean true, including null or false, gives Linear, so the
            // back conversion always returns a ScaleType.
            if (value is bool)
            {
                if ((bool)value)
                {
                    return ScaleType.Logarithmic;
                }
            }

            return ScaleType.Linear;
        }
    }  
}
