using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Brimerel.MIP.UI.SessionModule.Presentation
{
    /// <summary>
    /// Shows an element when the bound value is true, and collapses it otherwise.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }

    /// <summary>
    /// Hides an element when the bound value is false.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class HideOnFalseConverter : BooleanToVisibilityConverter
    {
    }

    /// <summary>
    /// Hides an element when the bound value is true.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class HideOnTrueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility && (Visibility)value != Visibility.Visible;
        }
    }

    /// <summary>
    /// Hides an element while the bound object is null.
    /// </summary>
    [ValueConversion(typeof(object), typeof(Visibility))]
    public class NullObjectToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
