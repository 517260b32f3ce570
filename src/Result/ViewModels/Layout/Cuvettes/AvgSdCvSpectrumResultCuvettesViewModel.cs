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
    /// Specific implemenation of <see cref="ResultCuvettesViewModel"/> for Average/SD/CV/Spectrum results.
    /// </summary>
    public class AvgSdCvSpectrumResultCuvettesViewModel : SpectrumResultCuvettesViewModel
    {
        /// <summary>
        /// Initializes the instance.
        /// </summary>
        /// <param name="resultLayout">Result layout view model that is parent of this instance.</param>
        /// <param name="wavelengthType">Selected wavelength type (Single or Pair)</param>
        /// <param name="viewId">Id of view which contains this view model.</param>
        public AvgSdCvSpectrumResultCuvettesViewModel(ResultLayoutViewModel resultLayout, WavelengthType wavelengthType, Guid viewId) : base(resultLayout, wavelengthType, viewId)
        {

        }

        protected override IGraphResultBuilder CreateGraphResultBuilder(IEnumerable<IKeyedSelectableItem> items)
        {
            return new AvgSdCvSpectrumResultBuilder(items.Cast<IKeyedNumberFormatSelectableItem>(), _wavelengthType, ResultLayout);
        }
    }
}
