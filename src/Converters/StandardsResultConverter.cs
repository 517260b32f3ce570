using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Result.Helpers;

namespace Brimerel.MIP.UI.SessionModule.Converters
{
  /// <summary>
  /// values[0] is the value to format, values[1] the decimal count, values[2] the format type and
  /// values[3] a key string; unbound slots fall back to 2 decimals and FixedDecimal.
  /// </summary>
  public class StandardsResultConverter : IMultiValueConverter
  {
    /// <summary>
    ///   Converts the specified values.
    /// </summary>
    /// <param name="values">The values.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="culture">The culture.</param>
    /// <returns>The converted data.</returns>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // A bound value that is not an int throws on the unboxing cast; only UnsetValue selects the
      // default.
      var numberOfDecimals = values[1] != DependencyProperty.UnsetValue ? (int)values[1] : 2;
      var formatType = values[2] != DependencyProperty.UnsetValue ? (CalculatedDataNumberFormatType)values[2] :
        CalculatedDataNumberFormatType.FixedDecimal;
      return UIResultFormatter.Format(values[0], numberOfDecimals, formatType, values[3] as string);
    }

    /// <summary>
    ///   Converts value back from the binding target to the source object.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="targetTypes">The target types.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="culture">The culture.</param>
    /// <returns>The converted data.</returns>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
