namespace Brimerel.MIP.UI.Client
{
    using System;
    using System.Collections.Generic;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;

    /// <summary>The calculation of one result tree node: its rows, or the errors that kept it from them.</summary>
    public class Calculation : ICalculation
    {
        /// <summary>Initializes a new instance of the <see cref="Calculation"/> class with the settings of the parent's data.</summary>
        public Calculation(Step step, ResultItem parentItem)
        {
            this.Step = step;
            this.ParentItem = parentItem;
            this.Item = parentItem != null ? parentItem.CloneWithoutResults() : new ResultItem();
            this.Item.CalculatedExpressions = new Dictionary<string, List<double>>();
            this.Errors = new List<ValidationError>();
        }

        /// <summary>Gets the step calculated.</summary>
        public Step Step { get; private set; }

        /// <summary>Gets the calculated data.</summary>
        public ResultItem Item { get; private set; }

        /// <summary>Gets the data of the parent node the calculation started from.</summary>
        public ResultItem ParentItem { get; private set; }

        /// <summary>Gets the errors of the calculation.</summary>
        public List<ValidationError> Errors { get; private set; }

        /// <summary>Gets whether an error keeps the step from its rows.</summary>
        public bool HasErrors
        {
            get { return this.Errors.Exists(e => e.Severity >= Severity.Error); }
        }

        /// <summary>Adds an error of the step.</summary>
        /// <param name="property">The setting at fault.</param>
        /// <param name="message">The text shown.</param>
        public void AddError(string property, string message)
        {
            this.AddError(property, message, Guid.Empty);
        }

        /// <summary>Adds an error of the step for one sample group, or for the item at a position of the setting's list.</summary>
        public void AddError(string property, string message, Guid sampleGroup, int collectionIndex = 0)
        {
            this.Errors.Add(new ValidationError
            {
                Category = ValidationErrorCategory.BusinessRule,
                Severity = Severity.Error,
                Property = property,
                Message = message,
                StepId = this.Step != null ? this.Step.Id : Guid.Empty,
                StepCausingError = this.Step != null ? this.Step.Id : Guid.Empty,
                SampleGroup = sampleGroup,
                CollectionIndex = collectionIndex
            });
        }
    }

    /// <summary>A fitted curve: its model, parameters and goodness of fit.</summary>
    public class CurveFit : ICurveFit
    {
        /// <summary>Gets or sets the equation with the fitted parameters.</summary>
        public string EquationString { get; set; }

        /// <summary>Gets or sets the coefficient of determination.</summary>
        public double RSquared { get; set; }

        /// <summary>Gets or sets the root mean square error.</summary>
        public double RMSE { get; set; }

        /// <summary>Gets or sets the model.</summary>
        public CurveFitTypes FitType { get; set; }

        /// <summary>Gets or sets the fitted parameters, in the order the model names them.</summary>
        public double[] Parameters { get; set; }
    }

    /// <summary>Points of a fitted curve for drawing.</summary>
    public class GraphData : IGraphData
    {
        /// <summary>Gets or sets the curve inside the standards: row 0 the X values, row 1 the Y values.</summary>
        public double[,] InterpolationCurve { get; set; }

        /// <summary>Gets or sets the curve outside the standards: row 0 the X values, row 1 the Y values.</summary>
        public double[,] ExtrapolationCurve { get; set; }

        /// <summary>Gets or sets whether values were left out of a logarithmic X axis.</summary>
        public bool LogXWarning { get; set; }

        /// <summary>Gets or sets whether values were left out of a logarithmic Y axis.</summary>
        public bool LogYWarning { get; set; }
    }

