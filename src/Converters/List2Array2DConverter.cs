/*
 * Passes the bound value through unchanged; the binding is one-way only, since ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brimerel.MIP.UI.SessionModule.Converters
{
  public class List2Array2DConverter : IValueConverter
  {
    #region Implementation of IValueConverter

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    #endregion
  }
}
