/*
 * Builds the data behind a standard-curve graph for one sample group of a summary item. Update
 * takes the group's graph settings, curve fit, graph data and standard rows from the item's
 * standard curve, and Refresh then raises change notifications so bound views re-read them. The
 * settings come first because the standard filters read their X and Y scale types. A shared Y
 * range (MinYValue, MaxYValue) starts as NaN and is widened by the SetYMinMax overloads, first
 * from the interpolation curve and then from the plotted rows.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.SessionModule.Resources;
using System.Collections.ObjectModel;
using System;

namespace Brimerel.MIP.UI.SessionModule.Summary.ViewModels.SummaryItems
{
    public class CurveFitGraphViewModel : NotifyBaseClass
    {
        #region Constructor

        /// <summary>
        /// MinYValue and MaxYValue are set to NaN only here, so a second Update on the same
        /// instance widens the range left by the first rather than starting over.
        /// </summary>
        public CurveFitGraphViewModel()
        {
            GraphSettings = new CurveFitGraphSetting();
            Standards = new ObservableCollection<CurveFitResultRow>();
            StandardAverages = new ObservableCollection<CurveFitAverageRow>();

            MinYValue = MaxYValue = double.NaN;
        }

        #endregion

        #region Properties

        public ICurveFit CurveFit { get; private set; }

        public IGraphData GraphData { get; private set; }

        public CurveFitGraphSetting GraphSettings { get; private set; }

        public ObservableCollection<CurveFitResultRow> Standards { get; private set; }

        public ObservableCollection<CurveFitAverageRow> StandardAverages { get; private set; }

        public ObservableCollection<CurveFitResultRow> Unknowns { get; private set; }

        public double MinYValue { get; private set; }

        public double MaxYValue { get; private set; }

        /// <summary>
        /// Reads Standards when accessed, so the unit part follows the last UpdateStandards.
        /// </summary>
        public string XAxisLabel =>
            Brimerel.MIP.UI.SessionModule.Resources.SessionModule.Concentration + 
            GetCommonStandardUnit();

        #endregion     

        #region Methods

        /// <summary>
        /// The item must be a StandardCurveSummaryItem, because the 'as' cast gives null for any
        /// other type and UpdateGraphSettings dereferences it. Graph data seeds the Y range before
        /// the standards extend it.
        /// </summary>
        public void Update(SummaryItem summaryItem)
        {
            var item = summaryItem as StandardCurveSummaryItem;
            UpdateGraphSettings(item);
            UpdateCurveFit(item);
            UpdateGraphData(item);
            UpdateStandards(item);
        }

        /// <summary>
        /// Update assigns through private setters without notifying, so bindings see its results
        /// only after this runs.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged(() => GraphSettings);
            OnPropertyChanged(() => CurveFit);
            OnPropertyChanged(() => GraphData);
            OnPropertyChanged(() => Standards);
            OnPropertyChanged(() => StandardAverages);
            OnPropertyChanged(() => XAxisLabel);
        }

        private void UpdateGraphSettings(StandardCurveSummaryItem item)
        {
            var curve = item.StandardCurve.Step as StandardCurveStep;
            // Takes the first setting whose sample group matches the item's group and skips
            // settings with no group. With no match GraphSettings is null, and the filters then
            // treat both axes as linear.
            GraphSettings = curve.GraphSettings
                .FirstOrDefault(x => x.SampleGroup != null && x.SampleGroup.Id == item.SampleGroupId);
        }

        private void UpdateCurveFit(StandardCurveSummaryItem item)
        {
            ICurveFit curveFit;
            // A group with no entry leaves curveFit at null, so the previous group's fit is
            // cleared.
            item.StandardCurve.CurveFits.TryGetValue(item.SampleGroupId, out curveFit);

            CurveFit = curveFit;
        }

        private void UpdateGraphData(StandardCurveSummaryItem item)
        {
            IGraphData graphData;
            item.StandardCurve.GraphData.TryGetValue(item.SampleGroupId, out graphData);

            if (graphData != null)
                SetYMinMax(graphData);
            GraphData = graphData;
        }

        private void UpdateStandards(StandardCurveSummaryItem item)
        {
            List<CurveFitResultRow> standardRows;
            // A group with no standard rows becomes an empty list, which leaves both collections
            // empty and the Y range unchanged.
            if (!item.StandardCurve.StandardRows.TryGetValue(item.SampleGroupId, out standardRows))
                standardRows = new List<CurveFitResultRow>();

            // standardRows.Where binds to the full list here, before standardRows is reassigned
            // below, so the deferred average query still sees every average row. Rows with a null
            // Sample sort as an empty name, ahead of named ones.
            var averageRows =
                    from x in standardRows.Where(x => x.RowType == CurveFitRowType.Average)
                    orderby x.Sample != null ? x.Sample.Name : string.Empty
                    select (CurveFitAverageRow)x;

            standardRows = (from x in standardRows
                            where x.RowType != CurveFitRowType.Average && x != null
                            orderby x.Sample != null ? x.Sample.Name : string.Empty
                            select x).ToList();

            // Both filters read the GraphSettings set earlier in Update, and both widen the shared
            // Y range.
            var standardReplicates = FilterStandardReplicates(standardRows);
            var standardAverages = FilterStandardAverages(averageRows);
            Standards = new ObservableCollection<CurveFitResultRow>(standardReplicates);
            StandardAverages = new ObservableCollection<CurveFitAverageRow>(standardAverages);
        }

        private void UpdateUnknowns(StandardCurveSummaryItem item)
        {
            List<CurveFitResultRow> targetRows;
            if (!item.StandardCurve.TargetRows.TryGetValue(item.SampleGroupId, out targetRows))
                targetRows = new List<CurveFitResultRow>();

            var unknowns = targetRows
                .Where(r => r.RowType == CurveFitRowType.Target &&
                            r.Sample.SampleType == SampleType.Unknown &&
                            !double.IsNaN(r.FittedConcentration) &&
                            !double.IsInfinity(r.FittedConcentration) &&
                            !double.IsNaN(r.ParentValue) &&
                            !double.IsInfinity(r.ParentValue));

            if (unknowns.Count() > 0)
            {
                SetYMinMax(unknowns.Where(x => x.ParentValue >= 0));
            }

            Unknowns = new ObservableCollection<CurveFitResultRow>(unknowns);
        }

        /// <summary>
        /// On a logarithmic X axis rows with negative concentration are dropped, and on a
        /// logarithmic Y axis rows with a negative average. The Y range takes every remaining row,
        /// disabled and saturated ones included, but those are left out of the returned list. For
        /// example, averages 0.5, 2.0 (disabled) and 1.2 stretch the range to 2.0 but return only
        /// 0.5 and 1.2.
        /// </summary>
        private List<CurveFitAverageRow> FilterStandardAverages(IEnumerable<CurveFitAverageRow> averageRows)
        {
            bool X_IsLogarithmic = GraphSettings != null && GraphSettings.XScale == ScaleType.Logarithmic;
            bool Y_IsLogarithmic = GraphSettings != null && GraphSettings.YScale == ScaleType.Logarithmic;

            if (X_IsLogarithmic)
                averageRows = averageRows.Where(x => x.Concentration >= 0);

            if (Y_IsLogarithmic)
                averageRows = averageRows.Where(x => x.AVG >= 0);

            if (averageRows.Count() > 0)
            {
                SetYMinMax(averageRows.Where(x => x.AVG >= 0));
            }

            return averageRows.Where(x => !x.Disabled && !x.Saturated).ToList();
        }

        /// <summary>
        /// Same steps as FilterStandardAverages, on ParentValue; the deferred query is enumerated
        /// again by Count, SetYMinMax and ToList.
        /// </summary>
        private List<CurveFitResultRow> FilterStandardReplicates(IEnumerable<CurveFitResultRow> replicateRows)
        {
            bool X_IsLogarithmic = GraphSettings != null && GraphSettings.XScale == ScaleType.Logarithmic;
            bool Y_IsLogarithmic = GraphSettings != null && GraphSettings.YScale == ScaleType.Logarithmic;
            
            if (X_IsLogarithmic)
                replicateRows = replicateRows.Where(x => x.Concentration >= 0);

            if (Y_IsLogarithmic)
                replicateRows = replicateRows.Where(x => x.ParentValue >= 0);

            if (replicateRows.Count() > 0)
            {
                SetYMinMax(replicateRows.Where(x => x.ParentValue >= 0));
            }

            return replicateRows.Where(x => !x.Disabled && !x.Saturated).ToList();
        }

        /// <summary>
        /// Gives " [unit]" only when there is at least one standard and all share one non-blank
        /// unit. Mixed or blank units and an empty list give an empty string, and then the axis
        /// label is the bare concentration text.
        /// </summary>
        private string GetCommonStandardUnit()
        {
            var firstStandard = Standards.FirstOrDefault();
            if (firstStandard == null)
                return string.Empty;

            string unit = firstStandard.Sample.Unit;
            foreach (var std in Standards)
            {
                if (unit != std.Sample.Unit)
                    return string.Empty;
            }
            if (string.IsNullOrWhiteSpace(unit))
                return string.Empty;
            return " [" + unit + "]";
        }

        private void SetYMinMax(IGraphData data)
        {
            // InterpolationCurve is read as a two-dimensional array whose row 1 holds one Y value
            // per column. Anything not of rank 2 leaves the range unchanged.
            if (data.InterpolationCurve != null && data.InterpolationCurve.Rank == 2)
            {
                double min = double.NaN;
                double max = double.NaN;

                min = (double)data.InterpolationCurve[1, 0];
                max = (double)data.InterpolationCurve[1, 0];

                for (int index = 0; index < data.InterpolationCurve.GetLength(1); index++)
                {
                    min = Math.Min(min, (double)data.InterpolationCurve[1, index]);
                    max = Math.Max(max, (double)data.InterpolationCurve[1, index]);
                }

                // Any comparison with NaN is false, so the IsNaN test is what lets the first value
                // in. A negative minimum is taken only on that first fill and is then clamped to
                // 0. Example: on a fresh instance, curve Y from -0.2 to 3.5 gives MinYValue -0.2,
                // clamped to 0, and MaxYValue 3.5.
                if ((min >= 0 && min < MinYValue) || double.IsNaN(MinYValue))
                    MinYValue = min;

                if (max > MaxYValue || double.IsNaN(MaxYValue))
                    MaxYValue = max;

                if (MinYValue < 0)
                    MinYValue = 0;
            }
        }

        private void SetYMinMax(IEnumerable<CurveFitAverageRow> enumerableList)
        {
            if (enumerableList.Count() > 0)
            {
                // Same merge on AVG. Example: a range of 0.3 to 3.5 with averages 0.1 to 4.0
                // becomes 0.1 to 4.0.
                var minYValue = enumerableList.Min(x => x.AVG);
                var maxYValue = enumerableList.Max(x => x.AVG);

                if ((minYValue >= 0 && minYValue < MinYValue) || double.IsNaN(MinYValue))
                    MinYValue = minYValue;

                if (maxYValue > MaxYValue || double.IsNaN(MaxYValue))
                    MaxYValue = maxYValue;

                if (MinYValue < 0)
                    MinYValue = 0;
            }
        }

        private void SetYMinMax(IEnumerable<CurveFitResultRow> enumerableList)
        {
            if (enumerableList.Count() > 0)
            {
                var minYValue = enumerableList.Min(x => x.ParentValue);
                var maxYValue = enumerableList.Max(x => x.ParentValue);

                if ((minYValue >= 0 && minYValue < MinYValue) || double.IsNaN(MinYValue))
                    MinYValue = minYValue;

                if (maxYValue > MaxYValue || double.IsNaN(MaxYValue))
                    MaxYValue = maxYValue;

                if (MinYValue < 0)
                    MinYValue = 0;
            }
        }

        #endregion
    }
}
