using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm.Native;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    /// <summary>
    /// ViewModel for the result graph dialog.
    /// </summary>
    public class GraphDialogViewModel : ChildWindowViewModelBase<GraphDialogViewModel>
    {
        private readonly IValueRangeContainer _plate;
        private readonly object _lock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphDialogViewModel"/> class.
        /// </summary>
        /// <param name="plate">
        /// The plate result data.
        /// </param>
        /// <param name="graphType">
        /// The type of graph view model.
        /// </param>
        /// <param name="selectedItems">
        /// The selected plate items.
        /// </param>
        /// <param name="title">
        /// The title of the graph window.
        /// </param>
        /// <param name="xAxisTitle">
        /// The x axis title.
        /// </param>
        /// <param name="yAxisTitle">
        /// The y axis title.
        /// </param>
        /// <param name="acceptActionCallback">
        /// The function to call for the accept action.
        /// </param>
        /// <param name="viewId">
        /// The guid of the view.
        /// </param>
        public GraphDialogViewModel(IValueRangeContainer plate, GraphType graphType, IEnumerable<IKeyedSampleContainerSelectableItem> selectedItems, string title, string xAxisTitle, string yAxisTitle, Action<GraphDialogViewModel> acceptActionCallback, Guid viewId) : base(acceptActionCallback, viewId)
        {
            if (selectedItems == null)
            {
                throw new ArgumentNullException("selectedItems");
            }

            if (plate == null)
            {
                throw new ArgumentNullException("plate");
            }

            _plate = plate;
            Title = title;
            // The selection is copied once here, so later changes to the caller's sequence do not
            // reach the name maps built in AddData.
            SelectedItems = selectedItems.ToList();
            XAxisTitle = xAxisTitle;
            YAxisTitle = yAxisTitle;
            IsThreeDimensional = false;
            GraphType = graphType;
            // Spectrum dialogs never show graph titles, and GetTitle returns an empty title for
            // that type anyway.
            ShowTitle = graphType != GraphType.Spectrum;

            // Graphs is assigned last, so the axis-title setters called above find it null and
            // only store the value. Moving this line earlier would make them loop over an empty
            // collection, which is harmless but no longer a no-op.
            Graphs = new ObservableCollection<ResultDialogGraphViewModel>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphDialogViewModel"/> class.
        /// </summary>
        /// <param name="plate">
        /// The plate result data.
        /// </param>
        /// <param name="selectedItems">
        /// The selected plate items.
        /// </param>
        /// <param name="title">
        /// The title of the graph window.
        /// </param>
        /// <param name="xAxisTitle">
        /// The x axis title.
        /// </param>
        /// <param name="yAxisTitle">
        /// The y axis title.
        /// </param>
        /// <param name="acceptActionCallback">
        /// The function to call for the accept action.
        /// </param>
        /// <param name="viewId">
        /// The guid of the view Id.
        /// </param>
        public GraphDialogViewModel(IValueRangeContainer plate, GraphType graphType, IEnumerable<IKeyedSampleContainerSelectableItem> selectedItems, string title, string xAxisTitle, string yAxisTitle, Action<GraphDialogViewModel> acceptActionCallback, Action<GraphDialogViewModel> cancelActionCallback, Guid viewId) : base(acceptActionCallback, cancelActionCallback, viewId)
        {
            if (selectedItems == null)
            {
                throw new ArgumentNullException("selectedItems");
            }

            if (plate == null)
            {
                throw new ArgumentNullException("plate");
            }

            _plate = plate;
            Title = title;
            SelectedItems = selectedItems.ToList();
            XAxisTitle = xAxisTitle;
            YAxisTitle = yAxisTitle;
            IsThreeDimensional = false;
            this.GraphType = graphType;
            ShowTitle = graphType != GraphType.Spectrum;

            Graphs = new ObservableCollection<ResultDialogGraphViewModel>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphDialogViewModel"/> class.
        /// </summary>
        /// <param name="plate">
        /// The plate result data.
        /// </param>
        /// <param name="graphType">
        /// The type of graph view model.
        /// </param>
        /// <param name="selectedItems">
        /// The selected plate items.
        /// </param>
        /// <param name="title">
        /// The title of the graph window.
        /// </param>
        /// <param name="xAxisTitle">
        /// The x axis title.
        /// </param>
        /// <param name="yAxisTitle">
        /// The y axis title.
        /// </param>
        /// <param name="zAxisTitle">
        /// The z axis title.
        /// </param>
        /// <param name="acceptActionCallback">
        /// The function to call for the accept action.
        /// </param>
        /// <param name="viewId">
        /// The guid of the view.
        /// </param>
        public GraphDialogViewModel(IValueRangeContainer plate, GraphType graphType, IEnumerable<IKeyedSampleContainerSelectableItem> selectedItems, string title, string xAxisTitle, string yAxisTitle, string zAxisTitle, Action<GraphDialogViewModel> acceptActionCallback, Guid viewId) : base(acceptActionCallback, viewId)
        {
            if (selectedItems == null)
            {
                throw new ArgumentNullException("selectedItems");
            }

            if (plate == null)
            {
                throw new ArgumentNullException("plate");
            }

            _plate = plate;
            Title = title;
            SelectedItems = selectedItems.ToList();
            XAxisTitle = xAxisTitle;
            YAxisTitle = yAxisTitle;
            ZAxisTitle = zAxisTitle;
            IsThreeDimensional = true;
            GraphType = graphType;
            ShowTitle = graphType != GraphType.Spectrum;

            Graphs = new ObservableCollection<ResultDialogGraphViewModel>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphDialogViewModel"/> class.
        /// </summary>
        /// <param name="plate">
        /// The plate result data.
        /// </param>
        /// <param name="selectedItems">
        /// The selected plate items.
        /// </param>
        /// <param name="title">
        /// The title of the graph window.
        /// </param>
        /// <param name="xAxisTitle">
        /// The x axis title.
        /// </param>
        /// <param name="yAxisTitle">
        /// The y axis title.
        /// </param>
        /// <param name="zAxisTitle">
        /// The z axis title.
        /// </param>
        /// <param name="acceptActionCallback">
        /// The function to call for the accept action.
        /// </param>
        /// <param name="viewId">
        /// The guid of the view.
        /// </param>
        public GraphDialogViewModel(IValueRangeContainer plate, GraphType graphType, IEnumerable<IKeyedSampleContainerSelectableItem> selectedItems, string title, string xAxisTitle, string yAxisTitle, string zAxisTitle, Action<GraphDialogViewModel> acceptActionCallback, Action<GraphDialogViewModel> cancelActionCallback, Guid viewId) : base(acceptActionCallback, cancelActionCallback, viewId)
        {
            if (selectedItems == null)
            {
                throw new ArgumentNullException("selectedItems");
            }

            if (plate == null)
            {
                throw new ArgumentNullException("plate");
            }

            _plate = plate;
            Title = title;
            SelectedItems = selectedItems.ToList();
            XAxisTitle = xAxisTitle;
            YAxisTitle = yAxisTitle;
            ZAxisTitle = zAxisTitle;
            IsThreeDimensional = true;
            this.GraphType = graphType;
            ShowTitle = graphType != GraphType.Spectrum;

            Graphs = new ObservableCollection<ResultDialogGraphViewModel>();
        }

        /// <summary>
        /// Gets the DataAccessContainer results.
        /// </summary>
        public IValueRangeContainer Container
        {
            get { return _plate; }
        }

        /// <summary>
        /// Gets or sets the title of the graph window.
        /// </summary>
        public string Title
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the result data builder.
        /// </summary>
        public IGraphResultBuilder GraphResultBuilder
        {
            get { return Get<IGraphResultBuilder>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets the result graphs.
        /// </summary>
        public IEnumerable<ResultDialogGraphViewModel> Graphs
        {
            get { return Get<IEnumerable<ResultDialogGraphViewModel>>(); }
            set
            {
                Set(value);
                // Replacing the collection changes both layout counts, so both are raised here.
                OnPropertyChanged(() => GraphListColumns);
                OnPropertyChanged(() => GraphListRows);
            }
        }

        /// <summary>
        /// Gets or sets the type of graphs to display.
        /// </summary>
        public GraphType GraphType
        {
            get { return Get<GraphType>(); }
            private set { Set(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the graphs are three dimensional or not.
        /// </summary>
        public bool IsThreeDimensional
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets a value indicating whether this value range specific command is visible.
        /// </summary>
        public bool IsRangeSpecificCommandVisible
        {
            get { return Get<bool>(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the title.
        /// </summary>
        public bool ShowTitle
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to maximize the graph box.
        /// </summary>
        public bool Maximize
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets the number of columns in the graph list.
        /// </summary>
        public int GraphListColumns
        {
            get
            {
                var count = Graphs.Count();
                // The grid is at most 3 columns wide. For example, 7 graphs give 3 columns and 3
                // rows, 2 graphs give 2 columns and 1 row, and 0 graphs give 0 and 0.
                return count >= 3 ? 3 : count;
            }
        }

        /// <summary>
        /// Gets the number of rows in the graph list.
        /// </summary>
        public int GraphListRows
        {
            get
            {
                // The row count is rounded up so that a partly filled last row still counts. For
                // example, 4 graphs give Ceiling(4 / 3.0) = 2 rows.
                return (int)Math.Ceiling(Graphs.Count() / (double)3);
            }
        }

        /// <summary>
        /// Gets or sets the x axis title.
        /// </summary>
        public string XAxisTitle
        {
            get { return Get<string>(); }
            set
            {
                Set(value);
                if (Graphs == null)
                {
                    return;
                }
                
                // Every existing graph takes the dialog-wide X title, replacing any title set on
                // the graph itself.
                foreach (var g in Graphs)
                {
                    g.XAxisTitle = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the y axis title.
        /// </summary>
        public string YAxisTitle
        {
            get { return Get<string>(); }
            set
            {
                Set(value);
                if (Graphs == null)
                {
                    return;
                }

                foreach (var g in Graphs)
                {
                    g.YAxisTitle = value;
                }
            }
        }

        public string ZAxisTitle
        {
            get { return Get<string>(); }
            set
            {
                Set(value);
                if (Graphs == null)
                {
                    return;
                }

                // Only three-dimensional graphs have a Z axis, and the other graphs are skipped.
                foreach (var g in Graphs.OfType<ThreeDimensionalResultDialogGraphViewModel>())
                {
                    g.ZAxisTitle = value;
                }
            }
        }

        /// <summary>
        /// Gets the associated plate items.
        /// </summary>
        public IEnumerable<IKeyedSampleContainerSelectableItem> SelectedItems
        {
            get { return Get<IEnumerable<IKeyedSampleContainerSelectableItem>>(); }
            private set { Set(value); }
        }

        /// <summary>
        /// Determines whether [can execute accept command].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [can execute accept command]; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanExecuteAcceptCommand()
        {
            // Accepting is always allowed, whether or not any graph has been created.
            return true;
        }

        /// <summary>
        /// Adds the data to the plot model
        /// </summary>
        /// <param name="data">
        /// The data to add.
        /// </param>
        /// <param name="showLegend">
        /// A value indicating whether to show the legend or not.
        /// </param>
        public void AddData(IEnumerable<ResultChartDataModel> data, bool showLegend = false)
        {
            // With no selected items nothing is grouped or drawn, and existing graphs keep their
            // ranges.
            if (!SelectedItems.Any())
            {
                return;
            }

            var resultDix = GetResultDix(data);
            // ToDictionary throws ArgumentException when two selected items share an Index or an
            // ItemKey, so every selected item needs a unique Index and a unique ItemKey.
            var nameMap = SelectedItems.ToDictionary(w => w.Index, w => w.ItemName);
            var keyNameMap = SelectedItems.ToDictionary(w => w.ItemKey, w => w.ItemName);
            // Each selected item must also implement IKeyedSelectableItem, otherwise Cast throws
            // InvalidCastException when the dictionary is built.
            var itemDix = SelectedItems.Cast<IKeyedSelectableItem>().ToDictionary(w => w.ItemKey);
            foreach (var key in resultDix.Keys)
            {
                // A graph is created only the first time its key appears, and later calls for the
                // same key append to it. This keeps exactly one graph per key, which GetGraph
                // relies on when it uses SingleOrDefault.
                var graph = GetGraph(key);
                if (graph == null)
                {
                    graph = CreateGraph(key, itemDix, nameMap, keyNameMap, showLegend);
                    // The column and row counts are raised both before and after the insert. A
                    // binding may read them at either point, and both readings must match the
                    // collection at that time.
                    OnPropertyChanged(() => GraphListColumns);
                    OnPropertyChanged(() => GraphListRows);
                    // Inserting by title keeps the graphs in title order however the groups
                    // arrive. The cast requires Graphs to still be the ObservableCollection
                    // created in the constructor, because a different sequence assigned
                    // through the public setter would fail here. The insert runs on the
                    // dispatcher, as ClearData's clear does, so adding and clearing never
                    // interleave; holding the lock here would wait on a dispatcher that waits on it.
                    DispatcherHelper.ExecuteNow(() => ((ObservableCollection<ResultDialogGraphViewModel>)Graphs).AddSorted(graph, g => g.Title));

                    OnPropertyChanged(() => GraphListColumns);
                    OnPropertyChanged(() => GraphListRows);
                }

                // The key's string form names the data passed to the graph. For Spectrum the key
                // is the empty string.
                graph.AddData(resultDix[key], key.ToString());
            }

            // After every add, all graphs, not only the new ones, are reset to the plate's stored
            // ranges. Any ranges set earlier through UpdateMinAndMaxValues are replaced.
            Graphs.ForEach(SetMinAndMaxValues);
        }

        /// <summary>
        /// Updates the well information shown on the graphs.
        /// </summary>
        public void UpdateWellInformation()
        {
            var wellDix = SelectedItems.ToDictionary(w => w.Index, w => w);
            var nameMap = SelectedItems.ToDictionary(w => w.ItemKey, w => w.ItemName);
            foreach (var graph in Graphs)
            {
                graph.Serieses.Cast<ResultSeriesViewModel>().ForEach(s =>
                {
                    // The series id is used as the selected item's Index. A series whose id
                    // matches no selected item throws KeyNotFoundException.
                    var item = wellDix[(int)s.SeriesId];
                    s.Name = item.ItemKey;
                });

                if (GraphType == GraphType.KineticSpectrum)
                {
                    // For KineticSpectrum every graph is built as
                    // ThreeDimensionalResultDialogGraphViewModel, so this conversion does not
                    // yield null for graphs made by AddData.
                    var timeGraph = graph as ThreeDimensionalResultDialogGraphViewModel;
                    graph.Title = GetTitle(timeGraph.Item.ItemKey, nameMap);
                }
            }
        }

        /// <summary>
        /// Updates the minimum and maximum values.
        /// </summary>
        /// <param name="graphSpecificYRange">A value indicating whether the Y range is updated graph specific or not.</param>
        public void UpdateMinAndMaxValues(bool graphSpecificYRange = false)
        {
            foreach (var graph in Graphs)
            {
                // GraphResultBuilder must be set before this is called, because it is read without
                // a null check.
                graph.MinXValue = GraphResultBuilder.GetMinXValue();
                graph.MaxXValue = GraphResultBuilder.GetMaxXValue();

                if (graphSpecificYRange)
                {
                    // A missing excitation or emission counts as 0. For example, an emission-only
                    // wavelength of 520 gives the range key (0, 520).
                    var excitation = graph.Wavelength.Excitation.HasValue ? Convert.ToInt32(graph.Wavelength.Excitation.Value) : 0;
                    var emission = graph.Wavelength.Emission.HasValue ? Convert.ToInt32(graph.Wavelength.Emission.Value) : 0;
                    var graphSpecificRange = new Tuple<int, int>(excitation, emission);

                    // The graph-specific Y range is recalculated for this wavelength first, and
                    // the two getters below read that result. Swapping the order would give each
                    // graph the previous graph's range.
                    GraphResultBuilder.UpdateGraphSpecificYMinAndMax(graphSpecificRange);

                    graph.MinYValue = GraphResultBuilder.GetMinYGraphSpecificValue();
                    graph.MaxYValue = GraphResultBuilder.GetMaxYGraphSpecificValue();
                }
                else
                {
                    graph.MinYValue = GraphResultBuilder.GetMinYValue();
                    graph.MaxYValue = GraphResultBuilder.GetMaxYValue();
                }

                if (GraphType == GraphType.KineticSpectrum)
                {
                    // A direct cast is used here, so a two-dimensional graph in a KineticSpectrum
                    // dialog throws InvalidCastException, and a builder that does not implement
                    // IThreeDGraphResultBuilder fails the same way.
                    var timeGraph = (ThreeDimensionalResultDialogGraphViewModel)graph;
                    timeGraph.MinZValue = ((IThreeDGraphResultBuilder)GraphResultBuilder).GetMinZValue();
                    timeGraph.MaxZValue = ((IThreeDGraphResultBuilder)GraphResultBuilder).GetMaxZValue();
                }
            }
        }

        /// <summary>
        /// Updates the axis names.
        /// </summary>
        internal virtual void UpdateAxisNames()
        {
            // These setters also push the new titles to every existing graph before each graph
            // refreshes its own titles from the builder below.
            XAxisTitle = GraphResultBuilder.GetXAxisName();
            YAxisTitle = GraphResultBuilder.GetYAxisName();
            if (GraphType == GraphType.KineticSpectrum)
            {
                var builder = (IThreeDGraphResultBuilder)GraphResultBuilder;
                // The Z title applies only to kinetic spectra, and the builder must then implement
                // IThreeDGraphResultBuilder.
                ZAxisTitle = builder.GetZAxisName();
            }

            Graphs.ForEach(g => g.UpdateTitles(GraphResultBuilder));
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        internal void ClearData()
        {
            lock (_lock)
            {
                if (Graphs.Any())
                {
                    // Graphs are disposed before they are removed, while their references are
                    // still held.
                    Graphs.ForEach(g => g.Dispose());
                }

                DispatcherHelper.ExecuteNow(() => ((IList<ResultDialogGraphViewModel>)Graphs).Clear());
            }

            // The layout counts are raised after the collection is empty, so the view reads 0
            // columns and 0 rows.
            OnPropertyChanged(() => GraphListColumns);
            OnPropertyChanged(() => GraphListRows);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        ///     <c>true</c> to release both managed and unmanaged resources;
        ///     <c>false</c> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // The dialog is closed before its graphs are released. The _disposed guard
                    // keeps a repeated call from disposing the graphs twice, while base.Dispose is
                    // still always called.
                    IsOpen = false;
                    if (Graphs != null)
                    {
                        Graphs.ForEach(g => g.Dispose());
                    }
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the minimum and maximum values for the graph.
        /// </summary>
        /// <param name="graph">
        /// The graph to update.
        /// </param>
        private void SetMinAndMaxValues(GraphViewModel graph)
        {
            // These ranges come from the plate container, not from GraphResultBuilder, so they can
            // differ from the ones UpdateMinAndMaxValues sets.
            graph.MinXValue = _plate.MinXValue;
            graph.MaxXValue = _plate.MaxXValue;
            graph.MinYValue = _plate.MinYValue;
            graph.MaxYValue = _plate.MaxYValue;
            if (GraphType == GraphType.KineticSpectrum)
            {
                var timeGraph = graph as ThreeDimensionalResultDialogGraphViewModel;
                var threeDPlate = _plate as IThreeDValueRangeContainer;
                // Z limits are copied only when both the graph and the plate are
                // three-dimensional. Otherwise the Z range is left as it was.
                if (timeGraph != null && threeDPlate != null)
                {
                    timeGraph.MinZValue = threeDPlate.MinZValue;
                    timeGraph.MaxZValue = threeDPlate.MaxZValue;
                }
            }
        }

        /// <summary>
        /// Creates the graph that is specified by the given key.
        /// </summary>
        /// <param name="key">
        /// The key that defines the graph.
        /// </param>
        /// <param name="itemDix">
        /// A dictionary with keyed items.
        /// </param>
        /// <param name="nameMap">
        /// The name map.
        /// </param>
        /// <param name="keyNameMap">
        /// The key and name map.
        /// </param>
        /// <param name="showLegend">
        /// A value indicating whether to show the legend or not.
        /// </param>
        /// <returns>
        /// The result graph.
        /// </returns>
        private ResultDialogGraphViewModel CreateGraph(object key, IDictionary<string, IKeyedSelectableItem> itemDix, IDictionary<int, string> nameMap, IDictionary<string, string> keyNameMap, bool showLegend)
        {
            var title = GetTitle(key, keyNameMap);
            switch (GraphType)
            {
                case GraphType.KineticWavelength:
                case GraphType.KineticIterationWavelength:
                    return new ResultDialogGraphViewModel(title, XAxisTitle, YAxisTitle, nameMap, (Wavelength)key, ViewId) { ShowLegend = showLegend };
                case GraphType.KineticSpectrum:
                    // For KineticSpectrum the group key must be the ItemKey of a selected item,
                    // otherwise the lookup throws KeyNotFoundException. This graph is also the
                    // only kind created without a legend flag.
                    return new ThreeDimensionalResultDialogGraphViewModel(title, XAxisTitle, YAxisTitle, ZAxisTitle, nameMap, itemDix[key.ToString()], ViewId);
                case GraphType.Spectrum:
                    // A spectrum has one graph with no wavelength, so it is given an empty
                    // Wavelength of type None.
                    return new ResultDialogGraphViewModel(title, XAxisTitle, YAxisTitle, nameMap, new Wavelength(WavelengthType.None, 0, 0), ViewId) { ShowLegend = showLegend };
            }

            return null;
        }

        /// <summary>
        /// Gets the graph title.
        /// </summary>
        /// <param name="key">
        /// The key of the graph.
        /// </param>
        /// <param name="keyNameMap">
        /// The key and name map.
        /// </param>
        /// <returns>
        /// The graph title.
        /// </returns>
        private string GetTitle(object key, IDictionary<string, string> keyNameMap)
        {
            switch (GraphType)
            {
                case GraphType.KineticWavelength:
                case GraphType.KineticIterationWavelength:
                    if (key is Wavelength && ShowTitle)
                    {
                        var wavelength = (Wavelength)key;
                        var title = string.Empty;
                        if (wavelength.IsPair)
                        {
                            // A pair is titled from its excitation and emission values. A single
                            // wavelength whose value is 0 falls through and gets an empty title.
                            title = string.Format(SessionModule.Resources.SessionModule.WavelengthPairHeader, wavelength.Excitation, wavelength.Emission);
                        }
                        else if (wavelength.Value != 0)
                        {
                            title = string.Format(SessionModule.Resources.SessionModule.WavelengthHeader, wavelength.Value);
                        }

                        return title;
                    }

                    return string.Empty;
                case GraphType.KineticSpectrum:
                    // The key must be present in keyNameMap, or the indexer throws
                    // KeyNotFoundException.
                    return ShowTitle ? keyNameMap[(string)key] : string.Empty;
                case GraphType.Spectrum:
                    return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the result dictionary based on the associated result view model type.
        /// </summary>
        /// <param name="data">
        /// The source data.
        /// </param>
        /// <returns>
        /// The result dictionary.
        /// </returns>
        private IDictionary<object, IList<ResultChartDataModel>> GetResultDix(IEnumerable<ResultChartDataModel> data)
        {
            switch (GraphType)
            {
                case GraphType.KineticWavelength:
                case GraphType.KineticIterationWavelength:
                    // Each distinct Wavelength becomes one graph. Grouping relies on Wavelength
                    // equality, and the same equality is used in GetGraph to find the graph again.
                    return data.GroupBy(d => d.Wavelength).ToDictionary(g => (object)g.Key, g => g.ToList() as IList<ResultChartDataModel>);
                case GraphType.KineticSpectrum:
                    // Every element must be a ThreeDimensionalResultChartDataModel, or Cast throws
                    // while the dictionary is built. The key comes from WellViewModel.GetKey, so
                    // it has to match the ItemKey values of the selected items.
                    return data.Cast<ThreeDimensionalResultChartDataModel>().GroupBy(d => WellViewModel.GetKey(d.ItemGroupValue, d.SampleName)).ToDictionary(g => (object)g.Key, g => g.ToList<ResultChartDataModel>() as IList<ResultChartDataModel>);
                case GraphType.Spectrum:
                    // All points share one empty-string key, which gives a single spectrum graph.
                    // Empty input gives an empty dictionary, so no graph is created.
                    return data.GroupBy(d => string.Empty).ToDictionary(g => (object)g.Key, g => g.ToList() as IList<ResultChartDataModel>);
            }

            return new Dictionary<object, IList<ResultChartDataModel>>();
        }

        /// <summary>
        /// Gets the graph of the specified key.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <returns>
        /// The graph.
        /// </returns>
        private ResultDialogGraphViewModel GetGraph(object key)
        {
            switch (GraphType)
            {
                case GraphType.KineticWavelength:
                case GraphType.KineticIterationWavelength:
                    // SingleOrDefault throws InvalidOperationException if two graphs share a
                    // wavelength. AddData only creates a graph when this returns null, which
                    // prevents that.
                    return Graphs.SingleOrDefault(g => Equals(key, g.Wavelength));
                case GraphType.KineticSpectrum:
                    return ((IEnumerable<GraphViewModel>)Graphs).OfType<ThreeDimensionalResultDialogGraphViewModel>().SingleOrDefault(g => Equals(key, g.Item.ItemKey));
                case GraphType.Spectrum:
                    // A spectrum dialog holds at most one graph, so the first and only one is
                    // returned.
                    return Graphs.SingleOrDefault();
            } 

            return null;
        }
    }
}
