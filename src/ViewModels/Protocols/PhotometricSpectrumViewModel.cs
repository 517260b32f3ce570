namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    using System;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Panels;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.Protocols;

    /// <summary>
    ///   Photometric Spectrum step view model
    /// </summary>
    public class PhotometricSpectrumViewModel : MeasurementStepViewModel<PhotometricSpectrumMeasurementStep>
    {
        #region Constructors and Destructor

        /// <summary>
        ///   Initializes a new instance of the <see cref = "PhotometricSpectrumViewModel" /> class.
        /// </summary>
        public PhotometricSpectrumViewModel()
            : this(null, Guid.Empty)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref = "PhotometricSpectrumViewModel" /> class.
        /// </summary>
        /// <param name = "step">The step.</param>
        /// <param name="viewId">Id of active view.</param>
        public PhotometricSpectrumViewModel(ProtocolStep step, Guid viewId)
            : base(step, viewId)
        {
        }
        #endregion

        #region Properties

        /// <summary>
        ///   Gets the step duration view model of the measurement.
        /// </summary>
        public IStepDurationViewModel StepDuration
        {
            get { return GetControlViewModel<IStepDurationViewModel>(); }
        }

        /// <summary>
        ///   Gets the lag time view model.
        /// </summary>
        public ILagTimeViewModel LagTime
        {
            get { return GetControlViewModel<ILagTimeViewModel>(); }
        }

        /// <summary>
        ///   Gets the wavelength property setting ViewModel of the measurement.
        /// </summary>
        public IWavelengthScanningViewModel WavelengthScanning
        {
            get { return GetControlViewModel<IWavelengthScanningViewModel>(); }
        }
        
        /// <summary>
        ///   Gets the measurement time.
        /// </summary>
        public IMeasurementTimeViewModel MeasurementTime
        {
            get { return GetControlViewModel<IMeasurementTimeViewModel>(); }
        }

        /// <summary>
        ///   Gets the path length correction view model.
        /// </summary>
        public IPathLengthCorrectionViewModel PathLengthCorrection
        {
            get { return GetControlViewModel<IPathLengthCorrectionViewModel>(); }
        }

        /// <summary>
        ///   Gets the measurement mode.
        /// </summary>
        public IMeasurementModeViewModel MeasurementMode
        {
            get
            {
                return GetControlViewModel<IMeasurementModeViewModel>();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        ///   Invoked when the plate template selection changes.
        /// </summary>
        /// <param name = "plateTemplate">The new plate template.</param>
        /// <param name="platesChanged">Flag indicatiing of the currently selected plates have changed.</param>
        protected override void OnPlateTemplateUpdated(PlateTemplate plateTemplate, bool platesChanged)
        {
            base.OnPlateTemplateUpdated(plateTemplate, platesChanged);

            // The path length correction needs the plate template. The base handler runs first so
            // that template state is updated before it.
            PathLengthCorrection.OnPlateTemplateUpdated();
        }

        #endregion
    }
}
