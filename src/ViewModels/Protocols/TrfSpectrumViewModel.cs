using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Platform.Domain;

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
    ///   The time-resolved fluorometry spectrum step view model
    /// </summary>
    public class TrfSpectrumViewModel : MeasurementStepViewModel<TRFSpectrumMeasurementStep>
    {
        #region Fields

        /// <summary>
        /// Cached bounds for the spin edits. They only change through
        /// UpdateDelayAndIntegrationLimits and UpdateFixedWavelengthLimits, never through the
        /// model.
        /// </summary>
        private WavelengthTypeHelper _wavelengthTypeHelper;
        private int _delayTimeMin;
        private int _delayTimeMax;
        private int _integrationTimeMin;
        private int _integrationTimeMax;
        private int _fixedWavelengthMin;
        private int _fixedWavelengthMax;

        #endregion

        #region Constructors and Destructor

        /// <summary>
        ///   Initializes a new instance of the <see cref = "TrfSpectrumViewModel" /> class.
        /// </summary>
        public TrfSpectrumViewModel()
            : this(null, Guid.Empty)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref = "TrfSpectrumViewModel" /> class.
        /// </summary>
        /// <param name = "step">The step.</param>
        /// <param name="viewId">Id of active view.</param>
        public TrfSpectrumViewModel(ProtocolStep step, Guid viewId)
            : base(step, viewId)
        {
            // The helper converts between the model's nullable WavelengthType and the extended
            // type the view binds to.
            _wavelengthTypeHelper = new WavelengthTypeHelper();
            // Maps view property names to model property names, so validation errors reported
            // against the model reach the right control. For example, an error on "Delay" is shown
            // on DelayTime.
            ValidationManager.PropertyMapper.AddPropertyMapping("FixedWavelength", "FixedWavelength");
            ValidationManager.PropertyMapper.AddPropertyMapping("DelayTime", "Delay");
            ValidationManager.PropertyMapper.AddPropertyMapping("IntegrationTime", "Integration");
            ValidationManager.PropertyMapper.AddPropertyMapping("ExcitationBandwidth", "ExcitationBandwidth");
            ValidationManager.PropertyMapper.AddPropertyMapping("Optics", "Reading");

            //Assign protocol and validation callbacks
            ProtocolRulesSet += OnProtocolRulesSet;
            ValidationErrorsSet += OnErrorsUpdated;
        }
        #endregion

        #region Properties

        /// <summary>
        ///   Gets the wavelength property setting ViewModel of the measurement.
        /// </summary>
        public TrfWavelengthScanningViewModel WavelengthScanning
        {
            // Each control view model is looked up by type on every get. None is cached here.
            get { return GetControlViewModel<TrfWavelengthScanningViewModel>(); }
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
                // The model stores the fixed wavelength type, and the scanned type is its
                // opposite. A fixed Emission means an Excitation scan. Any other value, including
                // null, reads as an Emission scan.
                return _wavelengthTypeHelper.ToExtendedType(
                    ModelOrDummy.FixedWavelengthType == WavelengthType.Emission
                        ? WavelengthType.Excitation
                        : WavelengthType.Emission);
            }
            set
            {
                // This inverts the chosen scan type to get the fixed type. For example, choosing
                // Emission stores Excitation. Any value other than Excitation, including
                // UnknownType, stores Excitation.
                var wavelengthType = (value == WavelengthTypeExtended.Excitation)
                    ? WavelengthTypeExtended.Emission
                    : WavelengthTypeExtended.Excitation;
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
            // This compares the value converted back from the stored fixed type, not the value
            // last set.
            get { return SpectrumWavelengthType != WavelengthTypeExtended.UnknownType; }
        }

        /// <summary>
        ///   Gets or sets the fixed wavelength.
        /// </summary>
        public int FixedWavelength
        {
            // A null model value is shown as 0. A 0 therefore cannot be told apart from an unset
            // wavelength.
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
            // This is false while no rules are set; UpdateOptics then leaves Optics as it is.
            // The step Id is passed here, unlike in the fluorometric view model.
            get { return ProtocolRules != null && ProtocolRules.IsOpticsSelectable(ModelOrDummy.Id); }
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
        ///   Gets or sets the Delay time (ms).
        /// </summary>
        public int DelayTime
        {
            // A null delay is shown as 0 ms. The setter always writes a non-null value.
            get { return (ModelOrDummy.Delay == null) ? 0 : ModelOrDummy.Delay.Value; }
            set
            {
                ModelOrDummy.Delay = value;
                OnPropertyChanged("DelayTime");
                OnModelChanged();
            }
        }

        /// <summary>
        ///   Gets or sets the Integration time(ms).
        /// </summary>
        public int IntegrationTime
        {
            // A null integration time is shown as 0 ms, so the view never sees null.
            get { return (ModelOrDummy.Integration == null) ? 0 : ModelOrDummy.Integration.Value; }
            set
            {
                ModelOrDummy.Integration = value;
                OnPropertyChanged("IntegrationTime");
                OnModelChanged();
            }
        }
        
        /// <summary>
        ///   Gets or sets the min possible DelayTime value
        /// </summary>
        public int DelayTimeMin
        {
            get { return _delayTimeMin; }
            set
            {
                // The equality guard skips redundant change notifications when the limits are
                // recomputed with the same values.
                if (value == _delayTimeMin)
                {
                    return;
                }

                _delayTimeMin = value;
                OnPropertyChanged("DelayTimeMin");
            }
        }

        /// <summary>
        ///   Gets or sets the max possible DelayTime value
        /// </summary>
        public int DelayTimeMax
        {
            get { return _delayTimeMax; }
            set
            {
                if (value == _delayTimeMax)
                {
                    return;
                }

                _delayTimeMax = value;
                OnPropertyChanged("DelayTimeMax");
            }
        }

        /// <summary>
        ///   Gets or sets the min possible IntegrationTime value
        /// </summary>
        public int IntegrationTimeMin
        {
            get { return _integrationTimeMin; }
            set
            {
                if (value == _integrationTimeMin)
                {
                    return;
                }

                _integrationTimeMin = value;
                OnPropertyChanged("IntegrationTimeMin");
            }
        }

        /// <summary>
        ///   Gets or sets the max possible IntegrationTime value
        /// </summary>
        public int IntegrationTimeMax
        {
            get { return _integrationTimeMax; }
            set
            {
                if (value == _integrationTimeMax)
                {
                    return;
                }

                _integrationTimeMax = value;
                OnPropertyChanged("IntegrationTimeMax");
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

                // This bound depends on the current fixed wavelength type. It is recomputed only
                // when validation errors are set, not when SpectrumWavelengthType changes.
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
        ///   Initializes the object.
        /// </summary>
        protected override void Initialize()
        {
            // Delay and integration limits are taken once here and again on every rules change.
            // The fixed wavelength limits wait for the first validation pass.
            base.Initialize();
            UpdateDelayAndIntegrationLimits();
        }

        /// <summary>
        ///   Invoked when the plate template selection changes.
        /// </summary>
        /// <param name = "plateTemplate">The new plate template.</param>
        /// <param name="platesChanged">Flag indicatiing of the currently selected plates have changed.</param>
        protected override void OnPlateTemplateUpdated(PlateTemplate plateTemplate, bool platesChanged)
        {
            base.OnPlateTemplateUpdated(plateTemplate, platesChanged);
            // A new plate template can change whether optics are selectable, so the reading side
            // is re-checked.
            UpdateOptics();
        }

        /// <summary>
        /// Cleans up used resources.
        /// </summary>
        /// <param name="disposing">Flag indicating whether the method is called from Dispose or from finalizer</param>
        protected override void Dispose(bool disposing)
        {
            // The handlers are removed only on the first explicit dispose. The base call still
            // runs every time.
            if (!_disposed)
            {
                if (disposing)
                {
                    ProtocolRulesSet -= OnProtocolRulesSet;
                    ValidationErrorsSet -= OnErrorsUpdated;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Updated spin edit boundaries when validation errors have been updated.
        /// </summary>
        private void OnErrorsUpdated(object sender, ValidationErrorsSetEventArgs e)
        {
            // Validation results can change which wavelength range applies, so the bounds are
            // refreshed here.
            UpdateFixedWavelengthLimits();
        }

        /// <summary>
        /// Updates the min/max limit of the delay and integration time.
        /// </summary>
        private void UpdateDelayAndIntegrationLimits()
        {
            int delayMin, delayMax, integrationMin, integrationMax;
            // The limits come only from ProtocolRules. What happens when the rules are null is up
            // to ValidationUtils.
            ValidationUtils.GetDelayAndIntegrationLimits(ProtocolRules, out delayMin, out delayMax, out integrationMin, out integrationMax);
            DelayTimeMin = delayMin;
            DelayTimeMax = delayMax;
            IntegrationTimeMin = integrationMin;
            IntegrationTimeMax = integrationMax;
        }

        /// <summary>
        /// Updates the min/max limit of the fixed wavelength.
        /// </summary>
        private void UpdateFixedWavelengthLimits()
        {
            // The default outputs are required by the call signature but are not used here.
            int excitationMin, excitationMax, emissionMin, emissionMax, excitationDefault, emissionDefault;

            ValidationUtils.GetWavelengthLimits(ProtocolRules, ModelOrDummy, out excitationMin, out excitationMax,
                out emissionMin, out emissionMax, out excitationDefault, out emissionDefault);

            // An unset fixed type is treated as Excitation when choosing the range.
            var wavelengthType = ModelOrDummy.FixedWavelengthType == null
                ? WavelengthType.Excitation
                : ModelOrDummy.FixedWavelengthType.Value;

            FixedWavelengthMin = wavelengthType == WavelengthType.Excitation ? excitationMin : emissionMin;
            FixedWavelengthMax = wavelengthType == WavelengthType.Excitation ? excitationMax : emissionMax;
        }
        
        /// <summary>
        /// Handles the protocol rules changed event.
        /// </summary>
        private void OnProtocolRulesSet(object sender, EventArgs e)
        {
            // Limits are updated before optics so that both reflect the new rules.
            UpdateDelayAndIntegrationLimits();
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
            // When the side cannot be selected, Top is forced. This goes through the setter, so it
            // marks the model changed even when the value is already Top.
            if (!IsOpticsTypeSelectable)
                Optics = ReadingType.Top;
            // This is raised every time because the result depends on rules and template state,
            // which have no notification of their own.
            OnPropertyChanged(() => IsOpticsTypeSelectable);
        }
        
        #endregion
    }
}
