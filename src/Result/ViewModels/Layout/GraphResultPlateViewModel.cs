using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm.Native;
using Microsoft.Practices.Prism.Events;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Well;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using ResultModels = Brimerel.MIP.UI.SessionModule.Result.Models;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    public abstract class GraphResultPlateViewModel : ResultPlateViewModel, IValueRangeContainer
    {
        #region Private and Protected Members

        private static int _graphIndex;

        private bool _updatingAll;

        private bool _isDisposing;

        #endregion

        protected GraphResultPlateViewModel(
            ResultLayoutViewModel resultLayout,
            SessionModule.Layout.Model.Plate model,
            Brimerel.MIP.Platform.Domain.Well[,] wells,
            bool isMicroDrop,
            ResultModels.WavelengthType wavelengthType,
            Guid viewId,
            IEventAggregator eventAggregator,
            bool useHeaders = true)
            : base(resultLayout, WellResultType.Graph, model, wells, isMicroDrop, wavelengthType, viewId, eventAggregator, useHeaders)
        {
            if (resultLayout == null)
            {
                throw new ArgumentNullException("resultLayout");
            }
            if (wavelengthType == ResultModels.WavelengthType.None)
            {
                // Replaces None with Pair only in the local parameter; the base constructor has
                // already received the original value.
                wavelengthType = ResultModels.WavelengthType.Pair;
            }
            _isDisposing = false;
            _updatingAll = false;
            GraphDialogs = new ObservableCollection<GraphDialogViewModel>();
            OpenGraphCommand = new RelayCommand(OpenGraph, CanOpenGraph);
            OpenRangeSpecificGraphCommand = new RelayCommand(this.OpenRangeSpecificGraph, CanOpenGraph);
        }

        #region Public Properties

        /// <summary>
        /// Current graph result builder associated with this plate.
        /// </summary>
        /// <value>The graph result builder.</value>
        public IGraphResultBuilder GraphResultBuilder
        {
            get { return Get<IGraphResultBuilder>("GraphResultBuilder"); }
            internal set { Set<IGraphResultBuilder>(value, "GraphResultBuilder"); }
        }

        /// <summary>
        /// Graph result builder for just the newest well.
        /// </summary>
        /// <value>The graph result builder.</value>
        public IGraphResultBuilder WellGraphResultBuilder
        {
            get { return Get<IGraphResultBuilder>("WellGraphResultBuilder"); }
            internal set { Set<IGraphResultBuilder>(value, "WellGraphResultBuilder"); }
        }

        /// <summary>
        /// Command to open a graph for the selected results.
        /// </summary>
        /// <value>The open graph command.</value>
        public RelayCommand OpenGraphCommand
        {
            get { return Get<RelayCommand>("OpenGraphCommand"); }
            private set { Set<RelayCommand>(value, "OpenGraphCommand"); }
        }

        /// <summary>
        /// Command to open a range specific graph for the selected results.
        /// </summary>
        /// <value>The open range specific graph command.</value>
        public RelayCommand OpenRangeSpecificGraphCommand
        {
            get { return Get<RelayCommand>("OpenRangeSpecificGraphCommand"); }
            private set { Set<RelayCommand>(value, "OpenRangeSpecificGraphCommand"); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has graph dialogs.
        /// </summary>
        /// <value><c>true</c> if this instance has graph dialogs; otherwise, <c>false</c>.</value>
        public bool HasGraphDialogs => GraphDialogs.Any();

        /// <summary>
        /// Determines whether this plate is three dimensional.
        /// </summary>
        /// <value><c>true</c> if this instance is three dimensional; otherwise, <c>false</c>.</value>
        public virtual bool IsThreeDimensional => false;

        /// <summary>
        /// Shown only for two-dimensional, non-spectral, multi-wavelength layouts.
        /// </summary>
        public bool IsRangeSpecificCommandVisible => !IsThreeDimensional && !ResultLayout.IsSpectral && ResultLayout.IsMultiWavelength;

        #endregion

        #region IValueRangeContainer Implementation

        /// <summary>
        /// Gets the min Y value.
        /// </summary>
        /// <value>The min Y value.</value>
        public double MinYValue => GraphResultBuilder?.GetMinYValue() ?? 0;

        /// <summary>
        /// Gets the max Y value.
        /// </summary>
        /// <value>The max Y value.</value>
        public double MaxYValue => GraphResultBuilder?.GetMaxYValue() ?? 1;

        /// <summary>
        /// Gets the min X value.
        /// </summary>
        /// <value>The min X value.</value>
        public double MinXValue => GraphResultBuilder?.GetMinXValue() ?? 0;

        /// <summary>
        /// Gets the max X value.
        /// </summary>
        /// <value>The max X value.</value>
        public double MaxXValue => GraphResultBuilder?.GetMaxXValue() ?? 1;

        #endregion

        #region Overrides

        /// <summary>
        /// Adds the results.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <param name="updateWells">if set to <c>true</c> [update wells].</param>
        public override void AddResults(IEnumerable<ResultModels.Result> results, bool updateWells)
        {
            if (results == null)
            {
                throw new ArgumentNullException("results");
            }

            // Materialised once because the list is enumerated by both builders, the graphs and
            // the grouping; a lazy query would be re-run each time.
            IList<ResultModels.Result> resultList = results as IList<ResultModels.Result> ?? results.ToList();

            // An empty batch changes nothing, so builders are not created and commands are not
            // re-evaluated.
            if (!resultList.Any())
            {
                return;
            }

            // We need these here to initialize in case this is the first result added
            if (GraphResultBuilder == null)
            {
                GraphResultBuilder = CreateGraphResultBuilder(Wells);
            }

            if (WellGraphResultBuilder == null)
            {
                WellGraphResultBuilder = CreateWellGraphResultBuilder(Wells);
            }

            // Check if there were already have results in our graph.
            bool hadResults = GraphResultBuilder.HasResults;

            // Adds the results to the internal result builder.
            GraphResultBuilder.UpdateNumberFormatting(NumberFormat, NumberFormatType);
            GraphResultBuilder.AddResults(resultList, true);

            WellGraphResultBuilder.UpdateNumberFormatting(NumberFormat, NumberFormatType);
            WellGraphResultBuilder.AddResults(resultList, true);

            // If the range was updated, update the internal graph and each of the wells graph data.
            if (GraphResultBuilder.RangeUpdated)
            {
                UpdateMinMaxValues();
            }

            // If a plate is marked for "update all", this is likely a control well result was just received and we
            // need to re-combine results to update the average values, standard deviation and CV of each well.
            if (GraphResultBuilder.UpdateAll && !_updatingAll)
            {
                // Snapshot taken before ClearResults runs, because clearing the builder empties
                // Results and the re-add would otherwise receive nothing.
                var allResults = GraphResultBuilder.Results.ToList();

                try
                {
                    _updatingAll = true;

                    // Clears whenever the builder holds results, including the first batch; the
                    // snapshot above keeps them for the re-add.
                    if (GraphResultBuilder.HasResults)
                    {
                        ClearResults();
                    }
                    // Re-entering with every accumulated result rebuilds wells and dialogs from
                    // the full set; the _updatingAll flag makes the nested call take the normal
                    // path below, so the recursion is only one level deep.
                    AddResults(allResults, updateWells);
                }
                finally
                {
                    // Reset in finally so an exception during the re-add cannot leave the plate
                    // stuck, skipping every later "update all" pass.
                    _updatingAll = false;
                }
            }
            else
            // Normal update
            {
                // We only want to clear our graph dialogs if we already
                // had results and now don't, this is so any graph dialogs
                // that are open will be closed when a session gets opened
                // that doesn't have results, but if we have graph dialogs
                // that are open and already have results, we do not want
                // to clear them out.
                if (!hadResults && GraphDialogs.Any(d => d.GraphResultBuilder.HasResults))
                {
                    GraphDialogs.ForEach(d =>
                    {
                        d.ClearData();
                        d.GraphResultBuilder.ClearResults();
                    });
                }

                // Passes the plate builder's flag, so open dialogs take the plate-wide range,
                // while the per-well loop below follows WellGraphResultBuilder.RangeUpdated.
                AddResultsToGraphs(resultList, GraphResultBuilder.RangeUpdated);

                // If update all has happened, then we should re-populate all the wells since their full results may be changed.
                var wellResultToUpdate = GraphResultBuilder.UpdateAll
                    ? GraphResultBuilder.Results.ToList()
                    : resultList;

                // Results without a well coordinate are dropped here and never reach a well graph;
                // grouping by coordinate means a well that gets three results in one batch
                // receives all three in one AddResults call.
                var wellResults = wellResultToUpdate
                    .Where(x => x.WellCoordinate != null)
                    .GroupBy(r => r.WellCoordinate)
                    .ToDictionary(g => g.Key, g => g.ToList());

                // Add the results to the wells if the result type is of a three dimensional graph result viewer.
                foreach (var well in Wells.Cast<ResultWellViewModel>())
                {
                    // If we do a full update (generally happens when edit settings changes something that affects all wells),
                    // then we clear results and re-create the results.
                    if (GraphResultBuilder.UpdateAll)
                    {
                        // Runs for every well, including wells with no results in this batch, so
                        // stale data is removed before the re-add.
                        well.ClearResults(false);
                    }

                    // With updateWells false, wells receiving results are skipped entirely, not
                    // even given the new range; only wells without results in the batch can still
                    // get a range update below.
                    if (wellResults.ContainsKey(well.GetCoordinates()) && updateWells)
                    {
                        var wellResultList = wellResults[well.GetCoordinates()];
                        // Three-dimensional builders also carry a Z range; other builders pass
                        // only X and Y.
                        if (WellGraphResultBuilder is IThreeDGraphResultBuilder)
                        {
                            well.AddResults(wellResultList,
                                WellGraphResultBuilder.GetMinXValue(),
                                WellGraphResultBuilder.GetMaxXValue(),
                                WellGraphResultBuilder.GetMinYValue(),
                                WellGraphResultBuilder.GetMaxYValue(),
                                ((IThreeDGraphResultBuilder)WellGraphResultBuilder).GetMinZValue(),
                                ((IThreeDGraphResultBuilder)WellGraphResultBuilder).GetMaxZValue());
                        }
                        else
                        {
                            well.AddResults(wellResultList,
                                WellGraphResultBuilder.GetMinXValue(),
                                WellGraphResultBuilder.GetMaxXValue(),
                                WellGraphResultBuilder.GetMinYValue(),
                                WellGraphResultBuilder.GetMaxYValue());
                        }
                    }
                    else if (WellGraphResultBuilder.RangeUpdated)
                    {
                        if (WellGraphResultBuilder is IThreeDGraphResultBuilder)
                        {
                            well.UpdateMinAndMaxValues(WellGraphResultBuilder.GetMinXValue(),
                                                   WellGraphResultBuilder.GetMaxXValue(),
                                                   WellGraphResultBuilder.GetMinYValue(),
                                                   WellGraphResultBuilder.GetMaxYValue(),
                                                   ((IThreeDGraphResultBuilder)WellGraphResultBuilder).GetMinZValue(),
                                                   ((IThreeDGraphResultBuilder)WellGraphResultBuilder).GetMaxZValue());
                        }
                        else
                        {
                            well.UpdateMinAndMaxValues(WellGraphResultBuilder.GetMinXValue(),
                                                   WellGraphResultBuilder.GetMaxXValue(),
                                                   WellGraphResultBuilder.GetMinYValue(),
                                                   WellGraphResultBuilder.GetMaxYValue());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the results.
        /// </summary>
        /// <param name="notFromDialogs">if set to <c>true</c> [from dialogs].</param>
        public override void ClearResults(bool notFromDialogs = false)
        {
            base.ClearResults(notFromDialogs);

            if (GraphResultBuilder != null)
            {
                GraphResultBuilder.ClearResults();
            }
            if (WellGraphResultBuilder != null)
            {
                WellGraphResultBuilder.ClearResults();
            }

            // Dispatched because results may arrive off the UI thread and CanExecute bindings must
            // be raised on it.
            DispatcherHelper.ExecuteNow(() => OpenGraphCommand.RaiseCanExecuteChanged());
            DispatcherHelper.ExecuteNow(() => OpenRangeSpecificGraphCommand.RaiseCanExecuteChanged());

            foreach (var dialog in GraphDialogs)
            {
                // A dialog-originated clear (notFromDialogs true) leaves open dialogs untouched,
                // presumably so a dialog is not cleared by its own request.
                if (!notFromDialogs)
                {
                    dialog.ClearData();
                    dialog.GraphResultBuilder.ClearResults();
                }
            }
        }

        #endregion

        #region Abstract Methods

        protected abstract IGraphResultBuilder CreateGraphResultBuilder(IEnumerable<IKeyedSelectableItem> items);

        #endregion

        #region Protected Methods

        /// <summary>
        /// Creates a new well view model instance to use with this plate view model.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="well">The well.</param>
        /// <returns>The new Well View Model.</returns>
        protected override WellViewModel CreateWellViewModel(int index, Brimerel.MIP.UI.SessionModule.Layout.Model.Well well)
        {
            var model = new GraphResultWellViewModel(ResultType, this, well, index, ViewId);
            // Each well gets its own builder over only itself, so its graph is built from that
            // well's results alone.
            model.GraphResultBuilder = CreateWellGraphResultBuilder(new List<WellViewModel>() { model });
            return model;
        }

        /// <summary>
        /// Adds the results to graphs.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <param name="rangeUpdated">if set to <c>true</c> [range updated].</param>
        protected override void AddResultsToGraphs(IEnumerable<ResultModels.Result> results, bool rangeUpdated)
        {
            var resultList = results as IList<ResultModels.Result> ?? results.ToList();

            base.AddResultsToGraphs(resultList, rangeUpdated);

            DispatcherHelper.ExecuteNow(() => OpenGraphCommand.RaiseCanExecuteChanged());
            DispatcherHelper.ExecuteNow(() => OpenRangeSpecificGraphCommand.RaiseCanExecuteChanged());

            foreach (GraphDialogViewModel dialog in GraphDialogs)
            {
                dialog.GraphResultBuilder.UpdateNumberFormatting(NumberFormat, NumberFormatType);
                // Dialog builders receive every result in the batch; the builder is expected to
                // keep only those for its own wells.
                dialog.GraphResultBuilder.AddResults(resultList, false, false);

                if (rangeUpdated)
                {
                    if (IsThreeDimensional)
                    {
                        // Cast relies on a three-dimensional plate always creating builders that
                        // implement IThreeDGraphResultBuilder, for both the dialog and this plate.
                        var builder = (IThreeDGraphResultBuilder)dialog.GraphResultBuilder;
                        builder.UpdateMinAndMaxValues(this.GraphResultBuilder.GetMinXValue(),
                                                      this.GraphResultBuilder.GetMaxXValue(),
                                                      this.GraphResultBuilder.GetMinYValue(),
                                                      this.GraphResultBuilder.GetMaxYValue(),
                                                      ((IThreeDGraphResultBuilder)this.GraphResultBuilder).GetMinZValue(),
                                                      ((IThreeDGraphResultBuilder)this.GraphResultBuilder).GetMaxZValue());
                    }
                    else
                    {
                        dialog.GraphResultBuilder.UpdateMinAndMaxValues(this.GraphResultBuilder.GetMinXValue(),
                                                    this.GraphResultBuilder.GetMaxXValue(),
                                                    this.GraphResultBuilder.GetMinYValue(),
                                                    this.GraphResultBuilder.GetMaxYValue());
                    }

                }

                // An "update all" dialog is rebuilt from all its result models; otherwise only the
                // newest models are appended.
                if (dialog.GraphResultBuilder.UpdateAll)
                {
                    dialog.ClearData();
                    dialog.AddData(dialog.GraphResultBuilder.GetResultModels());
                    dialog.UpdateAxisNames();
                }
                else
                {
                    dialog.AddData(dialog.GraphResultBuilder.GetNewestResultModels());
                }

                if (rangeUpdated)
                {
                    // false keeps the plate's range rather than a user-chosen custom range.
                    dialog.UpdateMinAndMaxValues(false);
                }
            }
        }

        /// <summary>
        /// Updates the minimum and maximum values.
        /// </summary>
        protected override void UpdateMinMaxValues()
        {
            base.UpdateMinMaxValues();

            OnPropertyChanged(() => MinYValue);
            OnPropertyChanged(() => MaxYValue);
            OnPropertyChanged(() => MinXValue);
            OnPropertyChanged(() => MaxXValue);
        }

        protected virtual int GetSeriesKey(ResultModels.Result result, GraphResultWellViewModel well)
        {
            // Shared static value, so by default every result maps to the same series key across
            // all plate instances.
            return _graphIndex;
        }

        protected virtual string GetXAxisName()
        {
            return GraphResultBuilder.GetXAxisName();
        }

        protected virtual string GetYAxisName()
        {
            return GraphResultBuilder.GetYAxisName();
        }

        protected virtual string GetZAxisName()
        {
            return string.Empty;
        }

        protected virtual void OpenGraph(object param)
        {
            OpenGraph(param, false);
        }

        protected virtual void OpenRangeSpecificGraph(object param)
        {
            OpenGraph(param, true);
        }

        protected virtual GraphType GetGraphType()
        {
            return GraphType.Spectrum;
        }

        protected virtual bool CanOpenGraph(object param)
        {
            // Needs the plate builder to exist and hold results, and at least one selected well
            // with data; an empty selection disables both graph commands.
            return GraphResultBuilder != null && GraphResultBuilder.HasResults && SelectedWells.Any(w => w.HasData);
        }

        protected override void OnNotifySelectionChange(IList<ISelectableItem> selection)
        {
            base.OnNotifySelectionChange(selection);
            OpenGraphCommand.RaiseCanExecuteChanged();
            OpenRangeSpecificGraphCommand.RaiseCanExecuteChanged();
        }

        protected virtual IGraphResultBuilder CreateWellGraphResultBuilder(IEnumerable<IKeyedSelectableItem> items)
        {
            return CreateGraphResultBuilder(items);
        }

        protected override void OnWellsUpdated(IEnumerable<WellViewModel> updatedWells)
        {
            IList<WellViewModel> wells = updatedWells as IList<WellViewModel> ?? updatedWells.ToList();

            base.OnWellsUpdated(wells);

            // ToDictionary throws if two updated wells share the same Well.Id.
            var updatedDix = wells.ToDictionary(w => w.Well.Id, w => w);

            foreach (GraphDialogViewModel dialog in GraphDialogs)
            {
                if (dialog.SelectedItems.Cast<ResultWellViewModel>().Any(w => updatedDix.ContainsKey(w.Well.Id)))
                {
                    dialog.UpdateWellInformation();
                }

                // Titles are refreshed for every dialog, not only those whose wells changed.
                dialog.Title = GetDialogTitle();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Set before disposing dialogs so their close callbacks return early instead
                    // of removing items from GraphDialogs while ForEach enumerates it.
                    _isDisposing = true;

                    // Dispose of our graph dialogs
                    if (GraphDialogs != null && GraphDialogs.Any())
                    {
                        GraphDialogs.ForEach(d => d.Dispose());
                    }
                }
            }

            base.Dispose(disposing);
        }

        protected override void OnResultEntityNameChanged()
        {
            base.OnResultEntityNameChanged();

            GraphDialogs.ForEach(d => d.Title = GetDialogTitle());
        }

        protected override void OnSessionNameChanged()
        {
            base.OnSessionNameChanged();

            GraphDialogs.ForEach(d => d.Title = GetDialogTitle());
        }

        #endregion

        #region Private Methods

        private void OpenGraph(object param, bool customRange = false)
        {
            var dialogs = GraphDialogs as ObservableCollection<GraphDialogViewModel>;
            // Without results in the plate builder no dialog is created, matching CanOpenGraph.
            if (dialogs != null && GraphResultBuilder.HasResults)
            {
                // Used as both callbacks passed to the dialog; it closes the dialog and removes it
                // from the collection.
                Action<GraphDialogViewModel> callBackAction = d =>
                {
                    // If we are already disposing, then no need to perform any more logic.
                    if (_isDisposing)
                    {
                        return;
                    }

                    d.IsOpen = false;
                    dialogs.Remove(d);

                    // We only want to raise the has graph dialogs property if we are not disposing, or aren't in the process of.
                    OnPropertyChanged(() => HasGraphDialogs);
                };

                GraphType graphType = GetGraphType();
                // Only selected wells with data are graphed; the cast requires every such well to
                // be a GraphResultWellViewModel, which CreateWellViewModel ensures for wells it
                // creates.
                var selectedWells = SelectedWells.Where(w => w.HasData).Cast<GraphResultWellViewModel>().ToList();
                IGraphResultBuilder graphResultBuilder = CreateGraphResultBuilder(selectedWells);
                var newDialog = IsThreeDimensional ? new GraphDialogViewModel(this, graphType, selectedWells, GetDialogTitle(), graphResultBuilder.GetXAxisName(), graphResultBuilder.GetYAxisName(), ((IThreeDGraphResultBuilder)graphResultBuilder).GetZAxisName(), callBackAction, callBackAction, ViewId)
                    : new GraphDialogViewModel(this, graphType, selectedWells, GetDialogTitle(), graphResultBuilder.GetXAxisName(), graphResultBuilder.GetYAxisName(), callBackAction, callBackAction, ViewId);

                // Lazy; re-evaluated for each group when Contains is checked below.
                var wellCoordinates = selectedWells.Where(x => x.Well != null).Select(x => new WellCoordinate(x.Well.WellLocationX, x.Well.WellLocationY));
                // Saturated and disabled results are left out of dialog graphs.
                var results =
                    ResultLayout.Results
                        .GroupBy(x => x.WellCoordinate)
                        .Where(x => wellCoordinates.Contains(x.Key))
                        .SelectMany(x => x)
                        .Where(x => !x.IsSaturated && !x.IsDisabled);

                newDialog.GraphResultBuilder = graphResultBuilder;
                // The builder is attached to the dialog before results are added, so later range
                // and "update all" handling in AddResultsToGraphs works on this same instance.
                newDialog.GraphResultBuilder.AddResults(results, true, calculateOnlyMinMax: false);

                // Example: a 96-well selection still refreshes on each update, a 384-well
                // selection does not.
                bool refreshOnUpdate = selectedWells.Count <= 96;
                newDialog.AddData(newDialog.GraphResultBuilder.GetResultModels(), refreshOnUpdate);
                newDialog.UpdateAxisNames();
                // customRange true is what the range-specific command passes, letting the dialog
                // use a user-chosen range.
                newDialog.UpdateMinAndMaxValues(customRange);
                // Selections of 50 wells or more open maximized.
                newDialog.Maximize = selectedWells.Count >= 50;

                dialogs.Add(newDialog);
                OnPropertyChanged(() => HasGraphDialogs);

                // Make the dialog open after the addition of data to it has completed.
                newDialog.AcceptCallBackParameter = newDialog;
                // Opening is queued in the background so the dialog shows only after its data has
                // been added.
                DispatcherHelper.ExecuteInBackground(() => newDialog.IsOpen = true);
            }
        }

        #endregion
    }
}
