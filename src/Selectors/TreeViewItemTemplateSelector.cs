/*
 * Chooses the DataTemplate for a session tree node by testing its runtime type, starting with the
 * session, protocol, results and summary roots and then protocol steps, plate layouts, history,
 * result steps and summary nodes. Any other BaseTreeViewModel gets GeneralDataTemplate. Unlike the
 * results selector, a null item or one outside BaseTreeViewModel throws instead of going to the
 * base class.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Brimerel.MIP.UI.SessionModule.Layout.ViewModels;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;
using Brimerel.MIP.UI.SessionModule.Summary.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;
using Brimerel.MIP.UI.SessionModule.ViewModels.Summary;

namespace Brimerel.MIP.UI.SessionModule.Selectors
{
    public class TreeViewItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate GeneralDataTemplate { get; set; }
        
        public DataTemplate SessionRootTemplate { get; set; }

        public DataTemplate SessionProtocolRootTemplate { get; set; }

        public DataTemplate SessionResultsRootTemplate { get; set; }

        public DataTemplate SessionResultSummaryRootTemplate { get; set; }

        public DataTemplate LayoutGridTemplate { get; set; }

        public DataTemplate PlateLayoutTemplate { get; set; }

        public DataTemplate HistoryTemplate { get; set; }
        
        public DataTemplate ProtocolStepTemplate { get; set; }

        public DataTemplate ResultProtocolStepTemplate { get; set; }

        public DataTemplate ResultStepTemplate { get; set; }

        public DataTemplate SummaryStepTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item also fails this cast, so null throws the same ArgumentException.
            var viewModel = item as BaseTreeViewModel;

            if (viewModel == null)
            {
                throw new ArgumentException("The viewmodel is not type of protocol.");
            }

            // Root types are tested before the step interfaces, so a root that also implements one
            // of them still gets its root template.
            if (viewModel is SessionRootViewModel)
            {
                return this.SessionRootTemplate;
            }

            if (viewModel is ProtocolRootViewModel)
            {
                return this.SessionProtocolRootTemplate;
            }

            if (viewModel is ResultsRootViewModel)
            {
                return this.SessionResultsRootTemplate;
            }

            if (viewModel is SummaryRootViewModel)
            {
                return this.SessionResultSummaryRootTemplate;
            }

            // Tested ahead of PlateLayoutTreeItemViewModel and HistoryViewModel, so a type that is
            // both gets ProtocolStepTemplate.
            if (viewModel is IProtocolStepViewModel)
            {
                return this.ProtocolStepTemplate;
            }
            if (viewModel is PlateLayoutTreeItemViewModel)
            {
                return this.PlateLayoutTemplate;
            }
            if (viewModel is HistoryViewModel)
            {
                return this.HistoryTemplate;
            }

            // Checked before IProtocolStepResultViewModel, so a node implementing both interfaces
            // gets ResultStepTemplate.
            if (viewModel is IResultStepViewModel)
            {
                return this.ResultStepTemplate;
            }

            if (viewModel is IProtocolStepResultViewModel)
            {
                return this.ResultProtocolStepTemplate;
            }

            if (viewModel is SummaryNodeViewModel)
            {
                return this.SummaryStepTemplate;
            }

            // Fallback for any BaseTreeViewModel that no test matched; it is null if the property
            // was never assigned.
            return this.GeneralDataTemplate;
        }
    }
}
