using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Domain.Filters;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.Client
{
    /// <summary>
    /// Edits the result steps of a protocol: result steps go under a step with measured data (a measurement or a
    /// dispense with measurement) or under another result step, each kind only where the data it gets fit it.
    /// </summary>
    public class ResultManager : StepTreeManager<ResultStep>, IResultManager
    {
        /// <summary>The 16 result kinds of the result ribbon, with the domain step each makes.</summary>
        private static readonly Dictionary<StepType, Func<ResultStep>> Factories = new Dictionary<StepType, Func<ResultStep>>
        {
            { StepType.ResultBlankSubtract, () => new BlankSubtractionStep() },
            { StepType.ResultStatistics, () => new AverageSDCVStep() },
            { StepType.ResultCalculation, () => new BasicCalculationStep { CalculationType = CalculationType.Subtraction } },
            { StepType.ResultDilutionFactor, () => new DilutionCorrectionStep() },
            { StepType.ResultReferenceWell, () => new NormalizationStep { SampleGroups = new List<SampleGroup>() } },
            { StepType.ResultPathLengthCorrection, () => new PathlengthCorrectionStep { UseDefaultFormula = true } },
            { StepType.ResultStandardCurve, () => new StandardCurveStep { FitType = CurveFitTypes.Linear } },
            { StepType.ResultDoseResponse, () => new DoseResponseStep { FitType = CurveFitTypes.FourPLogistic } },
            { StepType.ResultKinetics, () => new KineticReductionStep { CalculationType = CalculationType.KineticRange } },
            { StepType.ResultSpectral, () => new SpectralReductionStep { CalculationType = CalculationType.MaximumSingleWaveLength } },
            { StepType.ResultMultipoint, () => new MultipointReductionStep() },
            { StepType.ResultQualityControl, () => new QualityControlStep() },
            { StepType.ResultQualitative, () => new ClassificationStep { CutOffLimits = new List<CutoffLimit>(), SampleGroups = new List<SampleGroup>() } },
            { StepType.ResultUserDefinedEquation, () => new CustomFormulaStep() },
            { StepType.ResultMerge, () => new MergeDataStep { Steps = new List<Step>() } },
            { StepType.ResultGraph, () => new GraphStep() },
        };

        /// <summary>Kinds that need one value per well: no kinetic, spectral or multipoint data left.</summary>
        private static readonly StepType[] SingleValueKinds =
        {
            StepType.ResultStatistics, StepType.ResultReferenceWell, StepType.ResultStandardCurve, StepType.ResultDoseResponse,
            StepType.ResultQualityControl, StepType.ResultQualitative,
        };

        /// <summary>Kinds that take any data but multipoint data.</summary>
        private static readonly StepType[] NoMultipointKinds =
        {
            StepType.ResultDilutionFactor, StepType.ResultUserDefinedEquation, StepType.ResultGraph, StepType.ResultPathLengthCorrection,
        };

        /// <summary>Kinds whose results take no further step.</summary>
        private static readonly StepType[] EndKinds = { StepType.ResultGraph, StepType.ResultQualityControl, StepType.ResultQualitative };

        /// <summary>Initializes a new instance of the <see cref="ResultManager"/> class.</summary>
        /// <param name="protocol">The protocol edited.</param>
        /// <param name="rules">The result rules of the session.</param>
        public ResultManager(Protocol protocol, IResultRules rules)
            : base(protocol)
        {
            this.Rules = rules;
        }

        /// <summary>Gets the result rules of the session.</summary>
        public IResultRules Rules { get; private set; }

        /// <inheritdoc/>
        protected override List<ResultStep> Steps
        {
            get { return this.Protocol.ResultSteps; }
        }

        /// <summary>Returns a protocol step of the protocol, or null (result steps are not protocol steps).</summary>
        public ProtocolStep GetStep(Guid stepId)
        {
            return this.Protocol.GetProtocolStep(stepId);
        }

        /// <summary>Returns whether a result step of the type can go under the parent (see <see cref="GetAllowedResultSteps"/>).</summary>
        public override bool CanHaveAsChild(StepType type, Guid parentId)
        {
            var parent = this.FindParent(parentId);
            return parent != null && this.GetAllowedResultSteps(parent).Contains(type);
        }

        /// <summary>Adds a result step last under the parent; returns its id.</summary>
        public Guid AddStep(StepType type, string name, Guid parentId)
        {
            return this.AddStep(type, name, parentId, Guid.Empty);
        }

        /// <summary>
        /// Returns the result kinds that can go under the step (none at the top, none under a step without measured
        /// data): kinetic reduction only on kinetic data, spectral reduction only on spectra, multipoint reduction
        /// only on multipoint data, pathlength correction only on absorbance, curve fits, statistics, normalization,
        /// quality control and classification only on one value per well; graphs, quality control and classification
        /// take no further step.
        /// </summary>
        public IEnumerable<StepType> GetAllowedResultSteps(Step parent)
        {
            var protocolStep = parent as ProtocolStep;
            if (parent == null || (protocolStep != null && !protocolStep.CanHaveResults()) || (EndKinds.Contains(parent.Type) && parent is ResultStep))
            {
                return new StepType[0];
            }

            var measurement = parent.GetMeasurementStepTypeAncestor() as MeasurementStep;
            var chain = new List<Step>();
            for (var step = parent; step != null && step != measurement; step = step.Parent)
            {
                chain.Add(step);
            }

            var isKinetic = measurement != null && measurement.IsInsideKineticLoop() && !chain.Any(s => s.Type == StepType.ResultKinetics);
            var isSpectral = measurement != null && IsSpectrum(measurement.Type) && !chain.Any(s => s.Type == StepType.ResultSpectral);
            var isMultipoint = measurement != null && (measurement.IsMultipoint || (measurement.IsFluoroSpotEquivalentMeasurement ?? false))
                && !chain.Any(s => s.Type == StepType.ResultMultipoint);
            var isPhotometric = parent.GetTechnologyType() == MeasurementSuperTechnologyType.Photometric;

            return Factories.Keys.Where(type =>
            {
                switch (type)
                {
                    case StepType.ResultKinetics:
                        return isKinetic && !isSpectral;
                    case StepType.ResultSpectral:
                        return isSpectral;
                    case StepType.ResultMultipoint:
                        return isMultipoint;
                    case StepType.ResultPathLengthCorrection:
                        return isPhotometric && !isMultipoint;
                    default:
                        return SingleValueKinds.Contains(type) ? !isKinetic && !isSpectral && !isMultipoint
                            : !NoMultipointKinds.Contains(type) || !isMultipoint;
                }
            }).ToList();
        }

        /// <inheritdoc/>
        protected override ResultStep CreateStep(StepType type)
        {
            return Factories[type]();
        }

        private static bool IsSpectrum(StepType type)
        {
            return type == StepType.AbsorbanceSpectrum || type == StepType.FluorescenceSpectrum || type == StepType.LuminescenceSpectrum
                || type == StepType.TResolvedFluorescenceSpectrum;
        }
    }
}
