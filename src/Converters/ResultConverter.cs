/*
 * Formats one cell of a result view from a multi-binding. values[0] is the Result, values[1] the
 * data key and values[2] the aspect to produce; for "Value", values[3] gives the decimals and
 * values[4] the number format. A missing result, key or entry yields the target type's default. An
 * entry whose data is null yields an empty string before the aspect is even looked at. Keys that
 * name a CalculationDataType member are looked up by that enum value, and any other key is looked
 * up as a plain string.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.Converters;
using Brimerel.MIP.UI.SessionModule.Result.Helpers;
using Brimerel.MIP.UI.SessionModule.Result.Models;

namespace Brimerel.MIP.UI.SessionModule.Converters
{
  public class ResultConverter : IMultiValueConverter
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
      Result.Models.Result item = values[0] as Result.Models.Result;
      if (item == null)
      {
        return GetDefaultValue(targetType);
      }

      string key = values[1] as string;
      if (key == null)
      {
        return GetDefaultValue(targetType);
      }

      // May be null or an unknown name; both fall to the default case and give an empty string.
      string propertyName = values[2] as string;

      var baseData = GetBaseData(item, key);

      if (baseData == null)
      {
        return GetDefaultValue(targetType);
      }

      if (baseData.Data == null)
      {
        return string.Empty;
      }

      switch (propertyName)
      {
        case "Value":
          var numberOfDecimals = values[3] != DependencyProperty.UnsetValue ? (int)values[3] : 2;
          CalculatedDataNumberFormatType formatType = values[4] != DependencyProperty.UnsetValue
                                                        ? (CalculatedDataNumberFormatType)values[4]
                                                        : CalculatedDataNumberFormatType.FixedDecimal;

          // The key goes to the formatter as well as the decimals and format type.
          return UIResultFormatter.Format(baseData.Data.ToString(), numberOfDecimals, formatType, key);
        case "FontStyle":
          // The key is passed as the converter parameter to each string converter.
          return new StringToFontStyleConverter().Convert(baseData.FontStyle, targetType, key, culture);
        case "FontWeight":
          return new StringToFontWeightConverter().Convert(baseData.FontWeight, targetType, key, culture);
        case "Foreground":
          return new StringToBrushConverter().Convert(baseData.Foreground, targetType, key, culture);
        case "Background":
          return new StringToBrushConverter().Convert(baseData.Background, targetType, key, culture);
        case "HasIcon":
          return baseData.HasIcon ? Visibility.Visible : Visibility.Collapsed;
        case "Icon":
          if (!string.IsNullOrEmpty(baseData.Icon))
          {
            // The icon string is used as an absolute URI; null is returned when there is none.
            return new BitmapImage(new Uri(baseData.Icon));
          }

          return null;

        default:
          return string.Empty;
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

    private Result.Models.BaseData GetBaseData(Result.Models.Result item, string key)
    {
      Type calculationDataType = typeof(CalculationDataType);

      Result.Models.BaseData data = null;
      // Enum.IsDefined with a string matches member names exactly, so a key that is not such a
      // name, a numeric string for example, is looked up as a string key.
      if (!Enum.IsDefined(calculationDataType, key))
      {
        // try to retrieve the data by key
        return item.Data.TryGetValue(key, out data) ? data : null;
      }

      // if the key is a member of the enum, retrieve the data with the enum value
      var t = (CalculationDataType)Enum.Parse(typeof(CalculationDataType), key);
      return item.Data.TryGetValue(t, out data) ? data : null;
    }

    private object GetDefaultValue(Type targetType)
    {
      // Reference types get null; value types get their zero value, so an int target gives 0 and a
      // Visibility target gives Visible.
      if (!targetType.IsValueType)
      {
        return null;
      }

      return Activator.CreateInstance(targetType);
    }
  }
}
