namespace Brimerel.MIP.Reader.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml.Serialization;
    using Brimerel.MIP.Platform.Domain;

    /// <summary>Subtracts the blanks.</summary>
    public class BlankSubtractionStep : ResultStep
    {
    }

    /// <summary>Calculates average, SD and CV of the replicates.</summary>
    public class AverageSDCVStep : ResultStep
    {
    }

    /// <summary>Multiplies the results with the sample dilutions.</summary>
    public class DilutionCorrectionStep : ResultStep
    {
    }

    /// <summary>Combines the results of two data sources, or one with a factor.</summary>
    public class BasicCalculationStep : ResultStep
    {
        private Step dataSourceA;
        private Step dataSourceB;

        /// <summary>Gets or sets the operation.</summary>
        public CalculationType CalculationType { get; set; }

        /// <summary>Gets or sets the factor used when there is no second source.</summary>
        public double? Factor { get; set; }

        /// <summary>Gets or sets the excitation wavelength of source A.</summary>
        public int ExcitationWavelengthA { get; set; }

        /// <summary>Gets or sets the emission wavelength of source A.</summary>
        public int EmissionWavelengthA { get; set; }

        /// <summary>Gets or sets the excitation wavelength of source B.</summary>
        public int ExcitationWavelengthB { get; set; }

        /// <summary>Gets or sets the emission wavelength of source B.</summary>
        public int EmissionWavelengthB { get; set; }

        /// <summary>Gets or sets the identifier of <see cref="DataSourceA"/> (kept in the file).</summary>
        public Guid? DataSourceAId { get; set; }

        /// <summary>Gets or sets the identifier of <see cref="DataSourceB"/> (kept in the file).</summary>
        public Guid? DataSourceBId { get; set; }

        /// <summary>Gets or sets the first data source.</summary>
        [XmlIgnore]
        public Step DataSourceA
        {
            get { return this.dataSourceA; }
            set { this.dataSourceA = value; this.DataSourceAId = value != null ? value.Id : (Guid?)null; }
        }

        /// <summary>Gets or sets the second data source, or null to use <see cref="Factor"/>.</summary>
        [XmlIgnore]
        public Step DataSourceB
        {
            get { return this.dataSourceB; }
            set { this.dataSourceB = value; this.DataSourceBId = value != null ? value.Id : (Guid?)null; }
        }

        /// <inheritdoc/>
        protected internal override void OnDeserialized(Session session)
        {
            base.OnDeserialized(session);
            this.dataSourceA = session.Protocol.Steps.FirstOrDefault(s => s.Id == this.DataSourceAId);
            this.dataSourceB = session.Protocol.Steps.FirstOrDefault(s => s.Id == this.DataSourceBId);
        }
    }

    /// <summary>A variable of a custom formula: a result field of a step, sample or replicate.</summary>
    public class FormulaVariable : Entity
    {
        private Step dataSourceStep;

        /// <summary>Gets or sets the name used in the formula.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the field read.</summary>
        public ResultField Field { get; set; }

        /// <summary>Gets or sets the sample, if the variable is one sample.</summary>
        public Sample Sample { get; set; }

        /// <summary>Gets or sets the replicate, if the variable is one replicate.</summary>
        public Replicate Replicate { get; set; }

        /// <summary>Gets or sets the excitation wavelength read.</summary>
        public int? ExcitationWavelength { get; set; }

        /// <summary>Gets or sets the emission wavelength read.</summary>
        public int? EmissionWavelength { get; set; }

        /// <summary>Gets or sets the identifier of <see cref="DataSourceStep"/> (kept in the file).</summary>
        public Guid? DataSourceStepId { get; set; }

        /// <summary>Gets or sets the step the value comes from.</summary>
        [XmlIgnore]
        public Step DataSourceStep
        {
            get { return this.dataSourceStep; }
            set { this.dataSourceStep = value; this.DataSourceStepId = value != null ? value.Id : (Guid?)null; }
        }

        /// <summary>Returns the pattern valid variable names match: a letter, then letters, digits or underscores.</summary>
        public Regex GetNameRegex(StepType stepType)
        {
            return new Regex("[A-Za-z][A-Za-z0-9_]*");
        }

        /// <summary>Joins the data source again after the session was read.</summary>
        internal void Resolve(Session session)
        {
            this.dataSourceStep = session.Protocol.Steps.FirstOrDefault(s => s.Id == this.DataSourceStepId);
        }
    }

    /// <summary>Evaluates a user formula of variables.</summary>
    public class CustomFormulaStep : ResultStep
    {
        /// <summary>Initializes a new instance of the <see cref="CustomFormulaStep"/> class.</summary>
        public CustomFormulaStep()
        {
            this.Variables = new List<FormulaVariable>();
            this.SampleGroups = new List<SampleGroup>();
        }

        /// <summary>Gets or sets the formula.</summary>
        public string Formula { get; set; }

        /// <summary>Gets or sets the variables.</summary>
        public List<FormulaVariable> Variables { get; set; }

        /// <summary>Gets or sets the sample groups calculated.</summary>
        public List<SampleGroup> SampleGroups { get; set; }

        /// <inheritdoc/>
        protected internal override void OnDeserialized(Session session)
        {
            base.OnDeserialized(session);
            (this.Variables ?? new List<FormulaVariable>()).ForEach(v => v.Resolve(session));
        }
    }

    /// <summary>Normalizes results to a reference replicate or the maximum.</summary>
    public class NormalizationStep : ResultStep
    {
        /// <summary>Gets or sets the reference replicate (B0).</summary>
        public Replicate B0 { get; set; }

        /// <summary>Gets or sets whether the result is a ratio rather than a percentage.</summary>
        public bool? IsRatio { get; set; }

        /// <summary>Gets or sets whether the maximum value is the reference.</summary>
        public bool? UseMaxValue { get; set; }

        /// <summary>Gets or sets the sample groups calculated.</summary>
        public List<SampleGroup> SampleGroups { get; set; }
    }

    /// <summary>Merges the results of several steps into one.</summary>
    public class MergeDataStep : ResultStep
    {
        private List<Step> steps;

        /// <summary>Gets or sets the identifiers of <see cref="Steps"/> (kept in the file).</summary>
        public List<Guid> StepIds { get; set; }

        /// <summary>Gets or sets the merged steps.</summary>
        [XmlIgnore]
        public List<Step> Steps
        {
            get { return this.steps; }
            set { this.steps = value; this.StepIds = value != null ? value.Select(s => s.Id).ToList() : null; }
        }

        /// <inheritdoc/>
        protected internal override void OnDeserialized(Session session)
        {
            base.OnDeserialized(session);
            this.steps = this.StepIds != null ? this.StepIds.Select(id => session.Protocol.Steps.FirstOrDefault(s => s.Id == id)).Where(s => s != null).ToList() : null;
        }
    }

    /// <summary>Reduces kinetic data to one value per well.</summary>
    public class KineticReductionStep : ResultStep
    {
        /// <summary>Gets or sets the reduction.</summary>
        public CalculationType CalculationType { get; set; }

        /// <summary>Gets or sets the single reading used.</summary>
        public int? Reading { get; set; }

        /// <summary>Gets or sets the first reading of the range.</summary>
        public int? ReadingsBegin { get; set; }

        /// <summary>Gets or sets the last reading of the range.</summary>
        public int? ReadingsEnd { get; set; }

        /// <summary>Gets or sets the number of readings.</summary>
        public int? NumberOfReadings { get; set; }

        /// <summary>Gets or sets the window width in readings.</summary>
        public int? KineticWindow { get; set; }

        /// <summary>Gets or sets the time unit of rates.</summary>
        public KineticRateUnit? RateUnit { get; set; }

        /// <summary>Gets or sets how the change limit is given.</summary>
        public KineticChangeType? KineticChangeType { get; set; }

        /// <summary>Gets or sets the change limit.</summary>
        public double? ChangeValue { get; set; }

        /// <summary>Gets or sets whether the search starts from the first reading.</summary>
        public bool? FromBeginning { get; set; }

        /// <summary>Gets or sets whether values are relative to the first reading.</summary>
        public bool? UseZeroBase { get; set; }
    }

    /// <summary>Reduces spectra to one value per well.</summary>
    public class SpectralReductionStep : ResultStep
    {
        /// <summary>Gets or sets the reduction.</summary>
        public CalculationType CalculationType { get; set; }

        /// <summary>Gets or sets the first wavelength.</summary>
        public int? StartWavelength { get; set; }

        /// <summary>Gets or sets the last wavelength.</summary>
        public int? EndWavelength { get; set; }

        /// <summary>Gets or sets the threshold.</summary>
        public double? Threshold { get; set; }

        /// <summary>Gets or sets the window width.</summary>
        public int? Window { get; set; }

        /// <summary>Gets or sets the reference replicate.</summary>
        public Replicate Reference { get; set; }
    }

    /// <summary>Reduces the points of multipoint wells to one value.</summary>
    public class MultipointReductionStep : ResultStep
    {
        /// <summary>Gets or sets the reduction.</summary>
        public CalculationType CalculationType { get; set; }
    }

    /// <summary>Corrects absorbances to a 1 cm path length.</summary>
    public class PathlengthCorrectionStep : ResultStep
    {
        /// <summary>Gets or sets the excitation wavelength used.</summary>
        public int? SelectedWavelength { get; set; }

        /// <summary>Gets or sets the K factor.</summary>
        public double? KFactor { get; set; }

        /// <summary>Gets or sets the path length in cm.</summary>
        public double? PathLength { get; set; }

        /// <summary>Gets or sets whether the default formula is used.</summary>
        public bool? UseDefaultFormula { get; set; }

        /// <summary>Gets or sets the factor of the user formula.</summary>
        public double? FormulaFactor { get; set; }

        /// <summary>Gets or sets whether concentrations are calculated.</summary>
        public bool? CalculateConcentrations { get; set; }

        /// <summary>Gets or sets the concentration unit.</summary>
        public string Unit { get; set; }

        /// <summary>Gets or sets whether following steps use the absorbances.</summary>
        public bool? UseAbsInSubCalculations { get; set; }
    }

    /// <summary>A cutoff limit of a classification: values above the formula get the category.</summary>
    public class CutoffLimit : Entity
    {
        /// <summary>Gets or sets the category name.</summary>
        public string CategoryName { get; set; }

        /// <summary>Gets or sets the limit formula.</summary>
        public string Formula { get; set; }

        /// <summary>Gets or sets the category color (ARGB).</summary>
        public int Color { get; set; }

        /// <summary>Gets or sets the order of the limit.</summary>
        public int OrderNum { get; set; }
    }

    /// <summary>Classifies the results by cutoff limits.</summary>
    public class ClassificationStep : ResultStep
    {
        /// <summary>Gets or sets the cutoff limits.</summary>
        public List<CutoffLimit> CutOffLimits { get; set; }

        /// <summary>Gets or sets the sample groups classified.</summary>
        public List<SampleGroup> SampleGroups { get; set; }

        /// <summary>Gets or sets the excitation wavelength used.</summary>
        public int? ExcitationWavelength { get; set; }

        /// <summary>Gets or sets the emission wavelength used.</summary>
        public int? EmissionWavelength { get; set; }
    }

    /// <summary>Checks the results against quality control rules.</summary>
    public class QualityControlStep : ResultStep
    {
        /// <summary>Initializes a new instance of the <see cref="QualityControlStep"/> class.</summary>
        public QualityControlStep()
        {
            this.QCItems = new List<QCItem>();
        }

        /// <summary>Gets or sets the rules.</summary>
        public List<QCItem> QCItems { get; set; }

        /// <summary>Gets or sets the excitation wavelength used.</summary>
        public int? ExcitationWavelength { get; set; }

        /// <summary>Gets or sets the emission wavelength used.</summary>
        public int? EmissionWavelength { get; set; }
    }

    /// <summary>Draws a graph of the results of some wells.</summary>
    public class GraphStep : ResultStep
    {
        /// <summary>Initializes a new instance of the <see cref="GraphStep"/> class.</summary>
        public GraphStep()
        {
            this.Wells = new List<Well>();
        }

        /// <summary>Gets or sets the wells drawn.</summary>
        public List<Well> Wells { get; set; }

        /// <summary>Gets or sets the title.</summary>
        public string GraphTitle { get; set; }

        /// <summary>Gets or sets the X axis title.</summary>
        public string XTitle { get; set; }

        /// <summary>Gets or sets the Y axis title.</summary>
        public string YTitle { get; set; }

        /// <summary>Gets or sets the excitation wavelength drawn.</summary>
        public int? ExcitationWavelength { get; set; }

        /// <summary>Gets or sets the emission wavelength drawn.</summary>
        public int? EmissionWavelength { get; set; }
    }

    /// <summary>Graph settings of a curve fit sample group.</summary>
    public class CurveFitGraphSetting : Entity
    {
        /// <summary>Gets or sets the sample group.</summary>
        public SampleGroup SampleGroup { get; set; }

        /// <summary>Gets or sets the title.</summary>
        public string Title { get; set; }

        /// <summary>Gets or sets the X axis scale.</summary>
        public ScaleType XScale { get; set; }

        /// <summary>Gets or sets the Y axis scale.</summary>
        public ScaleType YScale { get; set; }

        /// <summary>Gets or sets whether replicates are drawn.</summary>
        public bool ShowReplicates { get; set; }

        /// <summary>Gets or sets whether unknowns are drawn.</summary>
        public bool ShowUnknowns { get; set; }
    }

    /// <summary>A step that fits curves to standards per sample group.</summary>
    public abstract class CurveFitStep : ResultStep
    {
        /// <summary>Initializes a new instance of the <see cref="CurveFitStep"/> class.</summary>
        protected CurveFitStep()
        {
            this.SampleGroups = new List<SampleGroup>();
            this.GraphSettings = new List<CurveFitGraphSetting>();
        }

        /// <summary>Gets or sets the fit model.</summary>
        public CurveFitTypes? FitType { get; set; }

        /// <summary>Gets or sets the sample groups fitted.</summary>
        public List<SampleGroup> SampleGroups { get; set; }

        /// <summary>Gets or sets the excitation wavelength fitted.</summary>
        public int? ExcitationWavelength { get; set; }

        /// <summary>Gets or sets the emission wavelength fitted.</summary>
        public int? EmissionWavelength { get; set; }

        /// <summary>Gets or sets the concentration transformation.</summary>
        public ScaleType? XAxisTransformation { get; set; }

        /// <summary>Gets or sets the measurement transformation.</summary>
        public ScaleType? YAxisTransformation { get; set; }

        /// <summary>Gets or sets whether the upper asymptote is fixed.</summary>
        public bool? HasFixedUpperLimit { get; set; }

        /// <summary>Gets or sets whether the fixed upper asymptote is taken from the data.</summary>
        public bool? IsFixedUpperLimitAuto { get; set; }

        /// <summary>Gets or sets the fixed upper asymptote.</summary>
        public double? FixedUpperLimitValue { get; set; }

        /// <summary>Gets or sets whether the lower asymptote is fixed.</summary>
        public bool? HasFixedLowerLimit { get; set; }

        /// <summary>Gets or sets whether the fixed lower asymptote is taken from the data.</summary>
        public bool? IsFixedLowerLimitAuto { get; set; }

        /// <summary>Gets or sets the fixed lower asymptote.</summary>
        public double? FixedLowerLimitValue { get; set; }

        /// <summary>Gets or sets the graph settings per sample group.</summary>
        public List<CurveFitGraphSetting> GraphSettings { get; set; }
    }

    /// <summary>Fits a standard curve and reads unknown concentrations from it.</summary>
    public class StandardCurveStep : CurveFitStep
    {
        /// <summary>Gets or sets whether values outside the standards are extrapolated.</summary>
        public bool? Extrapolate { get; set; }

        /// <summary>Gets or sets whether a line fit goes through the origin.</summary>
        public bool? ForceThroughOrigin { get; set; }

        /// <summary>Gets or sets whether a saved curve is used instead of fitting.</summary>
        public bool? UseSavedCurve { get; set; }

        /// <summary>Gets or sets the saved curve.</summary>
        public Curve SavedCurve { get; set; }
    }

    /// <summary>An effective dose level to report.</summary>
    public class EDValue : Entity
    {
        /// <summary>Gets or sets the level in percent.</summary>
        public int Value { get; set; }

        /// <summary>Gets or sets whether it is reported.</summary>
        public bool Enabled { get; set; }
    }

    /// <summary>Fits dose response curves and reports effective doses.</summary>
    public class DoseResponseStep : CurveFitStep
    {
        /// <summary>Initializes a new instance of the <see cref="DoseResponseStep"/> class.</summary>
        public DoseResponseStep()
        {
            this.EDValues = new List<EDValue>();
        }

        /// <summary>Gets or sets the effective dose levels.</summary>
        public List<EDValue> EDValues { get; set; }

        /// <summary>Gets or sets whether the maximum response is the top of the curve.</summary>
        public bool? UseMaximumValue { get; set; }
    }
}
