/*
 * Turns an ICurveFit's RMSE into a title such as "RMSE: 0.123457", showing "-" when the value is
 * missing or not finite.
 */
using System;
using System.Globalization;
using Brimerel.MIP.Reader.ResultDataStructures;
using System.Windows.Data;

namespace Brimerel.MIP.UI.SessionModule.Result.Converters
{
    public class RMSETitleConverter : IValueConverter
    {
        private static readonly string Format = "RMSE: {0}";


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not an ICurveFit gives null here, which leads to the dash.
            double? rmse = (value as ICurveFit)?.RMSE;

            if ((!rmse.HasValue) ||
                double.IsNaN(rmse.Value) ||
                double.IsInfinity(rmse.Value))
            {
                return string.Format(Format, "-");
            }

            // Formatted to six significant digits with the current culture, for example
            // 0.123456789 becomes 0.123457.
            var val = rmse.Value.ToString("G6");

            return string.Format(Format, val);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
