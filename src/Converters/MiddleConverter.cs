/*
 * Computes a WPF Point from four multi-binding values by parsing each as a double and halving the
 * difference of the first and third, and of the second and fourth, so inputs 200, 100, 50, 20 give
 * (75, 40).
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Brimerel.MIP.UI.SessionModule.Converters
{
    [ValueConversion(typeof(double), typeof(double))]
    public class MiddleConverter : IMultiValueConverter
    {
        /// <summary>
        /// Reads values[0] to values[3] in that order, so the binding must supply at least four
        /// values; a null entry throws on ToString, while an unparsable one counts as 0.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double xValue;
            if (!Double.TryParse(values[0].ToString(), out xValue))
            {
                xValue = 0;
            }

            double yValue;
            if (!Double.TryParse(values[1].ToString(), out yValue))
            {
                yValue = 0;
            }

            double actualWidthValue;
            if (!Double.TryParse(values[2].ToString(), out actualWidthValue))
            {
                actualWidthValue = 0;
            }

            double actualHeightValue;
            if (!Double.TryParse(values[3].ToString(), out actualHeightValue))
            {
                actualHeightValue = 0;
            }

            var xChanged = (xValue - actualWidthValue) / 2;
            var yChanged = (yValue - actualHeightValue) / 2;

            return new System.Windows.Point(xChanged, yChanged);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
