/*
 * Step duration control for protocols: a flag saying whether a duration is set, the duration
 * itself, and a hook called after the step moves.
 */
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using System;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.Protocols
{
    using System;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;

    /// <summary>
    /// The step duration view model interface.
    /// </summary>
    public interface IStepDurationViewModel : IProtocolControlViewModel
    {
        bool IsStepDurationSet { get; set; }

        TimeSpan StepDuration { get; set; }

        void OnStepMoved();
    }
}
