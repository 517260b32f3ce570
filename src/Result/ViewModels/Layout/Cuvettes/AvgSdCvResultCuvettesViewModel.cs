/*
 * Lays out average/SD/CV results on cuvettes and can swap every cuvette's results for those of a
 * chosen wavelength. UpdateSelectedWavelengthResults groups that wavelength's results by plate id,
 * then clears each cuvette and refills it with the group whose key equals the cuvette's PlateId.
 * Cuvettes use the Stack well result type, and the builder reads the wavelength type from the
 * parent layout when it is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Cuvettes
{
    /// <summary>
    /// Specific implemenation of <see cref="ResultCuvettesViewModel"/> for avg/SD/CV results.
    /// </summary>
    public class AvgSdCvResultCuvettesViewModel : ResultCuvettesViewModel, IMultiWavelengthResultViewModel
    {
        /// <summary>
        /// Held only around each cuvette's clear-and-refill, so two calls on this instance cannot
        /// interleave on one cuvette.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Intiializes the instance.
        /// </summary>
        /// <param name="resultLayout">Result layout view model that is parent of this instance.</param>
        /// <param name="viewId">Id of view which contains this view model.</param>
        public AvgSdCvResultCuvettesViewModel(ResultLayoutViewModel resultLayout, Guid viewId) : base(resultLayout, WellResultType.Stack, viewId, resultLayout.EventAggregator)
        {

        }

        public void UpdateSelectedWavelengthResults(WavelengthResultsViewModel wavelength)
        {
            // A null wavelength yields an empty map, so every cuvette is only cleared; results
            // with PlateId A, A, B become {A: 2 results, B: 1}.
            Dictionary<Guid, List<Models.Result>> resultsByPlate = wavelength != null
                ? wavelength.Results.GroupBy(x => x.PlateId).ToDictionary(g => g.Key, g => g.ToList())
                : new Dictionary<Guid, List<Models.Result>>();

            foreach (var cuvetteViewModel in Cuvettes.Cast<ResultCuvetteViewModel>())
            {
                lock (_lock)
                {
                    // Clearing comes first, so a cuvette without a matching group ends up empty
                    // instead of keeping old results.
                    cuvetteViewModel.ClearResults();
                    var cuvetteId = cuvetteViewModel.PlateId;
                    var resultsList = new List<Models.Result>();
                    if (resultsByPlate.ContainsKey(cuvetteId))
                    {
                        resultsList = resultsByPlate[cuvetteId];
                    }

                    if (resultsList.Any())
                    {
                        cuvetteViewModel.AddResults(resultsList);
                    }
                }
            }
        }

        protected override IOneDimensionalResultBuilder CreateResultBuilder(IEnumerable<IKeyedSelectableItem> items)
        {
            // The wavelength type is read from ResultLayout each time a builder is made, not fixed
            // at construction.
            return new AvgSdCvResultBuilder(items.Cast<IKeyedNumberFormatSelectableItem>(), ResultLayout.WavelengthType);
        }
    }
}
