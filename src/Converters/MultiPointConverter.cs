/*
 * Halves a bound double, so 10.0 becomes 5.0; a non-double input such as null yields 0.0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brimerel.MIP.UI.SessionModule.Converters
{
  public class MultiPointConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var val = value is double ? (double)value : 0.0;
      return val / 2.0;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
