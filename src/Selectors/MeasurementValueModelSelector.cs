/*
 * Maps measurement value models to one of nine templates, crossing three styles (plain, bold,
 * percentage) with three states (normal, disabled, saturated). SelectTemplate runs type tests in a
 * fixed order and returns the first match. Items of none of these types go to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;

namespace Brimerel.MIP.UI.SessionModule.Selectors
{
    public class MeasurementValueModelSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }

        public DataTemplate DisabledTemplate { get; set; }

        public DataTemplate SaturatedTemplate { get; set; }

        public DataTemplate BoldNormalTemplate { get; set; }

        public DataTemplate BoldDisabledTemplate { get; set; }

        public DataTemplate BoldSaturatedTemplate { get; set; }

        public DataTemplate PercentageNormalTemplate { get; set; }

        public DataTemplate PercentageDisabledTemplate { get; set; }

        public DataTemplate PercentageSaturatedTemplate { get; set; }
        
        /// <summary>
        /// Unlike the other selectors here, a match returns its template property even when that
        /// property is null, so an unset template does not fall through to a later test.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The first passing test wins. If a model passes several of these tests, the earlier,
            // more specific check decides, and reordering them would change which template such a
            // model gets.
            if(item is SaturatedPercentageMeasurementValueModel)
            {
                return PercentageSaturatedTemplate;
            }

            if(item is DisabledPercentageMeasurementValueModel)
            {
                return PercentageDisabledTemplate;
            }

            if(item is PercentageMeasurementValueModel)
            {
                return PercentageNormalTemplate;
            }

            if(item is SaturatedBoldMeasurementValueModel)
            {
                return BoldSaturatedTemplate;
            }

            if(item is DisabledBoldMeasurementValueModel)
            {
                return BoldDisabledTemplate;
            }

            if(item is BoldMeasurementValueModel)
            {
                return BoldNormalTemplate;
            }

            if (item is SaturatedMeasurementValueModel)
            {
                return SaturatedTemplate;
            }

            if (item is DisabledMeasurementValueModel)
            {
                return DisabledTemplate;
            }

            if (item is MeasurementValueModel)
            {
                return NormalTemplate;
            }
            
            return base.SelectTemplate(item, container);
        }
    }
}
