/*
 * Gathers measurement results for a two-dimensional chart, keeps the ones that belong to the
 * selected wells or cuvettes, turns the enabled ones into chart points and tracks axis bounds and
 * status flags. AddResults is the main path: it stores the batch, calls the ParseData hook,
 * matches results against an item dictionary, updates the flags and builds models through
 * CreateModels. It can also widen the X/Y bounds. Subclasses supply the X/Y values, series keys
 * and axis names. List changes happen under one lock, but flags and bounds are also written
 * outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using WavelengthType = Brimerel.MIP.UI.SessionModule.Result.Models.WavelengthType;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders
{
    /// <summary>
    /// Result builder for 2D graphs.
    /// </summary>
    public abstract class TwoDimensionalResultBuilder : IGraphResultBuilder
    {
        /// <summary>
        /// Copy of the selectable items taken at construction. The first item's number format seeds
        /// the defaults, so the sequence must not be empty or First throws.
        /// </summary>
        protected readonly List<IKeyedNumberFormatSelectableItem> _items;
        protected readonly List<Models.Result> _results;
        /// <summary>
        /// Subset of _results that matched an item, disabled ones included.
        /// </summary>
        protected readonly List<Models.Result> _targetsResults;
        /// <summary>
        /// Every model built so far, whereas _newestResultModels is replaced on each AddResults
        /// call and holds only the models from the latest batch.
        /// </summary>
        protected readonly List<ResultChartDataModel> _resultModels;
        protected List<ResultChartDataModel> _newestResultModels;
        protected WavelengthType _wavelengthType;
        /// <summary>
        /// Only initialised here; when true, AddResults discards derived state and reprocesses
        /// every stored result.
        /// </summary>
        protected bool _updateAll;
        private int _numberFormat;
        private CalculatedDataNumberFormatType _numberFormatType;

        /// <summary>
        /// Null means no bound is known yet; the getters then report 0 for minima and 1 for maxima.
        /// </summary>
        private double? _minXValue;
        private double? _maxXValue;
        private double? _minYValue;
        private double? _maxYValue;
        /// <summary>
        /// Set only by UpdateGraphSpecificYMinAndMax; ClearResults does not reset these.
        /// </summary>
        private double? _minYValueGraphSpecific;
        private double? _maxYValueGraphSpecific;
        private bool _isDisabled;
        private bool _isSaturated;
        private bool _hasDisabledResults;
        private bool _hasEnabledResults;
        /// <summary>
        /// True when the last AddResults call that requested min/max calculation left any stored
        /// bound different from its previous reported value.
        /// </summary>
        private bool _rangeUpdated;

        protected TwoDimensionalResultBuilder(IEnumerable<IKeyedNumberFormatSelectableItem> items, WavelengthType wavelengthType, ResultLayoutViewModel layoutViewModel)
        {
            _items = items.ToList();
            _numberFormat = _items.First().NumberFormat;
            _numberFormatType = _items.First().NumberFormatType;
            ResultLayoutViewModel = layoutViewModel;
            _resultModels = new List<ResultChartDataModel>();
            _newestResultModels = new List<ResultChartDataModel>();
            _results = new List<Models.Result>();
            _targetsResults = new List<Models.Result>();
            _wavelengthType = wavelengthType;
            _updateAll = false;
            _isDisabled = false;
            _isSaturated = false;
            _rangeUpdated = false;
            _hasDisabledResults = false;
            _hasEnabledResults = false;
        }

        public IEnumerable<Models.Result> Results { get { return _results.AsReadOnly(); } }

        public IEnumerable<Models.Result> TargetsResults { get { return _targetsResults.AsReadOnly(); } }

        public int NumberFormat { get { return _numberFormat; } }

        public CalculatedDataNumberFormatType NumberFormatType { get { return _numberFormatType; } }

        public ResultLayoutViewModel ResultLayoutViewModel { get; private set; }

        public bool IsSaturated { get { return _isSaturated; } }

        public bool IsDisabled { get { return _isDisabled; } }

        public bool HasDisabledResults { get { return _hasDisabledResults; } }

        public bool HasEnabledResults { get { return _hasEnabledResults; } }

        public bool UpdateAll { get { return _updateAll; } }

        public bool RangeUpdated { get { return _rangeUpdated; } }

        public bool HasResults { get { return _results.Any(); } }

        /// <summary>
        /// True only when there is at least one item and every item is a cuvette.
        /// </summary>
        protected bool IsCuvetteBuilder { get { return _items.Any() && _items.All(i => i is ResultCuvetteViewModel); } }

        protected bool UseTransmittance
        {
            get
            {
                // Without a layout, or when its entity is not photometric, values are not treated
                // as transmittance.
                if (ResultLayoutViewModel == null)
                {
                    return false;
                }

                var photometric = ResultLayoutViewModel.ResultEntity as IPhotometricMeasurementResultViewModel;
                return photometric != null && photometric.UseTransmittance;
            }
        }

        /// <summary>
        /// Steps run in order: store, parse, match and build models unless calculateOnlyMinMax is
        /// set, then widen bounds if calculateMinAndMaxValues is set.
        /// </summary>
        public void AddResults(IEnumerable<Models.Result> results, bool calculateMinAndMaxValues = false, bool calculateOnlyMinMax = false)
        {
            //Workaround for creating an IEnumerable over results one time only
            var resultsList = results as IList<Models.Result> ?? results.ToList();
            // Read before the lock, so it reflects whether an earlier call matched any target.
            var targetsAvailable = _targetsResults.Any();
            lock (_lock)
            {
                _results.AddRange(resultsList);
                // ParseData always sees only the incoming batch, even when everything is
                // reprocessed below.
                ParseData(resultsList);

                // With calculateOnlyMinMax the batch is kept and parsed, but no matching, flags or
                // models are produced.
                if (!calculateOnlyMinMax)
                {

                    // _results already holds the new batch here, so switching resultsList to it
                    // reprocesses old and new results together; targetsAvailable is forced false
                    // so only the first clause of the _isDisabled rule applies.
                    if (_updateAll)
                    {
                        _newestResultModels.Clear();
                        _resultModels.Clear();
                        _targetsResults.Clear();
                        targetsAvailable = false;
                        _isDisabled = false;
                        _isSaturated = false;
                        _hasDisabledResults = false;
                        _hasEnabledResults = false;

                        //required because results now contain previous results as well
                        resultsList = _results;
                    }
                    var itemDix = GetItemDictionary();
                    var targetResults = resultsList.Where(r => CanSelectResult(r, itemDix)).ToList();
                    var anyTargetResult = targetResults.Any();
                    // True only when the batch has matches and every one of them is disabled.
                    var isDisabledCurrentTarget = anyTargetResult && targetResults.All(r => r.IsDisabled);

                    var isDisabled = targetResults.Any(r => r.IsDisabled);
                    var hasEnabledResults = targetResults.Any(r => !r.IsDisabled);
                    // Despite its name this means "some enabled match is saturated".
                    var hasTargetResult = targetResults.Any(r => !r.IsDisabled && r.IsSaturated);
                    // Trace: batch 1 matches one disabled result, with no earlier targets, so the
                    // flag becomes true. Batch 2 matches an enabled result; none of the clauses
                    // holds, so it becomes false. Batch 3 matches nothing, so the third clause
                    // keeps the previous value, which is false.
                    _isDisabled = ((anyTargetResult && !targetsAvailable) && isDisabledCurrentTarget) ||
                                    (anyTargetResult && targetsAvailable && _isDisabled && isDisabledCurrentTarget) ||
                                    (!anyTargetResult && targetsAvailable && _isDisabled);
                    // These three flags only ever switch on; ClearResults or an update-all pass
                    // turns them off.
                    _isSaturated = _isSaturated || hasTargetResult;
                    _hasDisabledResults = _hasDisabledResults || isDisabled;
                    _hasEnabledResults = _hasEnabledResults || hasEnabledResults;
                    _targetsResults.AddRange(targetResults);
                    // Only enabled matches become models, and CreateModels can drop more of them.
                    _newestResultModels = CreateModels(targetResults.Where(r => !r.IsDisabled)).ToList();
                    _resultModels.AddRange(_newestResultModels);
                }
            }

            // Runs after the lock is released.
            if (calculateMinAndMaxValues)
            {
                // The old bounds come from the getters, so an unset bound reads as 0 or 1. The
                // comparison below uses the raw fields, so a bound that stays null after the
                // update compares unequal and counts as changed.
                var oldMinXValue = GetMinXValue();
                var oldMaxXValue = GetMaxXValue();
                var oldMinYValue = GetMinYValue();
                var oldMaxYValue = GetMaxYValue();

                // Takes every result in resultsList, not only matched targets: the whole store
                // after an update-all pass, otherwise just the batch.
                UpdateMinMax(resultsList);

                _rangeUpdated = !object.Equals(oldMinXValue, _minXValue) ||
                                !object.Equals(oldMaxXValue, _maxXValue) ||
                                !object.Equals(oldMinYValue, _minYValue) ||
                                !object.Equals(oldMaxYValue, _maxYValue);
            }
        }

        /// <summary>
        /// Lists are emptied under the lock and the flags and bounds afterwards. Number format,
        /// graph-specific bounds and _updateAll are left untouched.
        /// </summary>
        public virtual void ClearResults()
        {
            lock (_lock)
            {
                _results.Clear();
                _targetsResults.Clear();
                _newestResultModels.Clear();
                _resultModels.Clear();
            }
            _isDisabled = false;
            _isSaturated = false;
            _minXValue = null;
            _maxXValue = null;
            _minYValue = null;
            _maxYValue = null;
            _rangeUpdated = false;
            _hasDisabledResults = false;
            _hasEnabledResults = false;
        }

        /// <summary>
        /// Returns a read-only wrapper over the live list, so later additions show through it.
        /// </summary>
        public IEnumerable<ResultChartDataModel> GetResultModels()
        {
            return _resultModels.AsReadOnly();
        }

        public IEnumerable<ResultChartDataModel> GetNewestResultModels()
        {
            return _newestResultModels.AsReadOnly();
        }

        public void UpdateNumberFormatting(int numberFormat, CalculatedDataNumberFormatType numberFormatType)
        {
            _numberFormat = numberFormat;
            _numberFormatType = numberFormatType;
        }

        /// <summary>
        /// Replaces the bounds outright; passing null resets a bound to its getter default.
        /// </summary>
        public void UpdateMinAndMaxValues(double? minXValue, double? maxXValue, double? minYValue, double? maxYValue)
        {
            _minXValue = minXValue != null ? (double?)minXValue.Value : null;
            _maxXValue = maxXValue != null ? (double?)maxXValue.Value : null;
            _minYValue = minYValue != null ? (double?)minYValue.Value : null;
            _maxYValue = maxYValue != null ? (double?)maxYValue.Value : null;
        }

        /// <summary>
        /// Lets the first stored result decide how results are matched. A wavelength pair must
        /// match both excitation (Item1) and emission (Item2); emission-only data matches Item2,
        /// and single-wavelength data matches Item1. Throws when no results are stored.
        /// </summary>
        public void UpdateGraphSpecificYMinAndMax(Tuple<int, int> wlPair)
        {
            IEnumerable<double> ys = null;
            if (_results.First().WavelengthPair != null)
            {
                ys = _results.Where(x => !x.IsDisabled && x.WavelengthPair.ExcitationWavelength == wlPair.Item1 && x.WavelengthPair.EmissionWavelength == wlPair.Item2).Select(GetYValue).Where(y => !double.IsNaN(y));
            }
            else if (_results.First().WavelengthEm != null)
            {
                ys = _results.Where(x => !x.IsDisabled && Convert.ToInt32(x.WavelengthEm.Data) == wlPair.Item2).Select(GetYValue).Where(y => !double.IsNaN(y));
            }
            else if (_results.First().Wavelength != null)
            {
                ys = _results.Where(x => !x.IsDisabled && Convert.ToInt32(x.Wavelength.Data) == wlPair.Item1).Select(GetYValue).Where(y => !double.IsNaN(y));
            }

            // When nothing matches, or no recognised wavelength form is present, the range falls
            // back to 0..1. ys is lazy and is enumerated again for Count, Min and Max.
            _minYValueGraphSpecific = ys != null && ys.Count() > 0 ? (double?)ys.Min() : 0;
            _maxYValueGraphSpecific = ys != null && ys.Count() > 0 ? (double?)ys.Max() : 1;
        }

        public double GetMinXValue()
        {
            return _minXValue ?? 0;
        }

        public double GetMaxXValue()
        {
            return _maxXValue ?? 1;
        }

        public double GetMinYValue()
        {
            return _minYValue ?? 0;
        }

        public double GetMaxYValue()
        {
            return _maxYValue ?? 1;
        }

        public double GetMinYGraphSpecificValue()
        {
            return _minYValueGraphSpecific ?? 0;
        }

        public double GetMaxYGraphSpecificValue()
        {
            return _maxYValueGraphSpecific ?? 1;
        }

        /// <summary>
        /// Looks up the item for each result and drops results without an item. It also drops
        /// points whose X or Y is NaN, so a result whose GetYValue yields NaN produces no model.
        /// </summary>
        protected virtual IEnumerable<ResultChartDataModel> CreateModels(IEnumerable<Models.Result> results)
        {
            var itemDix = GetItemDictionary();
            return results
                .Select(r =>
                {
                    var item = SelectItem(r, itemDix);

                    if (item == null)
                    {
                        return null;
                    }
                    return new ResultChartDataModel
                    {
                        Iteration = r.Iteration,
                        SeriesName = item.ItemName,
                        Wavelength = GetWavelengthValue(r),
                        SeriesId = GetSeriesKey(r, item),
                        XValue = GetXValue(r),
                        YValue = GetYValue(r),
                        IsSaturated = r.IsSaturated
                    };
                })
                .Where(r => r != null && !double.IsNaN(r.XValue) && !double.IsNaN(r.YValue)).ToList();
        }

        /// <summary>
        /// Uses the same key shape as GetItemDictionary: plate id alone when every item is a
        /// cuvette, otherwise a coordinate and plate id tuple.
        /// </summary>
        protected object GetResultKey(Models.Result result)
        {
            if (_items.Any() && _items.All(i => i is ResultCuvetteViewModel))
            {
                return result.PlateId;
            }
            return Tuple.Create(result.WellCoordinate, result.PlateId);
        }

        public abstract string GetXAxisName();

        public abstract string GetYAxisName();

        /// <summary>
        /// Hook called inside the lock with each new batch, before any matching.
        /// </summary>
        protected virtual void ParseData(IEnumerable<Models.Result> results)
        {
        }

        protected Wavelength GetWavelengthValue(Models.Result result)
        {
            return result.GetWavelength(_wavelengthType);
        }

        protected abstract int GetSeriesKey(Models.Result result, IKeyedSelectableItem well);

        protected abstract double GetYValue(Models.Result result);

        protected abstract double GetXValue(Models.Result result);

        /// <summary>
        /// Rounds with the current number format, which UpdateNumberFormatting can change after
        /// construction.
        /// </summary>
        protected double GetRoundedValue(double value)
        {
            return ValueFormat.GetRoundedValue(value, NumberFormat, NumberFormatType);
        }

        /// <summary>
        /// Tuple keys compare by value, so equal coordinate and plate pairs find the same item.
        /// ToDictionary throws if two items share a key. The non-cuvette branch requires every
        /// item's Container to be a ResultPlateViewModel.
        /// </summary>
        private IDictionary<object, IKeyedNumberFormatSelectableItem> GetItemDictionary()
        {
            if (_items.Any() && _items.All(i => i is ResultCuvetteViewModel))
            {
                return _items.Cast<ResultCuvetteViewModel>().ToDictionary(c => (object)c.PlateId, c => (IKeyedNumberFormatSelectableItem)c);
            }
            return _items.ToDictionary(w => (object)Tuple.Create(w.GetCoordinates(), ((ResultPlateViewModel)w.Container).PlateId));
        }

        /// <summary>
        /// Guards list changes in AddResults and ClearResults; the read-only getters do not take
        /// it.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Bounds only ever widen. For example, with a stored min X of 2, a batch whose min is 3
        /// keeps 2, while a batch whose min is 1 moves it to 1. Returns without change when no
        /// result is enabled or all X or all Y values are NaN.
        /// </summary>
        private void UpdateMinMax(IEnumerable<Models.Result> newResults)
        {
            var inputResults = newResults as IList<Models.Result> ?? newResults.ToList();
            if (!inputResults.Any(r => !r.IsDisabled))
            {
                return;
            }

            var newResultsList = inputResults.Where(r => !r.IsDisabled).ToList();
            var xValues = newResultsList.Select(GetXValue).Where(x => !double.IsNaN(x)).ToArray();
            var yValues = newResultsList.Select(GetYValue).Where(y => !double.IsNaN(y)).ToArray();

            if (xValues.Count() == 0 || yValues.Count() == 0)
            {
                return;
            }

            var newMinXValue = xValues.Min();
            var newMaxXValue = xValues.Max();
            var newMinYValue = yValues.Min();
            var newMaxYValue = yValues.Max();

            _minXValue = _minXValue.HasValue && _minXValue.Value <= newMinXValue ? _minXValue : newMinXValue;
            _maxXValue = _maxXValue.HasValue && _maxXValue.Value >= newMaxXValue ? _maxXValue : newMaxXValue;
            _minYValue = _minYValue.HasValue && _minYValue.Value <= newMinYValue ? _minYValue : newMinYValue;
            _maxYValue = _maxYValue.HasValue && _maxYValue.Value >= newMaxYValue ? _maxYValue : newMaxYValue;
        }

        private bool CanSelectResult(Models.Result result, IDictionary<object, IKeyedNumberFormatSelectableItem> itemDix)
        {
            // All-Guid keys mark the cuvette dictionary, so lookup uses the plate id alone.
            // Otherwise it builds the same tuple key as GetItemDictionary.
            if (itemDix.Keys.Any() && itemDix.Keys.All(k => k is Guid))
            {
                return itemDix.ContainsKey(result.PlateId);
            }
            var key = Tuple.Create(result.WellCoordinate, result.PlateId);
            return itemDix.ContainsKey(key);
        }

        /// <summary>
        /// Same key rule as CanSelectResult, but returns the matched item, or null when the result
        /// belongs to no selected item.
        /// </summary>
        private IKeyedSelectableItem SelectItem(Models.Result result, IDictionary<object, IKeyedNumberFormatSelectableItem> itemDix)
        {
            if (itemDix.Keys.Any() && itemDix.Keys.All(k => k is Guid))
            {
                if (!itemDix.ContainsKey(result.PlateId))
                {
                    return null;
                }
                return itemDix[result.PlateId];
            }
            var key = Tuple.Create(result.WellCoordinate, result.PlateId);
            if (!itemDix.ContainsKey(key))
            {
                return null;
            }
            return itemDix[key];
        }
    }
}
