/*
 * Maps kinetic spectrum results onto a 3D graph, with wavelength on x, reading iteration on y and
 * signal on z. Each well forms its own series, keyed by the well's index. Disabled results and
 * results without data get NaN for z, so they carry no signal value.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders
{
    public class KineticSpectrumResultBuilder : ThreeDimensionalResultBuilder, IThreeDGraphResultBuilder
    {
        public KineticSpectrumResultBuilder(IEnumerable<IKeyedSampleContainerSelectableItem> items,
            WavelengthType wavelengthType,
            Layout.ResultLayoutViewModel layoutViewModel)
            : base(items, wavelengthType, layoutViewModel)
        { }

        public override string GetXAxisName()
        {
            return Resources.SessionModule.Wavelength;
        }

        public override string GetYAxisName()
        {
            return Resources.SessionModule.Reading;
        }

        public override string GetZAxisName()
        {
            return Resources.SessionModule.Signal;
        }

        protected override int GetSeriesKey(Models.Result result, WellViewModel well)
        {
            return well.Index;
        }

        protected override double GetYValue(Models.Result result)
        {
            // The iteration number places each repeated scan along the reading axis.
            return Convert.ToDouble(result.Iteration);
        }

        protected override double GetXValue(Models.Result result)
        {
            return GetWavelengthValue(result).Value;
        }

        protected override double GetZValue(Models.Result result)
        {
            // Checked before the data, so a disabled result never shows its stored value.
            if (result.IsDisabled)
                return Double.NaN;

            // Uses transmittance or the measured value, depending on UseTransmittance.
            BaseData data = UseTransmittance ? result.Transmittance : result.MeasurementValue;

            object value = data == null ? null : data.Data;

            return value != null ? Convert.ToDouble(value) : double.NaN;
        }
    }
}
