/*
 * Supplies the spectrum-specific parts of a two-dimensional result plot. Axis captions come from
 * the module's resource strings, each well gets its own series, X is the result's wavelength and Y
 * is its signal or transmittance.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders
{
    using System.Collections.Generic;
    using Brimerel.MIP.UI.SessionModule.Resources;
    using Brimerel.MIP.UI.SessionModule.Result.Models;
    using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

    /// <summary>
    /// Builder for spectrum results
    /// </summary>
    public class SpectrumResultBuilder : TwoDimensionalResultBuilder
    {
        #region Constructor

        public SpectrumResultBuilder(IEnumerable<IKeyedNumberFormatSelectableItem> items, WavelengthType wavelengthType, ResultLayoutViewModel layoutViewModel)
            : base(items, wavelengthType, layoutViewModel)
        {
        }

        #endregion

        #region Methods

        public override string GetXAxisName()
        {
            return SessionModule.Wavelength;
        }

        public override string GetYAxisName()
        {
            return SessionModule.Signal;
        }

        /// <summary>
        /// Keying series by the well's index puts every result from the same well into one curve,
        /// whichever result is passed.
        /// </summary>
        protected override int GetSeriesKey(Models.Result result, IKeyedSelectableItem well)
        {
            return well.Index;
        }

        protected override double GetYValue(Models.Result result)
        {
            // UseTransmittance picks which reading is plotted; a missing reading or missing Data
            // leaves value null.
            var measurement = UseTransmittance ? result.Transmittance : result.MeasurementValue;
            var value = measurement?.Data;

            // Missing data becomes NaN rather than zero, so an absent point is not plotted as a
            // real zero signal.
            return value != null ? System.Convert.ToDouble(value) : double.NaN;
        }

        protected override double GetXValue(Models.Result result)
        {
            return GetWavelengthValue(result).Value;
        }

        #endregion
    }
}
