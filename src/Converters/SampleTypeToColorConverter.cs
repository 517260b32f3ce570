/*
 * Turns a SampleType into a frozen WPF SolidColorBrush by taking the sample colour from
 * WellViewModel as a System.Drawing colour and converting it to a WPF colour.
 */
using System;
using System.Drawing;
using System.Windows.Data;
using System.Windows.Media;

using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.Converters;
using Brimerel.MIP.UI.SessionModule.ViewModels;


namespace Brimerel.MIP.UI.SessionModule.Converters
{
    [ValueConversion(typeof(SampleType), typeof(System.Windows.Media.Brush))]
    public class SampleTypeToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing cast: a null or non-SampleType value throws instead of producing a fallback
            // brush.
            SampleType input = (SampleType)value;
            ColorToColorConverter colorToColor = new ColorToColorConverter();
            System.Drawing.Color color = WellViewModel.GetSampleColor(input);
            var brush = new SolidColorBrush((System.Windows.Media.Color)colorToColor.Convert(color, typeof(System.Windows.Media.Color), null, System.Globalization.CultureInfo.InvariantCulture));
            // A frozen brush is read-only and can be shared across threads and bindings without
            // change notifications.
            if (brush.CanFreeze)
            {
                brush.Freeze();
            }
            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
