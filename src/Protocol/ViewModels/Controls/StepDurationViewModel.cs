using System;
using System.Linq.Expressions;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.Protocols;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    internal class StepDurationViewModel<T> : ProtocolStepControlViewModel<T>, IStepDurationViewModel where T : ProtocolStep
    {
        /// <summary>
        /// Last non-null duration. It is restored when IsStepDurationSet goes from false back to
        /// true and shown while no duration is set.
        /// </summary>
        private TimeSpan _cachedDuration = new TimeSpan(0, 0, 0);

        /// <summary>
        /// Initializes a new instance of the <see cref="StepDurationViewModel{T}"/> class. 
        /// </summary>
        /// <param name="stepViewModel">step view model</param>
        public StepDurationViewModel(ProtocolStepViewModel<T> stepViewModel) : base(stepViewModel)
        {
            ValidationManager.PropertyMapper.AddPropertyMapping("StepDuration", "Duration");
        }

        /// <summary>
        /// get whether step duration has been set
        /// </summary>
        public bool IsStepDurationSet
        {
            get { return ModelOrDummy.Duration != null; }
            set
            {
                // False clears the model's duration to null, and true reinstates the cached
                // duration, which starts at zero if none was ever set.
                ModelOrDummy.Duration = value ? (TimeSpan?)_cachedDuration : null;
                OnDurationChanged();
            }
        }

        /// <summary>
        /// get whether duration selection is enabled
        /// </summary>
        public bool IsStepDurationSelectable => !ModelOrDummy.IsInsideKineticLoop();

        /// <summary>
        /// get whether duration editing should be enabled
        /// </summary>
        public bool IsStepDurationEditingEnabled
        {
            get { return IsStepDurationSet && IsStepDurationSelectable; }
        }

        /// <summary>
        /// get or set duration of this step
        /// </summary>
        public TimeSpan StepDuration
        {
            get { return ModelOrDummy.Duration ?? _cachedDuration; }
            set
            {
                ModelOrDummy.Duration = value;
                OnDurationChanged();
            }
        }

        /// <summary>
        /// perform relevant updates when the protocol step has been added to a different kinetic loop
        /// </summary>
        public void OnStepMoved()
        {
            // A step moved into a kinetic loop loses its duration. Setting the flag through the
            // property also raises the change notifications and marks the model changed.
            if (ModelOrDummy.IsInsideKineticLoop() && IsStepDurationSet)
            {
                IsStepDurationSet = false;
            }
            OnPropertyChanged((Expression<Func<bool>>)(() => IsStepDurationSelectable));
            OnPropertyChanged((Expression<Func<bool>>)(() => IsStepDurationEditingEnabled));
        }

        /// <summary>
        /// Called when the protocol step is set. Override this to perform view-model specific initialization.
        /// </summary>
        protected override void OnProtocolStepSet()
        {
            // Re-syncs the cache and the bindings with the newly assigned step.
            OnDurationChanged();
            OnPropertyChanged((Expression<Func<bool>>)(() => IsStepDurationSelectable));
        }

        protected override void OnProtocolRulesSet()
        {
            base.OnProtocolRulesSet();
            OnPropertyChanged((Expression<Func<bool>>)(() => IsStepDurationSelectable));
        }

        /// <summary>
        /// perform relevant updates when the duration has changed
        /// </summary>
        private void OnDurationChanged()
        {
            // The cache is only updated from non-null values, so clearing the duration never
            // overwrites the last real one.
            if (ModelOrDummy.Duration.HasValue)
            {
                _cachedDuration = ModelOrDummy.Duration.Value;
            }
            OnPropertyChanged((Expression<Func<TimeSpan>>)(() => StepDuration));
            OnPropertyChanged((Expression<Func<bool>>)(() => IsStepDurationSet));
            OnPropertyChanged((Expression<Func<bool>>)(() => IsStepDurationEditingEnabled));
            OnModelChanged();
        }

    }
}
