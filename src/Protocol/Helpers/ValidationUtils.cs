using System;

using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Protocol.Helpers
{
    /// <summary>
    /// Null-tolerant wrappers over IProtocolRules, so view models can ask for limits and validation
    /// before rules or a step are assigned.
    /// </summary>
    public static class ValidationUtils
    {

        /// <summary>
        /// Gets step's wavelength limits.
        /// If rules are invalid the output parameter is set to 0.
        /// </summary>
        /// <param name="rules">IProtocolRules instance.</param>
        /// <param name="step">Measurement step.</param>
        /// <param name="excitationMin">Minimum excitation wavelength.</param>
        /// <param name="excitationMax">Maximum excitation wavelength.</param>
        /// <param name="emissionMin">Minimum emission wavelength.</param>
        /// <param name="emissionMax">Maximum emission wavelength.</param>
        /// <param name="stepMin">Minimum step size.</param>
        /// <param name="stepMax">Maximum step size.</param>
        public static void GetWavelengthLimits(IProtocolRules rules, MeasurementStep step, out int excitationMin, out int excitationMax, out int emissionMin, out int emissionMax, out int stepMin, out int stepMax)
        {
            // Outputs are zeroed first because C# requires every out parameter to be assigned
            // before the early return.
            excitationMin = 0;
            excitationMax = 0;
            emissionMin = 0;
            emissionMax = 0;
            stepMin = 0;
            stepMax = 0;

            if (rules == null || step == null)
                return;

            // When rules and step are present, the values come entirely from the rules and
            // overwrite the zero defaults.
            rules.GetWaveLengthLimits(step.Id, out excitationMin, out excitationMax, out emissionMin, out emissionMax, out stepMin, out stepMax);
        }

        /// <summary>
        /// Gets step's delay and integration limits.
        /// If rules are invalid the output parameter is set to 0.
        /// </summary>
        /// <param name="rules">IProtocolRules instance.</param>
        /// <param name="delayMin">Minimum delay.</param>
        /// <param name="delayMax">Maximum delay.</param>
        /// <param name="integrationMin">Minimum integration.</param>
        /// <param name="integrationMax">Maximum integration.</param>
        public static void GetDelayAndIntegrationLimits(IProtocolRules rules, out int delayMin, out int delayMax, out int integrationMin, out int integrationMax)
        {
            delayMin = 0;
            delayMax = 0;
            integrationMin = 0;
            integrationMax = 0;

            // Without rules all four limits stay 0, which gives a degenerate zero-width range.
            if (rules == null)
                return;

            rules.GetDelayIntegrationLimits(out delayMin, out delayMax, out integrationMin, out integrationMax);
        }

        /// <summary>
        /// Gets step's measurement time limits.
        /// If rules are invalid the output parameter is set to 0.
        /// </summary>
        /// <param name="rules">IProtocolRules instance.</param>
        /// <param name="step">Measurement step.</param>
        /// <param name="minMilliseconds">Minimum measurement time in milliseconds.</param>
        /// <param name="maxMilliseconds">Maximum measurement time in milliseconds.</param>
        public static void GetMeasurementTimeLimits(IProtocolRules rules, MeasurementStep step, out int minMilliseconds, out int maxMilliseconds)
        {
            // Unlike the other getters, the fallback here is the widest int range, so a missing
            // rule set or step leaves time unrestricted.
            minMilliseconds = int.MinValue;
            maxMilliseconds = int.MaxValue;

            if (rules == null || step == null)
                return;

            TimeSpan minimum, maximum;
            rules.GetSamplingTimeUILimits(out minimum, out maximum, step.Id);
            // Convert.ToInt32 rounds fractional milliseconds and throws OverflowException if a
            // TimeSpan exceeds the int range, for example TimeSpan.MaxValue.
            minMilliseconds = Convert.ToInt32(minimum.TotalMilliseconds);
            maxMilliseconds = Convert.ToInt32(maximum.TotalMilliseconds);

            // Both limits are floored at 1 ms, so a rule minimum of 0 or a negative value becomes
            // 1; a maximum below 1 also becomes 1.
            minMilliseconds = Math.Max(1, minMilliseconds);
            maxMilliseconds = Math.Max(1, maxMilliseconds);
        }

        /// <summary>
        /// GetMeasurementTimeSpinSize.
        /// </summary>
        /// <param name="rules">IProtocolRules instance.</param>
        /// <param name="step">Measurement step.</param>
        /// <param name="stepSize">Step size, 1 by default.</param>
        /// <param name="spinUp">True if measurement time value is being increased, false otherwise.</param>
        /// <returns>True if current value of measurement time is within rules, false otherwise.</returns>
        public static bool GetMeasurementTimeSpinSize(IProtocolRules rules, MeasurementStep step, out int stepSize, bool spinUp = false)
        {
            // Step size defaults to 1 so callers still have a usable increment when false is
            // returned for missing rules or step.
            stepSize = 1;

            if (rules == null || step == null)
                return false;

            return rules.GetSamplingTimeSpinStepSize(out stepSize, step.Id, spinUp);
        }

        /// <summary>
        /// Gets step's kinetic loop count limits.
        /// If rules are invalid the output parameter is set to 0.
        /// </summary>
        /// <param name="rules">IProtocolRules instance.</param>
        /// <param name="min">Minimum value.</param>
        /// <param name="max">Maximum value.</param>
        public static void GetKineticLoopCountLimits(IProtocolRules rules, out int min, out int max)
        {
            // Without rules both bounds stay 0.
            min = 0;
            max = 0;

            if (rules == null)
                return;

            rules.GetKineticLoopLimits(out min, out max);
        }

        /// <summary>
        /// Validates excitation wavelength by updating corresponding protocol rules.
        /// </summary>
        public static bool IsExcitationWavelengthValid(IProtocolRules rules, MeasurementStep step, int excitationWavelength, int? emissionWavelength, List<ValidationError> errors)
        {
            if (rules == null || step == null)
                return false;

            // Only three step types are dispatched; any other type throws instead of returning
            // false.
            switch (step.Type)
            {
                case StepType.PhotometricMultiWavelength:
                    return rules.IsPhotometricMultiWLWavelengthValid(step.Id, excitationWavelength, errors);
                case StepType.Fluorometric:
                    // emissionWavelength.Value throws InvalidOperationException when null, so
                    // fluorometric and TRF steps must pass an emission wavelength; the photometric
                    // case ignores it.
                    return rules.AreFluorometricMultiWLWavelengthsValid(step.Id, excitationWavelength, emissionWavelength.Value, errors);
                case StepType.FluorometricTRF:
                    return rules.AreTRFMultiWLWavelengthsValid(step.Id, excitationWavelength, emissionWavelength.Value, errors);
                default:
                    throw new ArgumentException("Cannot validate excitation wavelength, step type not supported");
            }
        }

        /// <summary>
        /// Validates emission wavelength by updating corresponding protocol rules.
        /// </summary>
        public static bool IsEmissionWavelengthValid(IProtocolRules rules, MeasurementStep step, int emissionWavelength, int excitationWavelength, List<ValidationError> errors)
        {
            if (rules == null || step == null)
                return false;

            switch (step.Type)
            {
                // Photometric steps check only the wavelength passed as excitation, so
                // emissionWavelength plays no part here.
                case StepType.PhotometricMultiWavelength:
                    return rules.IsPhotometricMultiWLWavelengthValid(step.Id, excitationWavelength, errors);
                case StepType.Fluorometric:
                    return rules.AreFluorometricMultiWLWavelengthsValid(step.Id, excitationWavelength, emissionWavelength, errors);
                case StepType.FluorometricTRF:
                    return rules.AreTRFMultiWLWavelengthsValid(step.Id, excitationWavelength, emissionWavelength, errors);
                default:
                    throw new ArgumentException("Cannot validate emission wavelength, step type not supported");
            }
        }

        /// <summary>
        /// Validates delay by updating corresponding protocol rules.
        /// </summary>
        public static bool IsDelayValid(IProtocolRules rules, Guid protocolStepId, int delay, int integration, List<ValidationError> errors)
        {
            if (rules == null)
                return false;

            // Delay and integration are validated as a pair, so this method and IsIntegrationValid
            // make the same call; only the argument order of the wrappers differs.
            return rules.AreDelayAndIntegrationValid(protocolStepId, delay, integration, errors);
        }

        /// <summary>
        /// Validates integration by updating corresponding protocol rules.
        /// </summary>
        public static bool IsIntegrationValid(IProtocolRules rules, Guid protocolStepId, int integration, int delay, List<ValidationError> errors)
        {
            if (rules == null)
                return false;

            return rules.AreDelayAndIntegrationValid(protocolStepId, delay, integration, errors);
        }

        /// <summary>
        /// Throws on a null list. Errors without a property go under the empty-string key.
        /// </summary>
        public static Dictionary<string, List<ValidationError>> GroupByProperty(this List<ValidationError> errors)
        {
            var dictionary = errors.Where(x => !string.IsNullOrEmpty(x.Property))
                    .GroupBy(x => x.Property)
                    .ToDictionary(x => x.Key, x => x.ToList());

            // The empty-string key is always present, even holding an empty list, so callers can
            // index it without checking.
            dictionary[string.Empty] =
                errors.Where(x => string.IsNullOrEmpty(x.Property)).ToList();

            return dictionary;
        }
    }
}
