/*
 * Adds an IsEnabled attached property that, when true on a GridControl, hooks custom grouping and
 * group-text handlers, and removes them when false. Group values are ordered by
 * BaseData.CompareTo, and group rows show only the wrapped Data value.
 */
using System.Windows;
using DevExpress.Xpf.Grid;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Result.Models;

namespace Brimerel.MIP.UI.SessionModule.Result.Behaviours
{
    /// <summary>
    /// Result grid group behaviour.
    /// </summary>
    public class ResultGroupBehaviour
    {
        /// <summary>
        /// Defaults to false. The change callback fires only when the value actually changes, so
        /// setting true twice subscribes once.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
                DependencyProperty.RegisterAttached(
                        "IsEnabled",
                        typeof(bool),
                        typeof(ResultGroupBehaviour),
                        new FrameworkPropertyMetadata((bool)false, OnIsEnabledChanged));

        public static bool GetIsEnabled(FrameworkElement frameworkElement)
        {
            return (bool)frameworkElement.GetValue(IsEnabledProperty);
        }

        /// <summary>
        /// The readOnly argument is the enabled flag that gets stored.
        /// </summary>
        public static void SetIsEnabled(FrameworkElement frameworkElement, bool readOnly)
        {
            frameworkElement.SetValue(IsEnabledProperty, readOnly);
        }

        private static void OnIsEnabledChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The property must sit on a GridControl; any other element makes this cast throw.
            var gridControl = (GridControl)dependencyObject;

            if ((bool)e.NewValue)
            {
                gridControl.CustomColumnGroup += OnCustomColumnGroupEvent;
                gridControl.CustomGroupDisplayText += OnCustomGroupDisplayTextEvent;
            }
            else
            {
                gridControl.CustomColumnGroup -= OnCustomColumnGroupEvent;
                gridControl.CustomGroupDisplayText -= OnCustomGroupDisplayTextEvent;
            }
        }

        private static void OnCustomColumnGroupEvent(object sender, CustomColumnSortEventArgs e)
        {
            var baseData1 = e.Value1 as BaseData;
            var baseData2 = e.Value2 as BaseData;
            // Handled set to true makes the grid use this comparison instead of its own ordering
            // of the group values.
            e.Result = baseData1.CompareTo(baseData2);
            e.Handled = true;
        }

        private static void OnCustomGroupDisplayTextEvent(object sender, CustomGroupDisplayTextEventArgs e)
        {
            // Text is rewritten only for group rows whose level matches this column's group index,
            // so other grouping levels keep their default text.
            if (((GridControl)sender).GetRowLevelByRowHandle(e.RowHandle) != e.Column.GroupIndex)
            {
                return;
            }

            if (e.Value is BaseData baseData)
            {
                // A null Data shows as an empty string; values that are not BaseData keep the
                // grid's text.
                e.DisplayText = baseData.Data?.ToString() ?? string.Empty;
            }
        }
    }
}
