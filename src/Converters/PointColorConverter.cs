using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Brimerel.MIP.UI.SessionModule.Converters
{
  /// <summary>
  ///   Represents a converter which calculates color for a point in scatter chart.
  /// </summary>
  public class PointColorConverter : IValueConverter, IMultiValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Anything other than a PointColors value is drawn as None.
      var quadrant = (PointColors)(value is PointColors ? (int)(PointColors)value : (int)PointColors.None);
      switch (quadrant)
      {
        case PointColors.Blue:
          // White-to-colour gradient at 30 degrees; all brushes are frozen so they can be shared.
          var blueBrush = new LinearGradientBrush(Colors.White, Colors.Blue, 30d);
          if (blueBrush.CanFreeze)
          {
            blueBrush.Freeze();
          }

          return blueBrush;
        case PointColors.Green:
          var greenBrush = new LinearGradientBrush(Colors.White, Colors.Green, 30d);
          if (greenBrush.CanFreeze)
          {
            greenBrush.Freeze();
          }

          return greenBrush;
        case PointColors.Red:
          var redBrush = new LinearGradientBrush(Colors.White, Colors.Red, 30d);
          if (redBrush.CanFreeze)
          {
            redBrush.Freeze();
          }

          return redBrush;
        case PointColors.None:
        default:
          var defaultBrush = new SolidColorBrush(Colors.LightGray);
          if (defaultBrush.CanFreeze)
          {
            defaultBrush.Freeze();
          }

          return defaultBrush;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      if (values == null)
      {
        throw new ArgumentNullException(nameof(values));
      }

      // values[0] is the point value, values[1] the minimum and values[2] the maximum; any other
      // count gives a transparent brush.
      if (values.Length != 3)
      {
        var defaultBrush = new SolidColorBrush(Colors.Transparent);
        if (defaultBrush.CanFreeze)
        {
          defaultBrush.Freeze();
        }

        return defaultBrush;
      }

      if (values[0] == null)
      {
        var cellUnk = new SolidColorBrush(Colors.Transparent);
        if (cellUnk.CanFreeze)
        {
          cellUnk.Freeze();
        }

        return cellUnk;
      }

      //get values
      var isInGraph = System.Convert.ToDouble(values[0]);
      var min = System.Convert.ToDouble(values[1]);
      var max = System.Convert.ToDouble(values[2]);
      //get distance between min and max
      var diff = max - min;
      //get distance between max and the value
      var dist = max - isInGraph;
      // Scales the distance from max into 0..255 blue, with red taking the rest. Example: min 0,
      // max 10, value 5 gives 127 blue and 128 red. A value outside the range gives a result the
      // byte cast cannot represent; min equal to max gives full red.
      var blockWidth = diff == 0 ? (byte)0 : (byte)((255 / diff) * dist);
      //get R and B values
      var r = (byte)(255 - blockWidth);
      var b = blockWidth;
      var color = new SolidColorBrush(Color.FromRgb(r, 0, b));
      if (color.CanFreeze)
      {
        color.Freeze();
      }

      return color;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
