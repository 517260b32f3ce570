using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Cuvettes
{
    /// <summary>
    /// Specific implemenation of <see cref="ResultCuvettesViewModel"/> for Standard Curve results.
    /// </summary>
    public class StandardCurveResultCuvettesViewModel : ResultCuvettesViewModel
    {
        /// <summary>
        /// Initializes the instance.
        /// </summary>
        /// <param name="resultLayout">Result layout view model that is parent of this instance.</param>
        /// <param name="viewId">Id of view which contains this view model.</param>
        public StandardCurveResultCuvettesViewModel(ResultLayoutViewModel resultLayout, Guid viewId) : base(resultLayout, WellResultType.Stack, viewId, resultLayout.EventAggregator)
        {

        }

        /// <summary>
        /// Standard-curve cuvettes use stacked wells together with a standard-curve builder; items
        /// must implement IKeyedNumberFormatSelectableItem, or Cast throws when the sequence is
        /// enumerated.
        /// </summary>
        protected override IOneDimensionalResultBuilder CreateResultBuilder(IEnumerable<IKeyedSelectableItem> items)
        {
            return new StandardCurveResultBuilder(items.Cast<IKeyedNumberFormatSelectableItem>(), ResultLayout.WavelengthType);
        }
    }
}
