/*
 * Binds a group of radio buttons to one enum value. Each button's parameter names an enum member,
 * and the button is checked when the bound value's text matches that name. When a button becomes
 * checked, the member it names is written back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Brimerel.MIP.UI.SessionModule.Summary.Converters
{
    public class WriteOptionRadioGrpConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }

            var valStr = value.ToString();
            var paraStr = parameter.ToString();
            // The comparison ignores case, so a parameter of "abc" matches a value whose text is
            // "ABC".
            return valStr.Equals(paraStr, StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool) || !(bool)value)
            {
                // An unchecked button leaves the source untouched, so only the button that has
                // just been checked sets the value for the group.
                return Binding.DoNothing;
            }

            var paraStr = parameter as string;
            if (paraStr == null)
            {
                return false;
            }

            return Enum.Parse(targetType, paraStr);
        }
    }
}
