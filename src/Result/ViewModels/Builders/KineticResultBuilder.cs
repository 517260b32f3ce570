/*
 * Converts kinetic results into 2D points. The x value is the time elapsed since the earliest
 * measurement in the same (result key, wavelength) group, and the y value is the signal. Across
 * batches, ParseData keeps each group's earliest measurement time and its earliest and latest
 * ticks. It picks one time unit from the longest group span seen so far and fills a per-result x
 * cache in that unit. GetXValue only reads that cache, so ParseData must have handled a result
 * before its point is built, and a unit change recomputes earlier x values so all points share one
 * unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders
{
    public class KineticResultBuilder : TwoDimensionalResultBuilder
    {
        /// <summary>
        /// Caches each result's x value, keyed by result Id, in the unit held in _timeRange.
        /// </summary>
        protected readonly IDictionary<Guid, double> _timeDix;
        protected MeasurementTimeRange _timeRange;
        /// <summary>
        /// Earliest measurement time per (result key, wavelength) group; this is the zero point for
        /// that group's x values.
        /// </summary>
        readonly IDictionary<Tuple<object, double>, TimeSpan> _groupMinValueDix;
        /// <summary>
        /// Guards the time caches and the chosen unit while parsing and clearing.
        /// </summary>
        readonly object _timeLock = new object();
        /// <summary>
        /// Earliest and latest measurement ticks per group, accumulated over all batches since the
        /// last clear.
        /// </summary>
        readonly IDictionary<Tuple<object, double>, Tuple<long, long>> _minAndMaxValueDix;
        /// <summary>
        /// Longest group span in ticks seen so far; it is null until the first batch and never
        /// shrinks before ClearResults.
        /// </summary>
        long? _maxCuvetteDuration;

        #region Constructors
        public KineticResultBuilder(IEnumerable<IKeyedNumberFormatSelectableItem> items,
            WavelengthType wavelengthType,
            Layout.ResultLayoutViewModel layoutViewModel)
            : base(items, wavelengthType, layoutViewModel)
        {
            _timeDix = new Dictionary<Guid, double>();
            _timeRange = MeasurementTimeRange.Seconds;

            _maxCuvetteDuration = null;
            _groupMinValueDix = new Dictionary<Tuple<object, double>, TimeSpan>();
            _minAndMaxValueDix = new Dictionary<Tuple<object, double>, Tuple<long, long>>();
        }
        #endregion Constructors

        public override string GetXAxisName()
        {
            // The label follows the unit chosen by the last ParseData; Seconds is the starting
            // unit.
            switch (_timeRange)
            {
                case MeasurementTimeRange.Hours:
                    return Resources.SessionModule.TimeAxisHoursLabel;
                case MeasurementTimeRange.Minutes:
                    return Resources.SessionModule.TimeAxisMinutesLabel;
                case MeasurementTimeRange.Seconds:
                    return Resources.SessionModule.TimeAxisSecondsLabel;
                default:
                    return Resources.SessionModule.TimeAxisLabel;
            }
        }

        public override string GetYAxisName()
        {
            return Resources.SessionModule.Signal;
        }

        public override void ClearResults()
        {
            base.ClearResults();

            // Returns to the constructor's state, so the next batch starts with fresh zero points
            // and a fresh unit.
            lock (_timeLock)
            {
                _timeRange = MeasurementTimeRange.Seconds;
                _timeDix.Clear();

                _maxCuvetteDuration = null;
                _groupMinValueDix.Clear();
                _minAndMaxValueDix.Clear();
            }
        }

        #region ParseData

        protected override void ParseData(IEnumerable<Models.Result> results)
        {
            IList<Models.Result> orderedResults =
                results as IList<Models.Result> ?? results.ToList();
            MeasurementTimeRange preTimeRange = _timeRange;

            // Every result must have a wavelength value here, since the nullable value is read
            // directly.
            var groupDix = orderedResults
                .GroupBy(r => { return new Tuple<object, double>(GetResultKey(r), GetWavelengthValue(r).Value); })
                .ToDictionary(
                    g => g.Key,
                    g =>
                        new Tuple<long, long>(g.Min(r => r.GetMeasurementTimeTicks()),
                            g.Max(r => r.GetMeasurementTimeTicks())));

            lock (_timeLock)
            {
                foreach (KeyValuePair<Tuple<object, double>, Tuple<long, long>> item in groupDix)
                {
                    // A key seen in an earlier batch keeps its stored pair unless this batch
                    // starts earlier or ends later.
                    if (_minAndMaxValueDix.ContainsKey(item.Key))
                    {
                        Tuple<long, long> existedItem = _minAndMaxValueDix[item.Key];

                        if (existedItem.Item1 > item.Value.Item1)
                            _minAndMaxValueDix[item.Key] = new Tuple<long, long>(item.Value.Item1, existedItem.Item2);

                        if (existedItem.Item2 < item.Value.Item2)
                            _minAndMaxValueDix[item.Key] = new Tuple<long, long>(existedItem.Item1, item.Value.Item2);
                    }
                    else
                        _minAndMaxValueDix.Add(item);
                }

                // Longest span across all groups; for example, spans of 90 s and 2700 s give 2700
                // s in ticks, and no groups give 0.
                long maxMeasuredTicks = _minAndMaxValueDix.Values.Count == 0 ? 0 : _minAndMaxValueDix.Values.Select(t => t.Item2 - t.Item1).Max();

                // Keeps the larger of the previous maximum and this one, so until a clear the unit
                // only follows longer spans.
                _maxCuvetteDuration = !_maxCuvetteDuration.HasValue ||
                                      (_maxCuvetteDuration.Value <= maxMeasuredTicks)
                    ? maxMeasuredTicks
                    : _maxCuvetteDuration;

                var measurementTime = new TimeSpan(_maxCuvetteDuration.Value);
                _timeRange = Models.Result.GetTimeRange(measurementTime);
            }


            // A unit change makes the earlier x values stale, because they were expressed in the
            // old unit.
            _updateAll = _timeRange != preTimeRange;

            if (_updateAll)
            {
                // Recomputes over the held results, or over this batch when none are held, after
                // emptying the x cache.
                orderedResults = !_results.Any()
                    ? orderedResults
                    : _results.ToList();
                _timeDix.Clear();
            }

            foreach (IGrouping<Tuple<object, double>, Models.Result> group in
                orderedResults.GroupBy(r => { return new Tuple<object, double>(GetResultKey(r), GetWavelengthValue(r).Value); }))
            {
                // The batch minimum is merged with the stored one below, so a group's zero point
                // only moves earlier.
                var groupMinTime = group.Min(r => r.GetMeasurementTime());
                lock (_timeLock)
                {
                    if (_groupMinValueDix.ContainsKey(group.Key))
                    {
                        var innerPreMinTime = _groupMinValueDix[group.Key];
                        if (groupMinTime < innerPreMinTime)
                        {
                            _groupMinValueDix[group.Key] = groupMinTime;
                        }
                        else
                        {
                            groupMinTime = innerPreMinTime;
                        }
                    }
                    else
                    {
                        _groupMinValueDix.Add(group.Key, groupMinTime);
                    }
                }

                foreach (Models.Result result in group.ToArray())
                {
                    // Offset from the group's zero point; for example, 12:00:30 in a group
                    // starting at 12:00:00 gives 30 s, which is then converted to the current
                    // unit.
                    TimeSpan measurementTime = result.GetMeasurementTime() - groupMinTime;

                    lock (_timeLock)
                    {
                        _timeDix[result.Id] = Models.Result.GetMeasurementTime(_timeRange, measurementTime);
                    }
                }
            }
        }

        #endregion ParseData

        /// <summary>
        /// One series per selected item, keyed by its index.
        /// </summary>
        protected override int GetSeriesKey(Models.Result result, IKeyedSelectableItem item)
        {
            return item.Index;
        }

        protected override double GetYValue(Models.Result result)
        {
            // Missing data or a missing payload yields NaN rather than zero.
            BaseData data = UseTransmittance ? result.Transmittance : result.MeasurementValue;

            object value = data == null ? null : data.Data;

            return value != null ? Convert.ToDouble(value) : double.NaN;
        }

        /// <summary>
        /// The dictionary indexer throws if ParseData has not stored this result's Id.
        /// </summary>
        protected override double GetXValue(Models.Result result)
        {
            return _timeDix[result.Id];
        }
    }
}
