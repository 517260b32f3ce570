namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Platform.Domain;
    using Protocol.ViewModels.Interfaces;
    using Protocol.ViewModels.Panels;
    using Reader.Domain;
    using SessionModule.ViewModels.Interfaces.Protocols;

    /// <summary>
    /// TRF view model
    /// </summary>
    /// <seealso cref="ProtocolStepViewModel{T}" />
    public class TrfFilterMeasurementViewModel : MeasurementStepViewModel<TRFFilterMeasurementStep>
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TrfFilterMeasurementViewModel"/> class.
        /// </summary>
        /// <remarks>This constructor is used to support a design time instance of the view model class.</remarks>
        public TrfFilterMeasurementViewModel()
            : this(null, Guid.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TrfFilterMeasurementViewModel"/> class.
        /// </summary>
        /// <param name="step">The step this view model is to represent.</param>
        /// <param name="viewId">The guid used to uniquely identify the view hosting this view model.</param>
        public TrfFilterMeasurementViewModel(ProtocolStep step, Guid viewId)
            : base(step, viewId)
        {
            // The interval control is tied to the TRF filters, as in the fluorometric step.
            MeasurementInterval.InitializeWithEntities(Filters);
            // DynamicRange is mapped to itself so validation results for it go to this property.
            ValidationManager.PropertyMapper.AddPropertyMapping(nameof(DynamicRange), nameof(DynamicRange));
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// The instance used to control and manage the filter selections.
        /// </summary>
        public ITrfMultiFilterSelectionViewModel Filters => GetControlViewModel<ITrfMultiFilterSelectionViewModel>();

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
        /// Gets the dynamic range items.
        /// </summary>
        public List<LuminoDynamicRangeItem> DynamicRangeItems => DynamicRangeExtension.ToDynamicRangeItems(Enum.GetValues(typeof(LuminometricDynamicRangeType)).Cast<LuminometricDynamicRangeType>().ToList());

        /// <summary>
        /// Dynamic Range.
        /// </summary>
        public LuminometricDynamicRangeType DynamicRange
        {
            get => ModelOrDummy.DynamicRange;
            // Unlike Beam, there is no equality check, so every set marks the model as changed.
            set
            {
                ModelOrDummy.DynamicRange = value;
                OnPropertyChanged(nameof(DynamicRange));
                OnModelChanged();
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
