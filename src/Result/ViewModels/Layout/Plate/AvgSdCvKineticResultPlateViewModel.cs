/*
 * Configures a kinetic result plate whose graphs show average, SD and CV values. The plate-level
 * graph builder and the per-well graph builder are both AvgSdCv kinetic variants, and both get
 * this plate's wavelength type and result layout. The constructor only forwards its arguments to
 * the kinetic base plate.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate
{
    public class AvgSdCvKineticResultPlateViewModel : KineticResultPlateViewModel
    {
        public AvgSdCvKineticResultPlateViewModel(ResultLayoutViewModel resultLayout, global::Brimerel.MIP.UI.SessionModule.Layout.Model.Plate model, global::Brimerel.MIP.Platform.Domain.Well[,] wells, bool isMicroDrop,
            Models.WavelengthType wavelengthType, System.Guid viewId, bool useHeaders = true)
            : base(resultLayout, model, wells, isMicroDrop, wavelengthType, viewId, useHeaders)
        {
        }

        /// <summary>
        /// Builds the plate graph's builder. Cast is lazy, so an item that is not an
        /// IKeyedNumberFormatSelectableItem throws InvalidCastException only once the builder
        /// enumerates it.
        /// </summary>
        protected override IGraphResultBuilder CreateGraphResultBuilder(IEnumerable<IKeyedSelectableItem> items)
        {
            return new AvgSdCvKineticResultBuilder(items.Cast<IKeyedNumberFormatSelectableItem>(), _wavelengthType, ResultLayout);
        }

        /// <summary>
        /// The single-well graph uses the iteration builder rather than the plate-level kinetic
        /// builder.
        /// </summary>
        protected override IGraphResultBuilder CreateWellGraphResultBuilder(IEnumerable<IKeyedSelectableItem> items)
        {
            return new AvgSdCvKineticIterationResultBuilder(items.Cast<IKeyedNumberFormatSelectableItem>(), _wavelengthType, ResultLayout);
        }

        /// <summary>
        /// Reports the graph type as iteration by wavelength, replacing the kinetic base's choice.
        /// </summary>
        protected override GraphType GetGraphType()
        {
            return GraphType.KineticIterationWavelength;
        }
    }
}
