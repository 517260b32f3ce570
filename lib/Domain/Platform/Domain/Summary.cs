using System;
using System.Collections.Generic;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// The summary of a session: one entry per step and per replicate table.
    /// </summary>
    public class SummaryResponse
    {
        /// <summary>Initializes a new instance of the <see cref="SummaryResponse"/> class.</summary>
        public SummaryResponse()
        {
            this.Steps = new List<StepSummary>();
            this.Replicates = new List<SummaryItem>();
        }

        /// <summary>Gets or sets the summaries of the steps.</summary>
        public IList<StepSummary> Steps { get; set; }

        /// <summary>Gets or sets the replicate tables.</summary>
        public IList<SummaryItem> Replicates { get; set; }
    }

    /// <summary>
    /// The summary items of one step.
    /// </summary>
    public class StepSummary
    {
        /// <summary>Initializes a new instance of the <see cref="StepSummary"/> class.</summary>
        public StepSummary()
        {
            this.Items = new List<SummaryItem>();
        }

        /// <summary>Gets or sets the items.</summary>
        public IList<SummaryItem> Items { get; set; }
    }

    /// <summary>
    /// How a summary item is shown.
    /// </summary>
    public enum SummaryItemType
    {
        /// <summary>A table with columns given by the item.</summary>
        DynamicGrid,
        /// <summary>A standard curve.</summary>
        StandardCurve,
        /// <summary>A quality control curve.</summary>
        QCCurve,
        /// <summary>A dose response curve.</summary>
        DoseResponse,
    }

    /// <summary>
    /// Identifies a summary item across recalculations: the step and the position of the item.
    /// </summary>
    [Serializable]
    public class SummaryItemHandle : IEquatable<SummaryItemHandle>
    {
        /// <summary>Gets or sets the step.</summary>
        public Guid StepId { get; set; }

        /// <summary>Gets or sets the position of the item among those of the step.</summary>
        public int Index { get; set; }

        /// <summary>Returns whether both handles name the same item.</summary>
        public bool Equals(SummaryItemHandle other)
        {
            return other != null && other.StepId == this.StepId && other.Index == this.Index;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return this.Equals(obj as SummaryItemHandle);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return this.StepId.GetHashCode() ^ this.Index;
        }
    }

    /// <summary>
    /// A cell of a summary table.
    /// </summary>
    public class SummaryCell
    {
        /// <summary>Initializes a new instance of the <see cref="SummaryCell"/> class.</summary>
        public SummaryCell(object displayData)
        {
            this.DisplayData = displayData;
        }

        /// <summary>Gets the value shown.</summary>
        public object DisplayData { get; private set; }

        /// <summary>Gives the value shown, as the summary grids' cells read it.</summary>
        public override string ToString()
        {
            return Convert.ToString(this.DisplayData);
        }
    }

    /// <summary>
    /// A table or chart of the summary.
    /// </summary>
    public class SummaryItem
    {
        /// <summary>Initializes a new instance of the <see cref="SummaryItem"/> class.</summary>
        public SummaryItem()
        {
            this.Handle = new SummaryItemHandle();
            this.FixedColumns = new List<Tuple<string, string>>();
            this.StepColumns = new List<Tuple<string, string>>();
            this.Rows = new List<IDictionary<string, SummaryCell>>();
        }

        /// <summary>Gets or sets the handle.</summary>
        public SummaryItemHandle Handle { get; set; }

        /// <summary>Gets or sets the title.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets how it is shown.</summary>
        public SummaryItemType Type { get; set; }

        /// <summary>Gets or sets the fixed columns (field, header).</summary>
        public IList<Tuple<string, string>> FixedColumns { get; set; }

        /// <summary>Gets or sets the columns of the steps (field, header).</summary>
        public IList<Tuple<string, string>> StepColumns { get; set; }

        /// <summary>Gets or sets the rows, by field.</summary>
        public IList<IDictionary<string, SummaryCell>> Rows { get; set; }
    }

    /// <summary>
    /// The sorting of one column of a summary table.
    /// </summary>
    [Serializable]
    public class ColumnSortInfo
    {
        /// <summary>Gets or sets the field.</summary>
        public string FieldName { get; set; }

        /// <summary>Gets or sets whether it is sorted descending.</summary>
        public bool Descending { get; set; }
    }

    /// <summary>
    /// The column sorting of the summary tables, kept with the session.
    /// </summary>
    [Serializable]
    public class SummaryLayout
    {
        /// <summary>Initializes a new instance of the <see cref="SummaryLayout"/> class.</summary>
        public SummaryLayout()
        {
            this.ColumnFieldSortOrder = new Dictionary<SummaryItemHandle, List<ColumnSortInfo>>();
        }

        /// <summary>Gets or sets the sorting by table.</summary>
        public Dictionary<SummaryItemHandle, List<ColumnSortInfo>> ColumnFieldSortOrder { get; set; }
    }

    /// <summary>
    /// A point of a chart series.
    /// </summary>
    public class ChartDataModel
    {
        /// <summary>Gets or sets the series.</summary>
        public int SeriesId { get; set; }

        /// <summary>Gets or sets the X value.</summary>
        public double XValue { get; set; }

        /// <summary>Gets or sets the Y value.</summary>
        public double YValue { get; set; }
    }

    /// <summary>
    /// The kind of a node of the summary tree.
    /// </summary>
    public enum SummaryNodeType
    {
        /// <summary>Not a summary node.</summary>
        None,
    }
}
