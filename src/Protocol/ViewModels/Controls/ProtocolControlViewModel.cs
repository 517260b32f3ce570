/*
 * Ties the generic entity control base to the protocol root view model and the Protocol domain
 * entity. Protocol-level controls, such as the monitoring temperature one, therefore get
 * ModelOrDummy typed as Protocol.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    /// <summary>
    /// Base class for all Protocol Control Edit ViewModels.
    /// </summary>
    public class ProtocolControlViewModel : EntityControlViewModel<ProtocolRootViewModel, Brimerel.MIP.Platform.Domain.Protocol>
    {

        public ProtocolControlViewModel(ProtocolRootViewModel rootViewModel) 
            : base(rootViewModel)
        {
        }

    }
}
