namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    using System;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;

    /// <summary>
    /// Pause view model.
    /// </summary>
    public class PauseViewModel : ProtocolStepViewModel<PauseStep>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PauseViewModel"/> class.
        /// </summary>
        public PauseViewModel()
            : this(null, Guid.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PauseViewModel"/> class.
        /// </summary>
        /// <param name="step">Pause model containing pause duration and optional message.</param>
        /// <param name="viewId">The view ID.</param>
        public PauseViewModel(ProtocolStep step, Guid viewId) : base(step, viewId)
        {
            // Validation errors on the model's "UserAction" are shown on IsUserAction.
            this.ValidationManager.PropertyMapper.AddPropertyMapping("PauseTime", "PauseTime");
            this.ValidationManager.PropertyMapper.AddPropertyMapping("IsUserAction", "UserAction");
        }

        /// <summary>
        /// Gets or sets the time to pause in this pause step.
        /// The time is with a precision of milliseconds,
        /// e.g. the time is shown in HH:MM:SS.mmmm
        /// </summary>
        public TimeSpan PauseTime
        {
            get
            {
                var pauseTime = this.ModelOrDummy.PauseTime;
                // A pause with no time, for example one just added or one waiting for the user,
                // shows the 5 second default. The model itself still holds null.
                return pauseTime == null ? DefaultTimeSpan : pauseTime.GetValueOrDefault();
            }

            set
            {
                // A zero pause is raised to the 1 second minimum. Other values, including negative
                // ones, are stored as given.
                if (value == TimeSpan.Zero)
                {
                    value = MinimumTimeSpan;
                }

                this.ModelOrDummy.PauseTime = value;
                this.OnPropertyChanged(nameof(this.PauseTime));
                this.OnModelChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this pause step requires user interaction to continue.
        /// </summary>
        public bool IsUserAction
        {
            get
            {
                var userAction = this.ModelOrDummy.UserAction;
                if (userAction.HasValue)
                {
                    return userAction.Value;
                }

                return false;
            }

            set
            {
                this.ModelOrDummy.UserAction = value;
                // This setter raises no change of its own. The helper below updates the dependent
                // fields and raises the changes.
                this.UpdateAndNotifyTimeExpiredParameters();
            }
        }

        /// <summary>
        /// Gets or sets the message displayed to the operator during the pause.
        /// </summary>
        public string Message
        {
            get
            {
                return this.ModelOrDummy.Message;
            }

            set
            {
                this.ModelOrDummy.Message = value;
                this.OnPropertyChanged(nameof(this.Message));
                this.OnModelChanged();
            }
        }

        /// <summary>
        /// Default value for pause time span. It's used when adding a pause step via drag and drop (pause time isn't selected by default).
        /// </summary>
        private static TimeSpan DefaultTimeSpan
        {
            get { return new TimeSpan(0, 0, 5); }
        }

        /// <summary>
        /// Minimum value for pause time span.
        /// </summary>
        private static TimeSpan MinimumTimeSpan
        {
            get { return new TimeSpan(0, 0, 1); }
        }

        /// <summary>
        /// Updates the time expired parameters. Should be called with new value of IsUserAction for correct operation.
        /// </summary>
        private void UpdateAndNotifyTimeExpiredParameters()
        {
            // The value is read back from the model so that it matches what was just stored.
            var value = this.IsUserAction;

            // TimeExpired and UserAction are always kept opposite: a pause either waits for the
            // user or ends after its time.
            this.ModelOrDummy.TimeExpired = !value;
            if (value)
            {
                // A pause that waits for the user has no time. Turning that off again gives back
                // the 5 second default, not the earlier time.
                this.ModelOrDummy.PauseTime = null;
            }
            else
            {
                if (this.ModelOrDummy.PauseTime == null)
                {
                    this.ModelOrDummy.PauseTime = DefaultTimeSpan;
                }
            }

            this.OnPropertyChanged(() => this.IsUserAction);
            this.OnPropertyChanged(() => this.PauseTime);
            this.OnModelChanged();
        }
    }
}
