namespace Brimerel.MIP.UI.App.WpfUI.Common.Converters
{
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// Converts a System.Drawing color to a WPF color.
    /// </summary>
    public class ColorToColorConverter : IValueConverter
    {
        /// <summary>Converts a drawing color to a media color.</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = value is System.Drawing.Color ? (System.Drawing.Color)value : System.Drawing.Color.Transparent;
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>Converts a media color back to a drawing color.</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = value is Color ? (Color)value : Colors.Transparent;
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }

    /// <summary>
    /// Converts a color text ("#AARRGGBB" or a color name) to a brush.
    /// </summary>
    public class StringToBrushConverter : IValueConverter
    {
        /// <summary>Converts the text; an empty or unknown text gives no value.</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (string.IsNullOrWhiteSpace(text))
            {
                return DependencyProperty.UnsetValue;
            }

            try
            {
                var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(text));
                brush.Freeze();
                return brush;
            }
            catch (FormatException)
            {
                return DependencyProperty.UnsetValue;
            }
        }

        /// <summary>Not supported.</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// Converts a font style name ("Italic", "Oblique", "Normal") to a font style.
    /// </summary>
    public class StringToFontStyleConverter : IValueConverter
    {
        /// <summary>Converts the name; an unknown name gives the normal style.</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return (FontStyle)new FontStyleConverter().ConvertFromInvariantString((value as string) ?? "Normal");
            }
            catch (FormatException)
            {
                return FontStyles.Normal;
            }
        }

        /// <summary>Not supported.</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// Converts a font weight name ("Bold", "Normal", ...) to a font weight.
    /// </summary>
    public class StringToFontWeightConverter : IValueConverter
    {
        /// <summary>Converts the name; an unknown name gives the normal weight.</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return (FontWeight)new FontWeightConverter().ConvertFromInvariantString((value as string) ?? "Normal");
            }
            catch (FormatException)
            {
                return FontWeights.Normal;
            }
        }

        /// <summary>Not supported.</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// Gives the display text of a signature type.
    /// </summary>
    public static class SignatureTypeConverter
    {
        /// <summary>The text of a signature type; null means not signed.</summary>
        public static string Convert(object signatureType)
        {
            return signatureType == null ? "Not signed" : Regex.Replace(signatureType.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
        }
    }
}
