using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.Protocols;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Panels;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    /// <summary>
    /// View model class for photometric multi wavelength measurement step.
    /// </summary>
    public class PhotometricMultiWavelengthMeasurementViewModel : MultiPointMeasurementStepViewModelBase<PhotometricMultiWavelengthMeasurementStep>
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PhotometricMultiWavelengthMeasurementViewModel"/> class.
        /// </summary>
        public PhotometricMultiWavelengthMeasurementViewModel() : this(null, System.Guid.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PhotometricMultiWavelengthMeasurementViewModel"/> class.
        /// </summary>
        /// <param name="step">The underlying model of this protocol step.</param>
        /// <param name="viewId">The view identifier.</param>
        /// <exception cref="System.ArgumentNullException">step</exception>
        public PhotometricMultiWavelengthMeasurementViewModel(ProtocolStep step, System.Guid viewId)
            : base(step, viewId)
        {
            // The interval control is bound to the wavelength selection so that interval settings
            // follow the wavelengths chosen for this step.
            MeasurementInterval.InitializeWithEntities(Wavelengths);
        }

        #endregion // constructors

        #region properties

        /// <summary>
        /// Gets the step duration view model.
        /// </summary>
        public IStepDurationViewModel StepDuration { get { return GetControlViewModel<IStepDurationViewModel>(); } }

        /// <summary>
        /// Gets the lag time view model.
        /// </summary>
        public ILagTimeViewModel LagTime { get { return GetControlViewModel<ILagTimeViewModel>(); } }

        /// <summary>
        /// Gets the measurement time view model.
        /// </summary>
        public IMeasurementTimeViewModel MeasurementTime { get { return GetControlViewModel<IMeasurementTimeViewModel>(); } }

        /// <summary>
        /// Gets the path length correction view model.
        /// </summary>
        public IPathLengthCorrectionViewModel PathLengthCorrection { get { return GetControlViewModel<IPathLengthCorrectionViewModel>(); } }

        /// <summary>
        /// Gets the multi wavelength selection view model.
        /// </summary>
        public IPhotometricMultiWavelengthSelectionViewModel Wavelengths { get { return GetControlViewModel<IPhotometricMultiWavelengthSelectionViewModel>(); } }

        /// <summary>
        /// Gets the measurement mode view model.
        /// </summary>
        public IMeasurementModeViewModel MeasurementMode { get { return GetControlViewModel<IMeasurementModeViewModel>(); } }

        /// <summary>
        /// Gets the measurement interval view model.
        /// </summary>
        public IMeasurementIntervalViewModel MeasurementInterval { get { return GetControlViewModel<IMeasurementIntervalViewModel>(); } }

        #endregion // properties

        #region protected overrides

        /// <summary>
        /// Called when the plate template was updated - either because of selection of another plate template,
        /// or because plates were selected via plate teaching.
        /// </summary>
        /// <param name="plateTemplate">The plate template.</param>
        /// <param name="platesChanged">if set to <c>true</c> the plate configuration has changed.</param>
        protected override void OnPlateTemplateUpdated(PlateTemplate plateTemplate, bool platesChanged)
        {
            // The base update runs first, so the path length correction control restarts against
            // the plate state the base has already applied.
            base.OnPlateTemplateUpdated(plateTemplate, platesChanged);

            // Path length correction related UI needs to be restarted.
            PathLengthCorrection.OnPlateTemplateUpdated();
        }

        #endregion // protected overrides
    }
}
