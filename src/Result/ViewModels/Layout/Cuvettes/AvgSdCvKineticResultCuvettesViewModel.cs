using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Cuvettes
{
    /// <summary>
    /// Specific implemenation of <see cref="ResultCuvettesViewModel"/> for Average/SD/CV/Kinetic results.
    /// </summary>
    public class AvgSdCvKineticResultCuvettesViewModel : KineticResultCuvettesViewModel
    {
        /// <summary>
        /// Initializes the instance.
        /// </summary>
        /// <param name="resultLayout">Result layout view model that is parent of this instance.</param>
        /// <param name="wavelengthType">Selected wavelength type (Single or Pair)</param>
        /// <param name="viewId">Id of view which contains this view model.</param>
        public AvgSdCvKineticResultCuvettesViewModel(ResultLayoutViewModel resultLayout, WavelengthType wavelengthType, Guid viewId) : base(resultLayout, wavelengthType, viewId)
        {

        }

        /// <summary>
        /// The plate graph and the graph for each cuvette use the same iteration builder, so both
        /// show averaged kinetic iterations.
        /// </summary>
        protected override IGraphResultBuilder CreateGraphResultBuilder(IEnumerable<IKeyedSelectableItem> items)
        {
            return new AvgSdCvKineticIterationResultBuilder(items.Cast<IKeyedNumberFormatSelectableItem>(), _wavelengthType, ResultLayout);
        }


        /// <summary>
        /// A new builder is created on each call, so no builder state is shared between the plate
        /// graph and the cuvette graphs.
        /// </summary>
        protected override IGraphResultBuilder CreateCuvetteGraphResultBuilder(IEnumerable<IKeyedSelectableItem> items)
        {
            return new AvgSdCvKineticIterationResultBuilder(items.Cast<IKeyedNumberFormatSelectableItem>(), _wavelengthType, ResultLayout);
        }
    }
}
