/*
 * Plots kinetic Average results against the reading (iteration) number, one series per wavelength.
 * It inherits the Average Y value from AvgSdCvKineticResultBuilder and overrides only the X axis
 * and series keying. ParseData is left empty, so no results are pre-parsed here.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders
{
    public class AvgSdCvKineticIterationResultBuilder : AvgSdCvKineticResultBuilder
    {
        /// <summary>
        /// Maps each wavelength to its series index in the order the wavelengths are first seen; it
        /// is kept for the builder's lifetime.
        /// </summary>
        private readonly IDictionary<Wavelength, Int32> _seriesKeys;

        public AvgSdCvKineticIterationResultBuilder(
            IEnumerable<IKeyedNumberFormatSelectableItem> items,
            WavelengthType wavelengthType,
            ResultLayoutViewModel layoutViewModel)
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
        /// The well argument is not used, so results from different wells at the same wavelength
        /// get the same key.
        /// </summary>
        protected override Int32 GetSeriesKey(Models.Result result, IKeyedSelectableItem well)
        {
            var wavelength = result.GetWavelength(_wavelengthType);
            if (!_seriesKeys.ContainsKey(wavelength))
            {
                // The first unseen wavelength gets 0 and the next 1, because the count is read
                // before the add; a repeated wavelength returns its stored index.
                _seriesKeys.Add(wavelength, _seriesKeys.Count);
            }

            return _seriesKeys[wavelength];
        }
    }
}
