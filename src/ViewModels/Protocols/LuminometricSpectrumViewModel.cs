namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    using System;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Panels;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.Protocols;

    /// <summary>
    /// Luminometric Spectrum step view model.
    /// </summary>
    public class LuminometricSpectrumViewModel : MeasurementStepViewModel<LuminometricSpectrumMeasurementStep>
    {
        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LuminometricSpectrumViewModel"/> class.
        /// </summary>
        public LuminometricSpectrumViewModel()
            : this(null, Guid.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LuminometricSpectrumViewModel"/> class.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="viewId">Id of active view.</param>
        public LuminometricSpectrumViewModel(ProtocolStep step, Guid viewId)
            : base(step, viewId)
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the wavelength property setting ViewModel of the measurement.
        /// </summary>
        public IWavelengthScanningViewModel WavelengthScanning
        {
            get
            {
                // No fields or handlers exist here. All state lives in the base class and the
                // control view models resolved by type.
                return GetControlViewModel<IWavelengthScanningViewModel>();
            }
        }

        /// <summary>
        /// Gets the step duration setting view model of the measurement.
        /// </summary>
        public IStepDurationViewModel StepDuration
        {
            get
            {
                return GetControlViewModel<IStepDurationViewModel>();
            }
        }

        /// <summary>
        /// Gets the lag time view model
        /// </summary>
        public ILagTimeViewModel LagTime
        {
            get
            {
                return GetControlViewModel<ILagTimeViewModel>();
            }
        }

        /// <summary>
        /// Gets the dynamic range property setting ViewModel of the measurement
        /// </summary>
        public IDynamicRangeViewModel DynamicRange
        {
            // The resolved control view model is not cached. Each get does a fresh lookup.
            get { return GetControlViewModel<IDynamicRangeViewModel>(); }
        }

        /// <summary>
        /// Gets the measurement time.
        /// </summary>
        /// <value>The measurement time.</value>
        public IMeasurementTimeViewModel MeasurementTime
        {
            get
            {
                return GetControlViewModel<IMeasurementTimeViewModel>();
            }
        }
        #endregion
    }
}
