namespace Brimerel.MIP.UI.App.WpfUI.Common.Extensions
{
    using System;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Counts the digits of numbers, e.g. to check them against a display format.
    /// </summary>
    public static class NumberExtensions
    {
        /// <summary>Digits before the decimal point (at least 1).</summary>
        public static int GetNumberOfIntegralDigits(this decimal value)
        {
            return Math.Max(1, decimal.Truncate(Math.Abs(value)).ToString(CultureInfo.InvariantCulture).TrimStart('0').Length);
        }

        /// <summary>Significant digits after the decimal point.</summary>
        public static int GetNumberOfFractionalDigits(this decimal value)
        {
            var text = value.ToString(CultureInfo.InvariantCulture);
            var point = text.IndexOf('.');
            return point < 0 ? 0 : text.Substring(point + 1).TrimEnd('0').Length;
        }

        /// <summary>Digits before the decimal separator of a number written in the culture (at least 1).</summary>
        public static int GetNumberOfIntegralDigits(this string value, CultureInfo culture)
        {
            return Math.Max(1, Split(value, culture)[0].TrimStart('-', '+', '0').Count(char.IsDigit));
        }

        /// <summary>Digits after the decimal separator of a number written in the culture, trailing zeros included.</summary>
        public static int GetNumberOfFractionalDigits(this string value, CultureInfo culture)
        {
            var parts = Split(value, culture);
            return parts.Length < 2 ? 0 : parts[1].Count(char.IsDigit);
        }

        private static string[] Split(string value, CultureInfo culture)
        {
            var text = (value ?? string.Empty).Trim().Replace(culture.NumberFormat.NumberGroupSeparator, string.Empty);
            return text.Split(new[] { culture.NumberFormat.NumberDecimalSeparator }, StringSplitOptions.None);
        }
    }
}

namespace Brimerel.MIP.UI.App.WpfUI.Common.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Brimerel.MIP.Platform.Common;

    /// <summary>
    /// Helpers on observable collections.
    /// </summary>
    public static class ObservableCollectionExtensions
    {
        /// <summary>Copies the items into a collection kept sorted by the key.</summary>
        public static SortedRangeHandlingObservableCollection<T, TKey> ToSortedRangeHandlingObservable<T, TKey>(this IEnumerable<T> items, Func<T, TKey> key)
        {
            return new SortedRangeHandlingObservableCollection<T, TKey>(key, items);
        }

        /// <summary>Sorts the collection in place, moving items so that bound views follow.</summary>
        public static void Sort<T>(this ObservableCollection<T> collection)
        {
            var sorted = collection.OrderBy(i => i).ToList();
            for (var index = 0; index < sorted.Count; index++)
            {
                var current = index;
                while (!Equals(collection[current], sorted[index]))
                {
                    current++;
                }

                if (current != index)
                {
                    collection.Move(current, index);
                }
            }
        }
    }
}
