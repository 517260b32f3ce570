/*
 * Turns two bound flags into a strikethrough decoration. values[0] is taken as disabled and
 * values[1] as saturated. When neither is set it returns null, meaning no decoration. Disabled
 * wins over saturated, giving a gray 1.5 pen; saturated alone gives a black 1.0 pen.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Brimerel.MIP.UI.SessionModule.Converters
{
  public class BooleanToStrikethroughTextDecorationMultiConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // Anything that is not a bool, such as an unset binding value, counts as false.
      bool isDisabled = values[0] is bool && (bool)values[0];
      bool isSaturated = values[1] is bool && (bool)values[1];

      if (!isDisabled && !isSaturated)
      {
        return null;
      }

      var pen = isDisabled ? new Pen(Brushes.Gray, 1.5) : new Pen(Brushes.Black, 1.0);

      return new TextDecorationCollection { new TextDecoration(TextDecorationLocation.Strikethrough, pen, 0, TextDecorationUnit.FontRecommended, TextDecorationUnit.FontRecommended) };
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
