/*
 * Kinetic builder whose Y value is the result's Average, labelled with the Average axis name; a
 * missing Average gives NaN for that point.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders
{
    public class AvgSdCvKineticResultBuilder : KineticResultBuilder
    {
        public AvgSdCvKineticResultBuilder(
            IEnumerable<IKeyedNumberFormatSelectableItem> items,
            Models.WavelengthType wavelengthType,
            ResultLayoutViewModel layoutViewModel)
            : base(items, wavelengthType, layoutViewModel)
        {
        }

        public override string GetYAxisName()
        {
            return Resources.SessionModule.Average;
        }

        protected override double GetYValue(Models.Result result)
        {
            var data = result.Average?.Data;
            return data == null ? Double.NaN : Convert.ToDouble(data);
        }
    }
}
