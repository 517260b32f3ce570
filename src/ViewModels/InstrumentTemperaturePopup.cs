/*
 * Holds a target temperature for an instrument popup, with an on/off flag and an allowed range.
 * Update takes integer limits and a default from the instrument capability or from fixed
 * constants, divides each by 10, then sets the flag and the target. IsValid checks the range only
 * while the flag is on.
 */
using System;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    public class InstrumentTemperaturePopup : InstrumentValuePopup
    {
        #region Constructor

        public InstrumentTemperaturePopup(Guid viewId) : base(viewId)
        {
        }

        #endregion

        #region Properties

        public decimal TargetTemperature
        {
            get
            {
                return Get<decimal>();
            }
            set
            {
                Set(value);
            }
        }

        public decimal MinTargetTemperature
        {
            get
            {
                return Get<decimal>();
            }
            private set
            {
                Set(value);
            }
        }

        public decimal MaxTargetTemperature
        {
            get
            {
                return Get<decimal>();
            }
            private set
            {
                Set(value);
            }
        }

        public bool IsTargetTemperatureSet
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The capability fills def, min and max in that order. Example with null rules: 100, 400
        /// and 200 become 10.0, 40.0 and 20.0, so an unset target shows 20.0. A set temperature is
        /// used as passed, not divided by 10.
        /// </summary>
        public void Update(IProtocolRules rules, bool isTargetTemperatureSet, double temperature)
        {
            int def, min, max;
            if (rules == null || !rules.InstrumentCapability.GetMonitoringTemperatureCentiCelsiusLimits(out def, out min, out max))
            {
                min = MinDefault;
                max = MaxDefault;
                def = Default;
            }

            MinTargetTemperature = ToDecimal(min / 10.0);
            MaxTargetTemperature = ToDecimal(max / 10.0);

            decimal defTempDecimal = ToDecimal(def / 10.0);

            IsTargetTemperatureSet = isTargetTemperatureSet;
            TargetTemperature = IsTargetTemperatureSet ? Convert.ToDecimal(temperature) : defTempDecimal;
        }

        protected override bool IsValid()
        {
            return !IsTargetTemperatureSet || (TargetTemperature >= MinTargetTemperature && TargetTemperature <= MaxTargetTemperature);
        }

        #endregion

        #region non-public members

        private static readonly int MinDefault = 100;
        private static readonly int MaxDefault = 400;
        private static readonly int Default = 200;

        #endregion
    }
}
