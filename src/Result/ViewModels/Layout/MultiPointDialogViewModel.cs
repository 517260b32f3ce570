/*
 * Shows a dialog of per-well, per-wavelength grids for a fixed set of selected multipoint wells.
 * SetResults stores the whole result list under a lock and keeps only results whose well
 * coordinate matches a selected well. It groups those by well and then by wavelength, creating one
 * grid view model the first time each pair appears, and hands each group to its grid. ClearResults
 * disposes and removes every grid, and UpdateWellInformation rebuilds each grid's well from the
 * current selection. The dialog's column and row counts come from the number of grids, laid out
 * three to a row.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm.Native;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.SessionModule.Layout.ViewModels;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Well;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.WellGrid;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    public class MultiPointDialogViewModel : ChildWindowViewModelBase<MultiPointDialogViewModel>
    {
        /// <summary>
        /// Holds the last full list passed to SetResults, including results for wells that are not
        /// selected; Results and HasResults read it, while SetResults and ClearResults change it
        /// under _lock.
        /// </summary>
        private readonly List<Brimerel.MIP.UI.SessionModule.Result.Models.Result> _results;
        private readonly object _lock = new object();

        public MultiPointDialogViewModel(WavelengthType wavelengthType, IEnumerable<MultipointResultWellViewModel> selectedWells, string title, System.Action<MultiPointDialogViewModel> acceptActionCallback, System.Guid viewId)
            : base(acceptActionCallback, viewId)
        {
            // Copied to a list because SetResults and UpdateWellInformation enumerate the
            // selection several times.
            SelectedWells = selectedWells.ToList();
            Title = title;
            WavelengthType = wavelengthType;

            _results = new List<Models.Result>();
            // Must stay an ObservableCollection, because SetResults casts MultiPointGrids back to
            // that type to insert and ClearResults casts it to IList to clear; any other
            // collection type would make those casts fail.
            MultiPointGrids = new ObservableCollection<MultipointWellWavelengthViewModel>();
        }

        public MultiPointDialogViewModel(WavelengthType wavelengthType, IEnumerable<MultipointResultWellViewModel> selectedWells, string title, System.Action<MultiPointDialogViewModel> acceptActionCallback, System.Action<MultiPointDialogViewModel> cancelActionCallback, System.Guid viewId)
            : base(acceptActionCallback, cancelActionCallback, viewId)
        {
            SelectedWells = selectedWells.ToList();
            Title = title;
            WavelengthType = wavelengthType;

            _results = new List<Models.Result>();
            MultiPointGrids = new ObservableCollection<MultipointWellWavelengthViewModel>();
        }

        public string Title
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public double MinValue
        {
            get { return Get<double>(); }
            set { Set(value); }
        }

        public double MaxValue
        {
            get { return Get<double>(); }
            set { Set(value); }
        }

        public WavelengthType WavelengthType
        {
            get { return Get<WavelengthType>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Caps the layout at three columns: 0 grids give 0, 2 give 2, and 5 give 3.
        /// </summary>
        public int MultiPointListColumns
        {
            get
            {
                int count = MultiPointGrids.Count();
                if (count >= 3)
                {
                    return 3;
                }
                return count;
            }
        }

        public int MultiPointListRows
        {
            // Uses the same width of three, so 5 grids give ceiling(5 / 3) = 2 rows and 0 grids
            // give 0.
            get { return (int)System.Math.Ceiling(((double)MultiPointGrids.Count()) / 3); }
        }

        public IEnumerable<MultipointResultWellViewModel> SelectedWells
        {
            get { return Get<IEnumerable<MultipointResultWellViewModel>>(); }
            private set { Set(value); }
        }

        public IEnumerable<MultipointWellWavelengthViewModel> MultiPointGrids
        {
            get { return Get<IEnumerable<MultipointWellWavelengthViewModel>>(); }
            private set { Set(value); }
        }

        public IEnumerable<Models.Result> Results
        {
            // Callers get a read-only wrapper over the stored list, so they cannot add to or
            // remove from it.
            get { return _results.AsReadOnly(); }
        }

        public bool HasResults
        {
            get { return _results.Any(); }
        }

        /// <summary>
        /// Accept stays enabled whether or not any results have been set.
        /// </summary>
        public override bool CanExecuteAcceptCommand()
        {
            return true;
        }

        public void SetResults(IEnumerable<Models.Result> results)
        {
            // With no selected wells this returns before touching _results, so previously stored
            // results are kept.
            if (!SelectedWells.Any())
            {
                return;
            }

            // Reuses the input when it is already a list, so a lazy sequence is not enumerated
            // twice (once for storing, once for filtering).
            var resultList = results as IList<Brimerel.MIP.UI.SessionModule.Result.Models.Result>
                             ?? results.ToList();

            lock (_lock)
            {
                _results.Clear();
                _results.AddRange(resultList);
            }

            // Keyed by coordinate so results can be matched by WellCoordinate; ToDictionary throws
            // if two selected wells share a coordinate.
            var wellDix = SelectedWells.ToDictionary(w => w.GetCoordinates());
            var resultsOfSelectedWells = resultList.Where(r => wellDix.ContainsKey(r.WellCoordinate));
            foreach (var wellResultGroup in resultsOfSelectedWells.GroupBy(r => r.WellCoordinate))
            {
                foreach (var wavelengthResultGroup in wellResultGroup.GroupBy(g => g.GetWavelength(WavelengthType)))
                {
                    MultipointResultWellViewModel well = wellDix[wellResultGroup.Key];

                    // Reuses an existing grid for this well and wavelength, so repeated calls
                    // update grids instead of duplicating them; a grid is added only when none
                    // matches, which keeps SingleOrDefault from seeing two.
                    var multipointGrid = MultiPointGrids.SingleOrDefault(g => Equals(wavelengthResultGroup.Key, g.Wavelength)
                                                                              && Equals(wellResultGroup.Key, g.Well.GetCoordinates()));

                    if (multipointGrid == null)
                    {
                        // The well grid's row count is passed as the number of points across the
                        // well's diameter.
                        multipointGrid = new MultipointWellWavelengthViewModel(well, wavelengthResultGroup.Key, ViewId, well.ResultWellGrid.Rows);

                        // The collection is bound to the view, so insertion runs through the
                        // dispatcher and keeps grids ordered by Title.
                        DispatcherHelper.ExecuteNow(() =>
                            ((ObservableCollection<MultipointWellWavelengthViewModel>)MultiPointGrids).AddSorted(multipointGrid, g => g.Title));

                        // Both layout properties are computed from the grid count, so their change
                        // notifications are raised by hand after each new grid.
                        OnPropertyChanged(() => MultiPointListColumns);
                        OnPropertyChanged(() => MultiPointListRows);
                    }

                    // Runs for both new and reused grids; the grid filters this group again by its
                    // own coordinate and wavelength.
                    multipointGrid.SetResults(wavelengthResultGroup.ToList());
                }
            }
        }

        internal void ClearResults()
        {
            lock (_lock)
            {
                _results.Clear();

                // Grids are disposed before the collection is cleared, since their references are
                // gone once it is emptied.
                MultiPointGrids.ForEach(g => g.Dispose());

                DispatcherHelper.ExecuteNow(() => ((IList<MultipointWellWavelengthViewModel>)MultiPointGrids).Clear());
            }

            OnPropertyChanged(() => MultiPointListColumns);
            OnPropertyChanged(() => MultiPointListRows);
        }

        internal void UpdateWellInformation()
        {
            // Keyed by the domain well Id; each grid's well Id must be among SelectedWells, or the
            // indexer below throws KeyNotFoundException.
            var midDict = SelectedWells.ToDictionary(w => w.Well.Id);

            foreach (var well in MultiPointGrids)
            {
                well.UpdateWellInformation(midDict[well.Well.Well.Id]);
            }
        }

        /// <summary>
        /// Disposes the grids only on explicit disposal and only while not yet disposed; the base
        /// call runs either way.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (MultiPointGrids != null)
                    {
                        MultiPointGrids.ForEach(g => g.Dispose());
                    }
                }
            }

            base.Dispose(disposing);
        }
    }
}
