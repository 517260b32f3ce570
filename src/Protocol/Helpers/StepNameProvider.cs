/*
 * Builds default step names as a resource text for the step type, a space, and the lowest positive
 * number not already used by a step with exactly that name. The body comes from a switch over
 * `StepType`, and `GetSuffix` tries 1, 2, 3 and so on against `currentSteps` until a name is free.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Protocol.Helpers
{
    using Brimerel.MIP.UI.SessionModule.Resources;

    /// <summary>
    /// Provides a meaningful default name for new steps: &lt;Step Type Name&gt; &lt;Unique Number&gt;.
    /// </summary>
    public static class StepNameProvider
    {
        /// <summary>
        /// `currentSteps` is walked once per tried number, so it must not be null and should be a
        /// collection that can be enumerated repeatedly.
        /// </summary>
        public static string GetDefaultName<T>(StepType type, IEnumerable<T> currentSteps) where T : Step
        {
            string nameBody = GetNameBody(type);
            string suffix = GetSuffix(type, nameBody, currentSteps);
            return FormatName(nameBody, suffix);
        }

        /// <summary>
        /// Several step types share one body, for example the generic and endpoint fluorometric
        /// types, so their default names draw from one numbering sequence.
        /// </summary>
        private static string GetNameBody(StepType type)
        {
            switch (type)
            {
                case StepType.AlphaMeasurement: return SessionModule.ProtocolStepNameAlphaMeasurement;
                case StepType.AreaDefinition: return SessionModule.ProtocolStepNameAreaDefinition;
                case StepType.CarrierIn: return SessionModule.ProtocolStepNamePlateIn;
                case StepType.Dispense: return SessionModule.ProtocolStepNameDispense;
                case StepType.EndpointGenericFluorometric:
                case StepType.Fluorometric:
                case StepType.EndpointFluorometric: return SessionModule.ProtocolStepNameFluorometricMeasurement;
                case StepType.FluorescenceSpectrum: return SessionModule.ProtocolStepNameFluorometricSpectrum;
                case StepType.KineticLoop: return SessionModule.ProtocolStepNameKineticLoop;
                case StepType.Luminometric: return SessionModule.ProtocolStepNameLuminometricMeasurement;
                case StepType.LuminometricSpectrum: return SessionModule.ProtocolStepNameLuminometricSpectrum;
                case StepType.CarrierOut: return SessionModule.ProtocolStepNamePlateOut;
                case StepType.Pause: return SessionModule.ProtocolStepNamePause;
                case StepType.EndpointGenericPhotometric:
                case StepType.Photometric: return SessionModule.ProtocolStepNamePhotometricMeasurement;
                case StepType.PhotometricSpectrum: return SessionModule.ProtocolStepNamePhotometricSpectrum;
                case StepType.Shake: return SessionModule.ProtocolStepNameShake;
                case StepType.EndpointGenericTRF:
                case StepType.EndpointTrf: return SessionModule.ProtocolStepNameTrfMeasurement;
                case StepType.TrfSpectrum: return SessionModule.ProtocolStepNameTrfSpectrum;
                
                case StepType.ExecutionBlock: return SessionModule.ProtocolStepNameExecutionBlock;
                case StepType.PLC: return SessionModule.ProtocolStepNamePLC;
                
                case StepType.BlankSubtraction: return SessionModule.ResultStepNameBlankSubtraction;
                case StepType.DilutionCorrection: return SessionModule.ResultStepNameDilutionCorrection;
                case StepType.MultipointReduction: return SessionModule.ResultStepNameMultipointReduction;
                case StepType.KineticReduction: return SessionModule.ResultStepNameKineticSubtraction;
                case StepType.Normalization: return SessionModule.ResultStepNameNormalization;
                case StepType.Classification: return SessionModule.ResultStepNameClassification;
                case StepType.SingleReference: return SessionModule.ResultStepNameStandardCurve;
                case StepType.SpectralReduction: return SessionModule.ResultStepNameSpectralReduction;
                case StepType.Graph: return SessionModule.ResultStepNameGraph;
                case StepType.DoseResponse: return SessionModule.ResultStepNameDoseResponse;
                case StepType.QualityControl: return SessionModule.ResultStepNameQualityControl;
                case StepType.ParallelLineAnalysis: return SessionModule.ResultStepNameParallelLineAnalysis;
                case StepType.PathlengthCorrection: return SessionModule.ResultStepNamePathlengthCorrection;
                case StepType.PLCK: return SessionModule.ResultStepNamePLCK;
                case StepType.BasicCalculation: return SessionModule.ResultStepNameBasicCalculation;
				case StepType.AutomaticSave: return SessionModule.ResultStepNameAutomaticSave;
                case StepType.AverageSDCV: return SessionModule.ResultStepNameAverageSDCV;
                case StepType.GCorrection: return SessionModule.ResultStepNameGCorrection;
                case StepType.Anisotropy: return SessionModule.ResultStepNameAnisotropy;
                case StepType.MergeData: return SessionModule.ResultStepNameMergeData;
                case StepType.CustomFormula: return SessionModule.ResultStepNameCustomFormula;
                // A type without a case yields an empty body, so names come out as a leading space
                // and a number, e.g. " 1".
                default: return string.Empty;
            }
        }

        private static string GetSuffix<T>(StepType type, string nameBody, IEnumerable<T> steps) where T : Step
        {
            // Next unique suffix (advance with every try)
            int nextSuffix = 0;
            string name;
            // Example: with steps named "Shake 1" and "Shake 3", "Shake 1" is taken and "Shake 2"
            // is free, so the suffix is "2". Gaps are filled before higher numbers are used.
            do
            {
                nextSuffix++;
                name = FormatName(nameBody, nextSuffix.ToString());
            }
            while (!IsValidName(name, steps)); // Next name already taken
            return nextSuffix.ToString();
        }

        private static bool IsValidName<T>(string name, IEnumerable<T> steps) where T : Step
        {
            // A name built by `FormatName` always contains at least the separating space, so the
            // empty check alone does not reject it; availability is decided by `IsTaken`.
            return !string.IsNullOrEmpty(name) && !IsTaken(name, steps);
        }

        private static bool IsTaken<T>(string name, IEnumerable<T> steps) where T : Step
        {
            // Compares names with string `==`, which is exact and case-sensitive. Steps of any
            // type count, so "Shake 2" on another step type still blocks that name.
            return steps.Any(x => x.Name == name);
        }

        private static string FormatName(string body, string suffix)
        {
            // The separator is a single space, so the suffix search and the final name use the
            // same format.
            return string.Format("{0} {1}", body, suffix);
        }
    }
}
