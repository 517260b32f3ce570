/*
 * Holds the lag-time editing state for one measurement step, reading and writing the step through
 * ModelOrDummy. Setting the value or toggling it on or off writes the step, then OnLagTimeChanged
 * caches the value and raises change notifications for the dependent properties. Lag time is
 * visible only when rules and a step exist and the rules allow adjustment, and it cannot be
 * selected inside a kinetic loop; OnStepMoved clears it when a step lands in one.
 */
using System;
using System.Linq.Expressions;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols.Controls
{
    internal class LagTimeViewModel<T> : ProtocolStepControlViewModel<T>, ILagTimeViewModel where T : MeasurementStep
    {
        /// <summary>
        /// Last non-null lag time, so switching it off and on restores the old value: set 00:05,
        /// turn it off (the step holds null, LagTime still reads 00:05), turn it on and the step
        /// gets 00:05 back.
        /// </summary>
        private TimeSpan _cachedLagTime = new TimeSpan(0, 0, 0);

        public LagTimeViewModel(ProtocolStepViewModel<T> stepViewModel) : base(stepViewModel)
        {
            ValidationManager.PropertyMapper.AddPropertyMapping("LagTime", "LagTime");
        }

        public bool IsLagTimeSet
        {
            get => ModelOrDummy.LagTime != null;
            set
            {
                ModelOrDummy.LagTime = value ? (TimeSpan?)_cachedLagTime : null;
                OnLagTimeChanged();
            }
        }

        public bool IsLagTimeEditingEnabled => IsLagTimeSet && IsLagTimeSelectable;

        public TimeSpan LagTime
        {
            get => ModelOrDummy.LagTime ?? _cachedLagTime;
            set
            {
                ModelOrDummy.LagTime = value;
                OnLagTimeChanged();
            }
        }

        public bool IsLagTimeVisible => ProtocolRules != null && Model != null && ProtocolRules.CapabilityKnowledge.IsLagTimeAdjustable;

        public bool IsLagTimeSelectable => !ModelOrDummy.IsInsideKineticLoop();

        public void OnStepMoved()
        {
            // Clearing goes through IsLagTimeSet so the cache and notifications update; both flags
            // are raised either way because kinetic-loop membership may have changed.
            if (ModelOrDummy.IsInsideKineticLoop() && IsLagTimeSet)
            {
                IsLagTimeSet = false;
            }
            OnPropertyChanged((Expression<Func<bool>>)(() => IsLagTimeSelectable));
            OnPropertyChanged((Expression<Func<bool>>)(() => IsLagTimeEditingEnabled));
        }

        protected override void OnProtocolStepSet()
        {
            OnLagTimeChanged();
            OnPropertyChanged((Expression<Func<bool>>)(() => IsLagTimeVisible));
            OnPropertyChanged((Expression<Func<bool>>)(() => IsLagTimeSelectable));
        }

        protected override void OnProtocolRulesSet()
        {
            base.OnProtocolRulesSet();
            OnPropertyChanged((Expression<Func<bool>>)(() => IsLagTimeVisible));
            OnPropertyChanged((Expression<Func<bool>>)(() => IsLagTimeEditingEnabled));
        }

        private void OnLagTimeChanged()
        {
            if (ModelOrDummy.LagTime.HasValue)
            {
                _cachedLagTime = ModelOrDummy.LagTime.Value;
            }
            OnPropertyChanged((Expression<Func<TimeSpan>>)(() => LagTime));
            OnPropertyChanged((Expression<Func<bool>>)(() => IsLagTimeSet));
            OnPropertyChanged((Expression<Func<bool>>)(() => IsLagTimeEditingEnabled));
            OnModelChanged();
        }
    }
}
