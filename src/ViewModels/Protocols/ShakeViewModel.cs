using System;

using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    /// <summary>
    /// View model class for the shake protocol step.
    /// </summary>
    public class ShakeViewModel : ProtocolStepViewModel<ShakeStep>
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ShakeViewModel"/> class.
        /// </summary>
        public ShakeViewModel()
            : this(null, Guid.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShakeViewModel"/> class.
        /// </summary>
        /// <param name="step">The underlying model of this protocol step.</param>
        /// <param name="viewId">The view identifier.</param>
        /// <exception cref="System.ArgumentNullException">step</exception>
        public ShakeViewModel(ProtocolStep step, Guid viewId)
            : base(step, viewId)
        {
            // The model and view model share these property names, so validation errors on the
            // model attach to the bound properties of the same name.
            ValidationManager.PropertyMapper.AddPropertyMapping("ShakeDuration", "ShakeDuration");
            ValidationManager.PropertyMapper.AddPropertyMapping("OnTime", "OnTime");
            ValidationManager.PropertyMapper.AddPropertyMapping("OffTime", "OffTime");
            ValidationManager.PropertyMapper.AddPropertyMapping("ShakeType", "ShakeType");
        }

        #endregion // constructors

        #region properties

        /// <summary>
        /// Gets the visualizer model.
        /// </summary>
        public IShakeVisualizerViewModel VisualizerModel => GetControlViewModel<IShakeVisualizerViewModel>();

        /// <summary>
        /// Gets or sets the type of the shake.
        /// </summary>
        /// <value>
        /// The type of the shake.
        /// </value>
        public ShakeTypeExtended ShakeType
        {
            get
            {
                // The model keeps a nullable ShakeType, and the view shows an unset value as
                // UnknownType.
                return TypeHelper.ToExtendedType(ModelOrDummy.ShakeType);
            }
            set
            {
                // The setter always raises notifications, even when the value has not changed.
                ModelOrDummy.ShakeType = TypeHelper.ToNullableType(value);
                OnShakeTypeChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is shake duration editable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is shake duration editable; otherwise, <c>false</c>.
        /// </value>
        public bool IsShakeDurationEditable => ShakeType == ShakeTypeExtended.Continuous || ShakeType == ShakeTypeExtended.Interval;

        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <value>
        /// The duration.
        /// </value>
        public TimeSpan ShakeDuration
        {
            get
            {
                // An unset duration is shown as zero, so a zero shown here does not tell an unset
                // value apart from an explicit zero.
                var duration = ModelOrDummy.ShakeDuration;
                if (!duration.HasValue)
                {
                    return new TimeSpan(0, 0, 0);
                }

                return duration.Value;
            }
            set
            {
                // Writing a value always stores a non-null duration, even when it is zero.
                ModelOrDummy.ShakeDuration = value;
                OnPropertyChanged(nameof(ShakeDuration));
                OnModelChanged();
            }
        }

        /// <summary>
        /// Gets or sets the on time.
        /// </summary>
        /// <value>
        /// The on time.
        /// </value>
        public TimeSpan OnTime
        {
            get
            {
                // An unset on time is shown as zero.
                var onTime = ModelOrDummy.OnTime;
                if (!onTime.HasValue)
                {
                    return new TimeSpan(0, 0, 0);
                }

                return onTime.Value;
            }
            set
            {
                ModelOrDummy.OnTime = value;
                OnPropertyChanged(nameof(OnTime));
                OnModelChanged();
            }
        }

        /// <summary>
        /// Gets or sets the off time.
        /// </summary>
        /// <value>
        /// The off time.
        /// </value>
        public TimeSpan OffTime
        {
            get
            {
                // An unset off time is shown as zero.
                var offTime = ModelOrDummy.OffTime;
                if (!offTime.HasValue)
                {
                    return new TimeSpan(0, 0, 0);
                }

                return offTime.Value;
            }
            set
            {
                ModelOrDummy.OffTime = value;
                OnPropertyChanged(nameof(OffTime));
                OnModelChanged();
            }
        }

        /// <summary>
        /// Gets the shake speed view model.
        /// </summary>
        public ShakeStepShakeSpeedViewModel ShakeSpeed { get { return GetControlViewModel<ShakeStepShakeSpeedViewModel>(); } }

        /// <summary>
        /// Gets a value indicating whether [is shake end time modify visible].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is shake end time modify visible]; otherwise, <c>false</c>.
        /// </value>
        public bool IsShakeEndTimeModifyVisible
        {
            get
            {
                // The property stays hidden until protocol rules are assigned.
                if (ProtocolRules == null)
                {
                    return false;
                }

                return ProtocolRules.CapabilityKnowledge.IsShakeEndTimeModifyVisible;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is shake end time visualizer visible].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is shake end time visualizer visible]; otherwise, <c>false</c>.
        /// </value>
        public bool IsShakeEndTimeVisualizerVisible
        {
            get
            {
                if (ProtocolRules == null)
                {
                    return false;
                }

                // The end-time visualizer is shown only for interval shaking, and only when the
                // capability rules allow the shake end time to be changed.
                return IsShakeEndTimeModifyVisible && ShakeType == ShakeTypeExtended.Interval;
            }
        }

        /// <summary>
        /// A new helper is created on each access, which works because the helper holds no state.
        /// </summary>
        private ShakeTypeHelper TypeHelper
        {
            get
            {
                return new ShakeTypeHelper();
            }
        }

        private ShakeEndTypeHelper EndTypeHelper
        {
            get
            {
                return new ShakeEndTypeHelper();
            }
        }

        #endregion // properties

        #region protected overrides

        /// <summary>
        /// Called when the plate template was updated - either because of selection of another plate template,
        /// or because plates were selected via plate teaching.
        /// </summary>
        /// <param name="plateTemplate">The plate template.</param>
        /// <param name="platesChanged">if set to <c>true</c> the plate configuration has changed.</param>
        protected override void OnPlateTemplateUpdated(PlateTemplate plateTemplate, bool platesChanged)
        {
            base.OnPlateTemplateUpdated(plateTemplate, platesChanged);
            // The shake speed control is refreshed after the base update has applied the new plate
            // template.
            ShakeSpeed.OnPlateTemplateUpdated();
        }

        #endregion // protected overrides

        private void OnShakeTypeChanged()
        {
            // The dependent editability and visibility flags are notified together with ShakeType,
            // because both are derived from it.
            OnPropertyChanged(() => ShakeType);
            OnPropertyChanged(() => IsShakeDurationEditable);
            OnPropertyChanged(() => IsShakeEndTimeVisualizerVisible);
            OnModelChanged();
        }
    }
}
