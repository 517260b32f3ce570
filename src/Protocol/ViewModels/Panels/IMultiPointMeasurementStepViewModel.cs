using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Panels
{
    /// <summary>
    /// Interface for the MultiPointMeasurementStepViewModel.
    /// </summary>
    public interface IMultiPointMeasurementStepViewModel
    {
        /// <summary>
        /// Sets up the well grid.
        /// </summary>
        /// <param name="plateTemplate">The plate template.</param>
        void SetupWellGrid(PlateTemplate plateTemplate);

        /// <summary>
        /// Updates the well grid selection.
        /// </summary>
        void UpdateWellGridSelection();

        /// <summary>
        /// Updates the plate template.
        /// </summary>
        /// <param name="plateTemplate">The plate template.</param>
        /// <param name="platesChanged">Indication whether the plate template type changed</param>
        void UpdatePlateTemplate(PlateTemplate plateTemplate, bool platesChanged);
    }
}
