/*
 * Chooses a template for a result item by its view model type: multipoint wells, classification
 * items, two-dimensional graphs or one-dimensional stacks.
 */
using System.Windows;
using System.Windows.Controls;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Interfaces;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Well;

namespace Brimerel.MIP.UI.SessionModule.Selectors
{
    public class ResultItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MultipointTemplate { get; set; }

        public DataTemplate GraphTemplate { get; set; }

        public DataTemplate StackTemplate { get; set; }

        public DataTemplate ClassificationTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A test counts only when its template is set; otherwise the item falls on to the next
            // test and finally to the base selector. Because the tests run in this order, an item
            // matching several types, such as a multipoint well that is also one-dimensional, gets
            // the earliest template.
            if (item is MultipointResultWellViewModel && MultipointTemplate != null)
            {
                return MultipointTemplate;
            }

            if (item is IClassificationResultItemViewModel && ClassificationTemplate != null)
            {
                return ClassificationTemplate;
            }

            if (item is ITwoDimensionalResultItemViewModel && GraphTemplate != null)
            {
                return GraphTemplate;
            }

            if (item is IOneDimensionalResultItemViewModel && StackTemplate != null)
            {
                return StackTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
