/*
 * Gives the view a shake step's speed settings: either a preset speed, or an rpm together with a
 * force. ShakeSpeedHelper says what the current rules allow. Force and rpm constrain each other.
 * Setting the force rebuilds the list of allowed rpm values and can lower the rpm to the highest
 * allowed value. Setting the rpm recomputes the three force-enabled flags and can move the force
 * to an enabled one. Rule changes and plate template updates rerun both refreshes, but only when
 * rpm and force are selectable. A new step only raises change notifications.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.Protocols;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    public class ShakeStepShakeSpeedViewModel : ProtocolStepControlViewModel<ShakeStep>, IProtocolControlViewModel, IShakeSpeedViewModel
    {
        private ShakeSpeedHelper _helper;
        private ObservableCollection<int> _availableSpeedsRpm;

        public ShakeStepShakeSpeedViewModel(ShakeViewModel stepViewModel)
            : base(stepViewModel)
        {
            // ProtocolRules can still be null here. The helper then reports nothing selectable
            // until OnProtocolRulesSet passes it the rules.
            _helper = new ShakeSpeedHelper(ProtocolRules);
            _availableSpeedsRpm = new ObservableCollection<int>();
        }

        public bool IsShakeSpeedPresetSelectable
        {
            get { return _helper.IsShakeSpeedPresetSelectable; }
        }

        public bool AreShakeRpmAndForceSelectable
        {
            get { return _helper.AreShakeRpmAndForceSelectable; }
        }

        public ShakeSpeed ShakeSpeedPreset
        {
            // A step without a preset reads as Slow, and without a force reads as Low; neither
            // getter writes the default back to the step.
            get { return ModelOrDummy.Speed ?? ShakeSpeed.Slow; }
            set
            {
                ModelOrDummy.Speed = value;
                OnPropertyChanged(() => ShakeSpeedPreset);
                OnModelChanged();
            }
        }

        public ShakingForce ShakeForce
        {
            get { return ModelOrDummy.Force ?? ShakingForce.Low; }
            set
            {
                // This reduces to "force unset or different", so assigning the same value does
                // nothing. That also keeps the write-back in UpdateShakingForceAvailability from
                // rebuilding the speed list when the force is unchanged.
                if (!ModelOrDummy.Force.HasValue || (ModelOrDummy.Force.HasValue && ModelOrDummy.Force.Value != value))
                {
                    ModelOrDummy.Force = value;
                    UpdateShakingSpeedAvailability();
                    // The speed collection is replaced, not changed in place, so this notification
                    // is how bindings learn of the new list.
                    OnPropertyChanged(() => AvailableShakeSpeedsRpm);
                    OnPropertyChanged(() => ShakeForce);
                    OnModelChanged();
                }
            }
        }

        public bool IsShakingForceLowEnabled
        {
            get { return Get<bool>(); }
            private set { Set(value); }
        }

        public bool IsShakingForceMediumEnabled
        {
            get { return Get<bool>(); }
            private set { Set(value); }
        }

        public bool IsShakingForceHighEnabled
        {
            get { return Get<bool>(); }
            private set { Set(value); }
        }

        public int ShakeSpeedRpm
        {
            // With no stored frequency the rpm reads as 0, and GetShakeSpeedRpm is not called.
            get { return !ModelOrDummy.Frequency.HasValue ? 0 : ModelOrDummy.GetShakeSpeedRpm(); }
            set
            {
                // Same-value guard as in ShakeForce, so an unchanged rpm does not recompute force
                // availability.
                if (!ModelOrDummy.Frequency.HasValue || (ModelOrDummy.Frequency.HasValue && ModelOrDummy.GetShakeSpeedRpm() != value))
                {
                    ModelOrDummy.SetShakeSpeedRpm(value);
                    UpdateShakingForceAvailability();
                    OnPropertyChanged(() => ShakeSpeedRpm);
                    OnModelChanged();
                }
            }
        }

        public ObservableCollection<int> AvailableShakeSpeedsRpm
        {
            get { return _availableSpeedsRpm; }
        }

        public void OnPlateTemplateUpdated()
        {
            // When rpm and force are not selectable, the previous list and flags are left as they
            // are.
            if (AreShakeRpmAndForceSelectable)
            {
                UpdateShakingSpeedAvailability();
                UpdateShakingForceAvailability();
                OnPropertyChanged(() => AvailableShakeSpeedsRpm);
                OnPropertyChanged(() => ShakeForce);
                OnPropertyChanged(() => ShakeSpeedRpm);
            }
        }

        protected override void OnProtocolStepSet()
        {
            OnPropertyChanged(() => AreShakeRpmAndForceSelectable);
            OnPropertyChanged(() => AvailableShakeSpeedsRpm);
            OnPropertyChanged(() => IsShakeSpeedPresetSelectable);
            OnPropertyChanged(() => ShakeSpeedPreset);
            OnPropertyChanged(() => ShakeForce);
            OnPropertyChanged(() => ShakeSpeedRpm);
        }

        protected override void OnProtocolRulesSet()
        {
            base.OnProtocolRulesSet();
            _helper.Update(ProtocolRules);
            OnPropertyChanged(() => IsShakeSpeedPresetSelectable);
            OnPropertyChanged(() => AreShakeRpmAndForceSelectable);

            if (AreShakeRpmAndForceSelectable)
            {
                UpdateShakingSpeedAvailability();
                UpdateShakingForceAvailability();
                OnPropertyChanged(() => AvailableShakeSpeedsRpm);
            }
        }

        private void UpdateShakingForceAvailability()
        {
            bool low;
            bool med;
            bool high;

            // The result goes through the ShakeForce setter, so a changed force also rebuilds the
            // speed list. With null rules all three flags come back true.
            ShakeForce = _helper.GetShakingForceAvailability(ModelOrDummy.GetShakeSpeedRpm(), ShakeForce, out low, out med, out high);

            IsShakingForceLowEnabled = low;
            IsShakingForceMediumEnabled = med;
            IsShakingForceHighEnabled = high;
        }

        private void UpdateShakingSpeedAvailability()
        {
            var availableSpeedsRpm = _helper.GetShakingSpeedAvailability(ShakeForce);

            // For example, with allowed speeds {300, 600, 900} and a stored 1200 rpm, the rpm
            // drops to 900 through the setter, which also recomputes force availability. An empty
            // list leaves the rpm untouched, and the Count check keeps Max from throwing.
            if (ModelOrDummy.Frequency != null && availableSpeedsRpm.Count > 0 && ModelOrDummy.GetShakeSpeedRpm() > availableSpeedsRpm.Max())
            {
                ShakeSpeedRpm = availableSpeedsRpm.Max();
            }

            // The field is replaced, so each caller raises the AvailableShakeSpeedsRpm
            // notification after this call.
            _availableSpeedsRpm = new ObservableCollection<int>(availableSpeedsRpm);
        }
    }
}
