/*
 * Collects graph results for a cuvette layout and distributes them to the layout, to each cuvette
 * and to open graph dialogs. AddResults creates two builders through the subclass's
 * CreateGraphResultBuilder on the first non-empty batch and feeds both. GraphResultBuilder holds
 * the layout-wide range, which the dialogs also follow; CuvetteGraphResultBuilder supplies the
 * range passed to each cuvette. When the layout builder asks for a full rebuild, every stored
 * result is cleared and replayed once under a re-entrancy flag. The two commands open a dialog
 * over the selected cuvettes that have data, and a dialog removes itself through its close
 * callback unless disposal is underway.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm.Native;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.Layout.ViewModels;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Cuvettes
{
    using Plate = Brimerel.MIP.UI.SessionModule.Layout.Model.Plate;
    using Well = Brimerel.MIP.UI.SessionModule.Layout.Model.Well;
    /// <summary>
    /// Subclasses supply CreateGraphResultBuilder and may override IsThreeDimensional and
    /// GetGraphType; the IValueRangeContainer range comes from GraphResultBuilder.
    /// </summary>
    public abstract class GraphResultCuvettesViewModel : ResultCuvettesViewModel, IValueRangeContainer
    {
        /// <summary>
        /// Holds the constructor's wavelength type, with Unknown already replaced by Pair.
        /// </summary>
        protected WavelengthType _wavelengthType;
        /// <summary>
        /// Set by Dispose(true) before the dialogs are disposed, so the close callback returns
        /// early instead of removing items from GraphDialogs while it is being enumerated.
        /// </summary>
        private bool _isDisposing;
        /// <summary>
        /// Re-entrancy guard: true while AddResults replays all results, so the nested AddResults
        /// call does not start another rebuild.
        /// </summary>
        private bool _updatingAll;

        protected GraphResultCuvettesViewModel(ResultLayoutViewModel resultLayout, WavelengthType wavelengthType, Guid viewId)
            : base(resultLayout, WellResultType.Graph, viewId, resultLayout.EventAggregator)
        {
            // Unknown is never stored; it falls back to Pair.
            if (wavelengthType == WavelengthType.Unknown)
            {
                wavelengthType = WavelengthType.Pair;
            }

            _isDisposing = false;
            _updatingAll = false;
            _wavelengthType = wavelengthType;
            // Backed by an ObservableCollection but exposed as IEnumerable; OpenGraph casts it
            // back to add dialogs and the close callback removes them.
            GraphDialogs = new ObservableCollection<GraphDialogViewModel>();
            // Both commands share CanOpenGraph, which is re-evaluated through
            // RaiseCanExecuteChanged whenever results or the selection change.
            OpenGraphCommand = new RelayCommand(OpenGraph, CanOpenGraph);
            OpenRangeSpecificGraphCommand = new RelayCommand(OpenRangeSpecificGraph, CanOpenGraph);
        }

        /// <summary>
        /// Null until the first non-empty AddResults; while null, the range properties report 0 to
        /// 1 and CanOpenGraph is false.
        /// </summary>
        public IGraphResultBuilder GraphResultBuilder
        {
            get
            {
                return Get<IGraphResultBuilder>("GraphResultBuilder");
            }
            internal set
            {
                Set(value, "GraphResultBuilder");
            }
        }

        /// <summary>
        /// By default built by the same factory over all cuvettes; its range, not the layout
        /// builder's, is the one handed to each cuvette.
        /// </summary>
        public IGraphResultBuilder CuvetteGraphResultBuilder
        {
            get
            {
                return Get<IGraphResultBuilder>("CuvetteGraphResultBuilder");
            }
            internal set
            {
                Set(value, "CuvetteGraphResultBuilder");
            }
        }

        public RelayCommand OpenGraphCommand
        {
            get
            {
                return Get<RelayCommand>("OpenGraphCommand");
            }
            private set
            {
                Set(value, "OpenGraphCommand");
            }
        }

        public RelayCommand OpenRangeSpecificGraphCommand
        {
            get
            {
                return Get<RelayCommand>("OpenRangeSpecificGraphCommand");
            }
            private set
            {
                Set(value, "OpenRangeSpecificGraphCommand");
            }
        }

        public IEnumerable<GraphDialogViewModel> GraphDialogs
        {
            get
            {
                return Get<IEnumerable<GraphDialogViewModel>>("GraphDialogs");
            }
            private set
            {
                Set(value, "GraphDialogs");
            }
        }

        /// <summary>
        /// Not raised automatically; OpenGraph and the close callback raise change notification for
        /// it by hand after changing the collection.
        /// </summary>
        public bool HasGraphDialogs
        {
            get
            {
                return GraphDialogs.Any();
            }
        }

        public virtual bool IsThreeDimensional
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Shown only for two-dimensional, non-spectral, multi-wavelength layouts.
        /// </summary>
        public bool IsRangeSpecificCommandVisible
        {
            get
            {
                return !IsThreeDimensional && !ResultLayout.IsSpectral && ResultLayout.IsMultiWavelength;
            }
        }

        public double MinYValue
        {
            get
            {
                return GraphResultBuilder != null ? GraphResultBuilder.GetMinYValue() : 0;
            }
        }

        public double MaxYValue
        {
            get
            {
                return GraphResultBuilder != null ? GraphResultBuilder.GetMaxYValue() : 1;
            }
        }

        public double MinXValue
        {
            get
            {
                return GraphResultBuilder != null ? GraphResultBuilder.GetMinXValue() : 0;
            }
        }

        public double MaxXValue
        {
            get
            {
                return GraphResultBuilder != null ? GraphResultBuilder.GetMaxXValue() : 1;
            }
        }

        /// <summary>
        /// With notFromDialogs true, open dialogs keep their data and builders; otherwise each
        /// dialog is cleared as well.
        /// </summary>
        public override void ClearResults(bool notFromDialogs = false)
        {
            base.ClearResults(notFromDialogs);

            if (GraphResultBuilder != null)
            {
                GraphResultBuilder.ClearResults();
            }

            if (CuvetteGraphResultBuilder != null)
            {
                CuvetteGraphResultBuilder.ClearResults();
            }

            // Command state is raised through DispatcherHelper.ExecuteNow here, unlike
            // AddResultsToGraphs, which raises it directly.
            DispatcherHelper.ExecuteNow(() => OpenGraphCommand.RaiseCanExecuteChanged());
            DispatcherHelper.ExecuteNow(() => OpenRangeSpecificGraphCommand.RaiseCanExecuteChanged());

            foreach (GraphDialogViewModel graphDialogView in GraphDialogs)
            {
                if (!notFromDialogs)
                {
                    graphDialogView.ClearData();
                    graphDialogView.GraphResultBuilder.ClearResults();
                }
            }
        }

        /// <summary>
        /// Throws on null input and does nothing on an empty one, so the builders are created only
        /// once real results arrive.
        /// </summary>
        public override void AddResults(IEnumerable<Models.Result> results, bool updateWells)
        {
            if (results == null)
            {
                throw new ArgumentNullException("results");
            }

            // Materialised once, because the sequence is read by both builders, the dialogs and
            // the grouping below.
            IList<Models.Result> listResults = results as IList<Models.Result> ?? results.ToList();

            if (!listResults.Any())
            {
                return;
            }

            if (GraphResultBuilder == null)
            {
                GraphResultBuilder = CreateGraphResultBuilder(Cuvettes);
            }

            if (CuvetteGraphResultBuilder == null)
            {
                CuvetteGraphResultBuilder = CreateCuvetteGraphResultBuilder(Cuvettes);
            }

            // Captured before adding, so the check further down can tell whether this batch is the
            // first one the layout builder has received.
            bool hasResults = GraphResultBuilder.HasResults;
            GraphResultBuilder.AddResults(listResults, true);
            CuvetteGraphResultBuilder.AddResults(listResults, true);

            if (GraphResultBuilder.RangeUpdated)
            {
                UpdateMinMaxValues();
            }

            // When the builder requests a full rebuild, its stored results are snapshotted,
            // everything is cleared and the snapshot is fed back through AddResults; the return
            // stops this outer call from processing listResults a second time.
            if (GraphResultBuilder.UpdateAll && !_updatingAll)
            {
                // The copy has to be taken before ClearResults, which clears the builder that
                // Results is read from.
                List<Models.Result> tmpResults = GraphResultBuilder.Results.ToList();
                try
                {
                    _updatingAll = true;
                    if (GraphResultBuilder.HasResults)
                    {
                        ClearResults(false);
                    }

                    AddResults(tmpResults, updateWells);
                }
                finally
                {
                    _updatingAll = false;
                }

                return;
            }

            // On the first batch, dialogs still holding results from an earlier run are emptied so
            // old and new data do not mix.
            if (!hasResults)
            {
                if (GraphDialogs.Any(d => d.GraphResultBuilder.HasResults))
                {
                    GraphDialogs.ForEach(
                        d =>
                        {
                            d.ClearData();
                            d.GraphResultBuilder.ClearResults();
                        });
                }
            }

            // Dialogs are rescaled only when this batch changed the layout builder's range.
            AddResultsToGraphs(listResults, GraphResultBuilder.RangeUpdated);

            // Results are grouped by plate id; when UpdateAll is set (reachable in the nested
            // rebuild call), every stored result is regrouped, not just this batch.
            Dictionary<Guid, List<Models.Result>> dicResults = (GraphResultBuilder.UpdateAll ? GraphResultBuilder.Results.ToList() : listResults)
                .GroupBy(r => r.PlateId)
                .ToDictionary(g => g.Key, g => g.ToList());

            // For each cuvette: if its plate has results and updateWells is true, it receives them
            // together with the cuvette builder's range; otherwise it is only rescaled, and only
            // if that range changed. For example, with results for plates A and B, cuvettes on
            // plate C just get the new range.
            foreach (ResultCuvetteViewModel cuvette in Cuvettes.Cast<ResultCuvetteViewModel>())
            {
                if (GraphResultBuilder.UpdateAll)
                {
                    cuvette.ClearResults();
                }

                if (dicResults.ContainsKey(cuvette.PlateId) && updateWells)
                {
                    List<Models.Result> tmpResults = dicResults[cuvette.PlateId];
                    // A three-dimensional builder also passes its Z range.
                    if (CuvetteGraphResultBuilder is IThreeDGraphResultBuilder)
                    {
                        cuvette.AddResults(tmpResults, CuvetteGraphResultBuilder.GetMinXValue(), CuvetteGraphResultBuilder.GetMaxXValue(), CuvetteGraphResultBuilder.GetMinYValue(),
                            CuvetteGraphResultBuilder.GetMaxYValue(), ((IThreeDGraphResultBuilder)CuvetteGraphResultBuilder).GetMinZValue(), ((IThreeDGraphResultBuilder)CuvetteGraphResultBuilder).GetMaxZValue());
                    }
                    else
                    {
                        cuvette.AddResults(tmpResults, CuvetteGraphResultBuilder.GetMinXValue(), CuvetteGraphResultBuilder.GetMaxXValue(), CuvetteGraphResultBuilder.GetMinYValue(), CuvetteGraphResultBuilder.GetMaxYValue());
                    }
                }
                else if (CuvetteGraphResultBuilder.RangeUpdated)
                {
                    if (CuvetteGraphResultBuilder is IThreeDGraphResultBuilder)
                    {
                        cuvette.UpdateMinAndMaxValues(CuvetteGraphResultBuilder.GetMinXValue(), CuvetteGraphResultBuilder.GetMaxXValue(), CuvetteGraphResultBuilder.GetMinYValue(),
                            CuvetteGraphResultBuilder.GetMaxYValue(), ((IThreeDGraphResultBuilder)CuvetteGraphResultBuilder).GetMinZValue(), ((IThreeDGraphResultBuilder)CuvetteGraphResultBuilder).GetMaxZValue());
                    }
                    else
                    {
                        cuvette.UpdateMinAndMaxValues(CuvetteGraphResultBuilder.GetMinXValue(), CuvetteGraphResultBuilder.GetMaxXValue(), CuvetteGraphResultBuilder.GetMinYValue(), CuvetteGraphResultBuilder.GetMaxYValue());
                    }
                }
            }
        }

        /// <summary>
        /// Called for the layout builder, by default for the cuvette builder, for each cuvette's
        /// own builder in CreateCuvette and for every new dialog, each time over a different set of
        /// items.
        /// </summary>
        protected abstract IGraphResultBuilder CreateGraphResultBuilder(IEnumerable<IKeyedSelectableItem> items);

        /// <summary>
        /// Opens a dialog whose range is set without the custom-range flag.
        /// </summary>
        protected virtual void OpenGraph(object param)
        {
            OpenGraph(param, false);
        }

        /// <summary>
        /// Same as OpenGraph, but passes customRange true on to the dialog's UpdateMinAndMaxValues.
        /// </summary>
        protected virtual void OpenRangeSpecificGraph(object param)
        {
            OpenGraph(param, true);
        }

        /// <summary>
        /// Each open dialog's builder receives the batch; when the scale changed, the dialog's
        /// range is forced to the layout builder's range, so all dialogs share one scale.
        /// </summary>
        protected override void AddResultsToGraphs(IEnumerable<Result.Models.Result> results, bool scaleUpdated)
        {
            IList<Models.Result> listResults = results as IList<Models.Result> ?? results.ToList();
            base.AddResultsToGraphs(listResults, scaleUpdated);

            OpenGraphCommand.RaiseCanExecuteChanged();
            OpenRangeSpecificGraphCommand.RaiseCanExecuteChanged();

            foreach (GraphDialogViewModel graphDialogView in GraphDialogs)
            {
                graphDialogView.GraphResultBuilder.AddResults(listResults, false);

                if (scaleUpdated)
                {
                    // The casts assume that a subclass reporting IsThreeDimensional creates
                    // IThreeDGraphResultBuilder instances for both the layout and the dialogs.
                    if (IsThreeDimensional)
                    {
                        ((IThreeDGraphResultBuilder)graphDialogView.GraphResultBuilder).UpdateMinAndMaxValues(GraphResultBuilder.GetMinXValue(),
                            GraphResultBuilder.GetMaxXValue(), GraphResultBuilder.GetMinYValue(), GraphResultBuilder.GetMaxYValue(),
                            ((IThreeDGraphResultBuilder)GraphResultBuilder).GetMinZValue(), ((IThreeDGraphResultBuilder)GraphResultBuilder).GetMaxZValue());
                    }
                    else
                    {
                        graphDialogView.GraphResultBuilder.UpdateMinAndMaxValues(GraphResultBuilder.GetMinXValue(), GraphResultBuilder.GetMaxXValue(), GraphResultBuilder.GetMinYValue(), GraphResultBuilder.GetMaxYValue());
                    }
                }

                // A dialog builder asking for a full update is cleared and reloaded with all its
                // models and axis names; otherwise only the newest models are appended.
                if (graphDialogView.GraphResultBuilder.UpdateAll)
                {
                    graphDialogView.ClearData();
                    graphDialogView.AddData(graphDialogView.GraphResultBuilder.GetResultModels());
                    graphDialogView.UpdateAxisNames();
                }
                else
                {
                    graphDialogView.AddData(graphDialogView.GraphResultBuilder.GetNewestResultModels());
                }

                if (scaleUpdated)
                {
                    graphDialogView.UpdateMinAndMaxValues();
                }
            }
        }

        /// <summary>
        /// The four range properties read live from GraphResultBuilder, so bindings are told to
        /// re-read them after the base update.
        /// </summary>
        protected override void UpdateMinMaxValues()
        {
            base.UpdateMinMaxValues();

            OnPropertyChanged(() => MinYValue);
            OnPropertyChanged(() => MaxYValue);
            OnPropertyChanged(() => MinXValue);
            OnPropertyChanged(() => MaxXValue);
        }

        protected string GetDialogTitle()
        {
            // Produces "session name - entity name"; ResultEntity must implement
            // INamedSelectableItem or the cast throws.
            return string.Format("{0} - {1}", ResultLayout.ResultEntity.SessionName, ((INamedSelectableItem)ResultLayout.ResultEntity).Name);
        }

        protected virtual GraphType GetGraphType()
        {
            return GraphType.Spectrum;
        }

        /// <summary>
        /// True only when the layout builder exists, holds results and at least one selected
        /// cuvette has data.
        /// </summary>
        protected virtual bool CanOpenGraph(object param)
        {
            return GraphResultBuilder != null && GraphResultBuilder.HasResults && SelectedCuvettes.Any(w => w.HasData);
        }

        protected override void OnNotifySelectionChange(IList<App.WpfUI.Common.ViewModels.Selection.ISelectableItem> selection)
        {
            base.OnNotifySelectionChange(selection);
            OpenGraphCommand.RaiseCanExecuteChanged();
            OpenRangeSpecificGraphCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Override to give cuvettes a builder that differs from the layout one.
        /// </summary>
        protected virtual IGraphResultBuilder CreateCuvetteGraphResultBuilder(IEnumerable<IKeyedSelectableItem> items)
        {
            return CreateGraphResultBuilder(items);
        }

        /// <summary>
        /// Each cuvette gets its own builder created over a list containing only that cuvette.
        /// </summary>
        protected override CuvetteViewModelBase CreateCuvette(CuvettesViewModelBase container, int index, Plate plate, Well well)
        {
            var cuvette = new GraphResultCuvetteViewModel(this, plate, well, index, ViewId);
            cuvette.GraphResultBuilder = CreateCuvetteGraphResultBuilder(new List<IKeyedSelectableItem> { cuvette });
            return cuvette;
        }

        /// <summary>
        /// Dialogs showing any updated well are refreshed, while every dialog's title is recomputed
        /// regardless; ToDictionary throws if two updated wells share an id.
        /// </summary>
        protected override void OnWellsUpdated(IEnumerable<WellViewModel> updatedWells)
        {
            IList<WellViewModel> lstUpdatedWells = updatedWells as IList<WellViewModel> ?? updatedWells.ToList();
            base.OnWellsUpdated(lstUpdatedWells);

            Dictionary<Guid, WellViewModel> updatedDix = lstUpdatedWells.ToDictionary(w => w.Well.Id);

            foreach (GraphDialogViewModel graphDialog in GraphDialogs)
            {
                if (graphDialog.SelectedItems.Cast<ResultCuvetteViewModel>().Any(w => updatedDix.ContainsKey(w.Well.Id)))
                {
                    graphDialog.UpdateWellInformation();
                }

                graphDialog.Title = GetDialogTitle();
            }
        }

        /// <summary>
        /// Dialogs are disposed only on the first explicit Dispose; the base dispose runs on every
        /// call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _isDisposing = true;
                    if (GraphDialogs != null && GraphDialogs.Any())
                    {
                        GraphDialogs.ForEach(d => d.Dispose());
                    }
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Relies on CanOpenGraph having ensured GraphResultBuilder is not null; if it is null, the
        /// HasResults check throws.
        /// </summary>
        private void OpenGraph(object param, bool customRange = false)
        {
            var dialogs = GraphDialogs as ObservableCollection<GraphDialogViewModel>;

            if (dialogs == null || !GraphResultBuilder.HasResults)
            {
                return;
            }

            // The same callback is passed for both close and accept; it marks the dialog closed,
            // removes it and notifies HasGraphDialogs.
            Action<GraphDialogViewModel> closeCallBack = d =>
            {
                if (_isDisposing)
                {
                    return;
                }

                d.IsOpen = false;
                dialogs.Remove(d);
                OnPropertyChanged(() => HasGraphDialogs);
            };

            GraphType graphType = GetGraphType();

            // Only selected cuvettes with data are graphed; the cast relies on CreateCuvette
            // producing GraphResultCuvetteViewModel instances.
            List<GraphResultCuvetteViewModel> cuvettes = SelectedCuvettes.Where(w => w.HasData).Cast<GraphResultCuvetteViewModel>().ToList();
            // Each dialog owns a new builder over its cuvettes, separate from the layout and
            // cuvette builders.
            IGraphResultBuilder graphResultBuilder = CreateGraphResultBuilder(cuvettes);

            var newDialog = IsThreeDimensional
                ? new GraphDialogViewModel(this, graphType, cuvettes, GetDialogTitle(), graphResultBuilder.GetXAxisName(), graphResultBuilder.GetYAxisName(),
                    ((IThreeDGraphResultBuilder)graphResultBuilder).GetZAxisName(), closeCallBack, closeCallBack, ViewId)
                : new GraphDialogViewModel(this, graphType, cuvettes, GetDialogTitle(), graphResultBuilder.GetXAxisName(), graphResultBuilder.GetYAxisName(), closeCallBack, closeCallBack, ViewId);

            IEnumerable<Guid> plateIds = cuvettes.Select(x => x.PlateId);
            // Takes every layout result whose plate id belongs to one of the chosen cuvettes.
            IEnumerable<Models.Result> results = ResultLayout.Results.GroupBy(x => x.PlateId).Where(x => plateIds.Contains(x.Key)).SelectMany(x => x);

            newDialog.GraphResultBuilder = graphResultBuilder;
            newDialog.GraphResultBuilder.AddResults(results, true);
            newDialog.AddData(newDialog.GraphResultBuilder.GetResultModels(), true);
            newDialog.UpdateAxisNames();
            newDialog.UpdateMinAndMaxValues(customRange);
            // 50 or more cuvettes open maximized; 49 opens at normal size.
            newDialog.Maximize = cuvettes.Count >= 50;

            dialogs.Add(newDialog);
            OnPropertyChanged(() => HasGraphDialogs);

            // The accept callback receives the dialog itself as its parameter.
            newDialog.AcceptCallBackParameter = newDialog;
            // The dialog is fully loaded and added before it is opened through the background
            // dispatcher.
            DispatcherHelper.ExecuteInBackground(() => { newDialog.IsOpen = true; });
        }
    }
}
