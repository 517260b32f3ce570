using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Resources;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Extensions;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    /// <summary>
    /// Model class to edit curve fit parameters
    /// </summary>
    public abstract class CurveFitParametersModel<T> : CurveFitParametersModel, ICurveFitParameters
        where T : CurveFitStep, new()
    {
        /// <summary>
        ///     The step to modify
        /// </summary>
        protected T Step { get; private set; }

        /// <summary>
        /// Available wavelength pairs of the current instrument type
        /// </summary>
        private readonly ObservableCollection<WavelengthPair> _availableWaveLengthPairs =
            new ObservableCollection<WavelengthPair>();

        /// <summary>
        /// Current wavelength for excitation and emission
        /// </summary>
        private int _waveLength;

        /// <summary>
        /// Current wavelength paire for excitation and emission
        /// </summary>
        private WavelengthPair _waveLengthPair;

        /// <summary>
        /// Available wavelengths of the current instrument type
        /// </summary>
        private ObservableCollection<int> _availableWaveLengths = new ObservableCollection<int>();

        /// <summary>
        /// Selected fit type
        /// </summary>
        private CurveFitTypes _fitType;

        /// <summary>
        /// See <see cref="FixUpper" />
        /// </summary>
        private bool _fixUpper;

        /// <summary>
        /// See <see cref="FixLower" />
        /// </summary>
        // ReSharper disable once InconsistentNaming because model property
        private bool _fixLower;

        /// <summary>
        /// See <see cref="FixUpperAuto" />
        /// </summary>
        private bool _fixUpperAuto = true;

        /// <summary>
        /// See <see cref="FixLowerAuto" />
        /// </summary>
        private bool _fixLowerAuto = true;

        /// <summary>
        /// See <see cref="FixUpperValue" />
        /// </summary>
        private double _fixUpperValue;

        /// <summary>
        /// See <see cref="FixLowerValue" />
        /// </summary>
        private double _fixLowerValue;

        private bool _useExcitationWavelength = true;
        private ScaleType _concentrationTransformation;
        private ScaleType _measurementTransformation;

        /// <summary>
        /// Set while the parameters are reset from the step, suppresses recalculation requests
        /// </summary>
        private bool _resettingParameters;

        /// <summary>
        /// Initializes a new instance of the <see cref="CurveFitParametersModel" /> class.
        /// </summary>
        /// <param name="step">
        /// The step to display the parameter for.
        /// If this is null a new step instance will be created.
        /// </param>
        /// <param name="wavelengthInfo">
        /// available wavelengths and wavelenth pairs
        /// </param>
        /// <param name="requestRecalculation">Request a recalculation for the new parameters</param>
        protected CurveFitParametersModel(
            T step,
            WavelengthInfo wavelengthInfo,
            Action<int> requestRecalculation)
        {
            // A null step is replaced by a fresh default instance, so Step is never null for the
            // lifetime of the model.
            if (step == null)
            {
                step = new T();
            }

            Step = step;
            RequestRecalculation = requestRecalculation;

            // Number is excluded from the axis transformation choices; each remaining ScaleType is
            // paired with its localized display text.
            var localizedTransformationOptions = Enum.GetValues(typeof(ScaleType))
                .Cast<ScaleType>().Distinct().Where(s => s != ScaleType.Number).ToList().Select(LocalizedScaleType).ToList();

            AvailableTransformations =
                new ObservableCollection<Tuple<ScaleType, string>>(localizedTransformationOptions);

            // Must run after Step and RequestRecalculation are assigned, because it reads the
            // step's wavelengths and the setters it calls may request a recalculation.
            Initialize(wavelengthInfo);
        }

        public ObservableCollection<Tuple<ScaleType, string>> AvailableTransformations
        {
            get;
            private set;
        }

        /// <summary>
        /// A new collection is built on every read, so bindings never share one instance with
        /// AvailableTransformations.
        /// </summary>
        public ObservableCollection<Tuple<ScaleType, string>> AvailableSignalTransformations =>
            new ObservableCollection<Tuple<ScaleType, string>>(
                Enum.GetValues(typeof(ScaleType))
                .Cast<ScaleType>().Distinct()
                .Where(s => s != ScaleType.Number)
                .ToList()
                .Select(LocalizedScaleType).ToList());

        /// <summary>
        /// False while the fit type forces a logarithmic concentration axis, so the view can
        /// disable the choice.
        /// </summary>
        public bool IsConcentrationTransformationSelectable =>
                        OnlyLogarithmicTranformationAllowedFitTypes.All(x => x != FitType);

        /// <summary>
        /// Gets a value indicating whether the instrument has more than one wave length or pair to select from
        /// </summary>
        public bool HasMoreThanOneWaveLenth { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the instrument has more than one wave length
        /// </summary>
        public bool UseWavelengthPair { get; private set; }

        /// <summary>
        /// Gets available wavelengths of the current instrument
        /// </summary>
        public ObservableCollection<int> AvailableWaveLengths { get; private set; }

        /// <summary>
        /// Gets available wavelength pairs of the current instrument
        /// </summary>
        public ReadOnlyObservableCollection<WavelengthPair> AvailableWaveLengthPairs { get; private set; }

        /// <summary>
        /// Gets or sets the current Wavelength
        /// </summary>
        public int WaveLength
        {
            get
            {
                return _waveLength;
            }

            set
            {
                if (value != _waveLength)
                {
                    _waveLength = value;
                    OnPropertyChanged(() => WaveLength);
                    bool needRecalculation = false;
                    // A single wavelength maps to either the excitation or the emission field of
                    // the step, depending on the instrument's wavelength type decided in
                    // Initialize.
                    if (_useExcitationWavelength)
                    {
                        if (Step.ExcitationWavelength != _waveLength)
                        {
                            needRecalculation = true;
                        }

                        Step.ExcitationWavelength = _waveLength;
                    }
                    else
                    {
                        if (Step.EmissionWavelength != _waveLength)
                        {
                            needRecalculation = true;
                        }

                        Step.EmissionWavelength = _waveLength;
                    }

                    if (needRecalculation)
                    {
                        RequestRecalculationIfNeeded();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the current wavelength pair
        /// </summary>
        public WavelengthPair WaveLengthPair
        {
            get
            {
                return _waveLengthPair;
            }

            set
            {
                if (value != _waveLengthPair)
                {
                    _waveLengthPair = value;
                    OnPropertyChanged(() => WaveLengthPair);

                    // Recalculation is requested only when the step actually changes, for example
                    // when the model is first synchronised to a pair the step already holds.
                    bool needRecalculation =
                        Step.ExcitationWavelength != value.Ex || Step.EmissionWavelength != value.Em;

	                Step.ExcitationWavelength = value.Ex;
                    Step.EmissionWavelength = value.Em;

                    if (needRecalculation)
                    {
                        RequestRecalculationIfNeeded();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the fit type
        /// </summary>
        public CurveFitTypes FitType
        {
            get
            {
                return _fitType;
            }

            set
            {
                if (value != _fitType)
                {
                    _fitType = value;
                    OnPropertyChanged(() => FitType);
                    // ConcentrationTransformation is also raised because its getter depends on the
                    // fit type and may now report Logarithmic.
                    OnPropertyChanged(() => ConcentrationTransformation);
                    OnPropertyChanged(() => IsConcentrationTransformationSelectable);
                    OnPropertyChanged(() => IsLinearRegressionChecked);
                    OnPropertyChanged(() => IsFourParameterLogisticChecked);
                    OnPropertyChanged(() => IsAdvancedSettingsEnabled);

                    bool needUpdateView = Step.FitType != _fitType;

                    Step.FitType = _fitType;

                    if (needUpdateView)
                    {
                        RequestRecalculationIfNeeded();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the fit type is a linear regression; checking it selects that fit type.
        /// </summary>
        public bool IsLinearRegressionChecked
        {
            get
            {
                return FitType == CurveFitTypes.Linear;
            }

            set
            {
                if (value)
                {
                    FitType = CurveFitTypes.Linear;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the fit type is a four parameter logistic; checking it selects that fit type.
        /// </summary>
        public bool IsFourParameterLogisticChecked
        {
            get
            {
                return FitType == CurveFitTypes.FourPLogistic;
            }

            set
            {
                if (value)
                {
                    FitType = CurveFitTypes.FourPLogistic;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the fit type is one of the other kinds (neither linear nor four parameter logistic);
        /// checking it selects the first of them, the five parameter logistic.
        /// </summary>
        public bool IsAdvancedSettingsEnabled
        {
            get
            {
                return FitType != CurveFitTypes.Linear && FitType != CurveFitTypes.FourPLogistic;
            }

            set
            {
                if (value && !IsAdvancedSettingsEnabled)
                {
                    FitType = CurveFitTypes.FivePLogistic;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the fit parameters can be edited.
        /// </summary>
        public virtual bool AreParamsEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the upper asymptote is fix.
        /// </summary>
        public bool FixUpper
        {
            get
            {
                return _fixUpper;
            }

            set
            {
                if (value != _fixUpper)
                {
                    _fixUpper = value;
                    OnPropertyChanged(() => FixUpper);

                    bool needRecalculation = Step.HasFixedUpperLimit != value;
                    Step.HasFixedUpperLimit = _fixUpper;
                    if (needRecalculation)
                    {
                        RequestRecalculationIfNeeded();
                    }
                }
            }
        }

        public bool FixUpperAuto
        {
            get
            {
                return _fixUpperAuto;
            }

            set
            {
                if (value != _fixUpperAuto)
                {
                    _fixUpperAuto = value;
                    OnPropertyChanged(() => FixUpperAuto);

                    bool needRecalculation = Step.IsFixedUpperLimitAuto != value;
                    Step.IsFixedUpperLimitAuto = _fixUpperAuto;
                    if (needRecalculation)
                    {
                        RequestRecalculationIfNeeded();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of the upper asymptote.
        /// </summary>
        public double FixUpperValue
        {
            get
            {
                return _fixUpperValue;
            }

            set
            {
                // A nonzero absolute difference is an exact inequality test for doubles, kept in
                // this form to avoid a direct floating-point equality check.
                if (Math.Abs(value - _fixUpperValue) > 0)
                {
                    _fixUpperValue = value;
                    OnPropertyChanged(() => FixUpperValue);

                    bool needRecalculation = Step.FixedUpperLimitValue != value;
                    Step.FixedUpperLimitValue = _fixUpperValue;
                    if (needRecalculation)
                    {
                        // Typed numeric values use RecalculationDelay, so rapid edits do not
                        // trigger a recalculation per keystroke.
                        RequestRecalculationIfNeeded(RecalculationDelay);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the lower asymptote is fix.
        /// </summary>
        public bool FixLower
        {
            get
            {
                return _fixLower;
            }

            set
            {
                if (value != _fixLower)
                {
                    _fixLower = value;
                    OnPropertyChanged(() => FixLower);
                    bool needRecalculation = Step.HasFixedLowerLimit != value;
                    Step.HasFixedLowerLimit = _fixLower;
                    if (needRecalculation)
                    {
                        RequestRecalculationIfNeeded();
                    }
                }
            }
        }

        public bool FixLowerAuto
        {
            get
            {
                return _fixLowerAuto;
            }

            set
            {
                if (value != _fixLowerAuto)
                {
                    _fixLowerAuto = value;
                    OnPropertyChanged(() => FixLowerAuto);
                    bool needRecalculation = Step.IsFixedLowerLimitAuto != value;
                    Step.IsFixedLowerLimitAuto = _fixLowerAuto;
                    if (needRecalculation)
                    {
                        RequestRecalculationIfNeeded();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of the lower asymptote.
        /// </summary>
        public double FixLowerValue
        {
            get
            {
                return _fixLowerValue;
            }

            set
            {
                if (Math.Abs(value - _fixLowerValue) > 0)
                {
                    _fixLowerValue = value;
                    OnPropertyChanged(() => FixLowerValue);

                    bool needRecalculation = Step.FixedLowerLimitValue != value;
                    Step.FixedLowerLimitValue = _fixLowerValue;
                    if (needRecalculation)
                    {
                        RequestRecalculationIfNeeded(RecalculationDelay);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the transformation of the concentration (X-axis) of the steps.
        /// </summary>
        public ScaleType ConcentrationTransformation
        {
            get
            {
                // The getter overrides the stored value for these fit types, but the step keeps
                // whatever XAxisTransformation was last set.
                if (OnlyLogarithmicTranformationAllowedFitTypes.Any(x => x == FitType))
                {
                    return ScaleType.Logarithmic;
                }

                return _concentrationTransformation;
            }

            set
            {
                if (value != _concentrationTransformation)
                {
                    _concentrationTransformation = value;
                    OnPropertyChanged(() => ConcentrationTransformation);
                    bool needRecalculation = Step.XAxisTransformation != value;
                    Step.XAxisTransformation = _concentrationTransformation;
                    if (needRecalculation)
                    {
                        RequestRecalculationIfNeeded();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the transformation of the measurement (Y-axis) of the steps.
        /// </summary>
        public ScaleType MeasurementTransformation
        {
            get
            {
                return _measurementTransformation;
            }

            set
            {
                if (value != _measurementTransformation)
                {
                    _measurementTransformation = value;
                    OnPropertyChanged(() => MeasurementTransformation);
                    bool needRecalculation = Step.YAxisTransformation != value;
                    Step.YAxisTransformation = _measurementTransformation;
                    if (needRecalculation)
                    {
                        RequestRecalculationIfNeeded();
                    }
                }
            }
        }

        /// <summary>
        /// Receives a delay in the same units as RecalculationDelay; zero means recalculate without
        /// delay.
        /// </summary>
        protected Action<int> RequestRecalculation { get; set; }

        /// <summary>
        /// Initializes the derived model after the parameters have been reset.
        /// </summary>
        protected abstract void Initialize();

        /// <summary>
        /// Initializes the fit parameters for a given wavelength info
        /// </summary>
        /// <param name="wavelengthInfo">wavelength info for the fit parameters</param>
        private void Initialize(WavelengthInfo wavelengthInfo)
        {
            if (wavelengthInfo == null)
            {
                throw new ArgumentNullException(nameof(wavelengthInfo));
            }

            UseWavelengthPair = wavelengthInfo.HasWavelengthPairs;
            OnPropertyChanged(() => UseWavelengthPair);

            if (wavelengthInfo.IsMultiWavelength)
            {
                // Multi, single and fixed wavelength settings are checked in that order; the first
                // that applies decides whether the excitation or emission field is edited.
                _useExcitationWavelength = wavelengthInfo.MultiWavelengthType == WavelengthType.Excitation;
            }
            else if (wavelengthInfo.IsSingleWavelength)
            {
                _useExcitationWavelength = wavelengthInfo.SingleWavelengthType == WavelengthType.Excitation;
            }
            else
            {
                _useExcitationWavelength = wavelengthInfo.FixedWavelengthType == WavelengthType.Excitation;
            }

            _availableWaveLengths.Clear();
            _availableWaveLengthPairs.Clear();
            // With no wavelength data or a spectrum measurement, no wavelength lists are filled;
            // parameters are still reset from the step and the derived model initialized.
            if ((wavelengthInfo.Wavelengths == null && wavelengthInfo.WavelengthPairs == null) ||
                wavelengthInfo.IsSpectrum)
            {
                // a spectrum does not have a wavelength
                _useExcitationWavelength = false;
                ResetParamaters();
                Initialize();
                return;
            }

            if (wavelengthInfo.Wavelengths != null && wavelengthInfo.Wavelengths.Count > 0)
            {
                foreach (var wavelength in wavelengthInfo.Wavelengths)
                {
                    _availableWaveLengths.Add(wavelength);
                }

                // The sorted wrapper replaces the field, so AvailableWaveLengths below is built
                // from the sorted copy.
                _availableWaveLengths = _availableWaveLengths.ToSortedRangeHandlingObservable(x => x);

                _availableWaveLengths.Sort();
            }
            else if (wavelengthInfo.WavelengthPairs != null && wavelengthInfo.WavelengthPairs.Count > 0)
            {
                foreach (var wavelengthPair in wavelengthInfo.WavelengthPairs)
                {
                    _availableWaveLengthPairs.Add(wavelengthPair);
                }
            }
            else if (wavelengthInfo.HasWavelengthPairs)
            {
	            // These branches add a zero placeholder to the info's own lists and to the
	            // available collections.
	            wavelengthInfo.WavelengthPairs?.Add(new WavelengthPair(0, 0));
	            _availableWaveLengthPairs.Add(new WavelengthPair(0, 0));
            }
            else
            {
	            wavelengthInfo.Wavelengths?.Add(0);
	            _availableWaveLengths.Add(0);
            }

            // Prefers the pair already stored in the step; otherwise the first available pair is
            // selected and written back to the step.
            if (wavelengthInfo.HasWavelengthPairs && _availableWaveLengthPairs.Count > 0)
            {
                WavelengthPair selectedWaveLength =
                    _availableWaveLengthPairs.FirstOrDefault(
                        w => w.Em == Step.EmissionWavelength && w.Ex == Step.ExcitationWavelength) ??
                    _availableWaveLengthPairs[0];
                WaveLengthPair = selectedWaveLength;
            }
            else
            {
                // initialize the current wavelength
                if (_useExcitationWavelength && Step.ExcitationWavelength.HasValue)
                {
                    if (_availableWaveLengths.Contains(Step.ExcitationWavelength.Value))
                    {
                        WaveLength = Step.ExcitationWavelength.Value;
                    }
                    else
                    {
                        // Index 0 throws if the wavelength list is empty, so these branches rely
                        // on at least one wavelength being available.
                        WaveLength = _availableWaveLengths[0];
                    }
                }
                else
                {
                    if (Step.EmissionWavelength.HasValue)
                    {
                        if (_availableWaveLengths.Contains(Step.EmissionWavelength.Value))
                        {
                            WaveLength = Step.EmissionWavelength.Value;
                        }
                        else
                        {
                            WaveLength = _availableWaveLengths[0];
                        }
                    }
                    else
                    {
                        WaveLength = _availableWaveLengths[0];
                    }
                }
            }

            // Public collections are rebuilt after selection, ordered by wavelength, and pairs by
            // excitation then emission.
            AvailableWaveLengths = new ObservableCollection<int>(_availableWaveLengths.OrderBy(x => x));
            AvailableWaveLengthPairs = new ReadOnlyObservableCollection<WavelengthPair>(_availableWaveLengthPairs
                .OrderBy(x => x.Ex).ThenBy(x => x.Em).ToObservable());

            // Reset comes last so the step's stored values, not the defaults chosen above, end up
            // in the properties without triggering a recalculation.
            ResetParamaters();

            Initialize();
        }

        /// <summary>
        /// Returns the step's SampleGroups.
        /// </summary>
        public IList<SampleGroup> GetSampleGroupsFromStep()
        {
            // Returns a new list sorted by name; changing it does not change the step until
            // SetSampleGroupsToStep is called.
            return Step.SampleGroups.OrderBy(g => g.Name).ToList();
        }

        /// <summary>
        /// Sets the step's SampleGroups.
        /// </summary>
        public void SetSampleGroupsToStep(IEnumerable<SampleGroup> sampleGroups)
        {
            Step.SampleGroups = new List<SampleGroup>(sampleGroups);
        }

        /// <summary>
        /// Resets the parameters from the step.
        /// </summary>
        private void ResetParamaters()
        {
            try
            {
                // While set, every setter below still writes to the step and raises change
                // notifications, but RequestRecalculationIfNeeded returns early.
                _resettingParameters = true;
                if (Step.FitType.HasValue)
                {
                    FitType = Step.FitType.Value;
                }
                else
                {
                    // this is the FourPl parameter (default)
                    FitType = CurveFitTypes.FourPLogistic;
                }

                ConcentrationTransformation = Step.XAxisTransformation.HasValue
                    ? Step.XAxisTransformation.Value
                    : ScaleType.Linear;
                MeasurementTransformation = Step.YAxisTransformation.HasValue
                    ? Step.YAxisTransformation.Value
                    : ScaleType.Linear;
                FixUpper = Step.HasFixedUpperLimit.HasValue && Step.HasFixedUpperLimit.Value;
                FixLower = Step.HasFixedLowerLimit.HasValue && Step.HasFixedLowerLimit.Value;
                // Missing auto flags default to true, matching the field initializers; missing
                // limit values default to 1 upper and 0 lower.
                FixUpperAuto = !Step.IsFixedUpperLimitAuto.HasValue || Step.IsFixedUpperLimitAuto.Value;
                FixLowerAuto = !Step.IsFixedLowerLimitAuto.HasValue || Step.IsFixedLowerLimitAuto.Value;
                FixUpperValue = Step.FixedUpperLimitValue.HasValue ? Step.FixedUpperLimitValue.Value : 1;
                FixLowerValue = Step.FixedLowerLimitValue.HasValue ? Step.FixedLowerLimitValue.Value : 0;

                // change in wavelength after resetting the parameters
                int? newWaveLength = _useExcitationWavelength
                    ? Step.ExcitationWavelength
                    : Step.EmissionWavelength;
                // A missing wavelength becomes 0, which is written back into the step through the
                // WaveLength setter.
                WaveLength = newWaveLength.HasValue ? newWaveLength.Value : 0;

                HasMoreThanOneWaveLenth = _availableWaveLengths.Count > 1 || _availableWaveLengthPairs.Count > 1;
                OnPropertyChanged(() => HasMoreThanOneWaveLenth);
            }
            finally
            {
                // Cleared in finally so a throwing setter cannot leave recalculation permanently
                // suppressed.
                _resettingParameters = false;
            }
        }

        private void RequestRecalculationIfNeeded(int delay = 0)
        {
            // Skips the callback during ResetParamaters so loading stored values does not start a
            // recalculation.
            if (_resettingParameters)
            {
                return;
            }

	        RequestRecalculation(delay);
        }
    }
}
