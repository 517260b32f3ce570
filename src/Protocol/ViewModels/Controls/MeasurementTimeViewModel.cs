/*
 * Spinner-style editor for the step's sampling time, in whole milliseconds. Minimum, maximum and
 * spin step size come from ValidationUtils for the current rules and model. They are recomputed
 * when the step, the rules or the entity model change, and before each spin on product ids 392 and
 * 374. SpinCommand steps the time up or down to the next value aligned to a step size, then clamps
 * it to the limits. The constructor subscribes to the entity's ModelChanged event and Dispose
 * removes that subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.SessionModule.Protocol.Helpers;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    /// <summary>
    /// Implements spinner style measurement time UI element - spin control with increment/decrement arrow controls
    /// </summary>
    internal class MeasurementTimeViewModel<T> : ProtocolStepControlViewModel<T>, IMeasurementTimeViewModel where T : MeasurementStep
    {
        /// <summary>
        /// Maps a lower bound in milliseconds to the alignment step used above it. Times up to 1000
        /// align to 10, up to 10000 to 100, and above 10000 to 1000. int.MinValue makes the first
        /// entry match every time.
        /// </summary>
        private readonly Dictionary<int, int> _spinStepMap = new Dictionary<int, int>
        {
            { int.MinValue, 10 },
            { 1000, 100 },
            { 10000, 1000 },
        };

        public MeasurementTimeViewModel(ProtocolStepViewModel<T> stepViewModel)
            : base(stepViewModel)
        {
            ValidationManager.PropertyMapper.AddPropertyMapping("MeasurementTime", "SamplingTime");

            // The command parameter is cast to bool. True spins up, false spins down.
            SpinCommand = new RelayCommand(spinUp => Spin((bool)spinUp));
            // Limits depend on the step model, so they are recomputed on each model change.
            EntityViewModel.ModelChanged += OnEntityModelChanged;
        }

        public RelayCommand SpinCommand
        {
            get;
            private set;
        }

        public int MeasurementTime
        {
            get
            {
                // A missing sampling time reads as 0. Fractional milliseconds are rounded by
                // Convert.ToInt32.
                return !ModelOrDummy.SamplingTime.HasValue ? 0 : Convert.ToInt32(ModelOrDummy.SamplingTime.Value.TotalMilliseconds);
            }
            set
            {
                // Writing always produces a sampling time. Nothing here clamps the value; only
                // Spin clamps.
                ModelOrDummy.SamplingTime = TimeSpan.FromMilliseconds(value);
                    
                OnPropertyChanged(() => MeasurementTime);
                OnModelChanged();
            }
        }

        /// <summary>
        /// Minimum time in milliseconds
        /// </summary>
        public int MeasurementTimeMin
        {
            get
            {
                return Get<int>();
            }
            set
            {
                Set(value);
            }
        }

        /// <summary>
        /// Maximum time in milliseconds
        /// </summary>
        public int MeasurementTimeMax
        {
            get
            {
                return Get<int>();
            }
            set
            {
                Set(value);
            }
        }

        public bool IsMeasurementTimeAdjustable
        {
            get
            {
                if (ProtocolRules == null || Model == null)
                {
                    return false;
                }

                return ProtocolRules.CapabilityKnowledge.IsSamplingTimeAdjustable;
            }
        }

        public int MeasurementSpinStepSize
        {
            get
            {
                return Get<int>();
            }
            set
            {
                Set(value);
            }
        }

        /// <summary>
        /// Set by UpdateLimits from ValidationUtils. When true, Spin steps by 1 ms and aligns to
        /// MeasurementSpinStepSize instead of the map.
        /// </summary>
        public bool IsMeasurementSpinStepSizeSet { get; set; }

        private bool IsLuminoOrTrf
        {
            get
            {
                return ModelOrDummy.Type == StepType.Luminometric || ModelOrDummy.Type == StepType.TRFWash || ModelOrDummy.Type == StepType.LuminescenceViaFilter || ModelOrDummy.Type == StepType.LuminoDispense;
            }
        }

        /// <summary>
        /// Checks if the step is validation step.
        /// </summary>
        private bool IsValidationDisabled
        {
            get
            {
                return ModelOrDummy.Type == StepType.Validation;
            }
        }

        protected override void OnProtocolStepSet()
        {
            UpdateLimits();

            OnPropertyChanged(() => MeasurementTime);
            OnPropertyChanged(() => IsMeasurementTimeAdjustable);
            OnPropertyChanged(() => MeasurementTimeMin);
            OnPropertyChanged(() => MeasurementTimeMax);
        }

        protected override void OnProtocolRulesSet()
        {
            base.OnProtocolRulesSet();

            UpdateLimits();

            OnPropertyChanged(() => IsMeasurementTimeAdjustable);
        }
        
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    EntityViewModel.ModelChanged -= OnEntityModelChanged;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Callback for when step model changes.
        /// </summary>
        private void OnEntityModelChanged(object sender, EventArgs e)
        {
            UpdateLimits();
        }

        /// <summary>
        /// Updates limits.
        /// </summary>
        private void UpdateLimits(bool spinUp = false)
        {
            // Without a model, rules or adjustable sampling time, the previous limits are kept
            // unchanged.
            if (Model == null || ProtocolRules == null || !IsMeasurementTimeAdjustable)
            {
                return;
            }

            // Validation steps keep these fixed defaults: 0 to 10000 ms with step 1.
            int minimumTime = 0;
            int maximumTime = 10000;
            int minimumSpinSize = 1;
            if (!IsValidationDisabled)
            {
                ValidationUtils.GetMeasurementTimeLimits(ProtocolRules, Model, out minimumTime, out maximumTime);
                // spinUp is passed only here, so the spin size may differ by direction.
                IsMeasurementSpinStepSizeSet = ValidationUtils.GetMeasurementTimeSpinSize(ProtocolRules, Model, out minimumSpinSize, spinUp);
            }

            MeasurementTimeMin = minimumTime;
            MeasurementTimeMax = maximumTime;
            MeasurementSpinStepSize = minimumSpinSize;
        }

        /// <summary>
        /// Spins measurement time up or down.
        /// </summary>
        private void Spin(bool spinUp)
        {
            // current measurement time
            int measurementTime = MeasurementTime;

            // spin increment is positive value if spinUp is true and negative otherwise
            int spinIncrement = spinUp ? 1 : -1;

            // we run the loop to increment the measurement time until the spin condition
            int spinSizeFromMap = 0; // default spin increment value from the spin step map
            if (EntityViewModel.ProtocolRules.CurrentSession.Instrument.InstrumentType.ProductId == 392 
                || EntityViewModel.ProtocolRules.CurrentSession.Instrument.InstrumentType.ProductId == 374)
            {
                // On these product ids the limits and spin size are refreshed with the spin
                // direction before stepping.
                UpdateLimits(spinUp);
            }

            do
            {
                // On an aligned time (multiple of 10) the loop moves by 10, otherwise by 1 until
                // alignment is reached.
                int incrementSpin = IsMeasurementSpinStepSizeSet ? 1 : measurementTime % 10 == 0 ? 10 : 1;
                incrementSpin = incrementSpin * spinIncrement;
                measurementTime = measurementTime + incrementSpin;
                // Looks up the alignment for the new time: the last map entry whose key is below
                // it.
                spinSizeFromMap = _spinStepMap.Last(x => x.Key < measurementTime).Value;

                if (IsMeasurementSpinStepSizeSet && spinSizeFromMap != MeasurementSpinStepSize)
                {
                    spinSizeFromMap = MeasurementSpinStepSize;
                }
            } while (measurementTime % spinSizeFromMap != 0);

            // The stepped value is clamped to the current limits. A step past the maximum lands on
            // the maximum.
            measurementTime = Math.Min(measurementTime, MeasurementTimeMax);
            measurementTime = Math.Max(measurementTime, MeasurementTimeMin);

            MeasurementTime = measurementTime;
        }
    }
}
