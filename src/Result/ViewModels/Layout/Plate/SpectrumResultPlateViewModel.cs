/*
 * Drives a result plate that draws spectrum graphs. It forwards its construction to the graph
 * plate base, passing the result layout's event aggregator in as well. It supplies a spectrum
 * result builder for the plate graph and reports the spectrum graph type; AvgSdCv subclasses
 * override the builder.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate
{
    public class SpectrumResultPlateViewModel : GraphResultPlateViewModel
    {
        /// <summary>
        /// resultLayout is dereferenced in the base-call arguments, so a null layout throws before
        /// any base construction happens.
        /// </summary>
        public SpectrumResultPlateViewModel(ResultLayoutViewModel resultLayout, global::Brimerel.MIP.UI.SessionModule.Layout.Model.Plate model, global::Brimerel.MIP.Platform.Domain.Well[,] wells, bool isMicroDrop, Models.WavelengthType wavelengthType, System.Guid viewId, bool useHeaders = true)
            : base(resultLayout, model, wells, isMicroDrop, wavelengthType, viewId, resultLayout.EventAggregator, useHeaders)
        {
        }

        protected override IGraphResultBuilder CreateGraphResultBuilder(IEnumerable<IKeyedSelectableItem> items)
        {
            return new SpectrumResultBuilder(items.Cast<IKeyedNumberFormatSelectableItem>(), _wavelengthType, ResultLayout);
        }

        /// <summary>
        /// Subclasses that do not override this keep the Spectrum graph type.
        /// </summary>
        protected override GraphType GetGraphType()
        {
            return GraphType.Spectrum;
        }
    }
}
