/*
 * Computes the length of one of two equal areas that share a total length with a fixed gap between
 * them. The result is half of whatever remains once the gap is subtracted.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Brimerel.MIP.UI.SessionModule.Summary.Converters
{
    public class SplitAreaHalfConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var total = value is double d ? d : 0;
            double space = 0;
            if (parameter != null)
            {
                var gridLength =
                    parameter is GridLength ? (GridLength)parameter : default(GridLength);
                if (gridLength.IsAbsolute && !gridLength.IsStar)
                {
                    space = gridLength.Value;
                }
            }

            // Example: a total of 600 with an absolute GridLength of 10 gives 300 - 5 = 295. A
            // value that is not a double counts as 0, and a parameter that is not an absolute
            // GridLength adds no gap.
            return total / 2 - space / 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
