namespace Brimerel.MIP.Reader.ResultDataStructures
{
    using System;
    using System.Collections.Generic;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;

    /// <summary>The calculation of one result tree node.</summary>
    public interface ICalculation
    {
        /// <summary>Gets the step calculated.</summary>
        Step Step { get; }

        /// <summary>Gets the calculated data.</summary>
        ResultItem Item { get; }

        /// <summary>Gets the data of the parent node the calculation started from.</summary>
        ResultItem ParentItem { get; }

        /// <summary>Gets the errors of the calculation.</summary>
        List<ValidationError> Errors { get; }
    }

    /// <summary>A fitted curve.</summary>
    public interface ICurveFit
    {
        /// <summary>Gets the equation with the fitted parameters.</summary>
        string EquationString { get; }

        /// <summary>Gets the coefficient of determination.</summary>
        double RSquared { get; }

        /// <summary>Gets the root mean square error.</summary>
        double RMSE { get; }
    }

    /// <summary>Points of a fitted curve for drawing.</summary>
    public interface IGraphData
    {
        /// <summary>Gets the curve inside the standards: row 0 the X values, row 1 the Y values.</summary>
        double[,] InterpolationCurve { get; }

        /// <summary>Gets the curve outside the standards: row 0 the X values, row 1 the Y values.</summary>
        double[,] ExtrapolationCurve { get; }

        /// <summary>Gets whether values were left out of a logarithmic X axis.</summary>
        bool LogXWarning { get; }

        /// <summary>Gets whether values were left out of a logarithmic Y axis.</summary>
        bool LogYWarning { get; }
    }

    /// <summary>Calculation of a step that fits curves per sample group.</summary>
    /// <typeparam name="TR">The row type of the targets.</typeparam>
    public interface ICurveFitCalculation<TR> : ICalculation
        where TR : ResultRow
    {
        /// <summary>Gets the fits by sample group.</summary>
        IDictionary<Guid, ICurveFit> CurveFits { get; }

        /// <summary>Gets the curve points by sample group.</summary>
        IDictionary<Guid, IGraphData> GraphData { get; }

        /// <summary>Gets the standard rows by sample group.</summary>
        IDictionary<Guid, List<CurveFitResultRow>> StandardRows { get; }

        /// <summary>Gets the target rows by sample group.</summary>
        IDictionary<Guid, List<TR>> TargetRows { get; }
    }

    /// <summary>Calculation of a standard curve step.</summary>
    public interface IStandardCurveCalculation : ICurveFitCalculation<CurveFitResultRow>
    {
    }

    /// <summary>Calculation of a dose response step.</summary>
    public interface IDoseResponseCalculation : ICurveFitCalculation<DoseResponseResultRow>
    {
    }

    /// <summary>Calculation of a classification step.</summary>
    public interface IClassificationCalculation : ICalculation
    {
        /// <summary>Gets the value each cutoff limit formula evaluated to.</summary>
        IDictionary<CutoffLimit, double> CutoffLimitValues { get; }
    }

    /// <summary>Data of a graph step.</summary>
    public interface IGraphCalculationData
    {
        /// <summary>Gets the chart kind.</summary>
        GraphCalculationType GraphType { get; }
    }

    /// <summary>Calculation of a graph step.</summary>
    public interface IGraphCalculation : ICalculation
    {
        /// <summary>Gets the graph data.</summary>
        IGraphCalculationData Data { get; }
    }

    /// <summary>One measured value as the instrument reports it.</summary>
    public interface IMeasurementData
    {
        /// <summary>Gets the result identifier.</summary>
        Guid ResultId { get; }

        /// <summary>Gets the measurement step.</summary>
        Guid StepID { get; }

        /// <summary>Gets the plate.</summary>
        Guid PlateId { get; }

        /// <summary>Gets the well column.</summary>
        int WellX { get; }

        /// <summary>Gets the well row.</summary>
        int WellY { get; }

        /// <summary>Gets the point column inside the well.</summary>
        int WellPointX { get; }

        /// <summary>Gets the point row inside the well.</summary>
        int WellPointY { get; }

        /// <summary>Gets the zero based kinetic iteration.</summary>
        int Iteration { get; }

        /// <summary>Gets the excitation wavelength.</summary>
        int ExcitationWavelength { get; }

