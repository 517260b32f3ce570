using System;
using System.ComponentModel;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.SessionModule.Layout.ViewModels;
using Brimerel.MIP.UI.SessionModule.Protocol.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces
{
    /// <summary>
    /// Interface for ProtocolStep view model.
    /// </summary>
    /// <seealso cref="Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.IBaseTreeViewModel" />
    /// <seealso cref="IViewModelBase" />
    /// <seealso cref="System.ComponentModel.INotifyPropertyChanged" />
    /// <seealso cref="System.IDisposable" />
    /// <seealso cref="Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.INamedSelectableItem" />
    /// <seealso cref="Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.IRenameable" />
    public interface IProtocolStepViewModel : IEntityViewModel, IBaseTreeViewModel
    {
        /// <summary>
        /// Occurs when protocol rules set.
        /// </summary>
        event EventHandler<EventArgs> ProtocolRulesSet;

        /// <summary>
        /// Occurs when the protocol needs to be specified as moved down.
        /// </summary>
        event EventHandler<EventArgs> MoveDownRequested;

        /// <summary>
        /// Occurs when the protocol needs to be specified as moved up.
        /// </summary>
        event EventHandler<EventArgs> MoveUpRequested;

        /// <summary>
        /// Gets the protocol step.
        /// </summary>
        ProtocolStep ProtocolStep { get; }

        /// <summary>
        /// Gets or sets the protocol rules.
        /// </summary>
        IProtocolRules ProtocolRules { get; set; }

        /// <summary>
        /// Gets or sets the protocol manager.
        /// </summary>
        IStepManager ProtocolManager { get; set; }

        /// <summary>
        /// Gets or sets the session executor.
        /// </summary>
        ISessionExecutor SessionExecutor { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the protocol can move down in the tree.
        /// </summary>
        bool CanMoveDown { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the protocol can move up in the tree.
        /// </summary>
        bool CanMoveUp { get; set; }

        /// <summary>
        /// Validates the protocol step.
        /// </summary>
        /// <returns></returns>
        bool ValidateProtocolStep();
    }
}
