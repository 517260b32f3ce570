/*
 * Turns batches of single-value results into display models and tracks summary state for them.
 * AddResults replaces the held results with each new batch but appends the batch's models to a
 * running list. It also widens a min/max range using enabled, non-NaN values. The saturated,
 * has-disabled and has-enabled flags stay set once raised, while the disabled flag depends on both
 * the previous and current batch. Values are rounded and formatted with the current number format,
 * and ClearResults returns everything to the constructor's state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using WavelengthType = Brimerel.MIP.UI.SessionModule.Result.Models.WavelengthType;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders
{
    public class OneDimensionalResultBuilder : IOneDimensionalResultBuilder
    {
        /// <summary>
        /// Models from every batch since the last clear, in arrival order.
        /// </summary>
        private readonly List<MeasurementValueModel> resultModels;
        /// <summary>
        /// Holds only the most recent batch.
        /// </summary>
        private readonly List<Models.Result> results;
        private readonly WavelengthType wavelengthType;
        private readonly bool showTransmittance;

        /// <summary>
        /// Models built from the most recent batch alone.
        /// </summary>
        private List<MeasurementValueModel> newestResultModels;

        private int numberFormat;
        private CalculatedDataNumberFormatType numberFormatType;
        private bool isDisabled;
        private bool isSaturated;
        private bool hasDisabledResults;
        private bool hasEnabledResults;
        /// <summary>
        /// Rounded range of enabled values over all batches; null until some batch has an enabled
        /// non-NaN value.
        /// </summary>
        private double? minValue;
        private double? maxValue;
        private bool rangeUpdated;

        public OneDimensionalResultBuilder(IEnumerable<IKeyedNumberFormatSelectableItem> items,
            WavelengthType wavelengthType,
            bool showTransmittance = false)
        {
            // items must hold at least one element, since First throws on an empty sequence; the
            // first item's format applies to every value.
            numberFormat = items.First().NumberFormat;
            numberFormatType = items.First().NumberFormatType;
            this.wavelengthType = wavelengthType;

            results = new List<Models.Result>();
            resultModels = new List<MeasurementValueModel>();
            newestResultModels = new List<MeasurementValueModel>();
            isDisabled = false;
            isSaturated = false;
            minValue = null;
            maxValue = null;
            rangeUpdated = false;
            hasDisabledResults = false;
            hasEnabledResults = false;

            this.showTransmittance = showTransmittance;
        }

        public List<Models.Result> Results => results;

        public List<MeasurementValueModel> NewestResultModels => newestResultModels;

        public List<MeasurementValueModel> ResultModels => resultModels;

        public int NumberFormat => numberFormat;

        public CalculatedDataNumberFormatType NumberFormatType => numberFormatType;

        public WavelengthType WavelengthType => wavelengthType;

        public bool ShowTransmittance => showTransmittance;
        
        /// <summary>
        /// Always false for this builder.
        /// </summary>
        public bool UpdateAll => false;

        /// <summary>
        /// True when the last AddResults changed the min or the max.
        /// </summary>
        public bool RangeUpdated => rangeUpdated;

        public bool IsDisabled => isDisabled;

        public bool HasDisabledResults => hasDisabledResults;

        public bool HasEnabledResults => hasEnabledResults;

        public bool IsSaturated => isSaturated;

        public virtual void AddResults(IEnumerable<Models.Result> results)
        {
            var resultList = results as IList<Models.Result> ?? results.ToList();
            // Whether the previous batch was non-empty, read before the list is replaced.
            bool hadResults = this.results.Any();

            this.results.Clear();
            this.results.AddRange(resultList);

            double? preMinValue = minValue;
            double? preMaxValue = maxValue;

            UpdateMinMax(resultList);

            // Uses nullable equality, so going from null to a value counts as a change.
            rangeUpdated = (!Equals(preMinValue, minValue) || !Equals(preMaxValue, maxValue));

            bool hasResults = resultList.Any();
            bool isAllDisabled = hasResults && resultList.All(r => r.IsDisabled);
            bool hasDisabledResults = resultList.Any(r => r.IsDisabled);
            bool hasEnabledResults = resultList.Any(r => !r.IsDisabled);
            bool hasSaturatedResults = resultList.Any(r => !r.IsDisabled && r.IsSaturated);

            // The builder counts as disabled in three cases: the first non-empty batch after an
            // empty one is all disabled, an all-disabled batch follows while already disabled, or
            // an empty batch follows a non-empty one while disabled. Any batch with an enabled
            // result gives false, and so do two empty batches in a row.
            isDisabled = ((hasResults && !hadResults) && isAllDisabled) || ((hasResults && hadResults && isDisabled) && isAllDisabled) || (!hasResults && hadResults && isDisabled);
            // These flags only ever turn on between clears.
            isSaturated |= hasSaturatedResults;
            this.hasDisabledResults |= hasDisabledResults;
            this.hasEnabledResults |= hasEnabledResults;

            // Models are built with the number format current at this call; a later
            // UpdateNumberFormatting leaves them unchanged.
            newestResultModels = CreateResults(resultList).ToList();
            resultModels.AddRange(newestResultModels);
        }

        public virtual void ClearResults()
        {
            results.Clear();
            newestResultModels.Clear();
            resultModels.Clear();

            isDisabled = false;
            isSaturated = false;
            rangeUpdated = false;
            hasDisabledResults = false;
            hasEnabledResults = false;
            minValue = null;
            maxValue = null;
        }

        /// <summary>
        /// Affects only values formatted after this call.
        /// </summary>
        public void UpdateNumberFormatting(int numFormat, CalculatedDataNumberFormatType numFormatType)
        {
            numberFormat = numFormat;
            numberFormatType = numFormatType;
        }

        public List<MeasurementValueModel> GetResultModels()
        {
            // Returns a new list ordered by measurement time, leaving the stored order unchanged.
            return resultModels.OrderBy(m => m.MeasurementTime).ToList();
        }

        public List<MeasurementValueModel> GetNewestResultModels()
        {
            return newestResultModels.OrderBy(m => m.MeasurementTime).ToList();
        }

        public double GetMinValue()
        {
            // Together with GetMaxValue, the range defaults to 0 to 1 when no enabled numeric
            // value has been seen.
            return minValue.HasValue ? minValue.Value : 0d;
        }

        public double GetMaxValue()
        {
            return maxValue.HasValue ? maxValue.Value : 1d;
        }

        protected virtual IList<MeasurementValueModel> CreateResults(IList<Models.Result> results)
        {
            return results.Select(r =>
            {
                MeasurementValueModel measurementValueModel;
                // Disabled takes precedence, so a result that is both disabled and saturated gets
                // the disabled model.
                if (r.IsDisabled || r.IsSaturated)
                {
                    if (!r.IsDisabled)
                    {
                        measurementValueModel = new SaturatedMeasurementValueModel();
                    }
                    else
                    {
                        measurementValueModel = new DisabledMeasurementValueModel();
                    }
                }
                else
                {
                    measurementValueModel = new MeasurementValueModel();
                }
                MeasurementValueModel m = measurementValueModel;
                m.Value = GetValue(r);
                m.TransmittanceValue = GetTransmittanceValue(r);
                m.TransmittanceRawValue = GetTransmittanceRawValue(r);
                m.RawValue = GetDoubleValue(r);
                m.MeasurementTime = r.GetMeasurementTime();
                m.Wavelength = r.GetWavelength(WavelengthType);
                m.ShowWavelength = true;
                // Shown only when requested and when the result actually has a transmittance
                // value.
                m.ShowTransmittanceValue = ShowTransmittance && !Double.IsNaN(m.TransmittanceRawValue);
                return m;
            })
                .ToList();
        }

        protected virtual string GetValue(Models.Result result)
        {
            // Missing measurement data is passed on as NaN.
            double value = result.MeasurementValue != null && result.MeasurementValue.Data != null ? Convert.ToDouble(result.MeasurementValue.Data) : Double.NaN;
            return GetRoundedValue(value);
        }

        protected virtual double GetDoubleValue(Models.Result result)
        {
            double value = result.MeasurementValue != null && result.MeasurementValue.Data != null ? Convert.ToDouble(result.MeasurementValue.Data) : Double.NaN;
            // Rounded with the same number format settings used for the string value.
            value = GetRoundedDoubleValue(value);
            return value;
        }

        protected virtual string GetTransmittanceValue(Models.Result result)
        {
            double value = result.Transmittance != null && result.Transmittance.Data != null ? Convert.ToDouble(result.Transmittance.Data) : Double.NaN;
            return GetRoundedValue(value);
        }

        protected virtual double GetTransmittanceRawValue(Models.Result result)
        {
            double value = result.Transmittance != null && result.Transmittance.Data != null ? Convert.ToDouble(result.Transmittance.Data) : Double.NaN;
            value = GetRoundedDoubleValue(value);
            return value;
        }

        protected void UpdateMinMax(IEnumerable<Models.Result> newResults)
        {
            var resultList = newResults as IList<Models.Result> ?? newResults.ToList();

            // A batch with only disabled results leaves the range untouched.
            if (!resultList.Any(r => !r.IsDisabled))
            {
                return;
            }

            // NaN values from missing data are dropped as well; if none remain, the range stays as
            // it was.
            double[] values = resultList.Where(r => !r.IsDisabled)
                .Select(GetDoubleValue)
                .Where(v => !Double.IsNaN(v))
                .ToArray();
            if (values.Length == 0)
            {
                return;
            }
            double minValue = values.Min();
            minValue = GetRoundedDoubleValue(minValue);
            double maxValue = values.Max();
            maxValue = GetRoundedDoubleValue(maxValue);
            // The range only widens; for example, a stored 0.2 to 0.8 and a batch spanning 0.1 to
            // 0.5 give 0.1 to 0.8.
            this.minValue = this.minValue.HasValue && !(this.minValue.Value > minValue) ? this.minValue : minValue;
            this.maxValue = this.maxValue.HasValue && !(this.maxValue.Value < maxValue) ? this.maxValue : maxValue;
        }

        protected string GetRoundedValue(double value)
        {
            // String form used for display.
            return ResultFormatter.Format(value, NumberFormat, NumberFormatType);
        }

        protected double GetRoundedDoubleValue(double value)
        {
            return ValueFormat.GetRoundedValue(value, NumberFormat, NumberFormatType);
        }
    }
}
