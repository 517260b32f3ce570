using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Brimerel.MIP.UI.SessionModule.Result.Models;

namespace Brimerel.MIP.UI.SessionModule.Converters
{
  /// <summary>
  /// Strikes through a result's text: gray and thicker when disabled, black and thin when only
  /// saturated; disabled wins when both are set.
  /// </summary>
  public class BooleanToStrikethroughTextDecorationConverter : IValueConverter
  {
    #region Public Methods and Operators

    /// <summary>
    ///   Converts the specified value.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="culture">The culture.</param>
    /// <returns>Converted Data.</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var result = value as Result.Models.Result;
      if (result == null)
      {
        // A null return leaves the text undecorated, and so does any value that is not a Result.
        return null;
      }

      if (!result.IsDisabled && !result.IsSaturated)
      {
        return null;
      }

      var pen = result.IsDisabled ? new Pen(Brushes.Gray, 1.5) : new Pen(Brushes.Black, 1.0);
      // A frozen pen lets the returned decoration be shared between elements.
      if (pen.CanFreeze)
      {
        pen.Freeze();
      }

      return new TextDecorationCollection { new TextDecoration(TextDecorationLocation.Strikethrough, pen, 0, TextDecorationUnit.FontRecommended, TextDecorationUnit.FontRecommended) };
    }

    /// <summary>
    ///   This converter is not supposed to support two-way binding.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="culture">The culture.</param>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Reports only whether a decoration was present, not which state caused it.
      if (value == null)
      {
        return false;
      }

      return true;
    }

    #endregion
  }
}
