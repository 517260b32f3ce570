using System;
using System.Collections.Generic;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders
{
    /// <summary>
    /// Spectrum chart with the average on the Y axis.
    /// </summary>
    public class AvgSdCvSpectrumResultBuilder : SpectrumResultBuilder
    {
        public AvgSdCvSpectrumResultBuilder(IEnumerable<IKeyedNumberFormatSelectableItem> items, WavelengthType wavelengthType, ResultLayoutViewModel resultLayout)
            : base(items, wavelengthType, resultLayout)
        {
        }

        public override string GetYAxisName()
        {
            return Resources.SessionModule.Average;
        }

        protected override double GetYValue(Models.Result result)
        {
            var data = result.Average?.Data;
            // A missing average becomes NaN so that no point is drawn for it.
            return data == null ? Double.NaN : Convert.ToDouble(data);
        }
    }
}
