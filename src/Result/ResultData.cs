/*
 * Builds the UI view of one calculated step's results. The constructor takes one of three paths
 * based on the step kind. Standard curve and dose-response steps keep the calculation's item as is
 * and add no Result rows. QC steps convert their result data through the QC helper. Every other
 * step turns each data row into a Result against the plate layout. Those last two paths store a
 * copy of the item without its results. The error list is the calculation's own list, sorted with
 * the highest severity first.
 */
namespace Brimerel.MIP.UI.SessionModule.Result
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;
    using Brimerel.MIP.UI.SessionModule.Result.Models;
    using Brimerel.MIP.UI.SessionModule.Result.Utilities;

    /// <summary>
    /// Result data for UI representation
    /// </summary>
    public class ResultData
    {
        public ResultData(Step step, ICalculation calculation, PlateLayout plateLayout, IResultRules resultRules, ILayoutManager layoutManager)
        {
            if (step == null)
            {
                throw new ArgumentNullException("step");
            }

            if (calculation == null)
            {
                throw new ArgumentNullException("calculation");
            }

            // Starts empty so curve and dose-response steps expose an empty list rather than null.
            this.Results = new List<Models.Result>();

            Step = step;
            Calculation = calculation;

            if (step is StandardCurveStep || step is DoseResponseStep)
            {
                this.Item = calculation.Item;
                Calculation = calculation;
            }
            else if (step.Type == StepType.Qc)
            {
                Results = ResultUtilities.CreateQCResults(calculation.Item.ResultData);
                this.Item = calculation.Item.CloneWithoutResults();
            }
            else
            {
                var allSamples = plateLayout.GetAllSamples(true);
                var isPseudoKinetic = calculation.Item.IsPseudoKinetic;
                // Ordering by measurement time makes Results follow the order in which rows were
                // measured.
                foreach (var row in calculation.Item.ResultData.OrderBy(x => x.MeasurementTime))
                {
                    Models.Result result = ResultUtilities.CreateResult(row, plateLayout, allSamples, step, resultRules, layoutManager, calculation.Item.IsKinetic, isPseudoKinetic);
                    // Rows for which CreateResult returns null are left out of Results.
                    if (result != null)
                    {
                        Results.Add(result);
                    }
                }

                Item = calculation.Item.CloneWithoutResults();
            }

            // Negating the comparison sorts in descending order, so severities 1, 3, 2 become 3,
            // 2, 1. The sort reorders calculation.Errors itself, and Errors then shares that same
            // list.
            calculation.Errors.Sort((x, y) => -x.Severity.CompareTo(y.Severity));
            Errors = calculation.Errors;
        }

        /// <summary>
        /// Reads through Step, which the constructor rejects when null.
        /// </summary>
        public Guid StepId
        {
            get { return Step.Id; }
        }

        public Step Step { get; private set; }

        public ResultItem Item { get; private set; }

        public ICalculation Calculation { get; private set; }

        public List<Models.Result> Results { get; private set; }

        public List<ValidationError> Errors { get; private set; }
    }
}
