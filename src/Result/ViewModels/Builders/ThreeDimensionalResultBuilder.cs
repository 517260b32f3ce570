using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using WavelengthType = Brimerel.MIP.UI.SessionModule.Result.Models.WavelengthType;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders
{
    /// <summary>
    /// Builder class for three dimensional results.
    /// </summary>
    public abstract class ThreeDimensionalResultBuilder : IThreeDGraphResultBuilder
    {
        /// <summary>
        /// The lock object used when thread safe access to a resource is needed.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The items to consider for the result.
        /// </summary>
        protected readonly List<IKeyedSampleContainerSelectableItem> _items;

        /// <summary>
        /// The result models.
        /// </summary>
        protected readonly List<ThreeDimensionalResultChartDataModel> _resultModels;

        /// <summary>
        /// The results.
        /// </summary>
        protected readonly List<Models.Result> _results;

        /// <summary>
        /// The targets results.
        /// </summary>
        protected readonly List<Models.Result> _targetsResults;

        /// <summary>
        /// The newest result models.
        /// </summary>
        protected List<ThreeDimensionalResultChartDataModel> _newestResultModels;

        /// <summary>
        /// The wavelength type.
        /// </summary>
        protected WavelengthType _wavelengthType;

        /// <summary>
        /// Flag which indicates that all results should be updated.
        /// </summary>
        protected bool _updateAll;

        /// <summary>
        /// The number format.
        /// </summary>
        private int _numberFormat;

        /// <summary>
        /// The number format type.
        /// </summary>
        private CalculatedDataNumberFormatType _numberFormatType;

        /// <summary>
        /// The min x value.
        /// </summary>
        private double? _minXValue;

        /// <summary>
        /// The max x value.
        /// </summary>
        private double? _maxXValue;

        /// <summary>
        /// The min y value.
        /// </summary>
        private double? _minYValue;

        /// <summary>
        /// The max y value.
        /// </summary>
        private double? _maxYValue;

        /// <summary>
        /// The min z value.
        /// </summary>
        private double? _minZValue;

        /// <summary>
        /// The max z value.
        /// </summary>
        private double? _maxZValue;

        /// <summary>
        /// The min y graph specific value.
        /// </summary>
        private double? _minYValueGraphSpecific;

        /// <summary>
        /// The max y graph specific value.
        /// </summary>
        private double? _maxYValueGraphSpecific;

        /// <summary>
        /// Flag which indicates that all the results are disabled.
        /// </summary>
        private bool _isDisabled;

        /// <summary>
        /// Flag which indicates that some of the results are saturated.
        /// </summary>
        private bool _isSaturated;

        /// <summary>
        /// Flag which indicates that some of the results are disabled.
        /// </summary>
        private bool _hasDisabledResults;

        /// <summary>
        /// Flag which indicates that some of the results are enabled.
        /// </summary>
        private bool _hasEnabledResults;

        /// <summary>
        /// Flag which indicates that the range has been updated.
        /// </summary>
        private bool _rangeUpdated;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreeDimensionalResultBuilder"/> class.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="wavelengthType">The wavelength type.</param>
        /// <param name="layoutViewModel">The layout view model</param>
        protected ThreeDimensionalResultBuilder(IEnumerable<IKeyedSampleContainerSelectableItem> items,
            WavelengthType wavelengthType,
            global::Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.ResultLayoutViewModel layoutViewModel)
        {
            _resultModels = new List<ThreeDimensionalResultChartDataModel>();
            _newestResultModels = new List<ThreeDimensionalResultChartDataModel>();
            // The items are copied once. Later changes to the caller's sequence do not change
            // which wells or cuvettes are selected.
            _items = items.ToList();
            // This reads the format from the first item, so the items must not be empty. Every
            // item must also be an IKeyedNumberFormatSelectableItem, or the cast throws.
            _numberFormat = _items.Cast<IKeyedNumberFormatSelectableItem>().First().NumberFormat;
            _numberFormatType = _items.Cast<IKeyedNumberFormatSelectableItem>().First().NumberFormatType;
            ResultLayoutViewModel = layoutViewModel;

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

        /// <summary>
        /// Gets the results.
        /// </summary>
        public IEnumerable<Models.Result> Results
        {
            get
            {
                // These are read-only views over the live lists, so they reflect later adds and
                // clears rather than a snapshot.
                return _results.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the targets results.
        /// </summary>
        public IEnumerable<Models.Result> TargetsResults
        {
            get
            {
                return _targetsResults.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the number format.
        /// </summary>
        public int NumberFormat
        {
            get
            {
                return _numberFormat;
            }
        }

        /// <summary>
        /// Gets the number format type.
        /// </summary>
        public CalculatedDataNumberFormatType NumberFormatType
        {
            get
            {
                return _numberFormatType;
            }
        }

        /// <summary>
        /// Gets a value indicating whether any of the results are saturated.
        /// </summary>
        public bool IsSaturated
        {
            get
            {
                return _isSaturated;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the graph is disabled (all target results are invalid).
        /// </summary>
        public bool IsDisabled
        {
            get
            {
                return _isDisabled;
            }
        }

        /// <summary>
        /// Gets a value indicating whether any results are disabled.
        /// </summary>
        public bool HasDisabledResults
        {
            get
            {
                return _hasDisabledResults;
            }
        }

        /// <summary>
        /// Gets a value indicating whether any results are enabled.
        /// </summary>
        public bool HasEnabledResults
        {
            get
            {
                return _hasEnabledResults;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the whole result model should be updated or only the delta for the last results.
        /// </summary>
        public bool UpdateAll
        {
            get
            {
                return _updateAll;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the range (min/max) of the results has been updated.
        /// </summary>
        public bool RangeUpdated
        {
            get
            {
                return _rangeUpdated;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the builder has results.
        /// </summary>
        public bool HasResults
        {
            get
            {
                return _results.Any();
            }
        }

        /// <summary>
        /// Gets the layout viewmodel which is used to retrieve some layout information.
        /// </summary>
        public global::Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.ResultLayoutViewModel ResultLayoutViewModel { get; private set; }

        /// <summary>
        /// Gets whether we are using transmittances or not.
        /// </summary>
        protected bool UseTransmittance
        {
            get
            {
                // Without a layout view model, absorbance-style values are assumed and
                // transmittance is never used.
                if (ResultLayoutViewModel == null)
                {
                    return false;
                }

                IPhotometricMeasurementResultViewModel entity = ResultLayoutViewModel.ResultEntity as IPhotometricMeasurementResultViewModel;
                return (entity != null) && entity.UseTransmittance;
            }
        }

        /// <summary>
        /// Adds the results.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <param name="calculateMinAndMaxValues">If true the min and max values are recalculated.</param>
        /// <param name="calculateOnlyMinMax">Only calculate the minimum and maximum.</param>
        public void AddResults(IEnumerable<Models.Result> results, bool calculateMinAndMaxValues = false, bool calculateOnlyMinMax = false)
        {
            var resultsToAdd = results as IList<Models.Result> ?? results.ToList();
            // This is read before the new targets are added, so it tells whether an earlier batch
            // already supplied targets. The disabled rule below depends on that.
            var graphInitializedWithEnabledItem = _targetsResults.Any();

            lock (_lock)
            {
                // Every incoming result is kept in _results, even one that matches no selected item.
                // Only the matching ones reach _targetsResults and the chart models.
                _results.AddRange(resultsToAdd);
                // ParseData always receives every result collected so far, not just the new batch.
                // Overrides must therefore be able to run again over the full list.
                ParseData(_results);

                // With calculateOnlyMinMax set, the results are stored but no targets, flags or
                // models are produced. GetNewestResultModels then still returns the previous
                // batch.
                if (!calculateOnlyMinMax)
                {
                    // add the new results to the targets results
                    IDictionary<object, IKeyedSampleContainerSelectableItem> itemDix = GetItemDictionary();
                    var targets = resultsToAdd.Where(r => this.CanSelectResult(r, itemDix)).ToList();
                    _targetsResults.AddRange(targets);

                    var anyTargets = targets.Any();
                    var allTargetsInvalidated = anyTargets && targets.All(r => r.IsDisabled);
                    var anyTargetsInvalidated = targets.Any(r => r.IsDisabled);
                    var anyTargetsValidated = targets.Any(r => !r.IsDisabled);
                    // Disabled results are ignored when checking saturation, so a saturated but
                    // disabled result never marks the graph as saturated.
                    var anyTargetIsSaturated = targets.Any(r => !r.IsDisabled && r.IsSaturated);

                    // the graph stays disabled as long as all the targets added so far are disabled
                    this._isDisabled = ((anyTargets && !graphInitializedWithEnabledItem && allTargetsInvalidated) ||
                                        (anyTargets && graphInitializedWithEnabledItem && this._isDisabled &&
                                         allTargetsInvalidated) ||
                                        (!anyTargets && graphInitializedWithEnabledItem && this._isDisabled));

                    // These flags are OR-ed across batches, so once set they stay set until
                    // ClearResults runs.
                    _isSaturated |= anyTargetIsSaturated;
                    _hasDisabledResults |= anyTargetsInvalidated;
                    _hasEnabledResults |= anyTargetsValidated;

                    // This replaces the newest models with only this batch's models, so callers
                    // can redraw just the delta while _resultModels keeps growing.
                    _newestResultModels = CreateModels(targets).ToList();
                    _resultModels.AddRange(_newestResultModels);
                }
            }

            if (calculateMinAndMaxValues)
            {
                // These getters substitute 0 for an unset minimum and 1 for an unset maximum. The
                // comparison below checks them against the nullable fields. A double compared with
                // a null field is unequal, so a range that is still unset after the update counts
                // as changed.
                var previousMinXValue = GetMinXValue();
                var previousMaxXValue = GetMaxXValue();
                var previousMinYValue = GetMinYValue();
                var previousMaxYValue = GetMaxYValue();
                var previousMinZValue = GetMinZValue();
                var previousMaxZValue = GetMaxZValue();

                // Only the new batch is scanned. The stored range is widened, never narrowed, so
                // it can only grow until it is cleared or set directly.
                UpdateMinMax(resultsToAdd);

                // Callers can use this to decide whether the axes must be rescaled. It is only
                // recomputed when calculateMinAndMaxValues is true and otherwise keeps its earlier
                // value.
                this._rangeUpdated = !previousMinXValue.Equals(this._minXValue) ||
                                     !previousMaxXValue.Equals(this._maxXValue) ||
                                     !previousMinYValue.Equals(this._minYValue) ||
                                     !previousMaxYValue.Equals(this._maxYValue) ||
                                     !previousMinZValue.Equals(this._minZValue) ||
                                     !previousMaxZValue.Equals(this._maxZValue);
            }
        }

        /// <summary>
        /// Clear the results.
        /// </summary>
        public void ClearResults()
        {
            // The collections are cleared under the lock that AddResults holds while it builds
            // targets and models. The flags and ranges below are reset outside it.
            lock (_lock)
            {
                _results.Clear();
                _targetsResults.Clear();
                _newestResultModels.Clear();
                _resultModels.Clear();
            }

            // The nullable ranges return to null, so the getters fall back to the default 0..1
            // range until new results widen them.
            _isDisabled = false;
            _isSaturated = false;
            this._minXValue = null;
            this._maxXValue = null;
            this._minYValue = null;
            this._maxYValue = null;
            this._minZValue = null;
            this._maxZValue = null;
            this._rangeUpdated = false;
            this._hasDisabledResults = false;
            this._hasEnabledResults = false;
        }

        /// <summary>
        /// Updates the number formatting.
        /// </summary>
        /// <param name="numberFormat">
        /// The number format.
        /// </param>
        /// <param name="numberFormatType">
        /// The calculated data number format type.
        /// </param>
        public void UpdateNumberFormatting(int numberFormat, CalculatedDataNumberFormatType numberFormatType)
        {
            _numberFormat = numberFormat;
            _numberFormatType = numberFormatType;
        }

        /// <summary>
        /// Gets the result models.
        /// </summary>
        /// <returns>The result models.</returns>
        public IEnumerable<ResultChartDataModel> GetResultModels()
        {
            return this._resultModels.AsReadOnly();
        }

        /// <summary>
        /// Gets the most recent result models.
        /// </summary>
        /// <returns>The result models.</returns>
        public IEnumerable<ResultChartDataModel> GetNewestResultModels()
        {
            return this._newestResultModels.AsReadOnly();
        }

        /// <summary>
        /// Gets the minimum X value.
        /// </summary>
        /// <returns>The minimum X value.</returns>
        public double GetMinXValue()
        {
            // An unset minimum reads as 0 and an unset maximum as 1, so an empty graph still gets
            // a non-degenerate 0..1 axis.
            return this._minXValue ?? 0;
        }

        /// <summary>
        /// Gets the maximum X value.
        /// </summary>
        /// <returns>The maximum X value.</returns>
        public double GetMaxXValue()
        {
            return this._maxXValue ?? 1;
        }

        /// <summary>
        /// Gets the minimum Y value.
        /// </summary>
        /// <returns>The minimum Y value.</returns>
        public double GetMinYValue()
        {
            return this._minYValue ?? 0;
        }

        /// <summary>
        /// Gets the maximum Y value.
        /// </summary>
        /// <returns>The maximum Y value.</returns>
        public double GetMaxYValue()
        {
            return this._maxYValue ?? 1;
        }

        /// <summary>
        /// Gets the minimum Z value.
        /// </summary>
        /// <returns>The minimum Z value.</returns>
        public double GetMinZValue()
        {
            return this._minZValue ?? 0;
        }

        /// <summary>
        /// Gets the maximum Z value.
        /// </summary>
        /// <returns>The maximum Z value.</returns>
        public double GetMaxZValue()
        {
            return this._maxZValue ?? 1;
        }

        /// <summary>
        /// Gets the minimum Y value.
        /// </summary>
        /// <param name="wlPair">The wave length pair of this graph.</param>
        /// <returns>The minimum Y value.</returns>
        public double GetMinYValue(Tuple<int, int> wlPair)
        {
            // The wavelength pair is not used here. This returns the same shared Y range as the
            // parameterless overload.
            return this._minYValue ?? 0;
        }

        /// <summary>
        /// Gets the maximum Y value.
        /// </summary>
        /// <param name="wlPair">The wave length pair of this graph.</param>
        /// <returns>The maximum Y value.</returns>
        public double GetMaxYValue(Tuple<int, int> wlPair)
        {
            return this._maxYValue ?? 1;
        }

        /// <summary>
        /// Gets the minimum Y value.
        /// </summary>
        /// <returns>The minimum Y value.</returns>
        public double GetMinYGraphSpecificValue()
        {
            return this._minYValueGraphSpecific ?? 0;
        }

        /// <summary>
        /// Gets the maximum Y value.
        /// </summary>
        /// <returns>The maximum Y value.</returns>
        public double GetMaxYGraphSpecificValue()
        {
            return this._maxYValueGraphSpecific ?? 1;
        }

        /// <summary>
        /// Updates the min and max value.
        /// </summary>
        /// <param name="minXValue">The minimum X value.</param>
        /// <param name="maxXValue">The maximum X value.</param>
        /// <param name="minYValue">The minimum Y value.</param>
        /// <param name="maxYValue">The maximum Y value.</param>
        public void UpdateMinAndMaxValues(double? minXValue, double? maxXValue, double? minYValue, double? maxYValue)
        {
            // These values overwrite the computed range outright, including with null. Later
            // AddResults calls then widen from them.
            this._minXValue = minXValue;
            this._maxXValue = maxXValue;
            this._minYValue = minYValue;
            this._maxYValue = maxYValue;
        }

        /// <summary>
        /// Updates the min and max value.
        /// </summary>
        /// <param name="minXValue">The minimum X value.</param>
        /// <param name="maxXValue">The maximum X value.</param>
        /// <param name="minYValue">The minimum Y value.</param>
        /// <param name="maxYValue">The maximum Y value.</param>
        /// <param name="minZValue">The minimum Z value.</param>
        /// <param name="maxZValue">The maximum Z value.</param>
        public void UpdateMinAndMaxValues(
            double? minXValue,
            double? maxXValue,
            double? minYValue,
            double? maxYValue,
            double? minZValue,
            double? maxZValue)
        {
            // Z is set first, then X and Y through the four-value overload. Passing null resets an
            // axis to its 0..1 default.
            this._minZValue = minZValue;
            this._maxZValue = maxZValue;

            this.UpdateMinAndMaxValues(minXValue, maxXValue, minYValue, maxYValue);
        }

        /// <summary>
        /// Updates the graph specific Y minimum and maximum values based on the current results.
        /// </summary>
        /// <param name="wlPair">The wave length pair of this graph.</param>
        public void UpdateGraphSpecificYMinAndMax(Tuple<int, int> wlPair)
        {
            // A result matches only when both excitation and emission equal the pair, with Item1
            // as excitation and Item2 as emission. Disabled results are skipped.
            var resultsForPair = this._results.Where(x => !x.IsDisabled && x.WavelengthPair.ExcitationWavelength == wlPair.Item1 && x.WavelengthPair.EmissionWavelength == wlPair.Item2);
            // NaN Y values are dropped. If nothing remains, the range falls back to 0..1. For
            // example, Y values 0.2 and 0.9 give a range of 0.2..0.9.
            var yValues = resultsForPair.Select(this.GetYValue).Where(y => !double.IsNaN(y));

            this._minYValueGraphSpecific = yValues.Count() > 0 ? yValues.Min() : 0;
            this._maxYValueGraphSpecific = yValues.Count() > 0 ? yValues.Max() : 1;
        }

        /// <summary>
        /// Gets the name of the x axis.
        /// </summary>
        /// <returns>The name of the x axis.</returns>
        public abstract string GetXAxisName();

        /// <summary>
        /// Gets the name of the y axis.
        /// </summary>
        /// <returns>The name of the y axis.</returns>
        public abstract string GetYAxisName();

        /// <summary>
        /// Gets the name of the z axis.
        /// </summary>
        /// <returns>The name of the z axis.</returns>
        public abstract string GetZAxisName();

        /// <summary>
        /// Gets the series key.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="well">The well.</param>
        /// <returns>The series key.</returns>
        protected abstract int GetSeriesKey(Models.Result result, WellViewModel well);

        /// <summary>
        /// Gets the y value.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>The y value.</returns>
        protected abstract double GetYValue(Models.Result result);

        /// <summary>
        /// Gets the x value.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>The x value.</returns>
        protected abstract double GetXValue(Models.Result result);

        /// <summary>
        /// Gets the z value.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>The z value.</returns>
        protected abstract double GetZValue(Models.Result result);

        /// <summary>
        /// Creates the models.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <returns>The models.</returns>
        protected virtual IEnumerable<ThreeDimensionalResultChartDataModel> CreateModels(IEnumerable<Models.Result> results)
        {
            var itemDix = GetItemDictionary();
            // Cuvette mode only applies when every item is a cuvette view model. A mix of item
            // types is keyed by well coordinate and plate.
            var isCuvette = _items.All(i => i is global::Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.ResultCuvetteViewModel);

            return results
                .Select(
                    r =>
                    {
                        // A result with no matching item yields null here and is filtered out
                        // below.
                        var item = SelectItem(r, itemDix);
                        if (item == null)
                        {
                            return null;
                        }

                        return new ThreeDimensionalResultChartDataModel
                        {
                            Iteration = r.Iteration,
                            SeriesName = string.Empty,
                            SampleName = item.HasSample ? item.Sample.Name : string.Empty,
                            Wavelength = GetWavelengthValue(r),
                            SeriesId = item.Index,
                            XValue = GetXValue(r),
                            YValue = GetYValue(r),
                            ZValue = GetZValue(r),
                            ItemGroupValue = isCuvette ? ((global::Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.ResultCuvetteViewModel)item).PlateId.ToString() : item.Coordinates,
                            IsSaturated = r.IsSaturated
                        };
                    })
                .Where(r => (r != null) && !double.IsNaN(r.XValue) && !double.IsNaN(r.YValue))
                .ToList();
        }

        /// <summary>
        /// Parses the data.
        /// </summary>
        /// <param name="results">The results.</param>
        protected virtual void ParseData(IEnumerable<Models.Result> results)
        {
        }

        /// <summary>
        /// Gets the wavelength value.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>The wavelength.</returns>
        protected Wavelength GetWavelengthValue(Models.Result result)
        {
            return result.GetWavelength(_wavelengthType);
        }

        /// <summary>
        /// Returns the rounded/ formatted value.
        /// </summary>
        /// <param name="value">
        /// The value to be rounded.
        /// </param>
        /// <returns>
        /// The rounded value.
        /// </returns>
        protected double GetRoundedValue(double value)
        {
            return ValueFormat.GetRoundedValue(value, NumberFormat, NumberFormatType);
        }

        /// <summary>
        /// Gets the keyed item dictionary.
        /// </summary>
        /// <returns>The keyed item dictionary.</returns>
        private IDictionary<object, IKeyedSampleContainerSelectableItem> GetItemDictionary()
        {
            if (this._items.All(i => i is global::Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.ResultCuvetteViewModel))
            {
                // Each cuvette is keyed by its plate id alone, so two cuvettes sharing a plate id
                // make ToDictionary throw.
                return this._items.Cast<global::Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.ResultCuvetteViewModel>().ToDictionary(c => (object)c.PlateId, c => (IKeyedSampleContainerSelectableItem)c);
            }
            else
            {
                // Each well is keyed by its coordinate and plate id together, so the same
                // coordinate on different plates stays distinct. Every item's Container must be a
                // ResultPlateViewModel, or the cast throws. A duplicate coordinate-plate pair
                // throws.
                return this._items.ToDictionary(w => new Tuple<WellCoordinate, Guid>(w.GetCoordinates(), ((global::Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.ResultPlateViewModel)w.Container).PlateId) as object, w => w as IKeyedSampleContainerSelectableItem);
            }
        }

        /// <summary>
        /// Determines whether the specified result can be selected.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="itemDix">The item dictionary.</param>
        /// <returns>True if the result can be selected, otherwise false.</returns>
        private bool CanSelectResult(Models.Result result, IDictionary<object, IKeyedSampleContainerSelectableItem> itemDix)
        {
            // The key type tells the two modes apart: plate-id keys mean cuvettes, tuple keys mean
            // wells. Tuple keys compare by value, so a freshly built key still finds its entry.
            if (itemDix.Keys.All(k => k is Guid))
            {
                // we have cuvette view models
                return itemDix.ContainsKey(result.PlateId);
            }
            else
            {
                // we have well view models
                var key = new Tuple<WellCoordinate, Guid>(result.WellCoordinate, result.PlateId);
                return itemDix.ContainsKey(key);
            }
        }

        /// <summary>
        /// Selects the item corresponding to the specified result.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="itemDix">The item dictionary.</param>
        /// <returns>The keyed item.</returns>
        private IKeyedSampleContainerSelectableItem SelectItem(Models.Result result, IDictionary<object, IKeyedSampleContainerSelectableItem> itemDix)
        {
            // This uses the same mode detection and key shape as CanSelectResult, so the two
            // always agree on which results match an item.
            if (itemDix.Keys.All(k => k is Guid))
            {
                // we have cuvette view models
                return !itemDix.ContainsKey(result.PlateId) ? null : itemDix[result.PlateId];
            }
            else
            {
                // we have well view models
                var key = new Tuple<WellCoordinate, Guid>(result.WellCoordinate, result.PlateId);
                return !itemDix.ContainsKey(key) ? null : itemDix[key];
            }
        }

        /// <summary>
        /// Update the minimum and maximum.
        /// </summary>
        /// <param name="newResults">The new results.</param>
        private void UpdateMinMax(IEnumerable<Models.Result> newResults)
        {
            var results = newResults as IList<Models.Result> ?? newResults.ToList();

            // If the batch holds no enabled results, the range stays as it was. This also keeps
            // Min and Max from running on an empty sequence, which would throw.
            if (!results.Any(r => !r.IsDisabled))
            {
                // Do not update the min and max values when there are no valid results.
                return;
            }

            var validatedResults = results.Where(r => !r.IsDisabled);
            // calc input params
            var xValues = validatedResults.Select(this.GetXValue).Where(v => !double.IsNaN(v)).ToArray();
            // NaN values are filtered out here, as in CreateModels, so they never become part
            // of the range. An axis with no remaining values keeps its stored range.
            var minX = xValues.Any() ? xValues.Min() : this._minXValue;
            var maxX = xValues.Any() ? xValues.Max() : this._maxXValue;

            var yValues = validatedResults.Select(this.GetYValue).Where(v => !double.IsNaN(v)).ToArray();
            var minY = yValues.Any() ? yValues.Min() : this._minYValue;
            var maxY = yValues.Any() ? yValues.Max() : this._maxYValue;

            var zValues = validatedResults.Select(this.GetZValue).Where(v => !double.IsNaN(v)).ToArray();
            var minZ = zValues.Any() ? zValues.Min() : this._minZValue;
            var maxZ = zValues.Any() ? zValues.Max() : this._maxZValue;

            // Each bound only moves outward. For example, a stored X range of 2..5 with a new
            // batch of 1..4 becomes 1..5.
            this._minXValue = this._minXValue.HasValue && this._minXValue <= minX ? this._minXValue : minX;
            this._maxXValue = this._maxXValue.HasValue && this._maxXValue >= maxX ? this._maxXValue : maxX;

            this._minYValue = this._minYValue.HasValue && this._minYValue <= minY ? this._minYValue :minY;
            this._maxYValue = this._maxYValue.HasValue && this._maxYValue >= maxY ? this._maxYValue : maxY;

            this._minZValue = this._minZValue.HasValue && this._minZValue <= minZ ? this._minZValue : minZ;
            this._maxZValue = this._maxZValue.HasValue && this._maxZValue >= maxZ ? this._maxZValue : maxZ;
        }
    }
}
