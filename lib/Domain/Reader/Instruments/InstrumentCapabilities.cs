namespace Brimerel.MIP.Reader.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;

    /// <summary>
    /// What an instrument model offers: its measurement kinds, wavelength and time ranges, shaking, dispensers,
    /// filters and gas and temperature control, read from the model's settings and the instrument's installed
    /// modules, filters and dispensers. The models below set what differs.
    /// </summary>
    public abstract class ReaderCapability : IInstrumentCapability, ICapabilityKnowledge
    {
        private static readonly int[] ShakeSpeeds = { 60, 120, 240, 360, 480, 600, 720, 840, 960, 1200 };

        private readonly uint min;
        private readonly uint max;
        private readonly uint increment;
        private readonly uint primeDefault;
        private readonly uint emptyDefault;

        /// <summary>Initializes a new instance of the <see cref="ReaderCapability"/> class.</summary>
        protected ReaderCapability(Instrument instrument, uint min, uint max, uint increment, uint primeDefault, uint emptyDefault)
        {
            this.Instrument = instrument ?? new Instrument();
            this.min = min;
            this.max = max;
            this.increment = increment;
            this.primeDefault = primeDefault;
            this.emptyDefault = emptyDefault;
            this.MeasurementStepTypes = new StepType[0];
            this.IsDynamicRangeAdjustable = true;
            this.IsExecutionOrderAdjustable = true;
            this.IsLagTimeAdjustable = true;
            this.IsSamplingTimeAdjustable = true;
            this.IsSettleDelaySelectable = true;
            this.IsShakeFrequencySelectable = true;
            this.WellIntervalMsMin = 0;
            this.WellIntervalMsMax = 60000;
            this.WellIntervalMsStep = 100;
            this.WellIntervalMsDefault = 1000;
            this.DispenseVolumeMin = 5;
            this.DispenseVolumeMax = 1000;
        }

        #region Model settings

        /// <summary>Gets the instrument.</summary>
        public Instrument Instrument { get; private set; }

        /// <summary>Gets the measurement kinds the model offers.</summary>
        public IList<StepType> MeasurementStepTypes { get; protected set; }

        /// <summary>Gets the smallest dispense volume (µL).</summary>
        public uint DispenseVolumeMin { get; protected set; }

        /// <summary>Gets the largest dispense volume (µL).</summary>
        public uint DispenseVolumeMax { get; protected set; }

        /// <summary>Gets whether the model sets its own steps of the measurement time spinner.</summary>
        public bool HasSamplingTimeSpinSteps { get; protected set; }

        #endregion

        #region ICapabilityKnowledge

        /// <inheritdoc/>
        public bool AreShakeSpeedPresetsAvailable { get; protected set; }

        /// <inheritdoc/>
        public bool IsDynamicRangeAdjustable { get; protected set; }

        /// <inheritdoc/>
        public bool IsExecutionOrderAdjustable { get; protected set; }

        /// <inheritdoc/>
        public bool IsFilterPairs { get; protected set; }

        /// <inheritdoc/>
        public bool IsGasAtmosphereCheckSelectable
        {
            get { return this.Instrument.IsGasControlInstalled(); }
        }

        /// <inheritdoc/>
        public bool IsLagTimeAdjustable { get; protected set; }

        /// <inheritdoc/>
        public bool IsMeasurementGroupSizeSelectable { get; protected set; }

        /// <inheritdoc/>
        public bool IsMeasurementIntervalAdjustable { get; protected set; }

        /// <inheritdoc/>
        public bool IsSamplingTimeAdjustable { get; protected set; }

        /// <inheritdoc/>
        public bool IsSettleDelaySelectable { get; protected set; }

        /// <inheritdoc/>
        public bool IsShakeEndTimeModifyVisible { get; protected set; }

        /// <inheritdoc/>
        public bool IsShakeFrequencySelectable { get; protected set; }

        /// <inheritdoc/>
        public bool IsSmallerApertureSelectable { get; protected set; }

        /// <inheritdoc/>
        public bool IsWellIntervalAdjustable { get; protected set; }

        /// <inheritdoc/>
        public PrecisionMeasurementModeType PrecisionMeasurementModeType { get; protected set; }

        /// <inheritdoc/>
        public int WellIntervalMsDefault { get; protected set; }

        /// <inheritdoc/>
        public int WellIntervalMsMin { get; protected set; }

        /// <inheritdoc/>
        public int WellIntervalMsMax { get; protected set; }

        /// <inheritdoc/>
        public int WellIntervalMsStep { get; protected set; }

        /// <summary>Returns whether pathlength correction can be selected: absorbance endpoint steps of a model that offers absorbance at any wavelength (multi-wavelength measurements).</summary>
        public bool IsPathLengthCorrectionSelectable(ProtocolStep step)
        {
            return step is PhotometricMeasurementStep && step.Type != StepType.AbsorbanceSpectrum
                && this.MeasurementStepTypes.Contains(StepType.AbsorbanceSpectrum);
        }

        #endregion

        #region IInstrumentCapability

        /// <summary>Gets the volume range in microliters and the default of priming or emptying a dispenser.</summary>
        public void GetDispenserPrimingVolumeRange(out uint min, out uint max, out uint increment, out uint defaultVolume, bool prime)
        {
            min = this.min;
            max = this.max;
            increment = this.increment;
            defaultVolume = prime ? this.primeDefault : this.emptyDefault;
        }

        /// <summary>Returns the installed filters of a container of a module, by position.</summary>
        public IList<Filter> GetFilters(InstrumentModuleType module, FilterContainerType container)
        {
            return this.Instrument.GetFilters(module, container);
        }

        /// <summary>Returns the filter pairs of a module: the excitation and emission filters at each position (0 where a side has none).</summary>
        public IEnumerable<FilterPair> GetFilterPairs(InstrumentModuleType module)
        {
            var excitation = this.GetFilters(module, FilterContainerType.Excitation);
            var emission = this.GetFilters(module, FilterContainerType.Emission);
            foreach (var position in excitation.Concat(emission).Select(f => f.Position).Distinct().OrderBy(p => p))
            {
                var ex = excitation.FirstOrDefault(f => f.Position == position);
                var em = emission.FirstOrDefault(f => f.Position == position);
                yield return new FilterPair
                {
                    Name = string.Join("/", new[] { ex, em }.Where(f => f != null).Select(f => f.Name)),
                    ExcitationPosition = ex != null ? ex.Position : 0,
                    ExcitationWavelength = ex != null ? ex.Wavelength : 0,
                    EmissionPosition = em != null ? em.Position : 0,
                    EmissionWavelength = em != null ? em.Wavelength : 0,
                    ScalingFactorNormal = 1,
                    ScalingFactorSmall = 1,
                };
            }
        }

        /// <summary>Returns the numbers of the instrument's dispensers (none without a dispenser module).</summary>
        public IEnumerable<int> GetDispensers()
        {
            return this.Instrument.HasDispenser() ? this.Instrument.GetDispenserParameters().Select(d => (int)d.Dispenser).ToList() : new List<int>();
        }

        /// <summary>Returns the tip positions of a dispenser.</summary>
        public virtual IEnumerable<DispenserTipPosition> GetAvailableDispenserPositions(int dispenser)
        {
            return this.GetDispensers().Contains(dispenser)
                ? new[] { DispenserTipPosition.F1, DispenserTipPosition.L1, DispenserTipPosition.L2 }
                : new DispenserTipPosition[0];
        }

        /// <summary>Returns the labels of the tip positions.</summary>
        public virtual bool GetDispenserPositionLabels(out string f1Name, out string l1Name, out string l2Name)
        {
            f1Name = DispenserTipPosition.F1.ToString();
            l1Name = DispenserTipPosition.L1.ToString();
            l2Name = DispenserTipPosition.L2.ToString();
            return this.Instrument.HasDispenser();
        }

        /// <summary>Returns the range and default of the oxygen target (%), when gas control is installed.</summary>
        public bool GetO2GasAtmosphereRangeAndDefault(out double defaultValue, out double min, out double max)
        {
            defaultValue = 21;
            min = 1;
            max = 21;
            return this.Instrument.IsGasControlInstalled();
        }

        /// <summary>Returns the range and default of the carbon dioxide target (%), when gas control is installed.</summary>
        public bool GetCO2GasAtmosphereRangeAndDefault(out double defaultValue, out double min, out double max)
        {
            defaultValue = 5;
            min = 0.1;
            max = 20;
            return this.Instrument.IsGasControlInstalled();
        }

        /// <summary>Returns the range and default of the monitoring temperature in tenths of °C (as its callers read it), when an incubator is installed.</summary>
        public bool GetMonitoringTemperatureCentiCelsiusLimits(out int defaultValue, out int min, out int max)
        {
            defaultValue = 370;
            min = 180;
            max = 450;
            return this.Instrument.IsIncubatorInstalled();
        }

        /// <summary>Returns whether the monitoring temperature can be set: with an incubator.</summary>
        public bool IsMonitoringTemperatureAdjustable()
        {
            return this.Instrument.IsIncubatorInstalled();
        }

        #endregion

        #region Ranges

        /// <summary>Returns the wavelength ranges (nm) of a technology; all zero when the model does not measure it.</summary>
        public virtual void GetWavelengthRange(MeasurementSuperTechnologyType technology, out int excitationMin, out int excitationMax, out int emissionMin, out int emissionMax)
        {
            excitationMin = excitationMax = emissionMin = emissionMax = 0;
            if (!this.MeasurementStepTypes.Any(t => t.GetTechnologyType() == technology))
            {
                return;
            }

            switch (technology)
            {
                case MeasurementSuperTechnologyType.Photometric:
                    excitationMin = 200;
                    excitationMax = 1000;
                    break;
                case MeasurementSuperTechnologyType.Fluorescence:
                case MeasurementSuperTechnologyType.TimeResolvedFluorescence:
                    excitationMin = 200;
                    excitationMax = 1000;
                    emissionMin = 270;
                    emissionMax = 840;
                    break;
                case MeasurementSuperTechnologyType.Luminescence:
                    emissionMin = 270;
                    emissionMax = 850;
                    break;
                case MeasurementSuperTechnologyType.Alpha:
                    excitationMin = excitationMax = 680;
                    emissionMin = 520;
                    emissionMax = 620;
                    break;
            }
        }

        /// <summary>Returns the measurement time range per well of a technology.</summary>
        public virtual void GetSamplingTimeRange(MeasurementSuperTechnologyType technology, out TimeSpan min, out TimeSpan max)
        {
            switch (technology)
            {
                case MeasurementSuperTechnologyType.Photometric:
                    min = TimeSpan.FromMilliseconds(100);
                    max = TimeSpan.FromMilliseconds(1000);
                    break;
                case MeasurementSuperTechnologyType.Luminescence:
                    min = TimeSpan.FromMilliseconds(this.HasSamplingTimeSpinSteps ? 20 : 1);
                    max = TimeSpan.FromMilliseconds(60000);
                    break;
                default:
                    min = TimeSpan.FromMilliseconds(this.HasSamplingTimeSpinSteps ? 20 : 4);
                    max = TimeSpan.FromMilliseconds(10000);
                    break;
            }
        }

        /// <summary>Returns the shake speeds (rpm) at which a force can be used; every speed for no force.</summary>
        public IList<int> GetShakeSpeedsRpm(ShakingForce? force)
        {
            return ShakeSpeeds.Where(rpm => !force.HasValue || force.Value == ShakingForce.None || IsForceAvailable(force.Value, rpm)).ToList();
        }

        /// <summary>Returns whether a force can be used at a speed: low always, medium up to 960 rpm, high up to 600 rpm.</summary>
        public static bool IsForceAvailable(ShakingForce force, int rpm)
        {
            switch (force)
            {
                case ShakingForce.Medium:
                    return rpm <= 960;
                case ShakingForce.High:
                    return rpm <= 600;
                default:
                    return true;
            }
        }

        #endregion
    }

    /// <summary>Capabilities of an absorbance reader, and of any model without its own capability class.</summary>
    public class PhotometerCapability : ReaderCapability
    {
        /// <summary>Initializes a new instance of the <see cref="PhotometerCapability"/> class.</summary>
        public PhotometerCapability(Instrument instrument)
            : base(instrument, 1000, 10000, 100, 2000, 2000)
        {
            this.MeasurementStepTypes = new[] { StepType.AbsorbanceEndpointMeasurement, StepType.AbsorbanceSpectrum };
            this.IsDynamicRangeAdjustable = false;
        }
    }

    /// <summary>Builds the capability of an instrument from its model (product number and identifier).</summary>
    public static class InstrumentCapabilityFactory
    {
        /// <summary>Returns the capability of the instrument's model; an absorbance reader's for other models and for no instrument.</summary>
        public static ReaderCapability Create(Instrument instrument)
        {
            var type = instrument != null ? instrument.InstrumentType : null;
            var identifier = type != null ? (type.Identifier ?? string.Empty).Replace("&", string.Empty) : string.Empty;
            switch (type != null ? type.ProductId : 0)
            {
                case 3001:
                    return new VarioskanFlash.Domain.InstrumentCapability(instrument);
                case 3020:
                    return new Alpha.Domain.InstrumentCapability(instrument);
                case 374:
                    return identifier.EndsWith("FL")
                        ? (ReaderCapability)new FluoroskanFL.Domain.InstrumentCapability(instrument)
                        : new Fluoroskan.Domain.InstrumentCapability(instrument);
                case 392:
                    return new Luminoskan.Domain.InstrumentCapability(instrument);
                default:
                    return new PhotometerCapability(instrument);
            }
        }
    }
}

