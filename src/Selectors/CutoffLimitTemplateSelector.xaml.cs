/*
 * Picks one of three templates for a cutoff limit item shown in a ContentPresenter, by its IsTop
 * and IsBottom flags, and makes the presenter choose again when either flag changes. Each
 * SelectTemplate call subscribes a one-shot handler to the item's PropertyChanged. When a flag
 * changes, the handler unsubscribes and reassigns the presenter's selector, so WPF calls
 * SelectTemplate again and a new handler is subscribed.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Classification;

namespace Brimerel.MIP.UI.SessionModule.Selectors
{
    public class CutoffLimitTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TopTemplate { get; set; }

        public DataTemplate MiddleTemplate { get; set; }
        
        public DataTemplate BottomTemplate { get; set; }
        /// <summary>
        /// Each call adds a PropertyChanged handler that removes itself when IsTop or IsBottom changes;
        /// until then the handler keeps the container alive. Items other than CutoffLimitViewModel fall through to the
        /// base selector.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var cutoffLimit = item as CutoffLimitViewModel;
            if (cutoffLimit == null)
            {
                return base.SelectTemplate(item, container);
            }

            // Declared as null first so the lambda can refer to itself when it unsubscribes.
            PropertyChangedEventHandler handler = null;
            handler = (s, e) =>
                                              {
                                                  if (e.PropertyName == PropertyHelper.GetPropertyName(() => cutoffLimit.IsTop) ||
                                                      e.PropertyName == PropertyHelper.GetPropertyName(() => cutoffLimit.IsBottom))
                                                  {
                                                      // Unsubscribing before the reassignment keeps one
                                                      // handler per item, since the next SelectTemplate
                                                      // call adds a fresh one.
                                                      cutoffLimit.PropertyChanged -= handler;
                                                      // It must reset the ContentTemplateSelector firstly to trigger refresh
                                                      ((ContentPresenter)container).ContentTemplateSelector = null;
                                                      ((ContentPresenter)container).ContentTemplateSelector = this;
                                                  }
                                              };
            cutoffLimit.PropertyChanged += handler;
            
            // IsTop is checked first, so an item with both flags set gets TopTemplate, and one
            // with neither gets MiddleTemplate.
            if (cutoffLimit.IsTop)
            {
                return TopTemplate;
            }
            if (cutoffLimit.IsBottom)
            {
                return BottomTemplate;
            }
            return MiddleTemplate;
        }
    }
}