        /// <summary>Gets the emission wavelength.</summary>
        int EmissionWavelength { get; }

        /// <summary>Gets the measured value.</summary>
        double MeasurementValue { get; }

        /// <summary>Gets the time from the start of the run in milliseconds.</summary>
        double RelativeMeasurementTime { get; }

        /// <summary>Gets whether the detector saturated.</summary>
        bool Saturation { get; }
    }

    /// <summary>One measured value of a run, kept with the session (<see cref="Session.MeasurementValues"/>).</summary>
    [Serializable]
    public class MeasurementData : IMeasurementData
    {
        /// <summary>Gets or sets the result identifier.</summary>
        public Guid ResultId { get; set; }

        /// <summary>Gets or sets the measurement step.</summary>
        public Guid StepID { get; set; }

        /// <summary>Gets or sets the plate.</summary>
        public Guid PlateId { get; set; }

        /// <summary>Gets or sets the well column.</summary>
        public int WellX { get; set; }

        /// <summary>Gets or sets the well row.</summary>
        public int WellY { get; set; }

        /// <summary>Gets or sets the point column inside the well.</summary>
        public int WellPointX { get; set; }

        /// <summary>Gets or sets the point row inside the well.</summary>
        public int WellPointY { get; set; }

        /// <summary>Gets or sets the zero based kinetic iteration.</summary>
        public int Iteration { get; set; }

        /// <summary>Gets or sets the excitation wavelength.</summary>
        public int ExcitationWavelength { get; set; }

        /// <summary>Gets or sets the emission wavelength.</summary>
        public int EmissionWavelength { get; set; }

        /// <summary>Gets or sets the measured value.</summary>
        public double MeasurementValue { get; set; }

        /// <summary>Gets or sets the time from the start of the run in milliseconds.</summary>
        public double RelativeMeasurementTime { get; set; }

        /// <summary>Gets or sets whether the detector saturated.</summary>
        public bool Saturation { get; set; }

        /// <summary>Gets or sets whether the user left the value out of the results (kept with the session).</summary>
        public bool Disabled { get; set; }
    }

    /// <summary>One node of the result tree: a step and its calculation.</summary>
    public class ResultTreeNode
    {
        /// <summary>Initializes a new instance of the <see cref="ResultTreeNode"/> class.</summary>
        public ResultTreeNode(Step step, ICalculation calculation)
        {
            this.Step = step;
            this.Calculation = calculation;
            this.Children = new List<ResultTreeNode>();
        }

        /// <summary>Gets the step.</summary>
        public Step Step { get; private set; }

        /// <summary>Gets the calculation, null when the step was not calculated.</summary>
        public ICalculation Calculation { get; private set; }

        /// <summary>Gets the nodes of the steps that calculate from this one.</summary>
        public List<ResultTreeNode> Children { get; private set; }
    }

    /// <summary>The calculated results of a session, one tree per measurement step.</summary>
    public class ResultTree : IResultTree
    {
        /// <summary>Initializes a new instance of the <see cref="ResultTree"/> class.</summary>
        public ResultTree()
        {
            this.Roots = new List<ResultTreeNode>();
        }

        /// <summary>Gets the root nodes.</summary>
        public List<ResultTreeNode> Roots { get; private set; }

        /// <summary>Visits every node, the trees in parallel and each tree parent before children.</summary>
        public void TraverseTreeRootsParallel(Action<ResultTreeNode> action)
        {
            System.Threading.Tasks.Parallel.ForEach(this.Roots, root => Visit(root, action));
        }

        private static void Visit(ResultTreeNode node, Action<ResultTreeNode> action)
        {
            action(node);
            foreach (var child in node.Children)
            {
                Visit(child, action);
            }
        }
    }

    /// <summary>Summary item of a standard curve sample group.</summary>
    public class StandardCurveSummaryItem : SummaryItem
    {
        /// <summary>Gets or sets the sample group.</summary>
        public Guid SampleGroupId { get; set; }

        /// <summary>Gets or sets the standard curve calculation.</summary>
        public IStandardCurveCalculation StandardCurve { get; set; }
    }

    /// <summary>Summary item of a dose response step.</summary>
    public class DoseResponseSummaryItem : SummaryItem
    {
        /// <summary>Gets or sets the dose response calculation.</summary>
        public IDoseResponseCalculation DoseResponse { get; set; }
    }
}
