/*
 * Shows one plate's results for the wavelength the user selects. UpdateSelectedWavelengthResults
 * keeps only this plate's results from the chosen wavelength and groups them by well coordinate.
 * It then clears each well and refills it under a shared lock. CreateResultBuilder supplies the
 * builder that the base class uses for its one-dimensional result view.
 */
using Microsoft.Practices.Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    public class AvgSdCvResultPlateViewModel : ResultPlateViewModel, IMultiWavelengthResultViewModel
    {
        /// <summary>
        /// Held around each well's clear-and-refill, so two overlapping updates cannot interleave
        /// on the same well.
        /// </summary>
        private readonly object _lock = new object();

        public AvgSdCvResultPlateViewModel(
            ResultLayoutViewModel resultLayout,            
            WellResultType resultType,
            Brimerel.MIP.UI.SessionModule.Layout.Model.Plate model,
            Platform.Domain.Well[,] wells,
            bool isMicroDrop,
            WavelengthType wavelengthType,
            Guid viewId,
            IEventAggregator eventAggregator,            
            bool useHeaders = true)
            : base(resultLayout, resultType, model, wells, isMicroDrop, wavelengthType, viewId, eventAggregator, useHeaders, true)
        {
        }

        public void UpdateSelectedWavelengthResults(WavelengthResultsViewModel wavelength)
        {
            // A null wavelength makes the whole chain null, so the ?? fallback gives an empty map
            // and every well ends up cleared. GroupBy yields one key per coordinate, so
            // ToDictionary cannot hit a duplicate key; for example, two results at one well become
            // a single two-item list.
            var resultsDict = wavelength?.Results
                .Where(r => r.PlateId == PlateId)
                .GroupBy(x => x.WellCoordinate)
                .ToDictionary(g => g.Key, g => g.ToList()) ?? new Dictionary<WellCoordinate, List<Models.Result>>();

            // Every entry in Wells must be a ResultWellViewModel, or Cast throws during iteration.
            foreach (var child in Wells.Cast<ResultWellViewModel>())
            {
                lock (_lock)
                {
                    // Clearing comes first, so a well with no results for this wavelength does not
                    // keep the previous wavelength's values.
                    child.ClearResults(false);
                    var coords = child.GetCoordinates();
                    var results = new List<Models.Result>();
                    if (resultsDict.ContainsKey(coords))
                    {
                        results = resultsDict[coords];
                    }

                    if (results.Any())
                    {
                        child.AddResults(results);
                    }
                }
            }
        }

        /// <summary>
        /// Items are cast lazily, so an item that does not implement
        /// IKeyedNumberFormatSelectableItem throws only when the builder enumerates it.
        /// </summary>
        protected override IOneDimensionalResultBuilder CreateResultBuilder(
            IEnumerable<IKeyedSelectableItem> items)
        {
            return new AvgSdCvResultBuilder(
                items.Cast<IKeyedNumberFormatSelectableItem>(),
                _wavelengthType);
        }
    }
}
