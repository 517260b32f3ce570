/*
 * Exposes the step's optional FilterInterval as an on/off flag plus a TimeSpan. The last set value
 * is cached, so switching the interval off and on again restores it instead of resetting it.
 * Whether the interval may be adjusted also depends on an IMultiEntityViewModel, whose
 * PropertyChanged events are forwarded as changes of IsMeasurementIntervalAdjustable.
 * InitializeWithEntities must be called before protocol rules are set, or OnProtocolRulesSet
 * throws.
 */
using System;

using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.UI.SessionModule.Protocol.Helpers;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    /// <summary>
    /// View model that stores cached measurement interval (of type TimeSpan) and exposes it to UI with the following properties
    /// MeasurementInterval
    /// IsMeasurementIntervalSet
    /// </summary>
    internal class MeasurementIntervalViewModel<T> : ProtocolStepControlViewModel<T>, IMeasurementIntervalViewModel where T : MeasurementStep
    {
        /// <summary>
        /// Set only by InitializeWithEntities. OnProtocolRulesSet checks it to enforce that call
        /// order.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Starts at zero, so switching the interval on before any value was entered stores
        /// 00:00:00.
        /// </summary>
        private TimeSpan _cachedMeasurementInterval = new TimeSpan(0, 0, 0);

        public MeasurementIntervalViewModel(ProtocolStepViewModel<T> stepViewModel)
            : base(stepViewModel)
        {
            ValidationManager.PropertyMapper.AddPropertyMapping("MeasurementInterval", "FilterInterval");
        }

        /// <summary>
        /// true if measurement interval is set
        /// </summary>
        public bool IsMeasurementIntervalSet
        {
            get
            {
                return ModelOrDummy.FilterInterval.HasValue;
            }
            set
            {
                // Switching on writes the cached value back and switching off writes null. For
                // example, with a 5 s interval, off then on gives 5 s again, because the cache
                // keeps 5 s while the model holds null.
                ModelOrDummy.FilterInterval = value ? (TimeSpan?)_cachedMeasurementInterval : null;
                OnMeasurementIntervalChanged();
            }
        }

        public TimeSpan MeasurementInterval
        {
            get
            {
                // While the interval is off, the cached value is shown, so the UI keeps the last
                // entry visible.
                return !ModelOrDummy.FilterInterval.HasValue ? _cachedMeasurementInterval : ModelOrDummy.FilterInterval.Value;
            }
            set
            {
                // Assigning a value always switches the interval on, since the model then holds a
                // non-null TimeSpan.
                ModelOrDummy.FilterInterval = value;
                OnMeasurementIntervalChanged();
            }
        }

        public bool IsDynamicRangeAdjustable
        {
            get
            {
                // Without rules or a model there is no capability to consult, so the answer is
                // false.
                if (ProtocolRules == null || Model == null)
                {
                    return false;
                }

                return ProtocolRules.CapabilityKnowledge.IsDynamicRangeAdjustable;
            }
        }

        public bool IsMeasurementIntervalAdjustable
        {
            get
            {
                // Besides rules and model, it also needs the multi-entity view model given through
                // InitializeWithEntities. That view model must report
                // IsMeasurementIntervalSelectable.
                if (ProtocolRules == null || Model == null || MultiEntityViewModel == null)
                {
                    return false;
                }

                return ProtocolRules.CapabilityKnowledge.IsMeasurementIntervalAdjustable && (MultiEntityViewModel == null || MultiEntityViewModel.IsMeasurementIntervalSelectable);
            }
        }

        private IMultiEntityViewModel MultiEntityViewModel
        {
            get
            {
                return Get<IMultiEntityViewModel>("MultiEntityViewModel");
            }
            set
            {
                // The handler is detached from the previous view model first, so a replaced view
                // model stops raising adjustability changes here.
                if (MultiEntityViewModel != null)
                {
                    MultiEntityViewModel.PropertyChanged -= MultiEntityViewModel_PropertyChanged;
                }

                Set(value, "MultiEntityViewModel");
                value.PropertyChanged += MultiEntityViewModel_PropertyChanged;

                OnPropertyChanged(() => IsMeasurementIntervalAdjustable);
            }
        }

        public void InitializeWithEntities(IMultiEntityViewModel multiEntityViewModel)
        {
            // The setter subscribes to PropertyChanged before _initialized is set, so rules
            // arriving later find the subscription in place.
            MultiEntityViewModel = multiEntityViewModel;
            _initialized = true;
        }

        protected override void OnProtocolStepSet()
        {
            // A new step brings a new model, so the cache is refreshed from it and bindings are
            // notified.
            OnMeasurementIntervalChanged();
            OnPropertyChanged(() => IsMeasurementIntervalAdjustable);
        }

        protected override void OnProtocolRulesSet()
        {
            base.OnProtocolRulesSet();
            if (!_initialized)
            {
                // Guards the required order: InitializeWithEntities before protocol rules.
                throw new Exception("Measurement interval view model has not been initialized with entities");
            }

            OnPropertyChanged(() => IsMeasurementIntervalAdjustable);
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Removes the subscription made in the MultiEntityViewModel setter.
                    MultiEntityViewModel.PropertyChanged -= MultiEntityViewModel_PropertyChanged;
                }
            }

            base.Dispose(disposing);
        }

        private void OnMeasurementIntervalChanged()
        {
            // we need to cache MeasurementInterval in order it not to lose it in UI when it's unselected and selected again
            if (ModelOrDummy.FilterInterval.HasValue)
            {
                // Only non-null values are cached. Switching off leaves the previous value in
                // place for a later switch on.
                _cachedMeasurementInterval = ModelOrDummy.FilterInterval.Value;
            }

            OnPropertyChanged(() => MeasurementInterval);
            OnPropertyChanged(() => IsMeasurementIntervalSet);

            // Raised after the property notifications, so listeners to the model change see
            // consistent view model values.
            OnModelChanged();
        }

        private void MultiEntityViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only IsMeasurementIntervalSelectable affects adjustability, so other property
            // changes are ignored.
            if (e.PropertyName == PropertyHelper.GetPropertyName(() => ((IMultiEntityViewModel)sender).IsMeasurementIntervalSelectable))
            {
                OnPropertyChanged(() => IsMeasurementIntervalAdjustable);
            }
        }
    }
}
