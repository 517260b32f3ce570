using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Converters
{
  /// <summary>
  ///   Represents a converter which convert <see cref="IEnumerable{ITotalSummary}" /> to an array of <see cref="GridSummaryItem" />.
  /// </summary>
  public class TotalSummaryItemConverter : IValueConverter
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
      // Anything other than a sequence of ITotalSummary gives null and no summary items.
      if (!(value is IEnumerable<ITotalSummary> summaries))
      {
        return null;
      }

      // The query is lazy and is read again on every enumeration, creating new GridSummaryItem
      // objects each time. Custom summary type means the grid asks for the values; Tag keeps the
      // source summary to compute them.
      return summaries.Select(
          x => new GridSummaryItem
          {
            FieldName = x.FieldName,
            SummaryType = DevExpress.Data.SummaryItemType.Custom,
            Alignment = ConvertAlignment(x.Alignment),
            Tag = x
          });
    }
    #endregion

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
      throw new NotImplementedException();
    }

    private GridSummaryItemAlignment ConvertAlignment(SummaryAlignment alignment)
    {
      switch (alignment)
      {
        case SummaryAlignment.Column:
          return GridSummaryItemAlignment.Default;
        case SummaryAlignment.FixedLeft:
          return GridSummaryItemAlignment.Left;
        case SummaryAlignment.FixedRight:
          return GridSummaryItemAlignment.Right;
        default:
          // An alignment added later to SummaryAlignment throws here until it is mapped.
          throw new InvalidOperationException();
      }
    }
  }
}
