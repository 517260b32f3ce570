/*
 * Turns an ICurveFit's RSquared into a title such as "R²: 0.988", showing "-" when the value is
 * missing, NaN or infinite.
 */
using System;
using System.Globalization;
using Brimerel.MIP.Reader.ResultDataStructures;
using System.Windows.Data;

namespace Brimerel.MIP.UI.SessionModule.Result.Converters
{
    public class RSquaredTitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double? rSquared = (value as ICurveFit)?.RSquared;
            if (rSquared == null || double.IsNaN((double)rSquared) || double.IsInfinity((double)rSquared))
            {
                return "R²: " + "-";
            }

            // Three significant digits with the current culture, for example 0.98765 becomes
            // 0.988.
            string rSquaredValue = ((double)rSquared).ToString("G3");
            return "R²: " + $"{rSquaredValue}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
