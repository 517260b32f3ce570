namespace Brimerel.MIP.UI.Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;

    /// <summary>
    /// One calculation of a session's results: calculates each step once, parents and data sources
    /// first, from the raw values of the session and its plate layout.
    /// </summary>
    public partial class ResultCalculationContext
    {
        private readonly Dictionary<Guid, ICalculation> calculated = new Dictionary<Guid, ICalculation>();

        private readonly HashSet<Guid> running = new HashSet<Guid>();

        private readonly ISet<Guid> disabledIds;

        /// <summary>Initializes a new instance of the <see cref="ResultCalculationContext"/> class.</summary>
        /// <param name="session">The session calculated.</param>
        /// <param name="disabledIds">The result identifiers of calculated rows the user disabled (raw values carry their own mark).</param>
        public ResultCalculationContext(Session session, ISet<Guid> disabledIds)
        {
            this.Session = session;
            this.disabledIds = disabledIds ?? new HashSet<Guid>();
        }

        /// <summary>Gets the session calculated.</summary>
        public Session Session { get; private set; }

        /// <summary>Returns the calculation of a step, calculating it (and what it calculates from) on first use.</summary>
        public ICalculation Calculate(Step step)
        {
            ICalculation calculation;
            if (this.calculated.TryGetValue(step.Id, out calculation))
            {
                return calculation;
            }

            if (!this.running.Add(step.Id))
            {
                var circular = CreateCalculation(step, null);
                circular.AddError("DataSource", "The step calculates from its own results.");
                return circular;
            }

            if (step is ProtocolStep)
            {
                var rows = ResultRows.BuildRawRows(this.Session, step);
                var raw = new Calculation(step, ResultRows.BuildRawItem(step, rows));
                raw.Item.ResultData = rows;
                calculation = raw;
            }
            else
            {
                var parent = step.Parent != null ? this.Calculate(step.Parent) : null;
                calculation = this.CalculateResultStep(step, parent);
            }

            this.running.Remove(step.Id);
            this.calculated[step.Id] = calculation;
            return calculation;
        }

        /// <summary>Returns the rows of a step's calculation, none when it has errors.</summary>
        public List<ResultRow> RowsOf(Step step)
        {
            var calculation = this.Calculate(step);
            return calculation.Item != null ? calculation.Item.ResultData : new List<ResultRow>();
        }

        /// <summary>Creates the calculation object the step's view model expects.</summary>
        public static Calculation CreateCalculation(Step step, ResultItem parentItem)
        {
            switch (step.Type)
            {
                case StepType.ResultStandardCurve:
                    return new StandardCurveCalculation(step, parentItem);
                case StepType.ResultDoseResponse:
                    return new DoseResponseCalculation(step, parentItem);
                case StepType.ResultQualitative:
                    return new ClassificationCalculation(step, parentItem);
                case StepType.ResultGraph:
                    return new GraphCalculation(step, parentItem);
                default:
                    return new Calculation(step, parentItem);
            }
        }

        private ICalculation CalculateResultStep(Step step, ICalculation parent)
        {
            var calculation = CreateCalculation(step, parent != null ? parent.Item : null);
            calculation.Item.ResultDataType = ResultDataType.Result;
            if (parent == null)
            {
                calculation.AddError("Parent", "The step has no data to calculate from.");
                return calculation;
            }

            if (parent.Errors.Any(e => e.Severity >= Severity.Error))
            {
                calculation.AddError("Parent", string.Format("The step '{0}' it calculates from has errors.", parent.Step.Name));
                return calculation;
            }

            var rows = parent.Item.ResultData;
            switch (step.Type)
            {
                case StepType.ResultBlankSubtract:
                    this.BlankSubtraction(calculation, rows);
                    break;
                case StepType.ResultStatistics:
                    this.Statistics(calculation, rows);
                    break;
                case StepType.ResultCalculation:
                    this.BasicCalculation(calculation, step as BasicCalculationStep);
                    break;
                case StepType.ResultDilutionFactor:
                    this.DilutionCorrection(calculation, rows);
                    break;
                case StepType.ResultReferenceWell:
                    this.Normalization(calculation, step as NormalizationStep, rows);
                    break;
                case StepType.ResultPathLengthCorrection:
                    this.PathlengthCorrection(calculation, step as PathlengthCorrectionStep, rows);
                    break;
                case StepType.ResultStandardCurve:
                    this.StandardCurve((StandardCurveCalculation)calculation, step as StandardCurveStep, rows);
                    break;
                case StepType.ResultDoseResponse:
                    this.DoseResponse((DoseResponseCalculation)calculation, step as DoseResponseStep, rows);
                    break;
                case StepType.ResultKinetics:
                    this.KineticReduction(calculation, step as KineticReductionStep, rows);
                    break;
                case StepType.ResultSpectral:
                    this.SpectralReduction(calculation, step as SpectralReductionStep, rows);
                    break;
                case StepType.ResultMultipoint:
                    this.MultipointReduction(calculation, step as MultipointReductionStep, rows);
                    break;
                case StepType.ResultQualityControl:
                    this.QualityControl(calculation, step as QualityControlStep, rows);
                    break;
                case StepType.ResultQualitative:
                    this.Classification((ClassificationCalculation)calculation, step as ClassificationStep, rows);
                    break;
                case StepType.ResultUserDefinedEquation:
                    this.CustomFormula(calculation, step as CustomFormulaStep, rows);
                    break;
                case StepType.ResultMerge:
                    this.Merge(calculation, step as MergeDataStep, rows);
                    break;
                case StepType.ResultGraph:
                    this.Graph((GraphCalculation)calculation, step as GraphStep, rows);
                    break;
                default:
                    calculation.AddError("Type", string.Format("Steps of type {0} are not calculated.", step.Type));
                    break;
            }

            if (calculation.HasErrors)
            {
                calculation.Item.ResultData = new List<ResultRow>();
            }

            return calculation;
        }

        /// <summary>Returns whether the user disabled the calculated row with this identifier.</summary>
        private bool IsMarked(Guid id)
        {
            return this.disabledIds.Contains(id);
        }

        /// <summary>
        /// Adds an error when a data source is no longer in the protocol (deleting a step leaves the steps that
        /// take it as a data source pointing at it); the error names that step as its cause, so the view can drop
        /// what points at it.
        /// </summary>
        private bool IsRemoved(Calculation calculation, Step source, string property)
        {
            if (source == null || this.Session.Protocol.Steps.Any(s => s.Id == source.Id))
            {
                return false;
            }

            calculation.AddError(property, string.Format("The data source '{0}' is no longer in the protocol.", source.Name));
            calculation.Errors[calculation.Errors.Count - 1].StepCausingError = source.Id;
            return true;
        }

        /// <summary>Adds a missing-setting error when the step is not of its settings class.</summary>
        private static bool HasSettings(Calculation calculation, object settings)
        {
            if (settings == null)
            {
                calculation.AddError("Type", "The step has no settings.");
                return false;
            }

            return true;
        }

        /// <summary>Groups the rows of each sample by iteration and wavelengths (the rows a mean is taken over).</summary>
        private static IEnumerable<IGrouping<string, ResultRow>> BySample(IEnumerable<ResultRow> rows)
        {
            return rows.Where(r => r.Sample != null && r.Plate != null)
                .GroupBy(r => r.Sample.Id + "|" + r.Iteration + "|" + ResultRows.WavelengthKey(r));
        }
    }
}
