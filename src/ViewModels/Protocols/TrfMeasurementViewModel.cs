using System;

using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.Protocols;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Panels;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    /// <summary>
    /// View model class for time resolved fluorometry measurement step.
    /// </summary>
    public class TrfMeasurementViewModel : MultiPointMeasurementStepViewModelBase<TRFMultiWLMeasurementStep>
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TrfMeasurementViewModel"/> class.
        /// </summary>
        public TrfMeasurementViewModel()
            : this(null, Guid.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TrfMeasurementViewModel"/> class.
        /// </summary>
        /// <param name="step">The underlying model of this protocol step.</param>
        /// <param name="viewId">The view identifier.</param>
        /// <exception cref="System.ArgumentNullException">step</exception>
        public TrfMeasurementViewModel(ProtocolStep step, Guid viewId)
            : base(step, viewId)
        {
            // The interval control is bound to the TRF wavelength selection so that intervals
            // follow the wavelengths chosen.
            MeasurementInterval.InitializeWithEntities(Wavelengths);

            ValidationManager.PropertyMapper.AddPropertyMapping("ExcitationBandwidth", "ExcitationBandwidth");
            // Validation errors reported on the model's Reading property are shown on Optics.
            ValidationManager.PropertyMapper.AddPropertyMapping("Optics", "Reading");
            // Optics is enforced again whenever the rules change; the handler is removed in
            // Dispose.
            ProtocolRulesSet += OnProtocolRulesSet;
        }

        #endregion // constructors

        #region properties

        /// <summary>
        /// Gets the step duration view model.
        /// </summary>
        public IStepDurationViewModel StepDuration { get { return GetControlViewModel<IStepDurationViewModel>(); } }

        /// <summary>
        /// Gets the lag time view model.
        /// </summary>
        public ILagTimeViewModel LagTime { get { return GetControlViewModel<ILagTimeViewModel>(); } }

        /// <summary>
        /// Gets the measurement time view model.
        /// </summary>
        public IMeasurementTimeViewModel MeasurementTime { get { return GetControlViewModel<IMeasurementTimeViewModel>(); } }

        /// <summary>
        /// Gets the multi wavelength selection view model.
        /// </summary>
        public ITrfMultiWavelengthSelectionViewModel Wavelengths { get { return GetControlViewModel<ITrfMultiWavelengthSelectionViewModel>(); } }

        /// <summary>
        /// Gets or sets the optics of this measurement step.
        /// </summary>
        public ReadingType Optics
        {
            // These casts assume the model derives from TRFMeasurementStep and throw if it does
            // not.
            get { return ((TRFMeasurementStep)ModelOrDummy).Reading; }
            set { ((TRFMeasurementStep)ModelOrDummy).Reading = value; OnPropertyChanged(nameof(Optics)); OnModelChanged(); }
        }

        /// <summary>
        /// Gets a value indicating whether [is optics type selectable].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is optics type selectable]; otherwise, <c>false</c>.
        /// </value>
        public bool IsOpticsTypeSelectable
        {
            // Without protocol rules the optics type counts as not selectable; UpdateOptics then
            // leaves the optics as they are.
            get { return ProtocolRules != null && ProtocolRules.IsOpticsSelectable(); }
        }

        /// <summary>
        /// Gets or sets the excitation bandwidth.
        /// </summary>
        public BandwidthSelection ExcitationBandwidth
        {
            get { return ((TRFMeasurementStep)ModelOrDummy).ExcitationBandwidth; }
            set { ((TRFMeasurementStep)ModelOrDummy).ExcitationBandwidth = value; OnPropertyChanged(nameof(ExcitationBandwidth)); OnModelChanged(); }
        }

        /// <summary>
        /// Gets the dynamic range control view model.
        /// </summary>
        public IDynamicRangeViewModel DynamicRange { get { return GetControlViewModel<DynamicRangeViewModel<TRFMultiWLMeasurementStep>>(); } }

        /// <summary>
        /// Gets the measurement interval view model.
        /// </summary>
        public IMeasurementIntervalViewModel MeasurementInterval { get { return GetControlViewModel<IMeasurementIntervalViewModel>(); } }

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
            // A plate template change can change what the rules allow, so the optics are enforced
            // again.
            UpdateOptics();
        }

        #endregion // protected overrides

        #region IDisposable

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// True to release both managed and unmanaged resources; false to release only unmanaged
        /// resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Unsubscribe events
                    ProtocolRulesSet -= OnProtocolRulesSet;
                }
            }

            base.Dispose(disposing);
        }
        #endregion // IDisposable
        private void OnProtocolRulesSet(object sender, EventArgs e)
        {
            UpdateOptics();
        }

        private void UpdateOptics()
        {
            // Without rules, selectability cannot be known, so the optics are left as they are.
            if (ProtocolRules == null)
                return;
            //Only modify ReadingType, when the rules do not allow to select this property (e.g. Alpha)
            if (!IsOpticsTypeSelectable)
            {
                // Each call writes Photon through the setter, so it marks the model as changed
                // even when the value is already Photon.
                Optics = ReadingType.Photon;
            }

            // Views are notified after the forced write, so the selector's enabled state matches
            // the optics that were stored.
            OnPropertyChanged(() => IsOpticsTypeSelectable);
        }
    }
}
