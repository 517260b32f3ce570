/*
 * Configures a kinetic spectrum result plate whose graphs show average, SD and CV values. The
 * constructor only forwards its arguments. The two builder factories need different item
 * interfaces, so the plate graph and the well graph each take a different item type. The graph
 * type is left to the base class.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate
{
    public class AvgSdCvKineticSpectrumResultPlateViewModel : KineticSpectrumResultPlateViewModel
    {
        public AvgSdCvKineticSpectrumResultPlateViewModel(ResultLayoutViewModel resultLayout, global::Brimerel.MIP.UI.SessionModule.Layout.Model.Plate model, global::Brimerel.MIP.Platform.Domain.Well[,] wells, bool isMicroDrop,
            Models.WavelengthType wavelengthType, System.Guid viewId, bool useHeaders = true)
            : base(resultLayout, model, wells, isMicroDrop, wavelengthType, viewId, useHeaders)
        {
        }

        /// <summary>
        /// The plate-level builder reads items as sample-container items, so each item must
        /// implement IKeyedSampleContainerSelectableItem by the time it is enumerated.
        /// </summary>
        protected override IGraphResultBuilder CreateGraphResultBuilder(IEnumerable<IKeyedSelectableItem> items)
        {
            return new AvgSdCvKineticSpectrumResultBuilder(items.Cast<IKeyedSampleContainerSelectableItem>(), _wavelengthType, ResultLayout);
        }

        /// <summary>
        /// The per-well graph reuses the plain AvgSdCv spectrum builder instead of a kinetic one.
        /// </summary>
        protected override IGraphResultBuilder CreateWellGraphResultBuilder(IEnumerable<IKeyedSelectableItem> items)
        {
            return new AvgSdCvSpectrumResultBuilder(items.Cast<IKeyedNumberFormatSelectableItem>(), _wavelengthType, ResultLayout);
        }
    }
}
