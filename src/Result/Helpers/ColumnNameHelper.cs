using System.Windows;
using DevExpress.Xpf.Grid;

namespace Brimerel.MIP.UI.SessionModule.Result.Helpers
{
    /// <summary>
    /// This a hack to get around a bug in dev ex and ensure translation for Column headers
    /// http://www.devexpress.com/Support/Center/e/E812.aspx
    /// </summary>
    public class ColumnNameHelper
    {
        /// <summary>
        /// Attached property that copies the set text into the GridColumn Name, so column names can
        /// be bound.
        /// </summary>
        public static readonly DependencyProperty ColumnNameWrapperProperty =
            DependencyProperty.RegisterAttached("ColumnNameWrapper",
                typeof(string), typeof(ColumnNameHelper),
                new PropertyMetadata(string.Empty, NameChangedCallback));

        /// <summary>
        /// Set the Column Name
        /// </summary>
        private static void NameChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((sender as GridColumn)).Name = (string)e.NewValue;
        }

        public static string GetColumnNameWrapper(DependencyObject obj)
        {
            return (string)obj.GetValue(ColumnNameWrapperProperty);
        }

        public static void SetColumnNameWrapper(DependencyObject obj, string value)
        {
            obj.SetValue(ColumnNameWrapperProperty, value);
        }
    }
}
