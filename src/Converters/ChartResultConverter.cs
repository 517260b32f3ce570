/*
 * Builds a fresh TextBlock for each ResultTextBlock in values[0], copying its text and font size.
 * When values[1] is true, every block is given the disabled strikethrough. If values[0] is not an
 * ObservableCollection of ResultTextBlock, an empty collection is returned instead of null.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Brimerel.MIP.UI.SessionModule.Models;

namespace Brimerel.MIP.UI.SessionModule.Converters
{
  public class ChartResultConverter : IMultiValueConverter
  {
    public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
    {
      var data = value[0] as ObservableCollection<ResultTextBlock>;
      var isDisabled = value[1] is bool && (bool)value[1];
      // A new collection on every call, so the chart receives new elements each time the binding
      // updates.
      var result = new ObservableCollection<FrameworkElement>();
      if (data != null)
      {
        foreach (var element in data)
        {
          var tb = new TextBlock
                     {
                       Text = element.Text,
                       FontSize = element.FontSize
                     };

          // The same decoration applies to all blocks, because the flag comes from the binding and
          // not from each element.
          if (isDisabled)
          {
            // The single-value converter expects a Result, not a bool, so a disabled one is passed
            // to get the disabled strikethrough.
            var strikethroughConverter = new BooleanToStrikethroughTextDecorationConverter();
            tb.TextDecorations = (TextDecorationCollection)strikethroughConverter.Convert(new Result.Models.Result { IsDisabled = true }, typeof(FrameworkElement), null, CultureInfo.InvariantCulture);
          }

          result.Add(tb);
        }
      }

      return result;
    }

    public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
