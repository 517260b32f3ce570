namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using Reader.ResultDataStructures;

    /// <summary>
    /// Standard sample result row
    /// </summary>
    public class StandardSampleResultRow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StandardSampleResultRow" /> class.
        /// </summary>
        /// <param name="curveFitGroup">The curve fit group.</param>
        /// <param name="average">The average.</param>
        /// <param name="replicates">The replicates.</param>
        public StandardSampleResultRow(ICurveFitGroup curveFitGroup, CurveFitAverageRow average, IEnumerable<CurveFitResultRow> replicates)
        {
            CurveFitGroup = curveFitGroup;
            Average = average;
            // The replicates are copied into a list, so later changes to the source sequence do
            // not show here. A null sequence throws.
            Replicates = new ReadOnlyCollection<CurveFitResultRow>(replicates.ToList());
        }

        /// <summary>
        /// Gets the curve fit group.
        /// </summary>
        public ICurveFitGroup CurveFitGroup { get; private set; }

        /// <summary>
        /// Gets the average.
        /// </summary>
        public CurveFitAverageRow Average { get; private set; }

        /// <summary>
        /// Gets the replicates.
        /// </summary>
        public ReadOnlyCollection<CurveFitResultRow> Replicates { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="StandardSampleResultRow" /> is disabled.
        /// </summary>
        public bool Disabled
        {
            get
            {
                // When aggregated, only the average row decides this. Otherwise the row is
                // disabled only if every replicate is disabled, which is true for an empty
                // replicate list.
                if (Aggregated)
                {
                    return Average.Disabled;
                }

                return Replicates.All(x => x.Disabled);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is saturated.
        /// </summary>
        public bool Saturated 
        {
            get
            {
                // This is true only if every replicate is saturated, and it is also true when
                // there are no replicates.
                return Replicates.All(x => x.Saturated);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="StandardSampleResultRow" /> is aggregated.
        /// </summary>
        public bool Aggregated { get; set; }

    }
}
