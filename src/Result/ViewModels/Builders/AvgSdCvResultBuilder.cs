using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders
{
    /// <summary>
    /// Table cell showing average, SD and CV, bold, plain and percent, styled by the result's
    /// state.
    /// </summary>
    public class AvgSdCvResultBuilder : OneDimensionalResultBuilder
    {
        public AvgSdCvResultBuilder(
            IEnumerable<IKeyedNumberFormatSelectableItem> items,
            WavelengthType wavelengthType)
            : base(items, wavelengthType, false)
        {
        }

        protected override IList<MeasurementValueModel> CreateResults(IList<Models.Result> results)
        {
            // Only the first result is shown. An empty list gives an empty cell.
            var result = results.FirstOrDefault();
            if (result != null)
            {
                // Casts directly, so Average, SD and CV must all be present and boxed as double,
                // otherwise this throws.
                var average = (Double)result.Average.Data;
                var averageRounded = GetRoundedValue(average);
                var sd = (Double)result.SD.Data;
                var sdRounded = GetRoundedValue(sd);
                var cv = (Double)result.CV.Data;
                var cvRounded = GetRoundedValue(cv);

                if (!result.IsDisabled && !result.IsSaturated)
                {
                    return new List<MeasurementValueModel>
                    {
                        new BoldMeasurementValueModel {Value = averageRounded, RawValue = average},
                        new MeasurementValueModel {Value = sdRounded, RawValue = sd},
                        new PercentageMeasurementValueModel {Value = cvRounded, RawValue = cv}
                    };
                }
                // Disabled takes priority, so a result that is both disabled and saturated gets
                // the disabled style.
                if (result.IsDisabled )
                {
                    return new List<MeasurementValueModel>
                    {
                        new DisabledBoldMeasurementValueModel {Value = averageRounded, RawValue = average},
                        new DisabledMeasurementValueModel {Value = sdRounded, RawValue = sd},
                        new DisabledPercentageMeasurementValueModel {Value = cvRounded, RawValue = cv}
                    };
                }
                // This point is reached only when the result is saturated but not disabled.
                return new List<MeasurementValueModel>
                    {
                        new SaturatedBoldMeasurementValueModel {Value = averageRounded, RawValue = average},
                        new SaturatedMeasurementValueModel {Value = sdRounded, RawValue = sd},
                        new SaturatedPercentageMeasurementValueModel {Value = cvRounded, RawValue = cv}
                    };
            }

            return new List<MeasurementValueModel>();
        }
    }
}
