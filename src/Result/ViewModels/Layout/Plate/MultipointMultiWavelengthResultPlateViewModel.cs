/*
 * Displays multipoint results for one selected wavelength across the plate's wells.
 * UpdateSelectedWavelengthResults groups the selection's results by well coordinate and, for each
 * well with data, either replaces the well's results or appends those it does not yet show. The
 * previous selection, kept in _currentWavelength, decides between the two.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Well;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate
{
    public class MultipointMultiWavelengthResultPlateViewModel : MultipointResultPlateViewModel,
        IMultiWavelengthResultViewModel
    {
        #region Fields

        /// <summary>
        /// Last selection passed in; the next call compares against it to tell a changed wavelength
        /// from the same one.
        /// </summary>
        private WavelengthResultsViewModel _currentWavelength;

        #endregion

        public MultipointMultiWavelengthResultPlateViewModel(ResultLayoutViewModel resultLayout, Brimerel.MIP.UI.SessionModule.Layout.Model.Plate model,
            Brimerel.MIP.Platform.Domain.Well[,] wells, Brimerel.MIP.Platform.Domain.PlateTemplate plateTemplate,
            WavelengthType wavelengthType,
            System.Guid viewId,
            bool useHeaders = true,
            int wellDiameterPointCount = 7)
            : base(resultLayout, model,
                wells, plateTemplate,
                wavelengthType,
                viewId, resultLayout.EventAggregator, useHeaders, wellDiameterPointCount)
        {
        }

        #region Public Methods

        public void UpdateSelectedWavelengthResults(WavelengthResultsViewModel wavelength)
        {
            var previousWavelength = this._currentWavelength;

            this._currentWavelength = wavelength;
            // A null wavelength yields an empty dictionary, so every data well gets an empty list,
            // and since the selection is null, SetResults is called with it.
            var wavelengthResults = wavelength != null ? wavelength.Results
                .GroupBy(r => r.WellCoordinate)
                .ToDictionary(g => g.Key, g => g.ToList()) : new Dictionary<WellCoordinate, List<Models.Result>>();

            foreach (var well in Wells.Where(w => w.HasData).Cast<MultipointResultWellViewModel>())
            {
                var coordinates = well.GetCoordinates();
                var wellResults = wavelengthResults.ContainsKey(coordinates)
                    ? wavelengthResults[coordinates]
                    : new List<Models.Result>();

                // Results the well already shows are removed first from the set to append. For a
                // changed selection the full set is used as the replacement.
                var newResults = wellResults.ToList().Except(well.Results).ToList();

                // A null or different selection replaces the well's contents outright, even with
                // an empty list; the same selection appends only newResults and does nothing when
                // there are none.
                if (_currentWavelength == null || !Equals(previousWavelength, _currentWavelength))
                {
                    well.SetResults(wellResults);
                }
                else if (newResults.Any())
                {
                    well.AddResults(newResults);
                }
            }

        }
        #endregion

    }
}
