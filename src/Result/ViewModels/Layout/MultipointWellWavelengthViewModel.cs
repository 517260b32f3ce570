/*
 * Represents one grid in the multipoint dialog: a private copy of a selected well plus its well
 * grid, tied to one wavelength. The constructor builds the copy from the source well's container,
 * template, domain well and index with the given point count, and gives it a one-dimensional
 * result builder for the wavelength's type. SetResults narrows the incoming results to this well
 * and wavelength and passes them, with the copy and the grid, to
 * MultipointResultWellViewModel.SetResults. UpdateWellInformation swaps in a fresh copy and title
 * from a newer well view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Well;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.WellGrid;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    public class MultipointWellWavelengthViewModel : ViewModelBase
    {
        /// <summary>
        /// Kept so UpdateWellInformation can rebuild the well copy with the same point count the
        /// constructor used.
        /// </summary>
        private int _wellDiameterPointCount;

        public MultipointWellWavelengthViewModel(MultipointResultWellViewModel well, Wavelength wavelength, Guid viewId, int wellDiameterPointCount)
            : base(viewId)
        {
            Well = new MultipointResultWellViewModel(well.Container, well.PlateTemplate, well.Well, well.Index, viewId, wellDiameterPointCount);
            Well.ResultBuilder = new OneDimensionalResultBuilder(new List<IKeyedNumberFormatSelectableItem>() { Well }, wavelength.WavelengthType, false);
            // The grid is built from the source well, not the copy, and the cast requires the
            // source well's Container to be a MultipointResultPlateViewModel or it throws
            // InvalidCastException.
            WellGrid = new ResultWellGridViewModel((MultipointResultPlateViewModel)well.Container, well, viewId, wellDiameterPointCount);
            Wavelength = wavelength;
            // The dialog sorts its grids by this title, made of the well's ItemKey, a dash and the
            // wavelength's string form.
            Title = string.Format("{0} - {1}", Well.ItemKey, Wavelength);
            _wellDiameterPointCount = wellDiameterPointCount;
        }

        public string Title
        {
            get { return Get<string>(); }
            private set { Set(value); }
        }

        public MultipointResultWellViewModel Well
        {
            get { return Get<MultipointResultWellViewModel>(); }
            private set { Set(value); }
        }

        public ResultWellGridViewModel WellGrid
        {
            get { return Get<ResultWellGridViewModel>(); }
            private set { Set(value); }
        }

        public Wavelength Wavelength
        {
            get { return Get<Wavelength>(); }
            private set { Set(value); }
        }

        public void SetResults(IEnumerable<Brimerel.MIP.UI.SessionModule.Result.Models.Result> results)
        {
            var coordinate = Well.GetCoordinates();
            // Filters again by coordinate and by wavelength of the same type, so a caller may pass
            // a wider list than this grid needs.
            var resultList = results.Where(r => Equals(coordinate, r.WellCoordinate)
                                                && Equals(Wavelength, r.GetWavelength(Wavelength.WavelengthType))).ToList();

            MultipointResultWellViewModel.SetResults(Well, WellGrid, resultList);
        }

        public void UpdateWellInformation(MultipointResultWellViewModel well)
        {
            Title = string.Format("{0} - {1}", well.ItemKey, Wavelength);
            // Only the well copy and the title are rebuilt; WellGrid and Wavelength stay as they
            // were.
            Well = new MultipointResultWellViewModel(well.Container, well.PlateTemplate, well.Well, well.Index, ViewId, _wellDiameterPointCount);
            Well.ResultBuilder = new OneDimensionalResultBuilder(new List<IKeyedNumberFormatSelectableItem>() { Well }, Wavelength.WavelengthType, false);
        }

        /// <summary>
        /// Disposes the grid before the well, and only on explicit disposal while not yet disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (WellGrid != null)
                    {
                        WellGrid.Dispose();
                    }

                    if (Well != null)
                    {
                        Well.Dispose();
                    }
                }
            }

            base.Dispose(disposing);
        }
    }
}
