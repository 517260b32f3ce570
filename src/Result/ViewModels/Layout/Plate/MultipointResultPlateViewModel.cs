using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm.Native;
using Microsoft.Practices.Prism.Events;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Well;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate
{
    using Model = Brimerel.MIP.UI.SessionModule.Layout.Model;
    using Plate = Brimerel.MIP.UI.SessionModule.Layout.Model.Plate;
    using Well = Brimerel.MIP.Platform.Domain.Well;

    /// <summary>
    /// Specific Multipoint view model for <see cref="ResultPlateView"/>, it contains view model wells for wells.
    /// Inherited from <see cref="ResultPlateViewModel"/>.
    /// </summary>
    public class MultipointResultPlateViewModel : ResultPlateViewModel
    {
        #region Fields
        /// <summary>
        /// Multipoint results list.
        /// </summary>
        protected List<Models.Result> _results;

        /// <summary>
        /// Helper object providing lock for <see cref="_results"/> list.
        /// </summary>
        private readonly object _resultLock = new object();

        /// <summary>
        /// PlateTemplate of this result plate
        /// </summary>
        private readonly PlateTemplate _plateTemplate;

        /// <summary>
        /// Indicates whether this view model is in disposing process.
        /// </summary>
        private bool _isDisposing;

        /// <summary>
        /// Amount of Cells-Points in the Well
        /// </summary>
        private int _wellDiameterPointCount;

        #endregion

        /// <summary>
        /// Ctor for Multipoint plate view model.
        /// </summary>
        /// <param name="resultLayout"><see cref="ResultLayoutViewModel"/> that is parent of this instance.</param>
        /// <param name="model"><see cref="Plate"/> that containes layout information for this instance.</param>
        /// <param name="wells">Result <see cref="Well"/> matrix for init the instance.</param>
        /// <param name="plateTemplate">The PlateTemplate used for this result plate</param>
        /// <param name="wavelengthType">Indicates what number of wavelengths is used for results.</param>
        /// <param name="viewId">Id of this result view.</param>
        /// <param name="eventAggregator">Event aggregator used for communication pusposes.</param>
        /// <param name="useHeaders">Indicates whether headers should be shown or not.</param>
        /// <param name="wellDiameterPointCount">Amount of Cells-Points in the Well</param>
        public MultipointResultPlateViewModel(ResultLayoutViewModel resultLayout, Plate model, Well[,] wells, PlateTemplate plateTemplate, WavelengthType wavelengthType, Guid viewId, IEventAggregator eventAggregator, bool useHeaders = true, int wellDiameterPointCount = 7)
            : base(resultLayout, WellResultType.Other, model, wells, plateTemplate.Type == PlateTemplateType.Microplate, wavelengthType == WavelengthType.None ? WavelengthType.Pair : wavelengthType, viewId, eventAggregator, useHeaders, false)
        {
            if (plateTemplate == null)
            {
                throw new ArgumentNullException("plateTemplate");
            }

            if (wavelengthType == WavelengthType.None)
            {
                wavelengthType = WavelengthType.Pair;
            }

            _isDisposing = false;
            MultipointDialogs = new ObservableCollection<MultiPointDialogViewModel>();
            OpenMultipointDialogCommand = new RelayCommand(OpenMultipointDialog, CanOpenMultipointDialog);
            _plateTemplate = plateTemplate;
            _results = new List<Models.Result>();
            _wellDiameterPointCount = wellDiameterPointCount;
            CreateWellWrappers();
        }

        #region Public properties

        /// <summary>
        /// Command for Open Multipoint dialog for selected Wells.
        /// </summary>
        public RelayCommand OpenMultipointDialogCommand
        {
            get { return Get<RelayCommand>("OpenMultipointDialogCommand"); }
            private set { Set(value, "OpenMultipointDialogCommand"); }
        }

        /// <summary>
        /// Indicates whether there are any dialogs attached.
        /// </summary>
        public bool HasMultipointDialogs
        {
            get { return MultipointDialogs.Any(); }
        }
        #endregion

        #region IResultPlateViewModel methods

        /// <summary>
        /// Adds given <see cref="Result"/> collection to this view model instance.
        /// </summary>
        /// <param name="results">Collection of <see cref="Result"/> to be added</param>
        /// <param name="addToWells">Indicates whether to add the results  to the well view model instances.</param>
        public override void AddResults(IEnumerable<Models.Result> results, bool addToWells)
        {
            if (results == null)
            {
                throw new ArgumentNullException("results");
            }
            IList<Models.Result> newResults = results as IList<Models.Result> ?? results.ToList();
            // Groups the incoming results by well so that only wells that received data are
            // refreshed later; a duplicate coordinate just joins its group.
            Dictionary<WellCoordinate, IGrouping<WellCoordinate, Models.Result>> oldByWell = newResults.GroupBy(r => r.WellCoordinate).ToDictionary(g => g.Key);
            bool isFirstData = _results.Any();
            // The lock guards only the list update; the reads in CanOpenMultipointDialog and
            // OpenMultipointDialog take no lock.
            lock (_resultLock)
            {
                _results.AddRange(newResults);
            }

            // Min and max are captured before the base call, which recalculates them from the
            // added results.
            double oldMin = MinValue;
            double oldMax = MaxValue;

            //Adding results along with SetResults through ResultWell fires OnResultChanged event and calls UpdateWellMapColors
            base.AddResults(newResults, addToWells);

            // If the value range moved, every well must be redrawn, not just the ones with new
            // data, because their colours depend on the range.
            bool forceRefresh = (!Equals(oldMin, MinValue) || !Equals(oldMax, MaxValue));

            // Enablement depends on _results being non-empty, so it must be re-evaluated after
            // every addition.
            DispatcherHelper.ExecuteNow(() => OpenMultipointDialogCommand.RaiseCanExecuteChanged());

            //Delete results from Multipoint Dialogs if its the first addition of data 
            if (!isFirstData)
            {
                if (MultipointDialogs.Any(d => d.HasResults))
                {
                    MultipointDialogs.ForEach(d => d.ClearResults());
                }
            }

            //Add new/modified result to all open Multipoint Dialogs
            foreach (MultiPointDialogViewModel multipointDialog in MultipointDialogs)
            {
                // Each dialog receives the whole accumulated list, not only the new batch.
                multipointDialog.SetResults(_results);
            }
            
            // When addToWells is false, the plate and its dialogs are still updated, but no well
            // view model receives the results.
            if (!addToWells)
            {
                return;
            }

            //Set results only to Wells which results were changed
            foreach (MultipointResultWellViewModel well in Wells.Cast<MultipointResultWellViewModel>())
            {
                if (forceRefresh || oldByWell.ContainsKey(well.GetCoordinates()))
                {
                    // Each well gets the full list and is expected to pick out its own
                    // coordinates.
                    well.SetResults(_results);
                }
            }
        }

        /// <summary>
        /// Clears loaded <see cref="Result"/>.
        /// </summary>
        /// <param name="notFromDialogs">If true clears all results, if false clears only results from this view model.</param>
        public override void ClearResults(bool notFromDialogs = false)
        {
            // The base class clears first; the local list is emptied after that, under the same
            // lock used for adding.
            base.ClearResults(notFromDialogs);
            lock (_resultLock)
            {
                _results.Clear();
            }

            DispatcherHelper.ExecuteNow(() => OpenMultipointDialogCommand.RaiseCanExecuteChanged());

            foreach (MultiPointDialogViewModel multipointDialog in MultipointDialogs)
            {
                // When notFromDialogs is true, open dialogs keep what they show and only this
                // plate is cleared.
                if (!notFromDialogs)
                {
                    multipointDialog.ClearResults();
                }
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Creates collection of well view models based on given layout.
        /// </summary>
        /// <param name="index">Zero base index of well</param>
        /// <param name="column">Zero base column of well</param>
        /// <param name="row">Zero base row of well.</param>
        /// <returns>Well view model matching given index.</returns>
        protected override WellViewModel CreateWellViewModel(int index, int column, int row)
        {
            // Each well owns a one-dimensional builder that lists only that well, using the
            // plate's wavelength type.
            MultipointResultWellViewModel model = new MultipointResultWellViewModel(this, _plateTemplate, index, column, row, ViewId, _wellDiameterPointCount);
            model.ResultBuilder = new OneDimensionalResultBuilder(new List<IKeyedNumberFormatSelectableItem> { model }, _wavelengthType);
            return model;
        }

        /// <summary>
        /// Creates collection of well view models based on given layout.
        /// </summary>
        /// <param name="index">Zero base index of well</param>
        /// <param name="well"><see cref="Well"/> layout that containes information how to create well view model.</param>
        /// <returns>Well view model matching given index.</returns>
        protected override WellViewModel CreateWellViewModel(int index, Model.Well well)
        {
            MultipointResultWellViewModel model = new MultipointResultWellViewModel(this, _plateTemplate, well, index, ViewId, _wellDiameterPointCount);
            model.ResultBuilder = new OneDimensionalResultBuilder(new List<IKeyedNumberFormatSelectableItem> { model }, _wavelengthType);
            return model;
        }

        /// <summary>
        /// Fires command for open Multipoint dialog.
        /// </summary>
        /// <param name="param">Command parameters.</param>
        protected virtual void OpenMultipointDialog(object param)
        {
            // The cast succeeds only while the dialog collection is the ObservableCollection
            // created in the constructor; otherwise nothing opens.
            ObservableCollection<MultiPointDialogViewModel> dialogs = MultipointDialogs as ObservableCollection<MultiPointDialogViewModel>;
            if (dialogs != null && _results.Any())
            {
                //Action for deleting dialog when Close/Cancel is selected
                Action<MultiPointDialogViewModel> deleteCallback = d =>
                {
                    // Once disposing has started, the callback leaves the collection alone, so
                    // Dispose can iterate it safely while dialogs close.
                    if (_isDisposing)
                    {
                        return;
                    }
                    d.IsOpen = false;
                    dialogs.Remove(d);
                    OnPropertyChanged(() => HasMultipointDialogs);
                };
                // Wells without data are left out, matching the rule in CanOpenMultipointDialog.
                List<MultipointResultWellViewModel> wellsForDialog = SelectedWells.Where(w => w.HasData).Cast<MultipointResultWellViewModel>().ToList();
                var newDialog = new MultiPointDialogViewModel(_wavelengthType, wellsForDialog, GetDialogTitle(), deleteCallback, deleteCallback, ViewId)
                {
                    MinValue = MinValue,
                    MaxValue = MaxValue,
                };
                newDialog.SetResults(_results);
                dialogs.Add(newDialog);
                OnPropertyChanged(() => HasMultipointDialogs);
                // The dialog is passed to its own accept callback, which deleteCallback then
                // removes from the collection.
                newDialog.AcceptCallBackParameter = newDialog;
                // Opening is queued in the background, so the dialog becomes visible only after it
                // is already in the collection.
                DispatcherHelper.ExecuteInBackground(() => newDialog.IsOpen = true);
            }
        }

        /// <summary>
        /// Updates minimum and maximum values based on currently processed results.
        /// </summary>
        protected override void UpdateMinMaxValues()
        {
            base.UpdateMinMaxValues();
            // Dialog ranges are synced only once the plate builder actually holds results; with no
            // results the dialogs keep their last range.
            if (ResultBuilder != null && ResultBuilder.Results.Any())
            {
                MultipointDialogs.ForEach(d =>
                {
                    d.MinValue = MinValue;
                    d.MaxValue = MaxValue;
                });
            }
        }

        /// <summary>
        /// This method is call on selecting or unselecting well view models.
        /// </summary>
        /// <param name="selection">List of currently selected view model wells.</param>
        protected override void OnNotifySelectionChange(IList<ISelectableItem> selection)
        {
            base.OnNotifySelectionChange(selection);
            OpenMultipointDialogCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Callback on result entity name changes.
        /// </summary>
        protected override void OnResultEntityNameChanged()
        {
            base.OnResultEntityNameChanged();
            // Dialog titles are built from the result entity and session names, so they are
            // rebuilt whenever either name changes.
            MultipointDialogs.ForEach(d => d.Title = GetDialogTitle());
        }

        /// <summary>
        /// Callback on session name changes.
        /// </summary>
        protected override void OnSessionNameChanged()
        {
            base.OnSessionNameChanged();
            MultipointDialogs.ForEach(d => d.Title = GetDialogTitle());
        }

        protected override void OnWellsUpdated(IEnumerable<WellViewModel> updatedWells)
        {
            base.OnWellsUpdated(updatedWells);

            // ToDictionary throws if two updated wells share a Well.Id.
            var updatedDix = updatedWells.ToDictionary(w => w.Well.Id);
            foreach (MultiPointDialogViewModel dialog in MultipointDialogs)
            {
                // Only dialogs showing at least one updated well refresh their well information.
                if (dialog.SelectedWells.Any(w => updatedDix.ContainsKey(w.Well.Id)))
                {
                    dialog.UpdateWellInformation();
                }
            }
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        /// <param name="disposing">Indicates whether underlying unmanaged resources should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Set before disposing the dialogs so their close callbacks do not change
                    // MultipointDialogs while ForEach walks it.
                    _isDisposing = true;
                    if (MultipointDialogs != null && MultipointDialogs.Any())
                    {
                        MultipointDialogs.ForEach(d => d.Dispose());
                    }
                }
            }
            // Always called, even when already disposed, so the base class makes its own _disposed
            // check.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Indicates whether command for opening Multipoint dialog is enabled or disabled.
        /// </summary>
        /// <param name="param">Command parameters.</param>
        /// <returns>True if dialog can be opened, false otherwise.</returns>
        protected bool CanOpenMultipointDialog(object param)
        {
            // Both conditions are needed: at least one result has been loaded, and at least one
            // selected well has data.
            return _results.Any() && SelectedWells.Any(w => w.HasData);
        }
        #endregion
    }
}
