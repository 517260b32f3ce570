using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.UI.SessionModule.Converters
{
  /// <summary>
  ///   Represents a converter which computes initial height for results grid.
  /// </summary>
  public class InitialResultsGridHeightConverter : IValueConverter
  {
    #region Implementation of IValueConverter

    /// <summary>
    ///   Converts a value.
    /// </summary>
    /// <param name="value">The value produced by the binding.</param>
    /// <param name="targetType">The type to convert to.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>
    ///   A converted value. If the method returns null, the valid null value is used.
    /// </returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Anything other than a sequence of rows returns the parameter when it is a boxed int,
      // otherwise 0.
      if (!(value is IEnumerable<ResultRow> rows))
      {
        return parameter is int ? System.Convert.ToInt32(parameter) : (object)0;
      }

      // Height grows with distinct samples, not rows, so replicate rows of one sample count once.
      var samples = new List<Guid>();
      foreach (var row in rows)
      {
        if (!samples.Contains(row.Sample.Id))
          {
          samples.Add(row.Sample.Id);
          }
      }

      // Example: 3 distinct samples give 3 * 12 + 15 = 51.
      return samples.Count * 12 + 15;
    }

    /// <summary>
    ///   Converts a value.
    /// </summary>
    /// <param name="value">The value that is produced by the binding target.</param>
    /// <param name="targetType">
    ///   The type to convert to.
    /// </param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>
    ///   A converted value.If the method returns null, the valid null value is used.
    /// </returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
    #endregion
  }
}
