namespace Brimerel.MIP.UI.App.WpfUI.Common
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Gives the display text of an enum value: its Description attribute, or its name split into words.
    /// Code calls it directly (no XAML binds it), so it implements no WPF interface and loads where WPF is absent.
    /// </summary>
    public class EnumToLocalizedStringConverter
    {
        /// <summary>Converts an enum value to its text; other values to their string.</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            var field = value.GetType().IsEnum ? value.GetType().GetField(value.ToString()) : null;
            var description = field != null ? (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) : null;
            if (description != null)
            {
                return description.Description;
            }

            return field != null ? Regex.Replace(value.ToString(), "(?<=[a-z])(?=[A-Z])", " ") : value.ToString();
        }
    }
}
