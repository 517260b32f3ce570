/*
 * A result view model that is also renameable, tied to one protocol step, and able to update its
 * parameters from a session.
 */
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces
{
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.App.WpfUI.Common.Commands;

    public interface IResultStepViewModel : IResultEntityViewModel, IRenameable
    {
        Step Step { get; }
        
        void UpdateParameters(Session session);
    }
}