namespace Brimerel.MIP.Reader.Luminoskan.Domain
{
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;

    /// <summary>Capabilities of the luminometer.</summary>
    public class InstrumentCapability : ReaderCapability
    {
        /// <summary>Initializes a new instance of the <see cref="InstrumentCapability"/> class.</summary>
        public InstrumentCapability(Instrument instrument)
            : base(instrument, 500, 10000, 100, 2000, 2000)
        {
            this.MeasurementStepTypes = new[] { StepType.LuminescenceEndpointMeasurement };
            this.IsFilterPairs = true;
            this.AreShakeSpeedPresetsAvailable = true;
            this.IsShakeFrequencySelectable = false;
            this.IsShakeEndTimeModifyVisible = true;
            this.IsSmallerApertureSelectable = true;
            this.IsMeasurementIntervalAdjustable = true;
            this.IsWellIntervalAdjustable = true;
            this.HasSamplingTimeSpinSteps = true;
        }
    }
}

namespace Brimerel.MIP.Reader.Fluoroskan.Domain
{
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;

    /// <summary>Capabilities of the fluorometer.</summary>
    public class InstrumentCapability : ReaderCapability
    {
        /// <summary>Initializes a new instance of the <see cref="InstrumentCapability"/> class.</summary>
        public InstrumentCapability(Instrument instrument)
            : base(instrument, 500, 10000, 100, 2000, 2000)
        {
            this.MeasurementStepTypes = new[] { StepType.FluorescenceCalibrationMeasurement };
            this.IsFilterPairs = true;
            this.AreShakeSpeedPresetsAvailable = true;
            this.IsShakeFrequencySelectable = false;
            this.IsShakeEndTimeModifyVisible = true;
            this.IsMeasurementIntervalAdjustable = true;
            this.IsWellIntervalAdjustable = true;
            this.HasSamplingTimeSpinSteps = true;
        }
    }
}

