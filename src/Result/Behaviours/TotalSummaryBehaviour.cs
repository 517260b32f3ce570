/*
 * Adds an IsEnabled attached property that routes a GridControl's CustomSummary event to the
 * ITotalSummary object stored in each summary item's Tag. The grid calls in Start, Calculate and
 * Finalize phases. Each phase goes to the matching ITotalSummary method, whose bool result becomes
 * TotalValueReady and whose out value becomes TotalValue.
 */
using System;
using System.Windows;
using DevExpress.Data;
using DevExpress.Xpf.Grid;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.Behaviours
{
    /// <summary>
    /// Result grid total summary behaviour.
    /// </summary>
    public class TotalSummaryBehaviour
    {
        /// <summary>
        /// Defaults to false, and the callback runs only on a real change, so the handler is never
        /// added twice by repeated true values.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
                DependencyProperty.RegisterAttached(
                        "IsEnabled",
                        typeof(bool),
                        typeof(TotalSummaryBehaviour),
                        new FrameworkPropertyMetadata((bool)false, OnIsEnabledChanged));

        public static bool GetIsEnabled(FrameworkElement frameworkElement)
        {
            return (bool)frameworkElement.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(FrameworkElement frameworkElement, bool readOnly)
        {
            frameworkElement.SetValue(IsEnabledProperty, readOnly);
        }

        private static void OnIsEnabledChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var gridControl = (GridControl)dependencyObject;

            if ((bool)e.NewValue)
            {
                gridControl.CustomSummary += OnCustomSummaryEvent;
            }
            else
            {
                gridControl.CustomSummary -= OnCustomSummaryEvent;
            }
        }

        private static void OnCustomSummaryEvent(object sender, CustomSummaryEventArgs e)
        {
            // Every custom summary item must carry an ITotalSummary in Tag; any other Tag makes
            // this cast throw.
            var resultSummary = (ITotalSummary)((GridSummaryItem)e.Item).Tag;

            object calculatedSummaryValue = null;

            // The grid's current TotalValue is passed back into Calculate and Finalize, so each
            // phase builds on the value returned by the previous one.
            e.TotalValueReady = ProcessSummary(resultSummary, e, out calculatedSummaryValue);
            e.TotalValue = calculatedSummaryValue;
        }

        private static bool ProcessSummary(ITotalSummary resultSummary, CustomSummaryEventArgs e, out object calculatedSummaryValue)
        {
            // The out value is set first because it must be assigned on every path, including the
            // throwing default.
            calculatedSummaryValue = null;

            switch (e.SummaryProcess)
            {
                case CustomSummaryProcess.Start:
                    return resultSummary.Start(out calculatedSummaryValue);

                case CustomSummaryProcess.Calculate:
                    return resultSummary.Calculate(e.FieldValue, e.TotalValue, out calculatedSummaryValue);
                case CustomSummaryProcess.Finalize:
                    return resultSummary.Finalize(e.TotalValue, out calculatedSummaryValue);
                default:
                    // Any phase other than the three handled ones is rejected.
                    throw new InvalidOperationException();
            }
        }
    }
}
