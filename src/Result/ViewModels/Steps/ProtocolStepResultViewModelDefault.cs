/*
 * Closes the generic protocol step view model over the base ProtocolStep type, giving a concrete
 * class for protocol steps handled without a dedicated subtype. Its constructor only forwards all
 * arguments to the base, and it adds no behaviour.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    using System;
    using System.Collections.Generic;

    using MIP.Platform.Domain;
    using MIP.UI.App.WpfUI.Common.ViewModels;

    public class ProtocolStepResultViewModelDefault : ProtocolStepResultViewModel<ProtocolStep>
    {
        public ProtocolStepResultViewModelDefault(ProtocolStep step, PlateTemplate plateTemplate, Guid viewId, Action<List<Guid>, bool> resultDisableAction, Action<bool> updateSessionXmlDataAction, IAuthorization authorization, Action setSessionDirty)
            : base(step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty)
        {
        }
    }
}