namespace Brimerel.MIP.Reader.FluoroskanFL.Domain
{
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;

    /// <summary>Capabilities of the fluorometer and luminometer.</summary>
    public class InstrumentCapability : ReaderCapability
    {
        /// <summary>Initializes a new instance of the <see cref="InstrumentCapability"/> class.</summary>
        public InstrumentCapability(Instrument instrument)
            : base(instrument, 500, 10000, 100, 2000, 2000)
        {
            this.MeasurementStepTypes = new[] { StepType.FluorescenceCalibrationMeasurement, StepType.LuminescenceEndpointMeasurement };
            this.IsFilterPairs = true;
            this.AreShakeSpeedPresetsAvailable = true;
            this.IsShakeFrequencySelectable = false;
            this.IsShakeEndTimeModifyVisible = true;
            this.IsSmallerApertureSelectable = true;
            this.IsMeasurementIntervalAdjustable = true;
            this.IsWellIntervalAdjustable = true;
            this.HasSamplingTimeSpinSteps = true;
        }
    }
}

namespace Brimerel.MIP.Reader.VarioskanFlash.Domain
{
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;

    /// <summary>Capabilities of the multimode reader.</summary>
    public class InstrumentCapability : ReaderCapability
    {
        /// <summary>The measurement kinds of the multimode readers: absorbance, fluorescence, luminescence and time-resolved fluorescence, endpoints and spectra.</summary>
        internal static readonly StepType[] MultimodeStepTypes =
        {
            StepType.AbsorbanceEndpointMeasurement, StepType.AbsorbanceSpectrum, StepType.FluorescenceEndpointMeasurement, StepType.FluorescenceSpectrum,
            StepType.LuminescenceEndpointMeasurement, StepType.LuminescenceSpectrum, StepType.TResolvedFluorescenceEndpointMeasurement, StepType.TResolvedFluorescenceSpectrum,
        };

