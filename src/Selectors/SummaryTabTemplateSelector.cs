/*
 * Chooses the template for a summary tab: general tabs get GeneralTemplate and special tabs get
 * SpecialTemplate, each only when that template is set. Anything else goes to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using Brimerel.MIP.UI.SessionModule.Summary.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Selectors
{
    public class SummaryTabTemplateSelector : DataTemplateSelector
    {
        public DataTemplate GeneralTemplate { get; set; }

        public DataTemplate SpecialTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is GeneralTabViewModel && GeneralTemplate != null)
            {
                return GeneralTemplate;
            }

            if (item is SpecialTabViewModel && SpecialTemplate != null)
            {
                return SpecialTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
