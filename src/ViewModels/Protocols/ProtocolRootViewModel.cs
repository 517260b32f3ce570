/*
 * Wraps a protocol model for editing, exposing its measurement order, well interval, settle delay
 * and gas atmosphere check. Every setter writes straight to the model and then raises property and
 * model-changed notifications. Assigning ProtocolRules drives most of the behaviour: it refreshes
 * the selectable flags and well-interval limits, informs the MonitoringTemperature child, fills a
 * missing measurement order and reseeds the cached well interval from the rules' default. The well
 * interval is held as a nullable model value plus a private cache, so turning IsWellIntervalSet
 * off and on again restores the last value. Changes to IsEnabled, caught through the view model's
 * own PropertyChanged, are pushed down to the steps in the flattened child tree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Domain.Abstractions;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.SessionModule.Protocol.Helpers;
using Brimerel.MIP.Platform.Common;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    public class ProtocolRootViewModel : EntityViewModel<Platform.Domain.Protocol>, IProtocolRootViewModel
    {
        /// <summary>
        /// Stays null until the owner assigns rules; while null, every Is...Selectable flag is
        /// false and the well-interval limits fall back to fixed values.
        /// </summary>
        private IProtocolRules _protocolRules;
        /// <summary>
        /// Last known non-null well interval. WellIntervalMs reports it while the model holds null,
        /// and IsWellIntervalSet = true writes it back. It is updated in OnWellIntervalChanged and
        /// replaced by the default whenever ProtocolRules is assigned.
        /// </summary>
        private TimeSpan _cachedWellInterval = new TimeSpan(0);

        public ProtocolRootViewModel(Platform.Domain.Protocol protocol, Guid viewId)
            : base(protocol, viewId)
        {
            // Must run before any rules are assigned, because NotifyViewModelsOfRulesChanged calls
            // MonitoringTemperature without a null check.
            CreateControlViewModels();
            // Registers WellIntervalMs and WellInterval as a mapped pair in the validation
            // manager, since the bound property and the model property carry different names.
            ValidationManager.PropertyMapper.AddPropertyMapping("WellIntervalMs", "WellInterval");

            // Listens to its own notifications so that IsEnabled changes reach the steps; the
            // handler is removed again in Dispose.
            PropertyChanged += ProtocolRootViewModel_PropertyChanged;
        }

        public IProtocolRules ProtocolRules
        {
            get
            {
                return _protocolRules;
            }
            set
            {
                _protocolRules = value;

                // An already active view model is activated again so it works with the new rules.
                if (IsActive)
                {
                    ActivateViewModel();
                }

                // notify changes for selectable items
                OnPropertyChanged(() => IsMeasurementOrderSelectable);
                OnPropertyChanged(() => IsWellIntervalSelectable);
                OnPropertyChanged(() => IsSettleDelaySelectable);
                OnPropertyChanged(() => IsGasAtmosphereCheckSelectable);

                OnPropertyChanged(() => ProtocolRules);

                // Runs even when the rules are set to null, so the limits fall back and the
                // temperature child is told in that case too.
                NotifyViewModelsOfRulesChanged();

                // The default order is filled in only when the model has none.
                // InitializeWellInterval then overwrites the cache: with a rules default of 500
                // ms, WellIntervalMs reports 500 while the model interval is null. A model
                // interval that is already set stays as it is.
                InitializeDefaultMeasurementOrder();
                InitializeWellInterval();

                // In a verification session, the enabled and verification-enabled flags are pushed
                // to the steps right away instead of waiting for an IsEnabled change.
                if (_protocolRules != null && _protocolRules.CurrentSession.Verification == true)
                {
                    SetChildrenEnabled();
                }
            }
        }

        public MovementType MeasurementOrder
        {
            get
            {
                // The model stores the order as a nullable int, so null maps to MovementType.None
                // and the setter stores the enum's integer value.
                if (Model.MeasurementOrder.HasValue == false)
                {
                    return MovementType.None;
                }
                return (MovementType)Model.MeasurementOrder.Value;
            }
            set
            {
                Model.MeasurementOrder = (int)value;
                OnMeasurementOrderChanged();
            }
        }

        public bool IsMeasurementOrderSelectable
        {
            get
            {
                if (ProtocolRules == null)
                {
                    return false;
                }

                return ProtocolRules.CapabilityKnowledge.IsExecutionOrderAdjustable;
            }
        }

        public bool IsWellIntervalSelectable
        {
            get
            {
                if (ProtocolRules == null)
                {
                    return false;
                }

                return ProtocolRules.CapabilityKnowledge.IsWellIntervalAdjustable;
            }
        }

        public bool IsSettleDelaySelectable
        {
            get
            {
                if (ProtocolRules == null)
                {
                    return false;
                }
                return ProtocolRules.CapabilityKnowledge.IsSettleDelaySelectable;
            }
        }

        public bool IsGasAtmosphereCheckSelectable
        {
            get
            {
                if (ProtocolRules == null)
                {
                    return false;
                }
                return ProtocolRules.CapabilityKnowledge.IsGasAtmosphereCheckSelectable;
            }
        }

        /// <summary>
        /// Gets / sets if the <see cref="WellIntervalMs"/> is set. If it is false, the exposed value
        /// will be zero ms. Otherwise, the last set value is introduced. It is always true after
        /// setting a new value through <see cref="WellIntervalMs"/>.
        /// </summary>
        public bool IsWellIntervalSet
        {
            get
            {
                // True only while the model itself holds an interval.
                return NullableWellInterval.HasValue;
            }
            // Setting false stores null in the model, and setting true stores the cached value.
            // Example: WellIntervalMs = 250, then false leaves the model null while WellIntervalMs
            // still shows 250, and true restores 250.
            set
            {
                // ask methods to always calculate exposed TimeSpan value by using NullableWellInterval
                NullableWellInterval = value == false ? null : new TimeSpan?(_cachedWellInterval);
            }
        }

        /// <summary>
        /// Gets / sets the well interval in ms. Returns the good interval (not null) as soon as
        /// the last set value has been set at least once.
        /// </summary>
        public int WellIntervalMs
        {
            get
            {
                if (NullableWellInterval.HasValue == false)
                {
                    // With no model value, the cached interval is shown so the editor keeps its
                    // last number.
                    return (int)Math.Round(_cachedWellInterval.TotalMilliseconds);
                }

                // Rounded to the nearest millisecond, so an interval of 1234.6 ms reads as 1235.
                return (int)Math.Round(NullableWellInterval.Value.TotalMilliseconds);
            }
            set
            {
                // Writing any value makes IsWellIntervalSet true. No range check happens here; the
                // bounds are only published through WellIntervalMsMin and WellIntervalMsMax.
                NullableWellInterval = TimeSpan.FromMilliseconds(value);
            }
        }

        public TimeSpan? NullableWellInterval
        {
            get
            {
                return Model.WellInterval;
            }
            set
            {
                // Each write passes through OnWellIntervalChanged, which refreshes the cache and
                // raises the notifications.
                Model.WellInterval = value;
                OnWellIntervalChanged();
            }
        }

        public int WellIntervalMsMin
        {
            get
            {
                // The limits come from the rules only when the interval is adjustable. Otherwise
                // the range is 0 to Int32.MaxValue, the default is 0 and the step is 10.
                if (ProtocolRules != null && ProtocolRules.CapabilityKnowledge != null && ProtocolRules.CapabilityKnowledge.IsWellIntervalAdjustable == true)
                {
                    return ProtocolRules.CapabilityKnowledge.WellIntervalMsMin;
                }
                return 0;
            }
        }

        public int WellIntervalMsMax
        {
            get
            {
                if (ProtocolRules != null && ProtocolRules.CapabilityKnowledge != null && ProtocolRules.CapabilityKnowledge.IsWellIntervalAdjustable == true)
                {
                    return ProtocolRules.CapabilityKnowledge.WellIntervalMsMax;
                }
                return Int32.MaxValue;
            }
        }

        public int WellIntervalMsDefault
        {
            get
            {
                if (ProtocolRules != null && ProtocolRules.CapabilityKnowledge != null && ProtocolRules.CapabilityKnowledge.IsWellIntervalAdjustable == true)
                {
                    return ProtocolRules.CapabilityKnowledge.WellIntervalMsDefault;
                }
                return 0;
            }
        }

        public int WellIntervalMsStep
        {
            get
            {
                if (ProtocolRules != null && ProtocolRules.CapabilityKnowledge != null && ProtocolRules.CapabilityKnowledge.IsWellIntervalAdjustable == true)
                {
                    return ProtocolRules.CapabilityKnowledge.WellIntervalMsStep;
                }
                // Evaluates to 10.
                return (int)TimeSpan.FromMilliseconds(10).TotalMilliseconds;
            }
        }

        public MonitoringTemperatureViewModel MonitoringTemperature { get; private set; }

        public bool UseSettleDelay
        {
            get
            {
                return Model.UseSettleDelay;
            }
            set
            {
                Model.UseSettleDelay = value;
                OnPropertyChanged(() => UseSettleDelay);
                // Raising model-changed after the property notification lets the owner react to
                // the edited protocol.
                OnModelChanged();
            }
        }

        public bool CheckGasAtmosphere
        {
            get
            {
                return Model.CheckGasAtmosphere;
            }
            set
            {
                Model.CheckGasAtmosphere = value;
                OnPropertyChanged(() => CheckGasAtmosphere);
                OnModelChanged();
            }
        }

        public List<ProtocolStep> ProtocolSteps
        {
            get
            {
                // Walks the whole flattened tree from this node, keeps only step view models with
                // a non-null model, and builds a new list on each read. It returns empty when
                // Children is null.
                return Children == null ? new List<ProtocolStep>() : this.Flatten().Where(x => x is IProtocolStepViewModel && ((x as IProtocolStepViewModel).GetModel<ProtocolStep>()) != null)
                    .Select(x => (x as IProtocolStepViewModel).GetModel<ProtocolStep>()).ToList();
            }
        }

        private List<MeasurementStep> MeasurementSteps
        {
            get
            {
                // Same walk as ProtocolSteps, but restricted to measurement step view models.
                return Children == null ? new List<MeasurementStep>() : this.Flatten().Where(x => x is IMeasurementStepViewModel && ((x as IMeasurementStepViewModel).GetModel<MeasurementStep>()) != null)
                    .Select(x => (x as IMeasurementStepViewModel).GetModel<MeasurementStep>()).ToList();
            }
        }

        /// <summary>
        /// Invoked by the protocol steps when their rules or model have been set.
        /// </summary>
        /// <param name="protocolStep">The protocol step to initialize.</param>
        public void InitializeProtocolStep(ProtocolStep protocolStep)
        {
        }

        public bool ValidateProtocolRoot()
        {
            // Without rules or a model, it reports invalid and leaves the previous
            // ValidationErrors unchanged.
            if (ProtocolRules == null || ModelOrDummy == null)
            {
                return false;
            }

            var validationErrors = new List<ValidationError>();
            var result = ProtocolRules.ValidateProtocolRoot(ModelOrDummy, validationErrors);
            // The grouped errors replace the previous set, so fixed problems disappear after the
            // next validation.
            ValidationErrors = ValidationUtils.GroupByProperty(validationErrors);
            return result;
        }
        
        public override void ActivateViewModel()
        {
            base.ActivateViewModel();
        }

        protected override void OnModelSet()
        {
            base.OnModelSet();
            // After the model is replaced, a missing measurement order is filled only if rules are
            // already present.
            InitializeDefaultMeasurementOrder();
        }

        protected override void Dispose(bool disposing)
        {
            // Managed cleanup runs only on the first call, but base.Dispose is reached on every
            // call.
            if (_disposed == false)
            {
                if (disposing)
                {
                    // Dispose managed resources
                    if (MonitoringTemperature != null)
                    {
                        // The handler is unhooked before disposing, so the child stops forwarding
                        // model changes.
                        MonitoringTemperature.ModelChanged -= MonitoringTemperature_ModelChanged;
                        MonitoringTemperature.Dispose();
                    }
                    PropertyChanged -= ProtocolRootViewModel_PropertyChanged;
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeDefaultMeasurementOrder()
        {
            // during design mode, don't initialize the default values.
            if (Model == null || ProtocolRules == null)
            {
                return;
            }
            if (!Model.MeasurementOrder.HasValue)
            {
                // Only an absent order is defaulted; a stored order is never overwritten here.
                Model.MeasurementOrder = ProtocolRules.GetDefaultMeasurementOrder();
                OnPropertyChanged(() => MeasurementOrder);
            }
        }

        private void OnMeasurementOrderChanged()
        {
            OnPropertyChanged(() => MeasurementOrder);
            OnModelChanged();
        }

        private void OnWellIntervalChanged()
        {
            // Only non-null intervals are cached, so clearing the interval keeps the last real
            // value for a later re-enable.
            if (NullableWellInterval.HasValue == true)
            {
                _cachedWellInterval = NullableWellInterval.Value;
            }
            // Both WellIntervalMs and IsWellIntervalSet depend on the model value, so both are
            // raised on every change.
            OnPropertyChanged(() => WellIntervalMs);
            OnPropertyChanged(() => IsWellIntervalSet);
            OnModelChanged();
        }

        private void CreateControlViewModels()
        {
            // Model changes in the temperature child are re-raised as this root's own
            // ModelChanged.
            MonitoringTemperature = new MonitoringTemperatureViewModel(this);
            MonitoringTemperature.ModelChanged += MonitoringTemperature_ModelChanged;
        }

        private void MonitoringTemperature_ModelChanged(object sender, EventArgs e)
        {
            OnModelChanged();
        }

        private void NotifyViewModelsOfRulesChanged()
        {
            OnPropertyChanged(() => WellIntervalMsMin);
            OnPropertyChanged(() => WellIntervalMsMax);
            // Lets the temperature child re-read its settings from the new rules.
            MonitoringTemperature.OnProtocolRulesSet();
        }

        private void ProtocolRootViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name comes from an expression rather than a literal, so it follows a
            // rename of IsEnabled.
            if (e.PropertyName == PropertyHelper.GetPropertyName(() => IsEnabled))
            {
                SetChildrenEnabled();
            }
        }

        private void SetChildrenEnabled()
        {
            var isEnabled = IsEnabled;
            // Visits every node of the flattened Children tree. IsEnabled is written only when it
            // differs, so unchanged steps raise no extra notification.
            foreach (IProtocolStepViewModel child in Children.Flatten().Select((x) => x as IProtocolStepViewModel))
            {
                if (child.IsEnabled != isEnabled)
                {
                    child.IsEnabled = isEnabled;
                }

                // While a verification session has not been executed, verification stays enabled
                // even for disabled steps. Otherwise it follows the root's enabled state.
                if (child is BaseTreeViewModel)
                {
                    // a step could be disabled by IsEnabled, but needs its verification to be enabled when the session is executing a verification
                    if (_protocolRules != null &&
                        _protocolRules.CurrentSession.Verification == true &&
                        _protocolRules.CurrentSession.IsExecuted == false)
                    {
                        ((BaseTreeViewModel)child).IsVerificationEnabled = _protocolRules.CurrentSession.Verification;
                    }
                    else
                    {
                        ((BaseTreeViewModel)child).IsVerificationEnabled = isEnabled;
                    }
                }
            }
        }

        private void InitializeWellInterval()
        {
            // The cache takes the rules' default, or 0 ms when the rules are missing or the
            // interval is not adjustable; the four notifications let bound editors reload value
            // and bounds.
            _cachedWellInterval = TimeSpan.FromMilliseconds(WellIntervalMsDefault);
            OnPropertyChanged(() => WellIntervalMs);
            OnPropertyChanged(() => WellIntervalMsMin);
            OnPropertyChanged(() => WellIntervalMsMax);
            OnPropertyChanged(() => WellIntervalMsStep);
        }
    }
}
