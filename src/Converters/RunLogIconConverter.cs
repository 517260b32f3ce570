/*
 * Maps a run log Severity to an icon path inside the shared WPF resource assembly, or to null when
 * that severity has no icon.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Converters
{
    public class RunLogIconConverter : IValueConverter
    {
        #region Members
        private string _sourcePath = "/App.WpfUI.Common;component/Resources/Icons/16x16/";
        /// <summary>
        /// Only Error and Warning have entries; any other severity misses the lookup, leaves
        /// iconSource null and makes Convert return null.
        /// </summary>
        private Dictionary<Severity, string> _errorTypeToIconSourceMap = new Dictionary<Severity, string>
        {
            { Severity.Error, "Error_red_16x16.png" },
            { Severity.Warning, @"Warning_yellow_7231_16x16.png" }
        };

        #endregion


        #region IValueConverter Implementation
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a Severity, including null, is treated as default(Severity) and
            // looked up like any other.
            Severity type = value is Severity ? (Severity)value : default(Severity);
            string iconSource = null;
            _errorTypeToIconSourceMap.TryGetValue(type, out iconSource);
            if (iconSource != null)
            {
                return _sourcePath + iconSource;
            }
            return null;
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
