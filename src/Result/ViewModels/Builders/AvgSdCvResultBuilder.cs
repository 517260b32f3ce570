/*
 * Turns one result into three display cells, Average, SD and CV, each holding a rounded Value and
 * the unrounded RawValue. The model subclasses chosen depend on the result's disabled and
 * saturated flags, so the view can style the row. Average uses a bold model and CV a percentage
 * model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders
{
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
            // Only the first result is used and any others are ignored; an empty list falls
            // through to the empty list returned at the end.
            var result = results.FirstOrDefault();
            if (result != null)
            {
                // An Average, SD or CV that is missing or not boxed as double is shown as NaN.
                var average = result.Average != null && result.Average.Data is Double ? (Double)result.Average.Data : Double.NaN;
                // The rounded value is for display, while the raw double is kept alongside it in
                // RawValue.
                var averageRounded = GetRoundedValue(average);
                var sd = result.SD != null && result.SD.Data is Double ? (Double)result.SD.Data : Double.NaN;
                var sdRounded = GetRoundedValue(sd);
                var cv = result.CV != null && result.CV.Data is Double ? (Double)result.CV.Data : Double.NaN;
                var cvRounded = GetRoundedValue(cv);

                // Normal styling applies only when the result is neither disabled nor saturated.
                if (!result.IsDisabled && !result.IsSaturated)
                {
                    return new List<MeasurementValueModel>
                    {
                        new BoldMeasurementValueModel {Value = averageRounded, RawValue = average},
                        new MeasurementValueModel {Value = sdRounded, RawValue = sd},
                        new PercentageMeasurementValueModel {Value = cvRounded, RawValue = cv}
                    };
                }
                // Disabled takes precedence, so a result that is both disabled and saturated gets
                // the disabled models.
                if (result.IsDisabled )
                {
                    return new List<MeasurementValueModel>
                    {
                        new DisabledBoldMeasurementValueModel {Value = averageRounded, RawValue = average},
                        new DisabledMeasurementValueModel {Value = sdRounded, RawValue = sd},
                        new DisabledPercentageMeasurementValueModel {Value = cvRounded, RawValue = cv}
                    };
                }
                // Reached only when the result is saturated and not disabled.
                return new List<MeasurementValueModel>
                    {
                        new SaturatedBoldMeasurementValueModel {Value = averageRounded, RawValue = average},
                        new SaturatedMeasurementValueModel {Value = sdRounded, RawValue = sd},
                        new SaturatedPercentageMeasurementValueModel {Value = cvRounded, RawValue = cv}
                    };
            }

            // An empty input list yields no cells.
            return new List<MeasurementValueModel>();
        }
    }
}
