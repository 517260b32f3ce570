/*
 * Produces the content, foreground, icon visibility or icon image of a grouped result row cell,
 * chosen by the converter parameter. values[0] is the Result, which may be null, and values[1]
 * names a CalculationDataType. A name that does not parse gives an empty string whatever the
 * aspect. Entries of type SDQCRule take their colour, icon and text prefix from the QCResult rule
 * members rather than from the entry itself. The helpers all go through GetBaseData, whose null
 * return each one maps to its own fallback.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Result.Models;

namespace Brimerel.MIP.UI.SessionModule.Converters
{
  public class ResultGroupRowContentConverter : IMultiValueConverter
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
      var result = values[0] as Result.Models.Result;
      // A null or non-matching string makes TryParse return false; numeric strings are also
      // accepted by Enum.TryParse.
      if (!Enum.TryParse(values[1] as string, out CalculationDataType dataType))
      {
        return string.Empty;
      }

      // A null or non-string parameter falls to the default case and yields the text content.
      var cellContentType = (parameter as string) ?? string.Empty;
      switch (cellContentType)
      {
        case "Foreground":
          return GetForeground(result, dataType);

        case "HasIcon":
          return GetIconVisibility(result, dataType);

        case "Icon":
          return GetIconSource(result, dataType);

        default:
          return GetContent(result, dataType);
      }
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

    private Brush GetForeground(Result.Models.Result result, CalculationDataType dataType)
    {
      var baseData = GetBaseData(result, dataType);

      if (baseData != null)
      {
        // Rule entries are coloured from the result's RuleColor; this gives null when the result
        // is not a QCResult.
        if (baseData.DataType == CalculationDataType.SDQCRule)
        {
          Brush qcRuleForeground = GetQCRuleForeground(result);
          return qcRuleForeground;
        }

        // BrushConverter accepts colour names or hex strings; the brush is frozen when it can be,
        // as is done in GetQCRuleForeground.
        var freezableBrush = new BrushConverter().ConvertFromString(baseData.Foreground) as Brush;
        if (freezableBrush != null && freezableBrush.CanFreeze)
        {
          freezableBrush.Freeze();
        }

        return freezableBrush;
      }

      return null;
    }

    private Visibility GetIconVisibility(Result.Models.Result result, CalculationDataType dataType)
    {
      var baseData = GetBaseData(result, dataType);

      if (baseData != null)
      {
        return baseData.HasIcon ? Visibility.Visible : Visibility.Collapsed;
      }

      // A missing entry gives Visible, whereas an entry whose HasIcon is false gives Collapsed.
      return Visibility.Visible;
    }

    private ImageSource GetIconSource(Result.Models.Result result, CalculationDataType dataType)
    {
      var baseData = GetBaseData(result, dataType);

      // The rule icon is used only when the entry's own Icon is also non-empty.
      if (baseData != null && !string.IsNullOrEmpty(baseData.Icon))
      {
        if (baseData.DataType == CalculationDataType.SDQCRule)
        {
          var iconPath = (result as QCResult).RuleIcon;
          var icon = new BitmapImage(new Uri(iconPath));
          return icon;
        }
        else
        {
          var icon = new BitmapImage(new Uri(baseData.Icon));
          return icon;
        }
      }

      return null;
    }

    private Brush GetQCRuleForeground(Result.Models.Result result)
    {
      if (result is QCResult qcResult)
      {
        var freezableBrush = new BrushConverter().ConvertFromString(qcResult.RuleColor) as Brush;
        if (freezableBrush != null && freezableBrush.CanFreeze)
        {
          freezableBrush.Freeze();
        }

        return freezableBrush;
      }

      return null;
    }

    private string GetContent(Result.Models.Result result, CalculationDataType dataType)
    {
      var baseData = GetBaseData(result, dataType);

      if (baseData != null)
      {
        if (baseData.DataType == CalculationDataType.SDQCRule)
        {
          return GetQCRuleContent(result);
        }

        return baseData.Data?.ToString() ?? string.Empty;
      }

      return string.Empty;
    }

    private string GetQCRuleContent(Result.Models.Result result)
    {
      if (result is QCResult qcResult)
      {
        result.Data.TryGetValue(CalculationDataType.SDQCRule, out BaseData ruleData);
        // Prefixes the rule result to the entry's data, so a RuleResult of Fail with data 2 gives
        // "Fail: 2".
        return $"{qcResult.RuleResult}: " + (ruleData?.Data?.ToString() ?? string.Empty);
      }

      return string.Empty;
    }

    private BaseData GetBaseData(Result.Models.Result result, CalculationDataType dataType)
    {
      BaseData baseData;
      // A null result and an absent data type are treated alike and both return null.
      if (result == null || !result.Data.TryGetValue(dataType, out baseData))
      {
        return null;
      }

      return baseData;
    }
  }
}
