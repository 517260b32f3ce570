/*
 * Holds one displayed measurement: its formatted text and raw number, measurement time,
 * wavelength, and an optional transmittance text and number pair. Two flags say whether the
 * wavelength and the transmittance are shown. Every property stores its value through the base
 * class's Get and Set helpers.
 */
using System;
using Brimerel.MIP.Platform.Common;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    public class MeasurementValueModel : NotifyBaseClass
    {
        public MeasurementValueModel()
        {
            // Both display flags start off, so wavelength and transmittance stay hidden until a
            // caller turns them on.
            ShowWavelength = false;
            ShowTransmittanceValue = false;
        }

        public string Value { get { return Get<string>(); } set { Set(value); } }

        public double RawValue { get { return Get<double>(); } set { Set(value); } }

        public TimeSpan MeasurementTime { get { return Get<TimeSpan>(); } set { Set(value); } }

        public SessionModule.Result.Models.Wavelength Wavelength { get { return Get<SessionModule.Result.Models.Wavelength>(); } set { Set(value); } }

        public bool ShowWavelength { get { return Get<bool>(); } set { Set(value); } }

        public string TransmittanceValue { get { return Get<string>(); } set { Set(value); } }

        public double TransmittanceRawValue { get { return Get<double>(); } set { Set(value); } }

        public bool ShowTransmittanceValue { get { return Get<bool>(); } set { Set(value); } }
    }
}
