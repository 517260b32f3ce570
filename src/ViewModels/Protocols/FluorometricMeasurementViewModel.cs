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
    /// Universal fluorometric measurement ViewModel.
    /// </summary>
    [SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling", Justification = "Due to the 6.4 release, technical dept will be investigated in next release")]

    public class FluorometricMeasurementViewModel : MultiPointMeasurementStepViewModelBase<FluorometricMultiWLMeasurementStep>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FluorometricMeasurementViewModel"/> class.
        /// </summary>
        public FluorometricMeasurementViewModel()
            : this(null, Guid.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FluorometricMeasurementViewModel"/> class.
        /// </summary>
        /// <param name="step">Read step containing parameters for the reading.</param>
        /// <param name="viewId">Unique Id for the view model.</param>
        public FluorometricMeasurementViewModel(ProtocolStep step, Guid viewId)
            : base(step, viewId)
        {
            // The measurement interval control is tied to the wavelength selection, so it can
            // follow the chosen wavelengths.
            this.MeasurementInterval.InitializeWithEntities(this.Wavelengths);
            this.ValidationManager.PropertyMapper.AddPropertyMapping("ExcitationBandwidth", "ExcitationBandwidth");
            // Validation errors on the model's "Reading" are shown on Optics.
            this.ValidationManager.PropertyMapper.AddPropertyMapping("Optics", "Reading");
            this.ProtocolRulesSet += this.OnProtocolRulesSet;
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
        /// Gets the measurement time view model.
        /// </summary>
        public IMeasurementTimeViewModel MeasurementTime => this.GetControlViewModel<IMeasurementTimeViewModel>();

        /// <summary>
        /// Gets the wavelegth selection view model.
        /// </summary>
        public IFluorometricMultiWavelengthSelectionViewModel Wavelengths => this.GetControlViewModel<IFluorometricMultiWavelengthSelectionViewModel>();

        /// <summary>
        /// Gets or sets a value indicating whether the Optics type.
        /// </summary>
        public ReadingType Optics
        {
            get
            {
                return this.ModelOrDummy.Reading;
            }

            set
            {
                this.ModelOrDummy.Reading = value;
                this.OnPropertyChanged(nameof(this.Optics));
                this.OnModelChanged();
                // The step's bandwidth, optics and interval views depend on the reading type, so
                // they are updated after the model changes.
                this.UpdateSelectedOptics();
            }
        }

        /// <summary>
        /// Gets a value indicating whether Optics Type is selectable.
        /// </summary>
        public bool IsOpticsTypeSelectable
        {
            get
            {
                return this.ProtocolRules != null && this.ProtocolRules.IsOpticsSelectable();
            }
        }

        /// <summary>
        /// Gets or sets the Excitation Bandwidth.
        /// </summary>
        public BandwidthSelection ExcitationBandwidth
        {
            get
            {
                return this.ModelOrDummy.ExcitationBandwidth;
            }

            set
            {
                this.ModelOrDummy.ExcitationBandwidth = value;
                this.OnPropertyChanged(nameof(this.ExcitationBandwidth));
                this.OnModelChanged();
                // The bandwidth is written to the model before the dependent selection is updated.
                this.UpdateSelectedBandwidth();
            }
        }

        /// <summary>
        /// Gets the Dynamic Range view model.
        /// </summary>
        public IDynamicRangeViewModel DynamicRange => this.GetControlViewModel<DynamicRangeViewModel<FluorometricMultiWLMeasurementStep>>();

        /// <summary>
        /// Gets the measurement interval.
        /// </summary>
        public IMeasurementIntervalViewModel MeasurementInterval => this.GetControlViewModel<IMeasurementIntervalViewModel>();

        /// <summary>
        /// Updates the plate template of the model.
        /// </summary>
        /// <param name="plateTemplate">The plate template.</param>
        /// <param name="platesChanged">True if the plates have been changed in the new plate tempalte.</param>
        protected override void OnPlateTemplateUpdated(PlateTemplate plateTemplate, bool platesChanged)
        {
            base.OnPlateTemplateUpdated(plateTemplate, platesChanged);
            // A plate template change can change whether optics are selectable, so the forced
            // default is applied again.
            this.UpdateOptics();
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
        /// Sets the Control properties once protocol rules have been set.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Empty EventArgs.</param>
        private void OnProtocolRulesSet(object sender, EventArgs e)
        {
            this.UpdateOptics();
        }

        /// <summary>
        /// Update the Optics that the UI should be showing.
        /// </summary>
        private void UpdateOptics()
        {
            // Without rules, selectability cannot be known, so the current reading type is left as
            // is.
            if (this.ProtocolRules == null || this.ModelOrDummy == null)
            {
                return;
            }

            if (!this.IsOpticsTypeSelectable)
            {
                // When the instrument does not allow a choice, the reading type is forced to
                // fluorometry. This goes through the setter, so the model change is reported.
                this.Optics = ReadingType.Fluorometry;
            }

            // IsOpticsTypeSelectable is computed from the rules and has no setter of its own, so
            // the binding must be told to re-read it.
            this.OnPropertyChanged(() => this.IsOpticsTypeSelectable);
        }     
    }
}
