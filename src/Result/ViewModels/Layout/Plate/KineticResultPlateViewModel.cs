/*
 * Supplies the kinetic-specific pieces of a graph result plate: the base class gets the builder
 * for the plate-wide graph, the builder for a single well's graph and the graph type from these
 * overrides. The constructor hands every argument to the base and takes the event aggregator from
 * the result layout.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate
{
    public class KineticResultPlateViewModel:GraphResultPlateViewModel
    {

        public KineticResultPlateViewModel(ResultLayoutViewModel resultLayout, Brimerel.MIP.UI.SessionModule.Layout.Model.Plate model, Brimerel.MIP.Platform.Domain.Well[,] wells, bool isMicroDrop,WavelengthType wavelengthType, System.Guid viewId, bool useHeaders = true)
            : base(resultLayout, model, wells, isMicroDrop, wavelengthType, viewId, resultLayout.EventAggregator,useHeaders)
        {
            
        }

        #region Methods

        protected override IGraphResultBuilder CreateGraphResultBuilder(IEnumerable<IKeyedSelectableItem> items)
        {
            // Items are cast lazily to IKeyedNumberFormatSelectableItem, so every item passed in
            // must implement it or enumerating them throws InvalidCastException.
            return new KineticResultBuilder(items.Cast<IKeyedNumberFormatSelectableItem>(), this._wavelengthType, ResultLayout);
        }

        protected override IGraphResultBuilder CreateWellGraphResultBuilder(IEnumerable<IKeyedSelectableItem> items)
        {

            // Per-well graphs use the iteration builder, fed with the same wavelength type and
            // layout as the plate-wide builder.
            return new KineticIterationResultBuilder(items.Cast<IKeyedNumberFormatSelectableItem>(),this._wavelengthType, this.ResultLayout);
        }

        protected override GraphType GetGraphType()
        {
            return GraphType.KineticWavelength;
        }


        #endregion
    }
}
