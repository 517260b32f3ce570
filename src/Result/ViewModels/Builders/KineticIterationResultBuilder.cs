/*
 * Plots kinetic results against the reading (iteration) number, one series per wavelength. The Y
 * value comes from KineticResultBuilder, and this class only replaces the X axis name, the X value
 * and the series keying. ParseData is left empty.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders
{
    public class KineticIterationResultBuilder : KineticResultBuilder
    {
        /// <summary>
        /// Assigns series indexes to wavelengths in first-seen order, kept across calls.
        /// </summary>
        private readonly IDictionary<Wavelength, Int32> _seriesKeys;
        public KineticIterationResultBuilder(IEnumerable<IKeyedNumberFormatSelectableItem> items, WavelengthType wavelengthType, ResultLayoutViewModel layoutViewModel) 
            : base(items, wavelengthType, layoutViewModel)
        {
            _seriesKeys = new Dictionary<Wavelength, Int32>();
        }

        public override string GetXAxisName()
        {
            return Resources.SessionModule.Reading;
        }

        protected override double GetXValue(Models.Result result)
        {
            return Convert.ToDouble(result.Iteration);
        }

        protected override void ParseData(IEnumerable<Models.Result> results)
        {
        }

        /// <summary>
        /// The well argument is ignored, so all wells sharing a wavelength share one series key.
        /// </summary>
        protected override int GetSeriesKey(Models.Result result, IKeyedSelectableItem well)
        {
            var wavelength = result.GetWavelength(_wavelengthType);
            if (!_seriesKeys.ContainsKey(wavelength))
            {
                // Example: wavelengths seen as W1, W2, W1 return 0, 1, 0.
                _seriesKeys.Add(wavelength, _seriesKeys.Count);
            }

            return _seriesKeys[wavelength];
        }
    }
}
