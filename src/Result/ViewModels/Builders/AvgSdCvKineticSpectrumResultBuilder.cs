/*
 * Kinetic spectrum builder whose Z value is the result's Average, labelled with the Average axis
 * name. The value is passed through GetRoundedValue before it is returned.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders
{
    public class AvgSdCvKineticSpectrumResultBuilder : KineticSpectrumResultBuilder
    {
        public AvgSdCvKineticSpectrumResultBuilder(
            IEnumerable<IKeyedSampleContainerSelectableItem> items,
            WavelengthType wavelengthType,
            ResultLayoutViewModel layoutViewModel)
            : base(items, wavelengthType, layoutViewModel)
        {
        }

        public override string GetZAxisName()
        {
            return Resources.SessionModule.Average;
        }

        protected override double GetZValue(Models.Result result)
        {
            // Either a null Average or null Data falls back to NaN, so a missing value still goes
            // through the rounding step below.
            var z = result.Average !=null && result.Average.Data !=null ? Convert.ToDouble(result.Average.Data) : double.NaN;

            z = GetRoundedValue(z);

            return z;
        }
    }
}
