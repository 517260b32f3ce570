/*
 * Generic view model for protocol steps shown in results, binding a ProtocolStep subtype to
 * ResultEntityViewModel and exposing it through IProtocolStepResultViewModel. The constructor only
 * forwards its arguments to the base.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    using System;
    using System.Collections.Generic;

    using MIP.Platform.Domain;
    using MIP.UI.App.WpfUI.Common.ViewModels;

    using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;

    public class ProtocolStepResultViewModel<T> : ResultEntityViewModel<T>, IProtocolStepResultViewModel
        where T : ProtocolStep
    {
        public ProtocolStepResultViewModel(ProtocolStep step, PlateTemplate plateTemplate, Guid viewId, Action<List<Guid>, bool> resultDisableAction, Action<bool> updateSessionXmlDataAction, IAuthorization authorization, Action setSessionDirty)
            : base(step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty)
        {
        }

        /// <summary>
        /// Fixed to false, so no protocol step of this view model can be renamed.
        /// </summary>
        public bool CanBeRenamed => false;
    }
}
