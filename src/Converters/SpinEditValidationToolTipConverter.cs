/*
 * Builds tooltip text for a spin edit from three bound values: an error, a minimum and a maximum,
 * in that order.
 */
using System;
using System.Linq;
using System.Windows.Data;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.Resources;

namespace Brimerel.MIP.UI.SessionModule.Converters
{
    public class SpinEditValidationToolTipConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any other number of values gives an empty tooltip rather than an exception.
            if (values.Count() != 3)
            {
                return string.Empty;
            }
            var error = values[0];
            // A ValidationError in the first slot wins over the limits, so its own message is
            // shown.
            if (error is ValidationError)
            {
                return (error as ValidationError).Message;
            }

            // If either limit is missing, the generic out-of-range text replaces the formatted one
            // with limits.
            if (values[1] == null || values[2] == null)
            {
                return AppWpf_UI_Common.DevExpressOutOfRangeError;
            }
            string minLimitStr = values[1].ToString();
            string maxLimitStr = values[2].ToString();
            return string.Format(AppWpf_UI_Common.DevExpressOutOfRangeWithLimitsError, minLimitStr, maxLimitStr);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
