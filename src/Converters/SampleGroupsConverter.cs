/*
 * Converts an ObservableCollection of SampleGroup into a new List of object and back again, and
 * can be written inline in XAML as a markup extension.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Brimerel.MIP.UI.SessionModule.Layout.Model;

namespace Brimerel.MIP.UI.SessionModule.Converters
{
    public class SampleGroupsConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Returning the converter itself lets XAML use it inline as a markup extension instead of
        /// declaring it as a resource.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var sampleGroups = (ObservableCollection<SampleGroup>)value;
            return new List<object>(sampleGroups.AsEnumerable<object>());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both casts throw if the value is another list type or holds any item that is not a
            // SampleGroup.
            var enumerator = (List<object>)value;

            ObservableCollection<SampleGroup> o = new ObservableCollection<SampleGroup>();

            foreach (var member in enumerator)
            {
                o.Add((SampleGroup)member);
            }

            return o;
        }
    }
}
