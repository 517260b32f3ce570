using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Brimerel.MIP.UI.App.WpfUI.Common.Resources;

namespace Brimerel.MIP.UI.SessionModule.Result.Converters
{
    public class DoseResponseCrosshairLabelPatternMultiConverter : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter
        /// <summary>
        /// convert function to combine 2 strings
        /// this functions expect 2 strings in index 0 and 1 in the array. If more or less than 2 indexes, the index 0 and 1 are used and the rest is ignored. 
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Composite format: {0} and {1} come from the bound values, and the doubled braces
            // leave a literal {A} in the result for the chart to fill.
            string labelPattern = AppWpf_UI_Common.ED + " %" + "\n{0}: {{A}} {1}";
            // With fewer than two values both become empty; unset or null entries become empty
            // text as well.
            if (values == null || values.Length < 2)
            {
                values = new object[] { string.Empty, string.Empty };
            }
            else
            {
                if (values[0] == null || values[0] == DependencyProperty.UnsetValue)
                {
                    values[0] = string.Empty;
                }
                if (values[1] == null || values[1] == DependencyProperty.UnsetValue)
                {
                    values[1] = string.Empty;
                }
            }
            return string.Format(labelPattern, values);
        }

        /// <summary>
        /// Convert back
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
