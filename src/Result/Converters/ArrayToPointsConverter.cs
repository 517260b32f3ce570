using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Brimerel.MIP.UI.SessionModule.Result.Converters
{
    /// <summary>
    /// Converter that goes from 2D double[,] array to a collection of points List.
    /// </summary>
    public class ArrayToPointsConverter : IValueConverter
    {
        /// <summary>
        /// Converts from double[,] to a list of points.
        /// </summary>
        /// <param name="value">double[,] value</param>
        /// <returns>List of System.Windows.Point.</returns>
        public static List<Point> ToPointList(object value)
        {
            // A null or non-double[,] value gives an empty list, never null.
            var pts = new List<Point>();
            var multiPointsShort = value as double[,];
            if (multiPointsShort == null)
            {
                return pts;
            }

            // One point per column when there are at least two rows. A [2,5]
            // array gives 5 points, with row 0 as X and row 1 as Y.
            var halfLength = multiPointsShort.GetLength(0) < 2 ? 0 : multiPointsShort.GetLength(1);
            for (int i = 0; i < halfLength; i++)
            {
                // Any rows beyond the first two are ignored.
                pts.Add(new Point(multiPointsShort[0, i], multiPointsShort[1, i]));
            }
            
            return pts;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var resultList = ToPointList(value);
            return resultList;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
