namespace Brimerel.MIP.UI.SessionModule._Layout.Templates
{
    using System.Windows;
    using System.Windows.Controls;

    using Brimerel.MIP.UI.SessionModule.Layout.Model;
    using Brimerel.MIP.UI.SessionModule.Layout.ViewModels;

    /// <summary>
    /// Template Selector to get the Data Structure of the Sample Groups 
    /// </summary>
    public class SampleGroupTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Selects template for the a sample group
        /// </summary>
        /// <param name="item">Item</param>
        /// <param name="container">Container</param>
        /// <returns>DataTemplate</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;

            // Only ISampleGroup items inside a FrameworkElement container can look up resources;
            // anything else falls to the base selector, which yields no template.
            if (item is ISampleGroup && element != null)
            {
                // The view model check comes before the model check, so an item matching both gets
                // the new-group template.
                if (item is SampleGroupViewModel)
                {
                    return element.FindResource("NewSampleGroupTemplate") as DataTemplate;
                }

                if (item is SampleGroup)
                {
                    return element.FindResource("SampleGroupTemplate") as DataTemplate;
                }
            }

            // Also reached when an ISampleGroup is neither of the two known types.
            return base.SelectTemplate(item, container);
        }
    }
}
