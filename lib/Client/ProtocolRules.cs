using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Domain.Abstractions;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.Client
{
    /// <summary>
    /// The rules that the instrument of a session sets on its protocol: the kinds of steps it offers, the limits
    /// of their settings and the validation of the steps and the protocol against them. The answers come from the
    /// capability of the session's instrument model (see <see cref="InstrumentCapabilityFactory"/>).
    /// </summary>
    public class ProtocolRules : IProtocolRules
    {
        #region Limits

        /// <summary>The control steps every instrument runs.</summary>
        private static readonly StepType[] ControlStepTypes =
        {
            StepType.KineticLoop, StepType.WellLoop, StepType.AreaSelection, StepType.ShakingControlDevice, StepType.PauseControlDevice,
            StepType.LoadPlateOut, StepType.LoadPlateIn,
        };

        private const int DelayMin = 0;
        private const int DelayMax = 2000;
        private const int IntegrationMin = 20;
        private const int IntegrationMax = 10000;

        /// <summary>The longest delay plus integration time (µs): one flash period.</summary>
        private const int FlashPeriod = 10000;

        private const int SpectrumStepMin = 1;
        private const int SpectrumStepMax = 50;
        private const int KineticLoopMin = 1;
        private const int KineticLoopMax = 10000;

        /// <summary>The time a measurement spends per well besides its measurement time.</summary>
        private static readonly TimeSpan WellOverhead = TimeSpan.FromMilliseconds(100);

        #endregion

        private ReaderCapability capability;

        /// <summary>Initializes a new instance of the <see cref="ProtocolRules"/> class.</summary>
        /// <param name="session">The session whose instrument sets the rules.</param>
        public ProtocolRules(Session session)
        {
            this.CurrentSession = session;
            this.RefreshRules();
        }

        #region Properties

        /// <summary>Gets the session.</summary>
        public Session CurrentSession { get; private set; }

        /// <summary>Gets what the instrument offers.</summary>
        public IInstrumentCapability InstrumentCapability
        {
            get { return this.capability; }
        }

        /// <summary>Gets which settings can be changed.</summary>
        public ICapabilityKnowledge CapabilityKnowledge
        {
            get { return this.capability; }
        }

        private Protocol Protocol
        {
            get { return this.CurrentSession.Protocol; }
        }

        #endregion

        #region Step types and defaults

        /// <summary>Reads the capability of the session's instrument again.</summary>
        public void RefreshRules()
        {
            this.capability = InstrumentCapabilityFactory.Create(this.CurrentSession.Instrument);
        }

        /// <summary>Returns the measurement kinds of the instrument model, the control steps, and dispensing when a dispenser is installed.</summary>
        public IEnumerable<StepType> GetAvailableStepTypes()
        {
            var types = this.capability.MeasurementStepTypes.Concat(ControlStepTypes).ToList();
            if (this.capability.Instrument.HasDispenser())
            {
                types.Add(StepType.DispensePump);
            }

            return types;
        }

        /// <summary>Returns the default measurement order: the instrument's own.</summary>
        public int GetDefaultMeasurementOrder()
        {
            return (int)MovementType.None;
        }

        #endregion

        #region Validation

        /// <summary>
        /// Validates a step against the instrument: its kind offered, wavelengths, filters, times and volumes within
        /// the limits, loops with children. Returns whether no error was found.
        /// </summary>
        public bool ValidateStep(ProtocolStep step, List<ValidationError> errors)
        {
            var found = new List<ValidationError>();
            if (step.Type.IsMeasurementStepType() && step.Type != StepType.MeasurementPLC && !this.capability.MeasurementStepTypes.Contains(step.Type))
            {
                Add(found, step, null, "The instrument does not offer this measurement.");
            }

            var measurement = step as MeasurementStep;
            if (measurement != null)
            {
                this.ValidateMeasurement(measurement, found);
            }

            var kineticLoop = step as KineticLoopStep;
            if (kineticLoop != null)
            {
                this.ValidateLoop(step, found);
                if (!kineticLoop.LoopCount.HasValue && !kineticLoop.TotalDuration.HasValue)
                {
                    Add(found, step, "LoopCount", "Set the number of iterations or the total time.");
                }
                else if (kineticLoop.LoopCount.HasValue && (kineticLoop.LoopCount < KineticLoopMin || kineticLoop.LoopCount > KineticLoopMax))
                {
                    Add(found, step, "LoopCount", string.Format("The number of iterations must be {0} to {1}.", KineticLoopMin, KineticLoopMax));
                }
            }

            var wellLoop = step as WellLoopStep;
            if (wellLoop != null)
            {
                this.ValidateLoop(step, found);
                int min, max;
                this.GetWellCountLimits(out min, out max);
                if (!wellLoop.WellCount.HasValue || wellLoop.WellCount < min || wellLoop.WellCount > max)
                {
                    Add(found, step, "WellCount", string.Format("The number of wells must be {0} to {1}.", min, max));
                }
            }

            var dispense = step as DispenseStep;
            if (dispense != null)
            {
                this.ValidateDispense(dispense, found);
            }

            var shake = step as ShakeStep;
            if (shake != null && (!shake.ShakeDuration.HasValue || shake.ShakeDuration.Value <= TimeSpan.Zero))
            {
                Add(found, step, "ShakeDuration", "Set the shaking time.");
            }

            if (shake != null && shake.Force.HasValue && shake.Frequency.HasValue && !ReaderCapability.IsForceAvailable(shake.Force.Value, shake.Frequency.Value))
            {
                Add(found, step, "Force", "The shake force cannot be used at this speed.");
            }

            var pause = step as PauseStep;
            if (pause != null && !(pause.UserAction ?? false) && !(pause.PauseTime.HasValue && pause.PauseTime.Value > TimeSpan.Zero))
            {
                Add(found, step, "PauseTime", "Set the pause time or let the user continue.");
            }

            var area = step as AreaDefinitionStep;
            if (area != null && (area.WellLocations == null || area.WellLocations.Count == 0))
            {
                Add(found, step, "WellLocations", "Select the wells.");
            }

            errors.AddRange(found);
            return found.All(e => e.Severity < Severity.Error);
        }

        /// <summary>
        /// Validates the protocol settings: it has steps, and its well interval and monitoring temperature are within the
        /// instrument's limits. A gas check left on from a reader with gas control is not an error: the protocol view
        /// disables that box on a reader without it, so it could not be cleared there.
        /// </summary>
        public bool ValidateProtocolRoot(Protocol protocol, List<ValidationError> errors)
        {
            var found = new List<ValidationError>();
            if (protocol.ProtocolSteps.Count == 0)
            {
                found.Add(new ValidationError { Category = ValidationErrorCategory.Protocol, Severity = Severity.Error, StepId = protocol.Id, Message = "The protocol has no steps." });
            }

            var knowledge = this.capability;
            if (protocol.WellInterval.HasValue && knowledge.IsWellIntervalAdjustable
                && (protocol.WellInterval.Value.TotalMilliseconds < knowledge.WellIntervalMsMin || protocol.WellInterval.Value.TotalMilliseconds > knowledge.WellIntervalMsMax))
            {
                found.Add(Error(protocol.Id, "WellInterval", string.Format("The well interval must be {0} to {1} ms.", knowledge.WellIntervalMsMin, knowledge.WellIntervalMsMax)));
            }

            int defaultTemperature, minTemperature, maxTemperature;
            if (protocol.MonitoringTemperature.HasValue && this.capability.GetMonitoringTemperatureCentiCelsiusLimits(out defaultTemperature, out minTemperature, out maxTemperature)
                && (protocol.MonitoringTemperature < minTemperature || protocol.MonitoringTemperature > maxTemperature))
            {
                found.Add(Error(protocol.Id, "MonitoringTemperature", string.Format("The temperature must be {0:0.0} to {1:0.0} °C.", minTemperature / 10.0, maxTemperature / 10.0)));
            }

            errors.AddRange(found);
            return found.All(e => e.Severity < Severity.Error);
        }

        /// <summary>Returns whether the delay and integration time (µs) are within their limits and fit in one flash period together.</summary>
        public bool AreDelayAndIntegrationValid(Guid stepId, int delay, int integration, List<ValidationError> errors)
        {
            var found = new List<ValidationError>();
            if (delay < DelayMin || delay > DelayMax)
            {
                found.Add(Error(stepId, "Delay", string.Format("The delay must be {0} to {1} µs.", DelayMin, DelayMax)));
            }

            if (integration < IntegrationMin || integration > IntegrationMax)
            {
                found.Add(Error(stepId, "Integration", string.Format("The integration time must be {0} to {1} µs.", IntegrationMin, IntegrationMax)));
            }
            else if (delay + integration > FlashPeriod)
            {
                found.Add(Error(stepId, "Integration", string.Format("The delay and integration time together must not exceed {0} µs.", FlashPeriod)));
            }

            errors.AddRange(found);
            return found.Count == 0;
        }

        /// <summary>Returns whether an absorbance wavelength is within the instrument's range.</summary>
        public bool IsPhotometricMultiWLWavelengthValid(Guid stepId, int wavelength, List<ValidationError> errors)
        {
            int excitationMin, excitationMax, emissionMin, emissionMax;
            this.capability.GetWavelengthRange(MeasurementSuperTechnologyType.Photometric, out excitationMin, out excitationMax, out emissionMin, out emissionMax);
            return CheckRange(stepId, "Wavelength", "wavelength", wavelength, excitationMin, excitationMax, errors);
        }

        /// <summary>Returns whether a fluorescence wavelength pair is within the instrument's ranges, emission above excitation.</summary>
        public bool AreFluorometricMultiWLWavelengthsValid(Guid stepId, int excitation, int emission, List<ValidationError> errors)
        {
            return this.ArePairWavelengthsValid(MeasurementSuperTechnologyType.Fluorescence, stepId, excitation, emission, errors);
        }

        /// <summary>Returns whether a time-resolved fluorescence wavelength pair is within the instrument's ranges, emission above excitation.</summary>
        public bool AreTRFMultiWLWavelengthsValid(Guid stepId, int excitation, int emission, List<ValidationError> errors)
        {
            return this.ArePairWavelengthsValid(MeasurementSuperTechnologyType.TimeResolvedFluorescence, stepId, excitation, emission, errors);
        }

        #endregion

        #region Limits of steps

        /// <summary>Returns the wavelength limits (nm) of the technology of a measurement step and the limits of a spectrum's step size; all zero for another step.</summary>
        public void GetWaveLengthLimits(Guid stepId, out int excitationMin, out int excitationMax, out int emissionMin, out int emissionMax, out int stepMin, out int stepMax)
        {
            var step = this.Protocol.GetProtocolStep(stepId);
            var technology = step != null ? step.GetTechnologyType() : MeasurementSuperTechnologyType.None;
            this.capability.GetWavelengthRange(technology, out excitationMin, out excitationMax, out emissionMin, out emissionMax);
            var measures = technology != MeasurementSuperTechnologyType.None;
            stepMin = measures ? SpectrumStepMin : 0;
            stepMax = measures ? SpectrumStepMax : 0;
        }

        /// <summary>Returns the delay and integration time limits (µs).</summary>
        public void GetDelayIntegrationLimits(out int delayMin, out int delayMax, out int integrationMin, out int integrationMax)
        {
            delayMin = DelayMin;
            delayMax = DelayMax;
            integrationMin = IntegrationMin;
            integrationMax = IntegrationMax;
        }

        /// <summary>Returns the measurement time limits of the technology of a step.</summary>
        public void GetSamplingTimeUILimits(out TimeSpan min, out TimeSpan max, Guid stepId)
        {
            var step = this.Protocol.GetProtocolStep(stepId);
            this.capability.GetSamplingTimeRange(step != null ? step.GetTechnologyType() : MeasurementSuperTechnologyType.None, out min, out max);
        }

        /// <summary>
        /// Returns the step (ms) of the measurement time spinner where the instrument sets its own: 20 ms up to one
        /// second, 100 ms above (spinning down from one second takes 20 ms). Returns false, with a step of 1, elsewhere.
        /// </summary>
        public bool GetSamplingTimeSpinStepSize(out int stepSize, Guid stepId, bool spinUp)
        {
            stepSize = 1;
            var step = this.Protocol.GetProtocolStep(stepId) as MeasurementStep;
            if (step == null || !this.capability.HasSamplingTimeSpinSteps)
            {
                return false;
            }

            var time = step.SamplingTime.HasValue ? step.SamplingTime.Value.TotalMilliseconds : 0;
            stepSize = time > 1000 || (time == 1000 && spinUp) ? 100 : 20;
            return true;
        }

        /// <summary>Returns the limits of the number of iterations of a kinetic loop.</summary>
        public void GetKineticLoopLimits(out int min, out int max)
        {
            min = KineticLoopMin;
            max = KineticLoopMax;
        }

        /// <summary>Returns the limits of the well count of a well loop: one well to all wells of the plate.</summary>
        public void GetWellCountLimits(out int min, out int max)
        {
            var template = this.CurrentSession.PlateLayout.DefaultPlateTemplate;
            min = 1;
            max = template != null && template.WellCount > 0 ? template.WellCount : 96;
        }

        /// <summary>Returns the dispense volume limits (µL) of a dispenser; zero for a dispenser the instrument lacks.</summary>
        public void GetDispenseVolumeLimits(uint dispenser, out uint min, out uint max)
        {
            var known = this.capability.GetDispensers().Contains((int)dispenser);
            min = known ? this.capability.DispenseVolumeMin : 0;
            max = known ? this.capability.DispenseVolumeMax : 0;
        }

        /// <summary>Returns the shake speeds (rpm) at which the force (a <see cref="ShakingForce"/>) can be used; all speeds for none.</summary>
        public IList<int> GetAvailableShakeSpeedsRpm(int? force)
        {
            return this.capability.GetShakeSpeedsRpm(force.HasValue ? (ShakingForce)force.Value : (ShakingForce?)null);
        }

        /// <summary>Returns which shake forces can be used at a speed.</summary>
        public void GetAvailableShakeForceSelections(int rpm, out bool low, out bool medium, out bool high)
        {
            low = ReaderCapability.IsForceAvailable(ShakingForce.Low, rpm);
            medium = ReaderCapability.IsForceAvailable(ShakingForce.Medium, rpm);
            high = ReaderCapability.IsForceAvailable(ShakingForce.High, rpm);
        }

        /// <summary>Returns the excitation, delay and integration time limits of Alpha measurements; false when the instrument has none.</summary>
        public bool GetAlphaMeasurementTimeLimits(ref TimeSpan excitationMin, ref TimeSpan excitationMax, ref TimeSpan delayMin, ref TimeSpan delayMax, ref TimeSpan integrationMin, ref TimeSpan integrationMax)
        {
            if (!this.capability.MeasurementStepTypes.Contains(StepType.AlphaEndpointMeasurement))
            {
                return false;
            }

            excitationMin = TimeSpan.FromMilliseconds(20);
            excitationMax = TimeSpan.FromMilliseconds(1000);
            delayMin = TimeSpan.Zero;
            delayMax = TimeSpan.FromMilliseconds(500);
            integrationMin = TimeSpan.FromMilliseconds(20);
            integrationMax = TimeSpan.FromMilliseconds(1000);
            return true;
        }

        /// <summary>
        /// Returns the estimated duration of a step: a measurement takes its measurement time and an overhead per
        /// well, shaking and pauses their time, a loop its passes over its children (a kinetic loop at least its
        /// iteration interval apart, or its total time). False for an unknown step.
        /// </summary>
        public bool GetEstimatedTotalTime(ref TimeSpan total, Guid stepId)
        {
            var step = this.Protocol.GetProtocolStep(stepId);
            if (step == null)
            {
                return false;
            }

            total = this.Estimate(step);
            return true;
        }

        /// <summary>Returns the number of iterations of a kinetic loop: as many passes as fit its total time, or without one its count.</summary>
        public bool GetNumberOfKineticIterations(ref int count, Guid stepId)
        {
            var loop = this.Protocol.GetProtocolStep(stepId) as KineticLoopStep;
            if (loop == null)
            {
                return false;
            }

            count = this.GetIterations(loop);
            return true;
        }

        /// <summary>Returns how many measurement points fit across a well for a measurement step (0 for another step).</summary>
        public int GetWellDiameterPointCount(Guid stepId)
        {
            var step = this.Protocol.GetProtocolStep(stepId);
            return step != null && step.IsMeasurementStep() ? WellGeometry.GetPointCount(this.CurrentSession.PlateLayout.DefaultPlateTemplate) : 0;
        }

        /// <summary>Returns whether a step can measure several points per well: absorbance, fluorescence and time-resolved endpoints at chosen wavelengths, on plates.</summary>
        public bool GetMultiPointControlVisibility(Guid stepId)
        {
            var step = this.Protocol.GetProtocolStep(stepId);
            return step != null && !this.CurrentSession.PlateLayout.IsCuvetteLayout()
                && (step is PhotometricMultiWavelengthMeasurementStep || step is FluorometricMultiWLMeasurementStep || step is TRFMultiWLMeasurementStep);
        }

        /// <summary>Returns whether a fluorescence endpoint can scan the whole well as one spot, on plates.</summary>
        public bool GetFluoroSpotEquivalentMeasurementControlVisibility(Guid stepId)
        {
            var step = this.Protocol.GetProtocolStep(stepId);
            return step != null && !this.CurrentSession.PlateLayout.IsCuvetteLayout()
                && (step is FluorometricMultiWLMeasurementStep || step is FluorometricFilterMeasurementStep);
        }

        /// <summary>Returns whether top or bottom optics can be chosen: with bottom optics installed.</summary>
        public bool IsOpticsSelectable()
        {
            return this.capability.Instrument.IsBottomOpticsInstalled();
        }

        /// <summary>Returns whether top or bottom optics can be chosen for a step: a fluorescence or time-resolved fluorescence step, with bottom optics installed.</summary>
        public bool IsOpticsSelectable(Guid stepId)
        {
            var step = this.Protocol.GetProtocolStep(stepId);
            return this.IsOpticsSelectable() && step != null
                && (step is FluorometricMultiWLMeasurementStep || step is FluorometricSpectrumMeasurementStep || step is TRFMeasurementStep);
        }

        /// <summary>Returns whether a step of the protocol reads from the bottom.</summary>
        public bool IsBottomOpticsMeasurementsInCurrentProtocol()
        {
            return this.Protocol.ProtocolSteps.Any(s => GetReading(s) == ReadingType.Bottom);
        }

        /// <summary>Returns whether pathlength correction can be used for a step: an absorbance endpoint that the instrument can correct, on plates.</summary>
        public bool IsPathLengthCorrectionAllowed(Guid stepId)
        {
            var step = this.Protocol.GetProtocolStep(stepId);
            return step != null && !this.CurrentSession.PlateLayout.IsCuvetteLayout() && this.capability.IsPathLengthCorrectionSelectable(step);
        }

        #endregion

        #region Helpers

        private static void Add(List<ValidationError> errors, Step step, string property, string message)
        {
            errors.Add(Error(step.Id, property, message));
        }

        private static ValidationError Error(Guid stepId, string property, string message)
        {
            return new ValidationError
            {
                Category = property == null ? ValidationErrorCategory.BusinessRule : ValidationErrorCategory.PropertyError,
                Severity = Severity.Error,
                StepId = stepId,
                Property = property,
                Message = message,
            };
        }

        private static bool CheckRange(Guid stepId, string property, string name, int value, int min, int max, List<ValidationError> errors)
        {
            if (value >= min && value <= max && max > 0)
            {
                return true;
            }

            errors.Add(Error(stepId, property, max > 0 ? string.Format("The {0} must be {1} to {2} nm.", name, min, max) : "The instrument does not measure at this wavelength."));
            return false;
        }

        /// <summary>Checks each item of a step's collection; its errors name the collection and the item's index, as the step views show them.</summary>
        private static void ForEachItem<TItem>(List<TItem> items, string property, List<ValidationError> errors, Func<TItem, List<ValidationError>, bool> check)
        {
            for (var i = 0; i < items.Count; i++)
            {
                var found = new List<ValidationError>();
                check(items[i], found);
                foreach (var error in found)
                {
                    error.Property = property;
                    error.CollectionIndex = i;
                }

                errors.AddRange(found);
            }
        }

        private static ReadingType? GetReading(ProtocolStep step)
        {
            var fluorometric = step as FluorometricMultiWLMeasurementStep;
            if (fluorometric != null)
            {
                return fluorometric.Reading;
            }

            var spectrum = step as FluorometricSpectrumMeasurementStep;
            if (spectrum != null)
            {
                return spectrum.Reading;
            }

            var trf = step as TRFMeasurementStep;
            return trf != null ? trf.Reading : (ReadingType?)null;
        }

        private bool ArePairWavelengthsValid(MeasurementSuperTechnologyType technology, Guid stepId, int excitation, int emission, List<ValidationError> errors)
        {
            int excitationMin, excitationMax, emissionMin, emissionMax;
            this.capability.GetWavelengthRange(technology, out excitationMin, out excitationMax, out emissionMin, out emissionMax);
            var valid = CheckRange(stepId, "ExcitationWavelength", "excitation wavelength", excitation, excitationMin, excitationMax, errors);
            valid &= CheckRange(stepId, "EmissionWavelength", "emission wavelength", emission, emissionMin, emissionMax, errors);
            if (valid && emission <= excitation)
            {
                errors.Add(Error(stepId, "EmissionWavelength", "The emission wavelength must be above the excitation wavelength."));
                return false;
            }

            return valid;
        }

        private void ValidateLoop(ProtocolStep loop, List<ValidationError> errors)
        {
            if (!this.Protocol.ProtocolSteps.Any(s => s.Parent == loop))
            {
                Add(errors, loop, null, "The loop has no steps.");
            }
        }

        private void ValidateDispense(DispenseStep step, List<ValidationError> errors)
        {
            if (!this.capability.GetDispensers().Contains(step.Dispenser))
            {
                Add(errors, step, "Dispenser", "Select a dispenser of the instrument.");
                return;
            }

            uint min, max;
            this.GetDispenseVolumeLimits((uint)step.Dispenser, out min, out max);
            if (step.Volume < min || step.Volume > max)
            {
                Add(errors, step, "Volume", string.Format("The volume must be {0} to {1} µl.", min, max));
            }

            if (!this.capability.GetAvailableDispenserPositions(step.Dispenser).Contains(step.Position))
            {
                Add(errors, step, "Position", "The dispenser has no such tip position.");
            }
        }

        private void ValidateMeasurement(MeasurementStep step, List<ValidationError> errors)
        {
            var technology = step.GetTechnologyType();
            int excitationMin, excitationMax, emissionMin, emissionMax;
            this.capability.GetWavelengthRange(technology, out excitationMin, out excitationMax, out emissionMin, out emissionMax);

            if (step.SamplingTime.HasValue && this.capability.IsSamplingTimeAdjustable)
            {
                TimeSpan min, max;
                this.capability.GetSamplingTimeRange(technology, out min, out max);
                if (step.SamplingTime.Value < min || step.SamplingTime.Value > max)
                {
                    Add(errors, step, "SamplingTime", string.Format("The measurement time must be {0} to {1} ms.", min.TotalMilliseconds, max.TotalMilliseconds));
                }
            }

            var photometricFilter = step as PhotometricFilterMeasurementStep;
            if (photometricFilter != null)
            {
                if (photometricFilter.Filters == null || photometricFilter.Filters.Count == 0)
                {
                    Add(errors, step, "Filters", "Select a filter.");
                }
                else
                {
                    ForEachItem(photometricFilter.Filters, "Filters", errors, (f, found) => CheckRange(step.Id, "Filters", "filter wavelength", f.Wavelength, excitationMin, excitationMax, found));
                }
            }

            var photometricMulti = step as PhotometricMultiWavelengthMeasurementStep;
            if (photometricMulti != null)
            {
                if (photometricMulti.Wavelengths == null || photometricMulti.Wavelengths.Count == 0)
                {
                    Add(errors, step, "Wavelengths", "Add a wavelength.");
                }
                else
                {
                    ForEachItem(photometricMulti.Wavelengths, "Wavelengths", errors, (w, found) => this.IsPhotometricMultiWLWavelengthValid(step.Id, w.Wavelength, found));
                }
            }

            var fluorometricFilter = step as FluorometricFilterMeasurementStep;
            if (fluorometricFilter != null && (fluorometricFilter.Filters == null || fluorometricFilter.Filters.Count == 0))
            {
                Add(errors, step, "Filters", "Select a filter pair.");
            }

            var fluorometricMulti = step as FluorometricMultiWLMeasurementStep;
            if (fluorometricMulti != null)
            {
                if (fluorometricMulti.Wavelengths == null || fluorometricMulti.Wavelengths.Count == 0)
                {
                    Add(errors, step, "Wavelengths", "Add a wavelength pair.");
                }
                else
                {
                    ForEachItem(fluorometricMulti.Wavelengths, "Wavelengths", errors, (w, found) => this.AreFluorometricMultiWLWavelengthsValid(step.Id, w.ExcitationWavelength, w.EmissionWavelength, found));
                }
            }

            var trfMulti = step as TRFMultiWLMeasurementStep;
            if (trfMulti != null)
            {
                if (trfMulti.Wavelengths == null || trfMulti.Wavelengths.Count == 0)
                {
                    Add(errors, step, "Wavelengths", "Add a wavelength pair.");
                }
                else
                {
                    ForEachItem(trfMulti.Wavelengths, "Wavelengths", errors, (w, found) =>
                        this.AreTRFMultiWLWavelengthsValid(step.Id, w.ExcitationWavelength, w.EmissionWavelength, found)
                        & this.AreDelayAndIntegrationValid(step.Id, w.Delay, w.Integration, found));
                }
            }

            var trfFilter = step as TRFFilterMeasurementStep;
            if (trfFilter != null)
            {
                if (trfFilter.Filters == null || trfFilter.Filters.Count == 0)
                {
                    Add(errors, step, "Filters", "Select a filter.");
                }
                else
                {
                    ForEachItem(trfFilter.Filters, "Filters", errors, (f, found) => this.AreDelayAndIntegrationValid(step.Id, f.Delay, f.Integration, found));
                }
            }

            var luminometric = step as LuminometricMeasurementStep;
            if (luminometric != null && !luminometric.Normal && (luminometric.Filters == null || luminometric.Filters.Count == 0))
            {
                Add(errors, step, "Filters", "Select a filter or measure without one.");
            }

            var alpha = step as AlphaFilterMeasurementStep;
            if (alpha != null)
            {
                this.ValidateAlpha(alpha, errors);
            }

            this.ValidateSpectrum(step, excitationMin, excitationMax, emissionMin, emissionMax, errors);
        }

        private void ValidateAlpha(AlphaFilterMeasurementStep step, List<ValidationError> errors)
        {
            if (step.Filters == null || step.Filters.Count == 0)
            {
                Add(errors, step, "Filters", "Select a filter.");
            }

            TimeSpan excitationMin = default(TimeSpan), excitationMax = default(TimeSpan), delayMin = default(TimeSpan), delayMax = default(TimeSpan);
            TimeSpan integrationMin = default(TimeSpan), integrationMax = default(TimeSpan);
            if (!this.GetAlphaMeasurementTimeLimits(ref excitationMin, ref excitationMax, ref delayMin, ref delayMax, ref integrationMin, ref integrationMax))
            {
                return;
            }

            CheckTime(step, "ExcitationTime", step.ExcitationTime, excitationMin, excitationMax, errors);
            CheckTime(step, "Delay", step.Delay, delayMin, delayMax, errors);
            CheckTime(step, "IntegrationTime", step.IntegrationTime, integrationMin, integrationMax, errors);
        }

        private static void CheckTime(Step step, string property, TimeSpan? value, TimeSpan min, TimeSpan max, List<ValidationError> errors)
        {
            if (!value.HasValue || value.Value < min || value.Value > max)
            {
                Add(errors, step, property, string.Format("The time must be {0} to {1} ms.", min.TotalMilliseconds, max.TotalMilliseconds));
            }
        }

        /// <summary>Checks the scanned range of a spectrum (within the scanned side's range, start below end, a step that fits) and its fixed wavelength.</summary>
        private void ValidateSpectrum(MeasurementStep step, int excitationMin, int excitationMax, int emissionMin, int emissionMax, List<ValidationError> errors)
        {
            int start, end, size;
            int? fixedWavelength = null;
            WavelengthType? fixedType = null;
            var photometric = step as PhotometricSpectrumMeasurementStep;
            var luminometric = step as LuminometricSpectrumMeasurementStep;
            var fluorometric = step as FluorometricSpectrumMeasurementStep;
            var trf = step as TRFSpectrumMeasurementStep;
            if (photometric != null)
            {
                start = photometric.StartWavelength;
                end = photometric.EndWavelength;
                size = photometric.StepSize;
            }
            else if (luminometric != null)
            {
                start = luminometric.StartWavelength;
                end = luminometric.EndWavelength;
                size = luminometric.StepSize;
            }
            else if (fluorometric != null)
            {
                start = fluorometric.StartWavelength;
                end = fluorometric.EndWavelength;
                size = fluorometric.StepSize;
                fixedWavelength = fluorometric.FixedWavelength;
                fixedType = fluorometric.FixedWavelengthType;
            }
            else if (trf != null)
            {
                start = trf.StartWavelength;
                end = trf.EndWavelength;
                size = trf.StepSize;
                fixedWavelength = trf.FixedWavelength;
                fixedType = trf.FixedWavelengthType;
                this.AreDelayAndIntegrationValid(step.Id, trf.Delay ?? -1, trf.Integration ?? -1, errors);
            }
            else
            {
                return;
            }

            // Absorbance scans its only wavelength; luminescence its emission; fluorescence the side not held fixed.
            var scansExcitation = photometric != null || (fixedType.HasValue && fixedType.Value == WavelengthType.Emission);
            var min = scansExcitation ? excitationMin : emissionMin;
            var max = scansExcitation ? excitationMax : emissionMax;
            CheckRange(step.Id, "StartWavelength", "start wavelength", start, min, max, errors);
            CheckRange(step.Id, "EndWavelength", "end wavelength", end, min, max, errors);
            if (end <= start)
            {
                Add(errors, step, "EndWavelength", "The end wavelength must be above the start wavelength.");
            }
            else if (size < SpectrumStepMin || size > SpectrumStepMax || size > end - start)
            {
                Add(errors, step, "StepSize", string.Format("The step must be {0} to {1} nm and fit the range.", SpectrumStepMin, Math.Min(SpectrumStepMax, end - start)));
            }

            if (fluorometric != null || trf != null)
            {
                if (!fixedWavelength.HasValue)
                {
                    Add(errors, step, "FixedWavelength", "Set the fixed wavelength.");
                }
                else
                {
                    CheckRange(step.Id, "FixedWavelength", "fixed wavelength", fixedWavelength.Value, scansExcitation ? emissionMin : excitationMin, scansExcitation ? emissionMax : excitationMax, errors);
                }
            }
        }

        private TimeSpan Estimate(ProtocolStep step)
        {
            var children = this.Protocol.ProtocolSteps.Where(s => s.Parent == step).ToList();
            var pass = children.Aggregate(TimeSpan.Zero, (sum, child) => sum + this.Estimate(child));
            var kineticLoop = step as KineticLoopStep;
            if (kineticLoop != null)
            {
                return kineticLoop.TotalDuration ?? TimeSpan.FromTicks(this.GetPassTime(kineticLoop, pass).Ticks * this.GetIterations(kineticLoop));
            }

            var wellLoop = step as WellLoopStep;
            if (wellLoop != null)
            {
                var blocks = Math.Max(1, (int)Math.Ceiling(this.GetWellCount() / (double)Math.Max((short)1, wellLoop.WellCount ?? 1)));
                return TimeSpan.FromTicks(pass.Ticks * blocks);
            }

            var measurement = step as MeasurementStep;
            if (measurement != null)
            {
                return TimeSpan.FromTicks((measurement.SamplingTime.GetValueOrDefault() + WellOverhead).Ticks * this.GetWellCount());
            }

            var shake = step as ShakeStep;
            if (shake != null)
            {
                return shake.ShakeDuration.GetValueOrDefault();
            }

            var pause = step as PauseStep;
            if (pause != null)
            {
                return pause.PauseTime.GetValueOrDefault();
            }

            return step is DispenseStep ? TimeSpan.FromTicks(WellOverhead.Ticks * this.GetWellCount()) : step.Duration.GetValueOrDefault();
        }

        private TimeSpan GetPassTime(KineticLoopStep loop, TimeSpan pass)
        {
            var interval = loop.IterationInterval.GetValueOrDefault();
            return pass > interval ? pass : interval;
        }

        private int GetIterations(KineticLoopStep loop)
        {
            if (loop.LoopCount.HasValue && !loop.TotalDuration.HasValue)
            {
                return loop.LoopCount.Value;
            }

            var pass = this.GetPassTime(loop, this.Protocol.ProtocolSteps.Where(s => s.Parent == loop).Aggregate(TimeSpan.Zero, (sum, child) => sum + this.Estimate(child)));
            var total = loop.TotalDuration.GetValueOrDefault();
            return pass > TimeSpan.Zero ? (int)(total.Ticks / pass.Ticks) + 1 : 1;
        }

        private int GetWellCount()
        {
            var template = this.CurrentSession.PlateLayout.DefaultPlateTemplate;
            return template != null && template.WellCount > 0 ? template.WellCount : 96;
        }

        #endregion
    }
}
