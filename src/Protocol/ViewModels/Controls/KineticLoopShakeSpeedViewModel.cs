/*
 * Holds the shaking settings of a kinetic loop step, either as a speed preset or as an rpm value
 * with a shaking force. A ShakeSpeedHelper built from the protocol rules decides which of these
 * the user may pick, which speeds each force allows and which forces each speed allows. Changing
 * the force rebuilds the allowed speed list and may lower the rpm. Changing the rpm re-evaluates
 * the enabled forces and may replace the force. The step, the rules or the plate template changing
 * trigger a refresh of these lists and the bound properties.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.Protocols;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;


namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    public class KineticLoopShakeSpeedViewModel
        : ProtocolStepControlViewModel<KineticLoopStep>, IShakeSpeedViewModel
    {
        #region Constructor

        public KineticLoopShakeSpeedViewModel(KineticLoopViewModel stepViewModel)
            : base(stepViewModel)
        {
            // Built from the rules known at construction; OnProtocolRulesSet updates it when they
            // change.
            _helper = new ShakeSpeedHelper(ProtocolRules);
            // Stays empty until a speed availability update fills it.
            _availableSpeedsRpm = new ObservableCollection<int>();
        }

        #endregion Constructor
        #region IShakeSpeedViewModel Members

        #region Properties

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
            // A step with no preset is shown as Off.
            get { return ModelOrDummy.ShakeSpeed ?? ShakeSpeed.Off; }
            set
            {
                ModelOrDummy.ShakeSpeed = value;

                OnPropertyChanged(() => ShakeSpeedPreset);
                OnModelChanged();
            }
        }

        public ShakingForce ShakeForce
        {
            get { return ModelOrDummy.ShakeForce ?? ShakingForce.None; }
            set
            {
                // Writes only when the force is unset or differs, so the helper handing back the
                // current force ends the loop between the force and speed updates.
                if (ModelOrDummy.ShakeForce == null || (ModelOrDummy.ShakeForce != null && ModelOrDummy.ShakeForce != value))
                {
                    ModelOrDummy.ShakeForce = value;

                    // The speed list is rebuilt as a new collection, so AvailableShakeSpeedsRpm
                    // must be announced for bindings to pick up the new instance.
                    UpdateShakingSpeedAvailability();
                    OnPropertyChanged(() => AvailableShakeSpeedsRpm);

                    OnPropertyChanged(() => ShakeForce);
                    OnModelChanged();
                }
            }
        }

        public bool IsShakingForceLowEnabled
        {
            // These flags are kept in the base class's named store and are set only by
            // UpdateShakingForceAvailability.
            get { return Get<bool>("IsShakingForceLowEnabled"); }
            private set { Set(value, "IsShakingForceLowEnabled"); }
        }

        public bool IsShakingForceMediumEnabled
        {
            get { return Get<bool>("IsShakingForceMediumEnabled"); }
            private set { Set(value, "IsShakingForceMediumEnabled"); }
        }

        public bool IsShakingForceHighEnabled
        {
            get { return Get<bool>("IsShakingForceHighEnabled"); }
            private set { Set(value, "IsShakingForceHighEnabled"); }
        }

        public int ShakeSpeedRpm
        {
            get
            {
                // A step without a shake frequency reads as 0 rpm.
                return ModelOrDummy.ShakeFrequency != null ? ModelOrDummy.GetShakeSpeedRpm() : 0;
            }

            set
            {
                // Same guard as ShakeForce: an unchanged rpm on a step that already has a
                // frequency does nothing, which stops the mutual updates from repeating.
                if (ModelOrDummy.ShakeFrequency == null || (ModelOrDummy.ShakeFrequency != null && ModelOrDummy.GetShakeSpeedRpm() != value))
                {
                    ModelOrDummy.SetShakeSpeedRpm(value);

                    // A new rpm can rule out the current force, so the allowed forces, and
                    // possibly ShakeForce itself, are recomputed.
                    UpdateShakingForceAvailability();

                    OnPropertyChanged(() => ShakeSpeedRpm);
                    OnModelChanged();
                }
            }
        }

        /// <devdoc>
        /// Available shake speeds.
        /// The collection is updated when ShakeForce is changed.
        /// </devdoc>
        /// <remarks>
        /// It is an ObservableCollection so that the ComboBox that presents this collection updates the UI when the collection is updated.
        /// </remarks>
        public ObservableCollection<int> AvailableShakeSpeedsRpm
        {
            get { return _availableSpeedsRpm; }
        }

        public void OnPlateTemplateUpdated()
        {
            // Speed and force lists matter only when rpm and force can be chosen; otherwise
            // nothing is refreshed.
            if (AreShakeRpmAndForceSelectable)
            {
                UpdateShakingSpeedAvailability();
                UpdateShakingForceAvailability();

                OnPropertyChanged(() => AvailableShakeSpeedsRpm);

                OnPropertyChanged(() => ShakeForce);
                OnPropertyChanged(() => ShakeSpeedRpm);
            }
        }

        #endregion Properties
        #endregion IShakeSpeedViewModel Members

        #region Overrides

        /// <summary>
        /// Only raises notifications; the availability lists are not recomputed here.
        /// </summary>
        protected override void OnProtocolStepSet()
        {
            OnPropertyChanged(() => IsShakeSpeedPresetSelectable);
            OnPropertyChanged(() => AreShakeRpmAndForceSelectable);

            OnPropertyChanged(() => AvailableShakeSpeedsRpm);
            OnPropertyChanged(() => ShakeSpeedPreset);

            OnPropertyChanged(() => ShakeForce);
            OnPropertyChanged(() => ShakeSpeedRpm);
        }

        protected override void OnProtocolRulesSet()
        {
            base.OnProtocolRulesSet();

            // The helper must be updated before the selectability properties are announced,
            // because they read from it.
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

        #endregion Overrides

        #region Private Interface

        void UpdateShakingForceAvailability()
        {
            bool shakingForceLowEnabled, shakingForceMediumEnabled, shakingForceHighEnabled;

            // The helper returns the force to use for the current rpm, which may differ from the
            // current one; assigning it through the setter rebuilds the speed list only when it
            // really changed.
            ShakeForce = _helper.GetShakingForceAvailability(ModelOrDummy.GetShakeSpeedRpm(), ShakeForce,
                                                             out shakingForceLowEnabled, out shakingForceMediumEnabled,
                                                             out shakingForceHighEnabled);
            IsShakingForceLowEnabled = shakingForceLowEnabled;
            IsShakingForceMediumEnabled = shakingForceMediumEnabled;
            IsShakingForceHighEnabled = shakingForceHighEnabled;
        }

        void UpdateShakingSpeedAvailability()
        {
            var speedRpm = ShakeSpeedRpm;
            var speeds = _helper.GetShakingSpeedAvailability(ShakeForce);

            // Only a step that has a frequency is clamped: for example, at 1000 rpm with a highest
            // allowed speed of 800, the rpm becomes 800, which in turn re-evaluates the forces.
            if (ModelOrDummy.ShakeFrequency != null)
            {
                if (speeds.Count > 0 && ModelOrDummy.GetShakeSpeedRpm() > speeds.Max())
                {
                    ShakeSpeedRpm = speeds.Max();
                }
            }
            // A new collection each time, which is why callers raise a change for
            // AvailableShakeSpeedsRpm afterwards.
            _availableSpeedsRpm = new ObservableCollection<int>(speeds);
        }
        #endregion Private Interface
        #region Attributes

        ShakeSpeedHelper _helper;
        ObservableCollection<int> _availableSpeedsRpm;

        #endregion Attributes
    }
}
