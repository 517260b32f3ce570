using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Controls;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Interfaces;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Cuvettes
{
    using Plate = Brimerel.MIP.UI.SessionModule.Layout.Model.Plate;
    using Well = Brimerel.MIP.UI.SessionModule.Layout.Model.Well;
    /// <summary>
    ///   <para>Provide a view model for the graph representation of an individual
    ///   cuvette in a plate result view model.</para>
    /// </summary>
    public class GraphResultCuvetteViewModel : ResultCuvetteViewModel, ITwoDimensionalResultItemViewModel,
        IOneDimensionalResultItemViewModel
    {
        /// <summary>
        ///   <para>Initialises a new instance of the
        ///   Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Cuvettes.GraphResultCuvetteViewModel class.</para>
        /// </summary>
        /// <param name="container" type="Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection.ISelectable">
        ///   <para>The cuveete container.</para>
        /// </param>
        /// <param name="plate" type="Brimerel.MIP.UI.SessionModule.Layout.Model.Plate">
        ///   <para>The layout representation.</para>
        /// </param>
        /// <param name="well" type="Brimerel.MIP.UI.SessionModule.Layout.Model.Well">
        ///   <para>The lyaout representation cuvette.</para>
        /// </param>
        /// <param name="index" type="int">
        ///   <para>The cuvette result item index.</para>
        /// </param>
        /// <param name="viewId" type="System.Guid">
        ///   <para>The unique view identifier.</para>
        /// </param>
        public GraphResultCuvetteViewModel(ISelectable container, Plate plate, Well well, int index, Guid viewId)
            : base(container, plate, well, index, viewId)
        {
            // The graph is created once here and only replaced through the private setter, so
            // Dispose can rely on it belonging to this cuvette.
            Graph = new ResultGraphViewModel(ViewId);
        }

        /// <summary>
        ///   <para>Gets the graph representation.</para>
        /// </summary>
        public ResultGraphViewModel Graph
        {
            get { return Get<ResultGraphViewModel>(); }
            private set { Set(value); }
        }

        /// <summary>
        ///   <para>Gets a value indicating whether any of the results attached to the well
        ///   are marked as disabled.</para>
        /// </summary>
        public override bool IsDisabled
        {
            // Every status flag falls back to false while no builder has been assigned, so
            // bindings can be evaluated before results arrive.
            get { return GraphResultBuilder != null && GraphResultBuilder.IsDisabled; }
        }

        /// <summary>
        ///   <para>Gets a value indicating whether any of the results attached to the well
        ///   are marked as saturated.</para>
        /// </summary>
        public override bool IsSaturated
        {
            get { return GraphResultBuilder != null && GraphResultBuilder.IsSaturated; }
        }

        /// <summary>
        ///   <para>Gets a value indicating whether the well has any disabled results.</para>
        /// </summary>
        public override bool HasDisabledResults
        {
            get { return GraphResultBuilder != null && GraphResultBuilder.HasDisabledResults; }
        }

        /// <summary>
        ///   <para>Gets a value indicating whether the well has any enabled results.</para>
        /// </summary>
        public override bool HasEnabledResults
        {
            get { return GraphResultBuilder != null && GraphResultBuilder.HasEnabledResults; }
        }

        /// <summary>
        ///   <para>Gets a value indicating whether the tool tip should be visible.</para>
        /// </summary>
        public override bool IsTooltipVisible
        {
            // The tooltip shows only when the builder holds at least one result, enabled or
            // disabled.
            get { return GraphResultBuilder != null && (GraphResultBuilder.HasEnabledResults || GraphResultBuilder.HasDisabledResults); }
        }

        /// <summary>
        ///   <para>Gets the result builder for a graph representation.</para>
        /// </summary>
        internal IGraphResultBuilder GraphResultBuilder
        {
            get { return Get<IGraphResultBuilder>(); }
            set { Set(value); }
        }

        /// <summary>
        ///   <para>Removes any attached result data.</para>
        /// </summary>
        /// <param name="notFromDialogs" type="bool">
        ///   <para>Whether the event was triggered from the unknown template dialog</para>
        /// </param>
        public override void ClearResults(bool notFromDialogs = false)
        {
            base.ClearResults(notFromDialogs);
            // The clearing runs synchronously on the dispatcher because the graph data and the
            // raised notifications are bound to the UI.
            DispatcherHelper.ExecuteNow(() =>
            {
                if (GraphResultBuilder != null)
                {
                    GraphResultBuilder.ClearResults();
                }

                // The graph is cleared even when there is no builder, so a cuvette without a
                // builder still ends up empty.
                Graph.ClearData(Coordinates);
                // Limits are refreshed after the builder was cleared, so the axes follow the
                // emptied data rather than the old readings.
                Graph.UpdateMinAndMaxValues(GraphResultBuilder);
                // The flags are computed from the builder, so each must be raised again by hand
                // after its contents change.
                OnPropertyChanged(() => IsDisabled);
                OnPropertyChanged(() => IsSaturated);
                OnPropertyChanged(() => HasEnabledResults);
                OnPropertyChanged(() => HasDisabledResults);
                OnPropertyChanged(() => IsTooltipVisible);

            });

        }

        /// <summary>
        ///   <para>Adds a result item to an existing well.</para>
        /// </summary>
        /// <param name="results" type="System.Collections.Generic.IEnumerable{Brimerel.MIP.UI.SessionModule.Result.Models.Result}">
        ///   <para>The results to attach.</para>
        /// </param>
        /// <param name="minXValue" type="System.Nullable{double}">
        ///   <para>The minimum x-value.</para>
        /// </param>
        /// <param name="maxXValue" type="System.Nullable{double}">
        ///   <para>The maximum x-value.</para>
        /// </param>
        /// <param name="minYValue" type="System.Nullable{double}">
        ///   <para>The minimum y-value.</para>
        /// </param>
        /// <param name="maxYValue" type="System.Nullable{double}">
        ///   <para>The maximum y-value.</para>
        /// </param>
        /// <param name="minZValue" type="System.Nullable{double}">
        ///   <para>The minimum z-value.</para>
        /// </param>
        /// <param name="maxZValue" type="System.Nullable{double}">
        ///   <para>The maximum z-value.</para>
        /// </param>
        public override void AddResults(IEnumerable<Models.Result> results, double? minXValue = null, double? maxXValue = null, double? minYValue = null, double? maxYValue = null, double? minZValue = null, double? maxZValue = null)
        {
            // The sequence is materialised once so the builder does not enumerate a lazy query
            // more than once.
            var withReplicates = results as IList<Models.Result> ?? results.ToList();
            // Limits are pushed to the builder before the results, so the new data is placed
            // against the current axis range.
            UpdateMinAndMaxValues(minXValue, maxXValue, minYValue, maxYValue, minZValue, maxZValue);

            // Unlike ClearResults, this path assumes a builder has already been assigned.
            GraphResultBuilder.AddResults(withReplicates, false, false);

            // When the builder reports that everything changed, the graph is rebuilt from all
            // results; otherwise only the newest models are appended, to avoid redrawing existing
            // series.
            if (GraphResultBuilder.UpdateAll)
            {
                Graph.ClearData(null);
                Graph.AddData(GraphResultBuilder.GetResultModels(), null);
            }
            else
            {
                Graph.AddData(GraphResultBuilder.GetNewestResultModels(), null);
            }

            OnPropertyChanged(() => IsDisabled);
            OnPropertyChanged(() => IsSaturated);
            OnPropertyChanged(() => HasEnabledResults);
            OnPropertyChanged(() => HasDisabledResults);
            OnPropertyChanged(() => IsTooltipVisible);
        }

        /// <summary>
        ///   <para>Update the min and max values of the view model.</para>
        /// </summary>
        /// <param name="minX" type="System.Nullable{double}">
        ///   <para>The min x value.</para>
        /// </param>
        /// <param name="maxX" type="System.Nullable{double}">
        ///   <para>The max x value.</para>
        /// </param>
        /// <param name="minY" type="System.Nullable{double}">
        ///   <para>The min y value.</para>
        /// </param>
        /// <param name="maxY" type="System.Nullable{double}">
        ///   <para>The max y value.</para>
        /// </param>
        /// <param name="minZ" type="System.Nullable{double}">
        ///   <para>The min z value.</para>
        /// </param>
        /// <param name="maxZ" type="System.Nullable{double}">
        ///   <para>The max z value.</para>
        /// </param>
        internal override void UpdateMinAndMaxValues(double? minX = null, double? maxX = null, double? minY = null, double? maxY = null, double? minZ = null, double? maxZ = null)
        {
            base.UpdateMinAndMaxValues(minX, maxX, minY, maxY, minZ, maxZ);
            // A three dimensional builder also takes the Z range; any other builder receives only
            // the X and Y limits, and the Z arguments are dropped.
            var threeDBuilder = GraphResultBuilder as IThreeDGraphResultBuilder;
            if (threeDBuilder != null)
            {
                threeDBuilder.UpdateMinAndMaxValues(minX, maxX, minY, maxY, minZ, maxZ);
            }
            else
            {
                GraphResultBuilder.UpdateMinAndMaxValues(minX, maxX, minY, maxY);
            }

            // The graph copies its limits from the builder, so this must run after the builder was
            // updated.
            Graph.UpdateMinAndMaxValues(GraphResultBuilder);
        }

        /// <summary>
        ///   <para>Releases the resources used by this instance.</para>
        /// </summary>
        /// <param name="disposing" type="bool">
        ///   <para>Indicates whether this instance is being disposed.</para>
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Only the graph is released here; the builder is left to the base class or
                    // its owner.
                    if (Graph != null)
                    {
                        Graph.Dispose();
                    }
                }
            }

            base.Dispose(disposing);
        }
    }
}
