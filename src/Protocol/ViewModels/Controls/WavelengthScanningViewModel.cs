/*
 * Edits a wavelength scan: start, end, step size and the limits that bound them, read from and
 * written to the measurement step through property helpers. Work happens only when both a model
 * and protocol rules exist; until then the wavelength getters return int.MinValue or int.MaxValue
 * and their setters do nothing. The end wavelength is cached in _endWavelength.
 * AdjustEndWavelength snaps it so that end minus start is a whole number of steps and writes the
 * result to the step. It then triggers OnModelChanged, which recomputes the step size limits. A
 * step model change refreshes the header and limits, and a new protocol step clears the cache.
 */
namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    #region Namespace Inclusions

    using System;
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;

    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.Domain.Resources;
    using Brimerel.MIP.UI.SessionModule.Protocol.Helpers;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
    using Brimerel.MIP.UI.SessionModule.Resources;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.Protocols;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

    #endregion

    /// <summary>
    /// Implements the ViewModel for controls editing measurement steps
    /// supporting the spectrum scan feature (using a measurement as parameter instead of a protocol step).
    /// </summary>  
    /// <typeparam name="T">The actual interface type of the protocol step ViewModel.</typeparam>
    public class WavelengthScanningViewModel<T> : ProtocolStepControlViewModel<T>, IWavelengthScanningViewModel where T : MeasurementStep
    {
        #region Fields

        /// <summary>
        /// Unsnapped end wavelength as last set or loaded; null means it is loaded from the step on
        /// the next EndWavelength read, while the step itself holds the snapped value.
        /// </summary>
        private int? _endWavelength;

        #endregion

        #region Constructors and Finalizer

        /// <summary>
        /// Initializes a new instance of the <see cref="WavelengthScanningViewModel{T}"/> class.
        /// </summary>
        /// <param name="stepViewModel">The ViewModel being displayed by this control.</param>
        public WavelengthScanningViewModel(ProtocolStepViewModel<T> stepViewModel)
            : base(stepViewModel)
        {
            // Detached again in Dispose; without that, the step view model would keep this
            // instance alive and call it after disposal.
            EntityViewModel.ModelChanged += this.OnStepModelChanged;

            // Maps each view model property to the step property of the same name, so validation
            // errors on the step show on these bindings.
            ValidationManager.PropertyMapper.AddPropertyMapping("StartWavelength", "StartWavelength");
            ValidationManager.PropertyMapper.AddPropertyMapping("EndWavelength", "EndWavelength");
            ValidationManager.PropertyMapper.AddPropertyMapping("StepSize", "StepSize");
        }

        #endregion

        /// <summary>
        /// Gets/sets the measurement's first wavelength value to be published by this control.
        /// </summary>
        public int StartWavelength
        {
            // Not ready yields int.MinValue; a stored value of zero or less means unset and falls
            // back to WavelengthMinimum.
            get
            {
                if (!this.IsReady)
                {
                    return int.MinValue;
                }

                var wavelength = this.GetCorrespondingMeasurementStepProperty<int>("StartWavelength");

                return wavelength <= 0 ? this.WavelengthMinimum : wavelength;
            }

            set
            {
                if (!this.IsReady)
                {
                    return;
                }

                this.SetCorrespondingMeasurementStepProperty(value, "StartWavelength");
                // A new start changes the offset the end is snapped against, so the end is
                // re-snapped immediately.
                this.AdjustEndWavelength();

                this.OnPropertyChanged("StartWavelength");
            }
        }

        /// <summary>
        /// Gets/sets the measurement's second wavelength value to be published by this control.
        /// </summary>
        public int EndWavelength
        {
            get
            {
                if(!this.IsReady)
                {
                    return int.MaxValue;
                }

                // First read after a reset loads the end from the step and snaps it once, which
                // also writes the snapped value back to the step.
                if (this._endWavelength == null && this.IsReady)
                {
                    this._endWavelength = this.GetCorrespondingMeasurementStepProperty<int>("EndWavelength");

                    this.AdjustEndWavelength();
                }

                // A non-positive end is treated as unset and shown as WavelengthMaximum; the cache
                // is never null here because of the load above.
                return this._endWavelength <= 0 ? this.WavelengthMaximum : (int)this._endWavelength;
            }

            set
            {
                if (!this.IsReady)
                {
                    return;
                }

                // The raw value is cached and returned by the getter, while AdjustEndWavelength
                // writes the snapped value to the step.
                this._endWavelength = value;

                this.AdjustEndWavelength();

                this.OnPropertyChanged("EndWavelength");
            }
        }

        /// <summary>
        /// Unlike the wavelength properties, this has no readiness guard and goes straight to the
        /// step; every change re-snaps the end.
        /// </summary>
        public int StepSize
        {
            get
            {
                return this.GetCorrespondingMeasurementStepProperty<int>("StepSize");
            }

            set
            {
                this.SetCorrespondingMeasurementStepProperty(value, "StepSize");
                this.AdjustEndWavelength();

                this.OnPropertyChanged("StepSize");
            }
        }

        /// <summary>
        /// Bound lower limit for the step size editor, set from StepMin or defaulting to 1 in
        /// UpdateStepSizeLimits.
        /// </summary>
        public int StepSizeMin
        {
            get
            {
                return this.Get<int>();
            }

            set
            {
                this.Set(value);
            }
        }

        /// <summary>
        /// Bound upper limit for the step size editor; UpdateStepSizeLimits never sets it below 2.
        /// </summary>
        public int StepSizeMax
        {
            get
            {
                return this.Get<int>();
            }

            set
            {
                this.Set(value);
            }
        }

        public int WavelengthMinimum
        {
            get
            {
                if (!this.IsReady)
                {
                    return int.MinValue;
                }

                return this.Get<int>();
            }

            // A start below the new minimum is raised to it directly on the step, bypassing the
            // StartWavelength setter, and the end is then re-snapped. For example, start 300 and a
            // new minimum of 350 give start 350. Notifications for both ends fire before the new
            // minimum is stored.
            set
            {
                if (!this.IsReady)
                {
                    return;
                }

                if (this.StartWavelength < value)
                {
                    this.SetMeasurementStepProperty("StartWavelength", value);
                    this.OnPropertyChanged(() => this.StartWavelength);
                    this.AdjustEndWavelength();
                }

                this.OnPropertyChanged(() => this.StartWavelength);
                this.OnPropertyChanged(() => this.EndWavelength);
                this.Set(value);
            }
        }

        public int WavelengthMaximum
        {
            get
            {
                if (!this.IsReady)
                {
                    return int.MaxValue;
                }

                return this.Get<int>();
            }

            set
            {
                if (!this.IsReady)
                {
                    return;
                }

                // Clamps the cached end down to the new maximum, for example 900 down to 850, then
                // re-snaps it; a null cache compares false and is left for the lazy load.
                if (this._endWavelength > value)
                {
                    this._endWavelength = value;
                    this.OnPropertyChanged(() => this.EndWavelength);
                    this.AdjustEndWavelength();
                }

                this.OnPropertyChanged(() => this.StartWavelength);
                this.OnPropertyChanged(() => this.EndWavelength);
                this.Set(value);
            }
        }

        /// <summary>
        /// Set by UpdateHeaderText whenever the step model changes; subclasses override that method
        /// to pick other resource texts.
        /// </summary>
        public string HeaderText
        {
            get { return this.Get<string>();}
            set { this.Set(value); }
        }

        /// <summary>
        /// Nullable so UpdateStepSizeLimits can fall back to 1 and 100 before any limits have been
        /// read from the rules.
        /// </summary>
        protected int? StepMin { get; set; }

        protected int? StepMax { get; set; }

        /// <summary>
        /// Both a step model and protocol rules are needed, because the limits come from the rules
        /// applied to the model.
        /// </summary>
        private bool IsReady
        {
            get { return this.Model != null && this.ProtocolRules != null; }
        }

        #region Overrides of ProtocolStepControlViewModel<T>

        /// <summary>
        /// Clearing the cache forces EndWavelength to reload from the new step instead of showing
        /// the previous step's value.
        /// </summary>
        protected override void OnProtocolStepSet()
        {
            // Reset values too to process
            this._endWavelength = default(int?);
            this.UpdateWavelengthLimits();

            this.OnPropertyChanged(() => this.StartWavelength);
            this.OnPropertyChanged(() => this.EndWavelength);
            this.OnPropertyChanged(() => this.StepSize);
        }

        /// <summary>
        /// Runs after every snap in AdjustEndWavelength, so the step size limits follow the current
        /// start and end.
        /// </summary>
        protected override void OnModelChanged()
        {
            base.OnModelChanged();
            this.UpdateStepSizeLimits();
        }

        /// <summary>
        /// Rules arriving can be what makes the control ready, so the limits are computed at this
        /// point.
        /// </summary>
        protected override void OnProtocolRulesSet()
        {
            base.OnProtocolRulesSet();
            this.UpdateWavelengthLimits();
        }

        #endregion

        protected virtual void UpdateHeaderText()
        {
            this.HeaderText = Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.WavelengthScanningHeader;
        }

        /// <summary>
        /// Sets the step limits and then picks the excitation or emission range by step type; any
        /// other step type throws, so subclasses such as the TRF one must override.
        /// </summary>
        protected virtual void UpdateWavelengthLimits()
        {
            if(this.Model == null || this.ProtocolRules == null)
            {
                return;
            }

            int lowerBoundaryExcitation;
            int upperBoundaryExcitation;
            int lowerBoundaryEmission;
            int upperBoundaryEmission;
            int stepMin;
            int stepMax;

            ValidationUtils.GetWavelengthLimits(this.ProtocolRules, this.Model, out lowerBoundaryExcitation, out upperBoundaryExcitation, out lowerBoundaryEmission, out upperBoundaryEmission, out stepMin, out stepMax);

            this.StepMin = stepMin;
            this.StepMax = stepMax;
            this.StepSizeMin = stepMin;
            this.StepSizeMax = stepMax;

            if (this.ModelOrDummy.Type == StepType.ExcitationWavelengthScanningMeasurement)
            {
                this.WavelengthMinimum = lowerBoundaryExcitation;
                this.WavelengthMaximum = upperBoundaryExcitation;

                return;
            }

            if (this.ModelOrDummy.Type == StepType.EmissionWavelengthScanningMeasurement)
            {
                this.WavelengthMinimum = lowerBoundaryEmission;
                this.WavelengthMaximum = upperBoundaryEmission;

                return;
            }

            throw new NotSupportedException("Override logic for updating the wavelength limits");
        }

        #region Overrides of ControlViewModelBase

        /// <summary>
        /// Performs the actual unassignment and disposal of the child ViewModel and its resources.
        /// </summary>
        /// <param name="disposing">Indicates whether the object is actually disposed or garbage collected.</param>
        protected override void Dispose(bool disposing)
        {
            // The _disposed guard and the disposing flag make the handler detach once, and only on
            // explicit disposal rather than finalization.
            if (!this._disposed)
            {
                if (disposing)
                {
                    this.EntityViewModel.ModelChanged -= this.OnStepModelChanged;
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Header first, then limits; a change of step type can switch both the header and the
        /// range used.
        /// </summary>
        private void OnStepModelChanged(object sender, EventArgs e)
        {
            this.UpdateHeaderText();
            this.UpdateWavelengthLimits();
        }

        /// <summary>
        /// Snaps the cached end toward the start by whole steps. For example, start 400, end 455
        /// and step 10 give remainder 5 and end 450. With start 500, end 455 and step 10, the
        /// remainder -45 % 10 is -5, giving 460.
        /// </summary>
        private void AdjustEndWavelength()
        {
            // An unset or non-positive end is left alone, because it stands for "use the maximum".
            if (this._endWavelength.HasValue == false || this._endWavelength.Value < 1)
            {
                return;
            }

            var wavelengthStep = this.StepSize;

            // Returning here avoids a division by zero in the modulo below.
            if (wavelengthStep == 0)
            {
                return;
            }

            // A negative step gives remainder 0, so the end is written back unchanged.
            var remainder = wavelengthStep <= 0 ? 0 : (this._endWavelength - this.StartWavelength)%wavelengthStep;
            var newEndWvl = this._endWavelength - remainder;

            // If snapping would make the end equal the start, for example start 400, end 405 and
            // step 10, the unsnapped 405 is kept so the range does not collapse to one point.
            if (newEndWvl == this.StartWavelength)
            {
                newEndWvl = this._endWavelength;
            }

            this.SetMeasurementStepProperty("EndWavelength", newEndWvl);
            // Calling OnModelChanged recomputes the step size limits from the new end.
            this.OnModelChanged();
        }

        /// <summary>
        /// The upper limit is the smaller of StepMax (default 100) and the span, with a floor of 2.
        /// For example, StepMax 50, start 400 and end 430 give min(50, 30) = 30, while a span of 0
        /// gives 2.
        /// </summary>
        private void UpdateStepSizeLimits()
        {
            var limitMax = Math.Min(this.StepMax ?? 100, this.EndWavelength - this.StartWavelength);

            this.StepSizeMin = this.StepMin ?? 1;
            this.StepSizeMax = Math.Max(limitMax, 2);
        }
    }
}
