/*
 * Chooses a template for a summary item by its view model type: dynamic grid, QC summary, standard
 * curve or dose response, falling back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.UI.SessionModule.Summary.ViewModels;
using Brimerel.MIP.UI.SessionModule.Summary.ViewModels.SummaryItems;

namespace Brimerel.MIP.UI.SessionModule.Selectors
{
    public class SummaryItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate GridTemplate { get; set; }

        public DataTemplate QCTemplate { get; set; }

        public DataTemplate StandardCurveTemplate { get; set; }

        public DataTemplate DoseResponseTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A type match counts only when its template is set; otherwise the next test runs. The
            // order matters only for an item that matches more than one type.
            if (item is DynamicSummaryGridViewModel && GridTemplate != null)
            {
                return GridTemplate;
            }

            if (item is QCSummaryViewModel && QCTemplate != null)
            {
                return QCTemplate;
            }

            if (item is StandardCurveSummaryViewModel && StandardCurveTemplate != null)
            {
                return StandardCurveTemplate;
            }

            if (item is DoseResponseSummaryViewModel && DoseResponseTemplate != null)
            {
                return DoseResponseTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
