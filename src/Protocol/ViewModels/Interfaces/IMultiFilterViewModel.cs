using System.Collections.Generic;
using System.ComponentModel;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces
{
    /// <summary>
    /// Interface for a view model handling multiple filter wavelengths.
    /// </summary>
    /// <typeparam name="TStep">The type of the measurement step</typeparam>
    /// <typeparam name="TEntity">The type of the entities contained in the step</typeparam>
    public interface IMultiFilterViewModel<TStep, TEntity> : IMultiEntityViewModel<TStep, TEntity>, INotifyPropertyChanged
        where TStep : MeasurementStep
        where TEntity : Platform.Domain.Entity
    {
        /// <summary>
        /// Gets the list of available filter items to be added.
        /// </summary>
        List<TEntity> AvailableFilterItems { get; }

        /// <summary>
        /// The entity as selected in the list of available filter items to be added.
        /// </summary>
        TEntity FilterItemToBeAdded { get; set; }
    }
}
