using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Converters
{
    /// <summary>
    /// Shows a sample type by its display name (Blank, Standard, Control, Unknown); the enum's own name may be any of
    /// the second names its value has.
    /// </summary>
    public class SampleTypeNameConverter : MarkupExtension, IValueConverter
    {
        /// <summary>Returns this converter, so XAML can use it inline.</summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        /// <summary>Returns the display name of a sample type; other values pass unchanged.</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is SampleType ? ((SampleType)value).GetLocalizedSampleType() : value;
        }

        /// <summary>Names are shown only, never read back.</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
