using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.Client
{
    /// <summary>
    /// Edits the protocol steps of a protocol: measurements and control steps go under the protocol, a loop or
    /// an area (a well loop also takes a kinetic loop, an area both loops); a new step is the domain step of its
    /// kind with its defaults.
    /// </summary>
    public class StepManager : StepTreeManager<ProtocolStep>, IStepManager
    {
        /// <summary>The control steps that a loop takes besides measurements.</summary>
        private static readonly StepType[] LoopContents = { StepType.ShakingControlDevice, StepType.PauseControlDevice, StepType.DispensePump };

        /// <summary>Every protocol step kind the protocol ribbon adds, with the domain step it makes.</summary>
        private static readonly Dictionary<StepType, Func<ProtocolStep>> Factories = new Dictionary<StepType, Func<ProtocolStep>>
        {
            { StepType.AbsorbanceEndpointMeasurement, () => new PhotometricFilterMeasurementStep { Filters = new List<PhotometricFilter>() } },
            { StepType.MeasurementPhotometricMultiWavelength, () => new PhotometricMultiWavelengthMeasurementStep { Wavelengths = new List<PhotometricWavelength>() } },
            { StepType.MeasurementPLC, () => new PhotometricMultiWavelengthMeasurementStep { Wavelengths = new List<PhotometricWavelength>() } },
            { StepType.AbsorbanceSpectrum, () => new PhotometricSpectrumMeasurementStep() },
            { StepType.FluorescenceCalibrationMeasurement, () => new FluorometricFilterMeasurementStep { Filters = new List<FluorometricFilterPair>() } },
            { StepType.FluorescenceEndpointMeasurement, () => new FluorometricMultiWLMeasurementStep { Wavelengths = new List<FluorometricWavelengthPair>() } },
            { StepType.FluorescenceSpectrum, () => new FluorometricSpectrumMeasurementStep { FixedWavelengthType = WavelengthType.Excitation } },
            { StepType.LuminescenceEndpointMeasurement, () => new LuminometricMeasurementStep { Normal = true, Filters = new List<LuminometricFilter>(), Wavelengths = new List<LuminometricWavelength>() } },
            { StepType.LuminescenceSpectrum, () => new LuminometricSpectrumMeasurementStep() },
            { StepType.TResolvedFluorescenceEndpointMeasurement, () => new TRFMultiWLMeasurementStep { Wavelengths = new List<TRFWavelengthPair>() } },
            { StepType.TResolvedFluorescenceEndpointMeasurementWithReference, () => new TRFFilterMeasurementStep { Filters = new List<TRFFilterPair>() } },
            { StepType.TResolvedFluorescenceSpectrum, () => new TRFSpectrumMeasurementStep { FixedWavelengthType = WavelengthType.Excitation, Delay = 100, Integration = 400 } },
            { StepType.AlphaEndpointMeasurement, () => new AlphaFilterMeasurementStep { Filters = new List<AlphaFilter>(), ExcitationTime = TimeSpan.FromMilliseconds(100), Delay = TimeSpan.FromMilliseconds(40), IntegrationTime = TimeSpan.FromMilliseconds(200) } },
            { StepType.KineticLoop, () => new KineticLoopStep { LoopCount = 10, ShakeForce = ShakingForce.Medium, ShakeSpeed = ShakeSpeed.Medium, ShakeFrequency = 600 } },
            { StepType.WellLoop, () => new WellLoopStep { WellCount = 1 } },
            { StepType.AreaSelection, () => new AreaDefinitionStep() },
            { StepType.ShakingControlDevice, () => new ShakeStep { ShakeType = ShakeType.ShakeInBackground, Force = ShakingForce.Medium, Speed = ShakeSpeed.Medium, Frequency = 600, ShakeDuration = TimeSpan.FromSeconds(10) } },
            { StepType.PauseControlDevice, () => new PauseStep { UserAction = true } },
            { StepType.DispensePump, () => new DispenseStep { Volume = 50, Position = DispenserTipPosition.F1 } },
            { StepType.LoadPlateOut, () => new PlateOutStep() },
            { StepType.LoadPlateIn, () => new PlateInStep() },
        };

        private readonly IProtocolRules rules;

        /// <summary>Initializes a new instance of the <see cref="StepManager"/> class.</summary>
        /// <param name="protocol">The protocol edited.</param>
        /// <param name="rules">The rules of the session's instrument, which give the defaults of new steps.</param>
        public StepManager(Protocol protocol, IProtocolRules rules)
            : base(protocol)
        {
            this.rules = rules;
        }

        /// <inheritdoc/>
        protected override List<ProtocolStep> Steps
        {
            get { return this.Protocol.ProtocolSteps; }
        }

        /// <summary>Returns a protocol step, or null.</summary>
        public ProtocolStep GetStep(Guid stepId)
        {
            return this.Find(stepId);
        }

        /// <summary>
        /// Returns whether a step of the type can be a child of the parent: any protocol kind at the top (an empty
        /// parent id or the protocol root's); measurements, shake, pause and dispense under a loop or an area, a kinetic
        /// loop under a well loop or an area, and a well loop under an area; nothing under other steps, nor under an id
        /// that is no step of the protocol.
        /// </summary>
        public override bool CanHaveAsChild(StepType type, Guid parentId)
        {
            if (!Factories.ContainsKey(type))
            {
                return false;
            }

            var parent = this.FindParent(parentId);
            if (parent == null)
            {
                return parentId == Guid.Empty || parentId == this.Protocol.Id;
            }

            var isLoopContent = type.IsMeasurementStepType() || LoopContents.Contains(type);
            switch (parent.Type)
            {
                case StepType.KineticLoop:
                    return isLoopContent;
                case StepType.WellLoop:
                    return isLoopContent || type == StepType.KineticLoop;
                case StepType.AreaSelection:
                    return isLoopContent || type == StepType.KineticLoop || type == StepType.WellLoop;
                default:
                    return false;
            }
        }

        /// <inheritdoc/>
        protected override ProtocolStep CreateStep(StepType type)
        {
            var step = Factories[type]();
            var measurement = step as MeasurementStep;
            if (measurement != null)
            {
                this.SetMeasurementDefaults(measurement, type);
            }

            var dispense = step as DispenseStep;
            if (dispense != null && this.rules != null && this.rules.InstrumentCapability != null)
            {
                dispense.Dispenser = this.rules.InstrumentCapability.GetDispensers().DefaultIfEmpty(0).Min();
            }

            return step;
        }

        /// <summary>Sets the measurement time and the scanned range of a new measurement from the instrument's limits.</summary>
        private void SetMeasurementDefaults(MeasurementStep step, StepType type)
        {
            var technology = type.GetTechnologyType();
            var capability = this.rules != null ? this.rules.InstrumentCapability as ReaderCapability : null;
            if (capability == null)
            {
                return;
            }

            TimeSpan min, max;
            capability.GetSamplingTimeRange(technology, out min, out max);
            step.SamplingTime = TimeSpan.FromMilliseconds(Math.Max(min.TotalMilliseconds, Math.Min(max.TotalMilliseconds, 100)));

            int excitationMin, excitationMax, emissionMin, emissionMax;
            capability.GetWavelengthRange(technology, out excitationMin, out excitationMax, out emissionMin, out emissionMax);
            var photometric = step as PhotometricSpectrumMeasurementStep;
            if (photometric != null)
            {
                photometric.StartWavelength = excitationMin;
                photometric.EndWavelength = excitationMax;
                photometric.StepSize = 10;
            }

            var luminometric = step as LuminometricSpectrumMeasurementStep;
            if (luminometric != null)
            {
                luminometric.StartWavelength = emissionMin;
                luminometric.EndWavelength = emissionMax;
                luminometric.StepSize = 10;
            }

            var fluorometric = step as FluorometricSpectrumMeasurementStep;
            if (fluorometric != null)
            {
                fluorometric.StartWavelength = emissionMin;
                fluorometric.EndWavelength = emissionMax;
                fluorometric.StepSize = 10;
            }

            var trf = step as TRFSpectrumMeasurementStep;
            if (trf != null)
            {
                trf.StartWavelength = emissionMin;
                trf.EndWavelength = emissionMax;
                trf.StepSize = 10;
            }
        }
    }
}
