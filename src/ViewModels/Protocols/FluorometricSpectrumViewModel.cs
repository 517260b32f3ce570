namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    using System;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Panels;
    using Brimerel.MIP.UI.SessionModule.Protocol.Helpers;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.Protocols;

    /// <summary>
    ///   Fluorometric Spectrum step view model.
    /// </summary>
    public class FluorometricSpectrumViewModel : MeasurementStepViewModel<FluorometricSpectrumMeasurementStep>
    {
        #region Fields

        /// <summary>
        /// The fixed wavelength bounds for the spin edit are updated only after validation errors
        /// are set.
        /// </summary>
        private WavelengthTypeHelper _wavelengthTypeHelper;
        private int _fixedWavelengthMin;
        private int _fixedWavelengthMax;

        #endregion

        #region Constructors and Destructor

        /// <summary>
        ///   Initializes a new instance of the <see cref = "FluorometricSpectrumViewModel" /> class.
        /// </summary>
        public FluorometricSpectrumViewModel()
            : this(null, Guid.Empty)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref = "FluorometricSpectrumViewModel" /> class.
        /// </summary>
        /// <param name = "step">The step.</param>
        /// <param name="viewId">Id of active view.</param>
        public FluorometricSpectrumViewModel(ProtocolStep step, Guid viewId)
            : base(step, viewId)
        {
            // The helper converts the model's nullable wavelength type to the extended type used
            // by the view.
            _wavelengthTypeHelper = new WavelengthTypeHelper();
            // Only wavelength, bandwidth and reading are mapped. Errors on other model properties
            // do not reach these view properties.
            ValidationManager.PropertyMapper.AddPropertyMapping("FixedWavelength", "FixedWavelength");
            ValidationManager.PropertyMapper.AddPropertyMapping("ExcitationBandwidth", "ExcitationBandwidth");
            ValidationManager.PropertyMapper.AddPropertyMapping("Optics", "Reading");
            // Both subscriptions are removed in Dispose.
            ValidationErrorsSet += FluorometricSpectrumViewModel_ValidationErrorsSet;
            ProtocolRulesSet += FluorometricSpectrumViewModel_ProtocolRulesSet;
        }
        #endregion

        #region Properties

        /// <summary>
        ///   Gets the wavelength property setting ViewModel of the measurement.
        /// </summary>
        public FluorometricWavelengthScanningViewModel WavelengthScanning
        {
            get { return GetControlViewModel<FluorometricWavelengthScanningViewModel>(); }
        }

        /// <summary>
        ///   Gets the step duration setting view model of the measurement.
        /// </summary>
        public IStepDurationViewModel StepDuration
        {
            get { return GetControlViewModel<IStepDurationViewModel>(); }
        }

        /// <summary>
        ///   Gets the lag time view model
        /// </summary>
        public ILagTimeViewModel LagTime
        {
            get { return GetControlViewModel<ILagTimeViewModel>(); }
        }

        /// <summary>
        ///   Gets the dynamic range property setting ViewModel of the measurement
        /// </summary>
        public IDynamicRangeViewModel DynamicRange
        {
            get { return GetControlViewModel<IDynamicRangeViewModel>(); }
        }

        /// <summary>
        ///   Gets the measurement time.
        /// </summary>
        public IMeasurementTimeViewModel MeasurementTime
        {
            get { return GetControlViewModel<IMeasurementTimeViewModel>(); }
        }

        /// <summary>
        ///   Gets or sets the spectrum scanning wavelength type with extended types included
        /// </summary>
        public WavelengthTypeExtended SpectrumWavelengthType
        {
            get
            {
                // The scan type is the opposite of the stored fixed type. A null or Excitation
                // fixed type reads as an Emission scan.
                return _wavelengthTypeHelper.ToExtendedType(ModelOrDummy.FixedWavelengthType == WavelengthType.Emission
                    ? WavelengthType.Excitation : WavelengthType.Emission);
            }
            set
            {
                // This inverts the selection. Choosing Excitation to scan fixes Emission, and any
                // other choice fixes Excitation.
                var wavelengthType = (value == WavelengthTypeExtended.Excitation)
                    ? WavelengthTypeExtended.Emission : WavelengthTypeExtended.Excitation;
                ModelOrDummy.FixedWavelengthType = _wavelengthTypeHelper.ToNullableType(wavelengthType);
                OnPropertyChanged("SpectrumWavelengthType");
                OnModelChanged();
            }
        }

        /// <summary>
        ///   Gets a value indicating whether the selected wave length type is valid.
        /// </summary>
        public bool IsSpectrumWaveLengthTypeValid
        {
            get { return SpectrumWavelengthType != WavelengthTypeExtended.UnknownType; }
        }

        /// <summary>
        ///   Gets or sets the fixed wavelength.
        /// </summary>
        public int FixedWavelength
        {
            // A null fixed wavelength is shown as 0.
            get { return (ModelOrDummy.FixedWavelength == null) ? 0 : ModelOrDummy.FixedWavelength.Value; }
            set
            {
                ModelOrDummy.FixedWavelength = value;
                OnPropertyChanged("FixedWavelength");
                OnModelChanged();
            }
        }

        /// <summary>
        ///   Gets the optics reading type for the step (top or bottom read)
        /// </summary>
        public ReadingType Optics
        {
            get { return ModelOrDummy.Reading; }
            set
            {
                ModelOrDummy.Reading = value;
                OnPropertyChanged("Optics");
                OnModelChanged();
            }
        }

        /// <summary>
        ///   Gets a value indicating if the optics type can be selected.
        /// </summary>
        public bool IsOpticsTypeSelectable
        {
            // Unlike the time-resolved fluorometry step, no step Id is passed to
            // IsOpticsSelectable.
            get { return ProtocolRules != null && ProtocolRules.IsOpticsSelectable(); }
        }

        /// <summary>
        ///   Gets or sets the bandwidth for excitation.
        /// </summary>
        public BandwidthSelection ExcitationBandwidth
        {
            get { return ModelOrDummy.ExcitationBandwidth; }
            set
            {
                ModelOrDummy.ExcitationBandwidth = value;
                OnPropertyChanged("ExcitationBandwidth");
                OnModelChanged();
            }
        }
        
        /// <summary>
        ///   Gets or sets the min possible FixedWavelength value
        /// </summary>
        public int FixedWavelengthMin
        {
            get { return _fixedWavelengthMin; }
            set
            {
                if (value == _fixedWavelengthMin)
                {
                    return;
                }

                _fixedWavelengthMin = value;
                OnPropertyChanged("FixedWavelengthMin");
            }
        }

        /// <summary>
        ///   Gets or sets the max possible FixedWavelength value
        /// </summary>
        public int FixedWavelengthMax
        {
            get { return _fixedWavelengthMax; }
            set
            {
                if (value == _fixedWavelengthMax)
                {
                    return;
                }

                _fixedWavelengthMax = value;
                OnPropertyChanged("FixedWavelengthMax");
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
            UpdateOptics();
        }

        /// <summary>
        /// Cleans up used resources.
        /// </summary>
        /// <param name="disposing">Flag indicating whether the method is called from Dispose or from finalizer</param>
        protected override void Dispose(bool disposing)
        {
            // Handlers are detached only on the first explicit dispose. The base Dispose always
            // runs.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Remove event handlers
                    ValidationErrorsSet -= FluorometricSpectrumViewModel_ValidationErrorsSet;
                    ProtocolRulesSet -= FluorometricSpectrumViewModel_ProtocolRulesSet;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Updates ViewModels validation dependent properties.
        /// </summary>
        private void OnErrorsUpdated()
        {
            UpdateFixedWavelengthLimits();
        }

        /// <summary>
        /// Updates the min/max limit of the fixed wavelength.
        /// </summary>
        private void UpdateFixedWavelengthLimits()
        {
            int excitationMin, excitationMax, emissionMin, emissionMax, excitationDefault, emissionDefault;

            ValidationUtils.GetWavelengthLimits(ProtocolRules, ModelOrDummy, out excitationMin, out excitationMax,
                out emissionMin, out emissionMax, out excitationDefault, out emissionDefault);

            // A null fixed type falls back to the excitation range.
            var wavelengthType = ModelOrDummy.FixedWavelengthType == null
                                     ? WavelengthType.Excitation
                                     : ModelOrDummy.FixedWavelengthType.Value;

            FixedWavelengthMin = wavelengthType == WavelengthType.Excitation ? excitationMin : emissionMin;
            FixedWavelengthMax = wavelengthType == WavelengthType.Excitation ? excitationMax : emissionMax;

            // These raise notifications again even when the setters above already raised them or
            // skipped them as unchanged, so bound controls always re-read both bounds.
            OnPropertyChanged(() => FixedWavelengthMax);
            OnPropertyChanged(() => FixedWavelengthMin);
        }

        /// <summary>
        /// Handles the protocol rules changed event.
        /// </summary>
        private void OnProtocolRulesSet()
        {
            // Only optics depend on the rules here. There are no time limits for this step.
            UpdateOptics();
        }

        /// <summary>
        ///   Updates dependent properties.
        /// </summary>
        private void UpdateOptics()
        {
            // Without rules, selectability cannot be known, so the optics are left as they are.
            if (ProtocolRules == null)
                return;
            // Without selectable optics, Top is forced through the setter. This marks the model
            // changed.
            if (!IsOpticsTypeSelectable)
                Optics = ReadingType.Top;
            OnPropertyChanged(() => IsOpticsTypeSelectable);
        }
        #endregion

        #region Event handling

        /// <summary>
        /// Handles the ValidationErrorsSet evens of the base class.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void FluorometricSpectrumViewModel_ValidationErrorsSet(object sender, ValidationErrorsSetEventArgs e)
        {
            OnErrorsUpdated();
        }

        /// <summary>
        /// Handles the ProtocolRulesSet event of the base class.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void FluorometricSpectrumViewModel_ProtocolRulesSet(object sender, EventArgs e)
        {
            OnProtocolRulesSet();
        }
        #endregion
    }
}
