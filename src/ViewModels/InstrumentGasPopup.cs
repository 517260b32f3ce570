/*
 * Holds target O2 and CO2 values for an instrument popup, each with an on/off flag and an allowed
 * range. Update loads each gas's range and default from the protocol rules' instrument capability,
 * or from fixed constants, then sets the flags and targets. An unset gas shows its default, and
 * IsValid, which drives the base Ok command, range-checks only the gases whose flag is on.
 */
using System;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    public class InstrumentGasPopup : InstrumentValuePopup
    {
        #region Constructor

        public InstrumentGasPopup(Guid viewId) : base(viewId)
        {
        }

        #endregion

        #region Properties

        public decimal TargetO2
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

        public decimal MinTargetO2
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

        public decimal MaxTargetO2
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

        public bool IsTargetO2Set
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        public decimal TargetCO2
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

        public decimal MinTargetCO2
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

        public decimal MaxTargetCO2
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

        public bool IsTargetCO2Set
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The range methods must run first because they store the defaults read on the last two
        /// lines. Convert.ToDecimal, unlike the clamping ToDecimal, throws OverflowException for
        /// NaN or out-of-range doubles. Example: with null rules, O2 unset, and CO2 set to 25,
        /// TargetO2 is 21 and TargetCO2 is 25, outside 0.1 to 20, so IsValid fails.
        /// </summary>
        public void Update(
            IProtocolRules rules,
            bool isTargetO2Set, double targetO2,
            bool isTargetCO2Set, double targetCO2)
        {
            UpdateO2RangeAndDefault(rules);
            UpdateCO2RangeAndDefault(rules);

            IsTargetO2Set = isTargetO2Set;
            IsTargetCO2Set = isTargetCO2Set;

            TargetO2 = IsTargetO2Set ? Convert.ToDecimal(targetO2) : Convert.ToDecimal(_o2Default);
            TargetCO2 = IsTargetCO2Set ? Convert.ToDecimal(targetCO2) : Convert.ToDecimal(_co2Default);
        }

        protected override bool IsValid()
        {
            // Bounds are inclusive, so exactly 21 passes for O2 under the fallback range.
            bool valid = !IsTargetO2Set || (TargetO2 >= MinTargetO2 && TargetO2 <= MaxTargetO2);
            valid &= !IsTargetCO2Set || (TargetCO2 >= MinTargetCO2 && TargetCO2 <= MaxTargetCO2);
            return valid;
        }

        private void UpdateO2RangeAndDefault(IProtocolRules rules)
        {
            double min, max, def;

            // The capability fills def, min and max in that order. Null rules or a false return
            // mean the constants are used instead, giving 1 to 21 with default 21.
            if (rules == null || !rules.InstrumentCapability.GetO2GasAtmosphereRangeAndDefault(out def, out min, out max))
            {
                min = MinO2Default;
                max = MaxO2Default;
                def = O2Default;
            }

            MinTargetO2 = ToDecimal(min);
            MaxTargetO2 = ToDecimal(max);
            _o2Default = def;
        }

        private void UpdateCO2RangeAndDefault(IProtocolRules rules)
        {
            double min, max, def;

            // Same pattern as O2, with fallback range 0.1 to 20 and default 5.
            if (rules == null || !rules.InstrumentCapability.GetCO2GasAtmosphereRangeAndDefault(out def, out min, out max))
            {
                min = MinCO2Default;
                max = MaxCO2Default;
                def = CO2Default;
            }

            MinTargetCO2 = ToDecimal(min);
            MaxTargetCO2 = ToDecimal(max);
            _co2Default = def;
        }

        #endregion

        #region non-public members

        private static readonly double MinO2Default = 1;
        private static readonly double MaxO2Default = 21;
        private static readonly double O2Default = 21;

        private static readonly double MinCO2Default = 0.1;
        private static readonly double MaxCO2Default = 20;
        private static readonly double CO2Default = 5;

        /// <summary>
        /// Carry each default from the range methods to the target assignment in Update; they are 0
        /// until the first Update.
        /// </summary>
        private double _o2Default = 0;
        private double _co2Default = 0;

        #endregion
    }
}
