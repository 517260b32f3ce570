using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces
{
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.App.WpfUI.Common;

    /// <summary>
    /// Typed access to the entity behind the node.
    /// </summary>
    public interface IEntityViewModel<TEntity> : IEntityViewModel
        where TEntity : Entity
    {
        /// <summary>
        /// Gets the reference to the actual model.You must not modify the model itself.
        /// </summary>
        TEntity Model { get; }

        /// <summary>
        /// Gets the model if it is not null; a dummy entity of type Tentity is returned when Model is null.
        /// </summary>
        TEntity ModelOrDummy { get; }
    }
}