    /// <summary>Calculation of a step that fits curves per sample group.</summary>
    /// <typeparam name="TR">The row type of the targets.</typeparam>
    public class CurveFitCalculation<TR> : Calculation, ICurveFitCalculation<TR>
        where TR : ResultRow
    {
        /// <summary>Initializes a new instance of the <see cref="CurveFitCalculation{TR}"/> class.</summary>
        public CurveFitCalculation(Step step, ResultItem parentItem)
            : base(step, parentItem)
        {
            this.CurveFits = new Dictionary<Guid, ICurveFit>();
            this.GraphData = new Dictionary<Guid, IGraphData>();
            this.StandardRows = new Dictionary<Guid, List<CurveFitResultRow>>();
            this.TargetRows = new Dictionary<Guid, List<TR>>();
        }

        /// <summary>Gets the fits by sample group.</summary>
        public IDictionary<Guid, ICurveFit> CurveFits { get; private set; }

        /// <summary>Gets the curve points by sample group.</summary>
        public IDictionary<Guid, IGraphData> GraphData { get; private set; }

        /// <summary>Gets the standard rows by sample group.</summary>
        public IDictionary<Guid, List<CurveFitResultRow>> StandardRows { get; private set; }

        /// <summary>Gets the target rows by sample group.</summary>
        public IDictionary<Guid, List<TR>> TargetRows { get; private set; }
    }

    /// <summary>Calculation of a standard curve step.</summary>
    public class StandardCurveCalculation : CurveFitCalculation<CurveFitResultRow>, IStandardCurveCalculation
    {
        /// <summary>Initializes a new instance of the <see cref="StandardCurveCalculation"/> class.</summary>
        public StandardCurveCalculation(Step step, ResultItem parentItem)
            : base(step, parentItem)
        {
        }
    }

    /// <summary>Calculation of a dose response step.</summary>
    public class DoseResponseCalculation : CurveFitCalculation<DoseResponseResultRow>, IDoseResponseCalculation
    {
        /// <summary>Initializes a new instance of the <see cref="DoseResponseCalculation"/> class.</summary>
        public DoseResponseCalculation(Step step, ResultItem parentItem)
            : base(step, parentItem)
        {
        }
    }

    /// <summary>Calculation of a classification step.</summary>
    public class ClassificationCalculation : Calculation, IClassificationCalculation
    {
        /// <summary>Initializes a new instance of the <see cref="ClassificationCalculation"/> class.</summary>
        public ClassificationCalculation(Step step, ResultItem parentItem)
            : base(step, parentItem)
        {
            this.CutoffLimitValues = new Dictionary<CutoffLimit, double>();
        }

        /// <summary>Gets the value each cutoff limit formula evaluated to.</summary>
        public IDictionary<CutoffLimit, double> CutoffLimitValues { get; private set; }
    }

    /// <summary>One drawn series of a graph step: a well and its points.</summary>
    public class GraphSeries
    {
        /// <summary>Initializes a new instance of the <see cref="GraphSeries"/> class.</summary>
        public GraphSeries()
        {
            this.Points = new List<ChartDataModel>();
        }

        /// <summary>Gets or sets the name shown (well and sample).</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the points: X the time, wavelength or index, Y the value.</summary>
        public List<ChartDataModel> Points { get; set; }
    }

    /// <summary>Data of a graph step.</summary>
    public class GraphCalculationData : IGraphCalculationData
    {
        /// <summary>Initializes a new instance of the <see cref="GraphCalculationData"/> class.</summary>
        public GraphCalculationData()
        {
            this.Series = new List<GraphSeries>();
        }

        /// <summary>Gets or sets the chart kind.</summary>
        public GraphCalculationType GraphType { get; set; }

        /// <summary>Gets or sets the title.</summary>
        public string Title { get; set; }

        /// <summary>Gets or sets the X axis title.</summary>
        public string XTitle { get; set; }

        /// <summary>Gets or sets the Y axis title.</summary>
        public string YTitle { get; set; }

        /// <summary>Gets or sets the series, one per well.</summary>
        public List<GraphSeries> Series { get; set; }
    }

    /// <summary>Calculation of a graph step.</summary>
    public class GraphCalculation : Calculation, IGraphCalculation
    {
        /// <summary>Initializes a new instance of the <see cref="GraphCalculation"/> class.</summary>
        public GraphCalculation(Step step, ResultItem parentItem)
            : base(step, parentItem)
        {
            this.GraphData = new GraphCalculationData();
        }

        /// <summary>Gets the graph data.</summary>
        public IGraphCalculationData Data
        {
            get { return this.GraphData; }
        }

        /// <summary>Gets the graph data with its series.</summary>
        public GraphCalculationData GraphData { get; private set; }
    }
}
