namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Panels;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.Protocols;

    /// <summary>
    /// Universal luminometric measurement viewmodel.
    /// </summary>
    [SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling", Justification = "Due to the 6.4 release, technical dept will be investigated in next release")]
    public class LuminometricMeasurementViewModel : MeasurementStepViewModel<LuminometricMeasurementStep>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LuminometricMeasurementViewModel"/> class.
        /// </summary>
        public LuminometricMeasurementViewModel()
            : this(null, Guid.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LuminometricMeasurementViewModel"/> class.
        /// </summary>
        /// <param name="step">Model containing parameters for the reading.</param>
        /// <param name="viewId">Unique Id for the view model.</param>
        public LuminometricMeasurementViewModel(ProtocolStep step, Guid viewId)
            : base(step, viewId)
        {
            // The measurement interval control is tied to the filter selection, so it can follow
            // the chosen filters.
            this.MeasurementInterval.InitializeWithEntities(this.Filters);
            this.ProtocolRulesSet += this.OnProtocolRulesSet;
            // Validation errors on the model's "Normal" are shown on IsNormalMode.
            this.ValidationManager.PropertyMapper.AddPropertyMapping("IsNormalMode", "Normal");
        }

        /// <summary>
        /// Gets the step duration view model.
        /// </summary>
        public IStepDurationViewModel StepDuration => this.GetControlViewModel<IStepDurationViewModel>();

        /// <summary>
        /// Gets the lag time view model.
        /// </summary>
        public ILagTimeViewModel LagTime => this.GetControlViewModel<ILagTimeViewModel>();

        /// <summary>
        /// Gets the dynamic range view model.
        /// </summary>
        public LuminoDynamicRangeViewModel DynamicRange => this.GetControlViewModel<LuminoDynamicRangeViewModel>();

        /// <summary>
        /// Gets the measurement time view model.
        /// </summary>
        public IMeasurementTimeViewModel MeasurementTime => this.GetControlViewModel<IMeasurementTimeViewModel>();

        /// <summary>
        /// Gets the luminometric filter(s) view model.
        /// </summary>
        public ILuminometricMultiFilterSelectionViewModel Filters => this.GetControlViewModel<ILuminometricMultiFilterSelectionViewModel>();

        /// <summary>
        /// Gets the measurement interval.
        /// </summary>
        public IMeasurementIntervalViewModel MeasurementInterval => this.GetControlViewModel<IMeasurementIntervalViewModel>();

        /// <summary>
        /// Gets or sets a value indicating whether the NormalMode is set.
        /// </summary>
        public bool IsNormalMode
        {
            set
            {
                this.ModelOrDummy.Normal = value;
                this.OnPropertyChanged(nameof(this.IsNormalMode));
                this.OnModeChanged();
            }

            get
            {
                return this.ModelOrDummy.Normal;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the smaller aperture is used.
        /// </summary>
        public bool UseSmallerAperture
        {
            set
            {
                this.ModelOrDummy.UseSmallerAperture = value;
                this.OnPropertyChanged(nameof(this.UseSmallerAperture));
                this.OnModelChanged();
            }

            get
            {
                return this.ModelOrDummy.UseSmallerAperture;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the use of smaller aperture is allowed in the UI.
        /// </summary>
        public bool IsSmallerApertureSelectable
        {
            get
            {
                // This is false until the protocol rules are set. OnProtocolRulesSet raises the
                // change once they are available.
                return this.ProtocolRules != null && this.ProtocolRules.CapabilityKnowledge.IsSmallerApertureSelectable;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the FilterName is visible.
        /// </summary>
        public bool FilterNameVisible
        {
            get
            {
                // With no filters, or a first filter that has a name, the name is shown. Only the
                // first filter is checked, on the assumption that all filters are alike.
                return this.Filters.AvailableFilterItems.Count <= 0
                    || (this.Filters.AvailableFilterItems[0].Name != null && !string.IsNullOrEmpty(this.Filters.AvailableFilterItems[0].Name));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the FilterBandwidth is visible.
        /// </summary>
        public bool FilterBandwidthVisible
        {
            get
            {
                // With no filters, or a first filter with a nonzero bandwidth, the bandwidth is
                // shown. A bandwidth of 0 is treated as "not given".
                return this.Filters.AvailableFilterItems.Count <= 0
                    || this.Filters.AvailableFilterItems[0].Bandwidth != 0;
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    this.ProtocolRulesSet -= this.OnProtocolRulesSet;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Handles 'NormalMode' change.
        /// </summary>
        private void OnModeChanged()
        {
            // In normal mode the filters are disabled and the wavelength list is replaced with an
            // empty one. Outside normal mode the list is set to null.
            this.Filters.IsEnabled = !this.ModelOrDummy.Normal;
            this.ModelOrDummy.Wavelengths = this.ModelOrDummy.Normal ? new System.Collections.Generic.List<LuminometricWavelength>() : null;
            this.OnModelChanged();
        }

        /// <summary>
        /// Sets the control properties once protocol rules have been set.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Empty EventArgs.</param>
        private void OnProtocolRulesSet(object sender, EventArgs e)
        {
            // Both values depend on the rules or the filters that come with them, and neither has
            // a setter that would raise the change.
            this.OnPropertyChanged(() => this.IsSmallerApertureSelectable);
            this.OnPropertyChanged(() => this.FilterNameVisible);
        }
    }
}
