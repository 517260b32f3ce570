/*
 * Swaps the graph builder of a spectrum result plate for the AvgSdCv spectrum builder, which shows
 * average, SD and CV values. The constructor, the graph type and the per-well behaviour are
 * inherited unchanged from SpectrumResultPlateViewModel.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate
{
    public class AvgSdCvSpectrumResultPlateViewModel : SpectrumResultPlateViewModel
    {
        public AvgSdCvSpectrumResultPlateViewModel(ResultLayoutViewModel resultLayout, global::Brimerel.MIP.UI.SessionModule.Layout.Model.Plate model, global::Brimerel.MIP.Platform.Domain.Well[,] wells, bool isMicroDrop, Models.WavelengthType wavelengthType, System.Guid viewId, bool useHeaders = true)
            : base(resultLayout, model, wells, isMicroDrop, wavelengthType, viewId, useHeaders)
        {
        }

        /// <summary>
        /// Items are cast lazily, so a wrong item type fails only when the builder enumerates them.
        /// </summary>
        protected override IGraphResultBuilder CreateGraphResultBuilder(IEnumerable<IKeyedSelectableItem> items)
        {
            return new AvgSdCvSpectrumResultBuilder(items.Cast<IKeyedNumberFormatSelectableItem>(), _wavelengthType, ResultLayout);
        }
    }
}
