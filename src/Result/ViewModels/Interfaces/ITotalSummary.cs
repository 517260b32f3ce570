namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Interfaces
{
    /// <summary>
    /// Where a total summary is placed. The values are fixed and numbered from 0.
    /// </summary>
    public enum SummaryAlignment
    {
        Column = 0,
        FixedLeft = 1,
        FixedRight = 2
    }

    /// <summary>
    /// Provides total summary implementation for get total summary value calculation.
    /// </summary>
    public interface ITotalSummary
    {
        /// <summary>
        /// Gets the name of the bound field.
        /// </summary>
        /// <value>The name of the field.</value>
        string FieldName { get; }

        /// <summary>
        /// Gets the total summary section position in a view.
        /// </summary>
        /// <value>The total summary position in a view.</value>
        SummaryAlignment Alignment { get; }

        /// <summary>
        /// Starts calculation of the total summary.
        /// </summary>
        /// <param name="calculatedSummaryValue">Output parameter which returns the calculated value.</param>
        /// <returns><value>True</value> if calculated summary value is available before <see cref="Calculate"/> calls; otherwise, <value>false</value>.</returns>
        bool Start(out object calculatedSummaryValue);

        /// <summary>
        /// Calculates the total summary value for a row.
        /// </summary>
        /// <param name="fieldValue">A value of a row to be used for calculation.</param>
        /// <param name="summaryValue">The last calculated summary value.</param>
        /// <param name="calculatedSummaryValue">Output parameter which returns the calculated value.</param>
        /// <returns>True if calculated summary value available before Finish calls; otherwise, False.</returns>
        bool Calculate(object fieldValue, object summaryValue, out object calculatedSummaryValue);

        /// <summary>
        /// Finishes calculation of the total summary.
        /// </summary>
        /// <param name="summaryValue">The last calculated summary value.</param>
        /// <param name="calculatedSummaryValue">Output parameter which returns the calculated value.</param>
        /// <returns>Value indicating whether the calculation succeeded.</returns>
        bool Finalize(object summaryValue, out object calculatedSummaryValue);
    }
}
