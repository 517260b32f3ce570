using System;
using System.Globalization;
using System.Windows.Data;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
    /// <summary>
    /// The two limit ranges of a linear regression that <see cref="LinearRegressionDetailsControl"/> edits.
    /// </summary>
    public enum RegressionRangeType
    {
        /// <summary>The intercept range (InterceptXMin ... InterceptYMax).</summary>
        InterceptRange,

        /// <summary>The slope range (SlopeXMin ... SlopeYMax).</summary>
        SlopeRange,
    }

    /// <summary>
    /// Shows one range of the bound object as "(x min, y min) - (x max, y max)", from its
    /// properties named after the range: InterceptXMin, InterceptYMin, InterceptXMax, InterceptYMax
    /// or the Slope ones.
    /// </summary>
    public class RegressionLimitsConverter : IValueConverter
    {
        /// <summary>Gets or sets the range shown.</summary>
        public RegressionRangeType RangeType { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Binding.DoNothing;
            }

            var prefix = this.RangeType == RegressionRangeType.InterceptRange ? "Intercept" : "Slope";
            Func<string, object> read = name =>
            {
                var property = value.GetType().GetProperty(prefix + name);
                return property != null ? property.GetValue(value) : null;
            };

            return string.Format(culture, "({0}, {1}) - ({2}, {3})", read("XMin"), read("YMin"), read("XMax"), read("YMax"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
