/*
 * Builds the value cells for a standard curve entry from only the first result in the list; any
 * later results are ignored. It can add a bold cell for the custom column and then a plain cell
 * for the measurement value, each rounded by GetRoundedValue. Both cells are styled by the same
 * state of that first result, so the list holds zero, one or two entries, with the custom-column
 * cell first.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders
{
    using System.Collections.Generic;
    using System.Linq;
    using Models;
    using ViewModels.Layout;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

    public class StandardCurveResultBuilder : OneDimensionalResultBuilder
    {
        /// <summary>
        /// The base constructor receives a fixed false for this builder.
        /// </summary>
        public StandardCurveResultBuilder(IEnumerable<IKeyedNumberFormatSelectableItem> items, WavelengthType wavelengthType)
            : base(items, wavelengthType, false)
        {
        }
        
        /// <summary>
        /// Created the results models + Standard Curve Result
        /// </summary>
        /// <param name="results"></param>
        /// <returns></returns>
        protected override IList<MeasurementValueModel> CreateResults(IList<Models.Result> results)
        {
            // A null list and an empty list both yield an empty cell list instead of throwing.
            if (results == null)
            {
                return new List<MeasurementValueModel>();
            }

            Models.Result firstResult = results.FirstOrDefault();

            if (firstResult == null)
            {
                return new List<MeasurementValueModel>();
            }

            var resultViewmodels = new List<MeasurementValueModel>();

            // Add Std Result.
            if (firstResult.CustomCol != null && firstResult.CustomCol.Data is double)
            {
                // Disabled takes precedence over saturated: a result that is both disabled and
                // saturated falls to the disabled branch, and only saturated-and-enabled results
                // reach the saturated style.
                if (!firstResult.IsSaturated && !firstResult.IsDisabled)
                {
                    resultViewmodels.Add(new BoldMeasurementValueModel() { Value = this.GetRoundedValue((double)firstResult.CustomCol.Data)
                });
                }
                else if (firstResult.IsDisabled)
                {
                    resultViewmodels.Add(new DisabledBoldMeasurementValueModel() { Value = this.GetRoundedValue((double)firstResult.CustomCol.Data) });
                }
                else
                {
                    resultViewmodels.Add(new SaturatedBoldMeasurementValueModel() { Value = this.GetRoundedValue((double)firstResult.CustomCol.Data) });
                }
            }

            // The measurement cell follows the same state rules, so its style always matches the
            // custom-column cell above it.
            if (firstResult.MeasurementValue != null && firstResult.MeasurementValue.Data is double)
            {
                if (!firstResult.IsSaturated && !firstResult.IsDisabled)
                {
                    resultViewmodels.Add(new MeasurementValueModel() { Value = this.GetRoundedValue((double)firstResult.MeasurementValue.Data) });
                }
                else if (firstResult.IsDisabled)
                {
                    resultViewmodels.Add(new DisabledMeasurementValueModel() { Value = this.GetRoundedValue((double)firstResult.MeasurementValue.Data) });
                }
                else
                {
                    resultViewmodels.Add(new SaturatedMeasurementValueModel() { Value = this.GetRoundedValue((double)firstResult.MeasurementValue.Data) });
                }
            }

            return resultViewmodels;
        }
    }
}
