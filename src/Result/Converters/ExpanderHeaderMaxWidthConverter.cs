using System;
using System.Globalization;
using System.Windows.Data;


namespace Brimerel.MIP.UI.SessionModule.Result.Converters
{
    /// <summary>
    /// Converter to calculate the Header Width if one Expander is set to expanded all other Expanders 
    /// should limit it's header size
    /// This converter calculates the Max width for the header.
    /// </summary>
    public class ExpanderHeaderMaxWidthConverter : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter

        /// <summary>
        /// Convert Function
        /// </summary>
        /// <param name="values">This parameter expects an array with 2 elements, the first one the curent size of the Expander, the second one the curent length of the Header.</param>
        /// <returns>Maximum Width for Header</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not double count as 0, e.g. 300 and 120 give 180; the result can be
            // negative.
            double currentWith = values[0] is double ? (double) values[0] : 0;
            double desiderdWith = values[1] is double ? (double) values[1] : 0;

            double retVal = currentWith-desiderdWith;
            
            Console.WriteLine(currentWith);
            return retVal;
        }

        /// <summary>
        /// Convert Back function
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
