/*
 * Holds the results of a single well on a result plate. The well treats its Container as the
 * ResultPlateViewModel and subscribes to that plate's result entity, so its number-format
 * properties are re-announced when DataType changes. Its status flags come from a result builder
 * that the plate assigns when it creates the well. AddResults and ClearResults update that builder
 * and refill or empty MeasurementValues through DispatcherHelper. They then raise change
 * notifications for every property that depends on the results. Dispose removes the entity
 * subscription.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Collections.ObjectModel;
    using App.WpfUI.Common;
    using App.WpfUI.Common.Extensions;
    using Builders;
    using General;
    using Interfaces;
    using Models;
    using Reader.Domain;
    using SessionModule.ViewModels;

    /// <summary>
    /// Implementing IKeyedNumberFormatSelectableItem is what lets the plate's CreateResultBuilder
    /// cast this well into a builder's item list.
    /// </summary>
    public class ResultWellViewModel : WellViewModel, IOneDimensionalResultItemViewModel, Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.IKeyedNumberFormatSelectableItem
    {
        #region fields

        private readonly object _measurementValueLock = new object();

        #endregion

        /// <summary>
        /// The container must already be a ResultPlateViewModel with a non-null layout and entity,
        /// or the subscription in this constructor throws.
        /// </summary>
        public ResultWellViewModel(WellResultType resultType, App.WpfUI.Common.ViewModels.Selection.ISelectable container, SessionModule.Layout.Model.Well well, int index, Guid viewId) : base(container, well, index, viewId)
        {
            ResultType = resultType;
            MeasurementValues = new ObservableCollection<MeasurementValueModel>();
            ((INotifyPropertyChanged)((ResultPlateViewModel)Container).ResultLayout.ResultEntity).PropertyChanged += ResultEntityOnPropertyChanged;

        }

        /// <summary>
        /// The base constructor takes row before column, the reverse of this constructor's
        /// parameter order.
        /// </summary>
        public ResultWellViewModel(WellResultType resultType, ResultPlateViewModel resultPlate, int index, int column, int row, Guid viewId)
            : base(resultPlate, row, column, index, viewId)
        {
            ResultType = resultType;
            MeasurementValues = new ObservableCollection<MeasurementValueModel>();
            ((INotifyPropertyChanged)((ResultPlateViewModel)Container).ResultLayout.ResultEntity).PropertyChanged += ResultEntityOnPropertyChanged;
        }

        public IOneDimensionalResultBuilder ResultBuilder
        {
            get { return Get<IOneDimensionalResultBuilder>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Same mapping as the plate's NumberFormat, except that a null entity falls back to the
        /// calculated-data format instead of throwing.
        /// </summary>
        public int NumberFormat
        {
            get
            {
                if (((ResultPlateViewModel)Container).ResultLayout.ResultEntity == null)
                {
                    return ApplicationSettings.CalculatedDataNumberFormat;
                }

                switch (((ResultPlateViewModel)Container).ResultLayout.ResultEntity.DataType)
                {
                    case MeasurementResultDataType.Absorbance:
                        return ApplicationSettings.PhotometricDataNumberFormat;
                    case MeasurementResultDataType.AlphaScreen:
                        return ApplicationSettings.AlphaScreenDataNumberFormat;
                    case MeasurementResultDataType.Fluorescence:
                        return ApplicationSettings.FluorometricDataNumberFormat;
                    case MeasurementResultDataType.Luminescence:
                        return ApplicationSettings.LuminescenceDataNumberFormat;
                    case MeasurementResultDataType.TRF:
                        return ApplicationSettings.TrfDataNumberFormat;
                    default:
                        return ApplicationSettings.CalculatedDataNumberFormat;
                }
            }
        }

        /// <summary>
        /// With a null entity or a calculated DataType, the format comes from parsing the settings
        /// string, which throws if the string names no member.
        /// </summary>
        public CalculatedDataNumberFormatType NumberFormatType
        {
            get
            {
                if (((ResultPlateViewModel)Container).ResultLayout.ResultEntity == null)
                {
                    return (CalculatedDataNumberFormatType)Enum.Parse(typeof(CalculatedDataNumberFormatType), ApplicationSettings.CalculatedDataNumberFormatType);
                }

                switch (((ResultPlateViewModel)Container).ResultLayout.ResultEntity.DataType)
                {
                    case MeasurementResultDataType.Absorbance:
                        return CalculatedDataNumberFormatType.Absorbance;
                    case MeasurementResultDataType.AlphaScreen:
                        return CalculatedDataNumberFormatType.Scientific;
                    case MeasurementResultDataType.Fluorescence:
                        return CalculatedDataNumberFormatType.Scientific;
                    case MeasurementResultDataType.Luminescence:
                        return CalculatedDataNumberFormatType.Scientific;
                    case MeasurementResultDataType.TRF:
                        return CalculatedDataNumberFormatType.Scientific;
                    default:
                        return (CalculatedDataNumberFormatType)Enum.Parse(typeof(CalculatedDataNumberFormatType), ApplicationSettings.CalculatedDataNumberFormatType);
                }
            }
        }

        /// <summary>
        /// This and the three flags below read false while no builder is assigned.
        /// </summary>
        public virtual bool IsDisabled
        {
            get { return ResultBuilder != null && ResultBuilder.IsDisabled; }
        }

        public virtual bool IsSaturated
        {
            get { return ResultBuilder != null && ResultBuilder.IsSaturated; }
        }
        
        public virtual bool HasDisabledResults
        {
            get
            {
                return ResultBuilder != null && ResultBuilder.HasDisabledResults;
            }
        }

        public virtual bool HasEnabledResults
        {
            get
            {
                return ResultBuilder != null && ResultBuilder.HasEnabledResults;
            }
        }

        /// <summary>
        /// Taken from the owning plate, so every well on a plate agrees.
        /// </summary>
        public override bool IsMicroDropWell
        {
            get { return ((ResultPlateViewModel)Container).IsMicroDrop; }
        }

        /// <summary>
        /// Needs HasData from the base well and a builder holding at least one result, enabled or
        /// disabled.
        /// </summary>
        public virtual bool IsTooltipVisible
        {
            get
            {
                return HasData && ResultBuilder != null && (ResultBuilder.HasEnabledResults || ResultBuilder.HasDisabledResults);
            }
        }

        public bool IsExecuting
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }
        
        public bool HasMeasurementValues
        {
            get { return MeasurementValues != null && MeasurementValues.Count > 0; }
        }

        public ObservableCollection<MeasurementValueModel> MeasurementValues
        {
            get { return Get<ObservableCollection<MeasurementValueModel>>(); }
            private set { Set(value); }
        }

        /// <summary>
        /// The count doubles when any value shows transmittance, so 3 values with one showing
        /// transmittance give 6.
        /// </summary>
        public int MeasurementValueCount
        {
            get
            {
                if (MeasurementValues == null)
                {
                    return 0;
                }

                var factor = MeasurementValues.Any(x => x.ShowTransmittanceValue) ? 2 : 1;
                return factor * MeasurementValues.Count;
            }
        }

        public WellResultType ResultType
        {
            get { return Get<WellResultType>(); }
            private set { Set(value); }
        }

        /// <summary>
        /// Returns without doing anything when no builder is assigned, which is the case for wells
        /// not created through the plate's factory methods.
        /// </summary>
        public virtual void AddResults(IEnumerable<Models.Result> results, double? minXValue = null, double? maxXValue = null, double? minYValue = null, double? maxYValue = null, double? minZValue = null, double? maxZValue = null)
        {
           
            if (ResultBuilder == null)
            {
                return;
            }
            // ReSharper disable once PossibleMultipleEnumeration
            var resultList = results as IList<Models.Result> ?? results.ToList();
            // Formatting is refreshed before the results are added so the models use the current
            // DataType.
            ResultBuilder.UpdateNumberFormatting(NumberFormat, NumberFormatType);
            ResultBuilder.AddResults(resultList);
            
            // The bound collection is changed through DispatcherHelper. It is replaced with the
            // builder's current models rather than appended to.
            DispatcherHelper.ExecuteNow(delegate
                                        {
                                            MeasurementValues.Clear();
                                            MeasurementValues.AddRange(ResultBuilder.GetResultModels());
                                        });

            // Notifications come after both the builder and the collection are updated, so
            // bindings read the final state.
            OnPropertyChanged(() => IsDisabled);
            OnPropertyChanged(() => IsSaturated);
            OnPropertyChanged(() => HasEnabledResults);
            OnPropertyChanged(() => HasDisabledResults);
            OnPropertyChanged(() => IsTooltipVisible);
            OnPropertyChanged(() => HasMeasurementValues);
            OnPropertyChanged(() => MeasurementValueCount);
        }

        /// <summary>
        /// The dispatcher is used only when there is something to clear. The builder is then
        /// emptied, and the same set of properties is re-announced as in AddResults.
        /// </summary>
        public virtual void ClearResults(bool notFromDialogs = false)
        {
            if (MeasurementValues.Any())
            {
                DispatcherHelper.ExecuteNow(delegate
                {
                    MeasurementValues.Clear();
                });
            }

            if (ResultBuilder != null)
            {
                ResultBuilder.ClearResults();
            }

            OnPropertyChanged(() => IsDisabled);
            OnPropertyChanged(() => IsSaturated);
            OnPropertyChanged(() => HasEnabledResults);
            OnPropertyChanged(() => HasDisabledResults);
            OnPropertyChanged(() => IsTooltipVisible);
            OnPropertyChanged(() => HasMeasurementValues);
            OnPropertyChanged(() => MeasurementValueCount);
        }

        /// <summary>
        /// Only IsDisabled is re-announced, for callers that change a builder's disabled state
        /// outside AddResults.
        /// </summary>
        public void UpdateDisabledState()
        {
            OnPropertyChanged(() => IsDisabled);
        }

        /// <summary>
        /// No-op hook for subclasses that track axis ranges.
        /// </summary>
        internal virtual void UpdateMinAndMaxValues(double? minX = null, double? maxX = null, double? minY = null, double? maxY = null,
                                                    double? minZ = null, double? maxZ = null)
        {
        }

        /// <summary>
        /// IsTooltipVisible depends on HasData, which a well update can change.
        /// </summary>
        protected override void OnWellUpdated()
        {
            base.OnWellUpdated();
            OnPropertyChanged(() => IsTooltipVisible);
        }

        protected override void OnApplicationSettingsChanged()
        {
            base.OnApplicationSettingsChanged();
            OnPropertyChanged(() => NumberFormat);
            OnPropertyChanged(() => NumberFormatType);
        }

        protected override void Dispose(bool disposing)
        {
            // The _disposed check skips unsubscribing on a repeated call, but the base Dispose
            // still runs every time.
            if (!_disposed)
            {
                if (disposing)
                {
                    ((INotifyPropertyChanged) ((ResultPlateViewModel) Container).ResultLayout.ResultEntity).PropertyChanged -=
                        ResultEntityOnPropertyChanged;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Only DataType matters here, because both format properties switch on it.
        /// </summary>
        private void ResultEntityOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DataType")
            {
                OnPropertyChanged(() => NumberFormat);
                OnPropertyChanged(() => NumberFormatType);
            }
        }
    }
}
