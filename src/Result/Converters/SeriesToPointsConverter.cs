/*
 * Maps a series' data points into pixel coordinates inside a given width and height for drawing.
 * The points are sorted first, and Y is flipped so that larger values sit higher on screen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using System.Windows.Data;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;

namespace Brimerel.MIP.UI.SessionModule.Result.Converters
{
    public class SeriesToPointsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding order is the series, then the width, then the height; the sizes must be
            // boxed doubles or the casts throw.
            if (values.Length != 3)
            {
                throw new ArgumentException("Invalid amount of binding values.", nameof(values));
            }

            var series = values[0] as SeriesViewModel;
            double sizeX = (double)values[1];
            double sizeY = (double)values[2];

            if (series == null)
            {
                return new List<Point>();
            }

            // Points are sorted by wavelength when X equals the wavelength value, otherwise by
            // iteration.
            return new PointCollection(series.SeriesData
                .Cast<ResultChartDataModel>().OrderBy(d => Equals(d.XValue, d.Wavelength.Value)
                    ? d.Wavelength.Value
                    : d.Iteration)
                .Select(d => new Point(GetPosition(d.XValue, series.MinXValue, series.MaxXValue, sizeX),
                    GetPosition(d.YValue, series.MinYValue, series.MaxYValue, sizeY, true))).ToList());
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Scales a value linearly from min..max onto 0..size. With min 0, max 10 and size 200, a
        /// value of 5 maps to 100, and a value of 2 maps to 40, or 160 when reversed.
        /// </summary>
        private double GetPosition(double value, double minValue, double maxValue, double size, bool reverse = false)
        {
            // A maximum of exactly zero puts every point at 0, whatever the minimum is.
            if (0.0.Equals(maxValue))
            {
                return 0.0;
            }

            if (0.0.Equals(size))
            {
                return 0.0;
            }

            double sourceRange = maxValue - minValue;
            // When min equals a non-zero max there is no range to scale by, so this gives 0.
            if (0.0.Equals(sourceRange))
            {
                return 0.0;
            }

            double ratio = size / sourceRange;

            if (!reverse)
            {
                return (value - minValue) * ratio;
            }

            // Screen Y grows downward, so the scaled value is subtracted from size to put the
            // minimum at the bottom.
            return size - (value - minValue) * ratio;
        }
    }
}