        /// <summary>Initializes a new instance of the <see cref="InstrumentCapability"/> class.</summary>
        public InstrumentCapability(Instrument instrument)
            : base(instrument, 1000, 10000, 100, 2000, 2000)
        {
            this.MeasurementStepTypes = MultimodeStepTypes.ToList();
            this.PrecisionMeasurementModeType = PrecisionMeasurementModeType.Normal;
        }
    }
}

namespace Brimerel.MIP.Reader.Alpha.Domain
{
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;

    /// <summary>Capabilities of the multimode reader with Alpha technology.</summary>
    public class InstrumentCapability : ReaderCapability
    {
        /// <summary>Initializes a new instance of the <see cref="InstrumentCapability"/> class.</summary>
        public InstrumentCapability(Instrument instrument)
            : base(instrument, 1000, 10000, 100, 2000, 2000)
        {
            this.MeasurementStepTypes = VarioskanFlash.Domain.InstrumentCapability.MultimodeStepTypes
                .Concat(new[] { StepType.TResolvedFluorescenceEndpointMeasurementWithReference, StepType.AlphaEndpointMeasurement }).ToList();
            this.PrecisionMeasurementModeType = PrecisionMeasurementModeType.Normal;
            this.IsSmallerApertureSelectable = true;
        }
    }
}
