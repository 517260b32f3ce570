using System;
using System.Threading.Tasks;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;

namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    /// <summary>
    /// View model interface for plate layout handling.
    /// </summary>
    public interface IPlateLayoutViewModel : IDisposable
    {
        /// <summary>
        /// Gets the Ribbon Tab <see cref="PlateLayoutRibbonViewModel"/> View Model.
        /// </summary>
        PlateLayoutRibbonViewModel Ribbon { get; }

        /// <summary>
        /// Gets a value indicating whether layout has been already executed.
        /// </summary>
        bool IsLocked { get; }

        /// <summary>
        /// Gets a value indicating whether layout has been modified.
        /// </summary>
        bool HasChanges { get; }

        /// <summary>
        /// Subscribes to PropertyChanged event.
        /// </summary>
        void ActivateViewModel();

        /// <summary>
        /// Unsubscribes from PropertyChanged event.
        /// </summary>
        void LeaveViewModel();

        /// <summary>
        /// Load ribbon
        /// </summary>
        void LoadRibbon();

        /// <summary>
        /// Set the new Session and preselect instrument and method
        /// </summary>
        /// <param name="session">The session</param>
        void UpdateSessionState(Session session);

        /// <summary>
        /// Updates the plate template.
        /// </summary>
        /// <param name="plateTemplate">The plate template.</param>
        /// <param name="platesChanged">Indication whether the plate template type changed.</param>
        void UpdatePlateTemplate(PlateTemplate plateTemplate, bool platesChanged);

        /// <summary>
        /// Updates the instrument.
        /// </summary>
        /// <param name="instrument">The instrument.</param>
        void UpdateInstrument(Instrument instrument);

        /// <summary>
        /// Update the changed plate templates asynchronously.
        /// It is done after selected a new method with other type of plate
        /// </summary>
        /// <returns>task</returns>
        Task GetTemplatesAsync();

        /// <summary>
        /// Updates the view model if the session is locked or not
        /// </summary>
        /// <param name="session">The session</param>
        void UpdateLockState(Session session);
    }
}
