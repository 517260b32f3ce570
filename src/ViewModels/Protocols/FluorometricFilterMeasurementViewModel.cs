namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    using System;

    using Platform.Domain;
    using Protocol.ViewModels.Interfaces;
    using Protocol.ViewModels.Panels;
    using Reader.Domain;

    using SessionModule.ViewModels.Interfaces.Protocols;

    /// <summary>
    /// Fluorometric filter measurement view model
    /// </summary>
    /// <seealso cref="ProtocolStepViewModel{T}" />
    public class FluorometricFilterMeasurementViewModel : MultiPointMeasurementStepViewModelBase<FluorometricFilterMeasurementStep>
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FluorometricFilterMeasurementViewModel"/> class.
        /// </summary>
        /// <remarks>This constructor is used to support a design time instance of the view model class.</remarks>
        public FluorometricFilterMeasurementViewModel()
            : this(null, Guid.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FluorometricFilterMeasurementViewModel"/> class.
        /// </summary>
        /// <param name="step">The step this view model is to represent.</param>
        /// <param name="viewId">The guid used to uniquely identify the view hosting this view model.</param>
        public FluorometricFilterMeasurementViewModel(ProtocolStep step, Guid viewId)
            : base(step, viewId)
        {
            // The interval control is linked to the filter selection, so the filter control has to
            // be available before this constructor body runs.
            MeasurementInterval.InitializeWithEntities(Filters);
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// The instance used to control and manage the filter selections.
        /// </summary>
        public IFluorometricFilterSelectionViewModel Filters => GetControlViewModel<IFluorometricFilterSelectionViewModel>();

        /// <summary>
        /// The instance used to control and manage the step duration capabilities.
        /// </summary>
        public IStepDurationViewModel StepDuration => GetControlViewModel<IStepDurationViewModel>();

        /// <summary>
        /// The instance used to control and manage the lag time capabilities.
        /// </summary>
        public ILagTimeViewModel LagTime => GetControlViewModel<ILagTimeViewModel>();

        /// <summary>
        /// The instance used to control and manage the measurement time capabilities.
        /// </summary>
        public IMeasurementTimeViewModel MeasurementTime => GetControlViewModel<IMeasurementTimeViewModel>();

        /// <summary>
        /// The instance used to control and manage the measurement interval capabilities.
        /// </summary>
        public IMeasurementIntervalViewModel MeasurementInterval => GetControlViewModel<IMeasurementIntervalViewModel>();

        /// <summary>
        /// Beam type used
        /// </summary>
        public BeamType Beam
        {
            get
            {
                // ModelOrDummy lets the designer constructor, which passes a null step, still read
                // and write Beam.
                return ModelOrDummy.Beam;
            }
 
            set
            {
                // Setting the same beam does nothing, so the model is not marked changed and the
                // multipoint selection is not refreshed.
                if (value != ModelOrDummy.Beam)
                {
                    ModelOrDummy.Beam = value;
                    OnPropertyChanged(nameof(Beam));
                    OnModelChanged();
                    // Runs after the model change, so the multipoint beam selection reads the new
                    // beam.
                    UpdateMultiPointSelectedBeam();
                }
            }
        }

        /// <summary>
        /// Whether or not this view model has validation errors.
        /// </summary>
        public new bool HasValidationErrors
        {
            get => false;
            set
            {
            }
        }

        #endregion Properties
    }
}
