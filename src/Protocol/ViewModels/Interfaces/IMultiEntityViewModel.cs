using System.ComponentModel;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces
{
    /// <summary>
    /// Shared contract for step editors that hold a list of entities, such as wavelengths, with add
    /// and remove commands.
    /// </summary>
    public interface IMultiEntityViewModel : IProtocolControlViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets a value indicating whether the Control is handling multiple entities
        /// </summary>
        bool IsMultipleEntitiesMode { get; set; }

        /// <summary>
        /// indicates if the measurement interval can be set
        /// </summary>
        bool IsMeasurementIntervalSelectable { get; }

        /// <summary>
        /// Gets and sets a value wether the UI is enabled
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>Gets the AddEntity Command</summary>
        RelayCommand AddEntityCommand { get; }

        /// <summary>Gets the RemoveEntity Command</summary>
        RelayCommand RemoveEntityCommand { get; }
    }

    /// <summary>
    /// Typed version that fixes the measurement step type and the entity type the list holds.
    /// </summary>
    public interface IMultiEntityViewModel<TStep, TEntity> : IMultiEntityViewModel, INotifyPropertyChanged
        where TStep : Reader.Domain.MeasurementStep
        where TEntity : Platform.Domain.Entity
    {
        /// <summary>
        /// Gets or sets the available entities for the MultiEntity view
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<TEntity> Entities { get; set; }

        /// <summary>
        /// Gets the currently selected Entities for use in generic methods
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<TEntity> SelectedEntities { get; }
    }
}
