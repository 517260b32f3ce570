/*
 * Shows measurement results for a whole plate as a grid of well view models. The constructor
 * subscribes to the result entity's property changes and sizes the selectable-item array from the
 * wells array. It can also build the wells, and the well factory methods give each well its own
 * single-well result builder. AddResults creates a plate-wide builder over all wells on first use
 * and passes it the batch. It then refreshes the min/max bindings when the range moves and gives
 * each well the results that carry its coordinate. When the builder asks for a full update, the
 * plate clears everything and replays the builder's accumulated results once. Dispose removes the
 * entity subscription.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using App.WpfUI.Common.Extensions;
    using Microsoft.Practices.Prism.Events;
    using Models;
    using Platform.Domain;
    using Reader.Domain;
    using Reader.ResultDataStructures;
    using SessionModule.ViewModels;
    using SessionModule.ViewModels.Interfaces;
    using App.WpfUI.Common.ViewModels.Selection;
    using WavelengthType = Brimerel.MIP.UI.SessionModule.Result.Models.WavelengthType;
    using Interfaces;
    using General;
    using Builders;
    using Result.Models;

  
    /// <summary>
    /// Subclasses plug in through the virtual hooks: AddResultsToGraphs, UpdateMinMaxValues, the
    /// name-change callbacks and CreateResultBuilder.
    /// </summary>
    public class ResultPlateViewModel : SessionPlateViewModelBase
    {
    
        /// <summary>
        /// Passed to every builder made by CreateResultBuilder, both the plate-wide one and each
        /// well's own.
        /// </summary>
        protected readonly WavelengthType _wavelengthType;

       
        protected bool _updateAll;
        /// <summary>
        /// True only while AddResults replays the builder's results after a full-update request, so
        /// that the nested AddResults call does not start another replay.
        /// </summary>
        private bool _updatingAll;

        public ResultPlateViewModel(ResultLayoutViewModel resultLayout, WellResultType resultType, SessionModule.Layout.Model.Plate model, Platform.Domain.Well[,] wells, bool isMicroDrop, WavelengthType wavelengthType, Guid viewId, IEventAggregator eventAggregator, bool useHeaders = true, bool createWellWrappers = true) : base(model, viewId, eventAggregator, useHeaders)
        {
            // Checked first because the array's dimensions size the item array and headers below.
            if (wells == null)
            {
                throw new ArgumentNullException("wells");
            }

            ResultType = resultType;
            // ResultLayout has to be set before the next statement subscribes to its entity; a
            // null layout or entity throws there, and the entity must implement
            // INotifyPropertyChanged for the cast to succeed.
            ResultLayout = resultLayout;
            ((INotifyPropertyChanged)ResultLayout.ResultEntity).PropertyChanged += ResultEntityOnPropertyChanged;
            _wavelengthType = wavelengthType;
            _wells = wells;
            _updateAll = false;
            _updatingAll = false;
            // Starts null so AddResults creates the plate-wide builder lazily; until then MinValue
            // and MaxValue report 0 and 1.
            ResultBuilder = null;
            IsMicroDrop = isMicroDrop;

            // Dimension 0 is taken as rows and dimension 1 as columns, so an 8 by 12 array gives
            // 96 item slots.
            var rows = wells.GetLength(0);
            var cols = wells.GetLength(1);
            _itemArray = new ISelectableItem[rows, cols];

            SetOrUpdateHeaders(rows, cols);

            // Passing false leaves the item array empty so a caller or subclass can fill it later.
            if (createWellWrappers)
            {
                CreateWellWrappers();
            }
        }

        public Builders.IOneDimensionalResultBuilder ResultBuilder
        {
            get { return Get<Builders.IOneDimensionalResultBuilder>(); }
            set { Set(value); }
        }

       
        public ResultLayoutViewModel ResultLayout
        {
            get { return Get<ResultLayoutViewModel>(); }
            private set { Set(value); }
        }

        /// <summary>
        /// Each measured data type has its own settings value, and anything else falls back to the
        /// calculated-data format. The value is read on every access, so a settings or DataType
        /// change only needs a property notification.
        /// </summary>
        public int NumberFormat
        {
            get
            {
                switch (ResultLayout.ResultEntity.DataType)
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
        /// Measured types have fixed formats: Absorbance for absorbance and Scientific for the
        /// other four. Only calculated data reads the setting, parsed from its string name;
        /// Enum.Parse throws if the string names no member.
        /// </summary>
        public CalculatedDataNumberFormatType NumberFormatType
        {
            get
            {
                switch (ResultLayout.ResultEntity.DataType)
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

        public WellResultType ResultType { get; private set; }

        /// <summary>
        /// With no builder yet, the range defaults to 0 to 1.
        /// </summary>
        public double MinValue
        {
            get
            {
                if (ResultBuilder == null)
                {
                    return 0;
                }

                return ResultBuilder.GetMinValue();
            }
        }

        public double MaxValue
        {
            get
            {
                if (ResultBuilder == null)
                {
                    return 1;
                }

                return ResultBuilder.GetMaxValue();
            }
        }

        public bool IsMicroDrop
        {
            get { return Get<bool>(); }
            private set { Set(value); }
        }

        /// <summary>
        /// Read from the singleton on each access rather than cached, so a new settings object is
        /// picked up.
        /// </summary>
        public ApplicationSettings ApplicationSettings
        {
            get
            {
                return ApplicationSettingsSingleton.Instance.ApplicationSettings;
            }
        }

        public IEnumerable<MultiPointDialogViewModel> MultipointDialogs
        {
            get { return Get<IEnumerable<MultiPointDialogViewModel>>(); }
            protected set { Set(value); }
        }

        public IEnumerable<GraphDialogViewModel> GraphDialogs
        {
            get { return Get<IEnumerable<GraphDialogViewModel>>(); }
            protected set { Set(value); }
        }

        /// <summary>
        /// The builder is emptied before the min/max notification so bindings read the cleared
        /// range, and then each well is cleared. Every well must be a ResultWellViewModel, or Cast
        /// throws.
        /// </summary>
        public virtual void ClearResults(bool notFromDialogs = false)
        {
            if (ResultBuilder != null)
            {
                ResultBuilder.ClearResults();
            }

            UpdateMinMaxValues();

            foreach (var well in Wells.Cast<ResultWellViewModel>())
            {
                well.ClearResults(notFromDialogs);
            }
        }

        /// <summary>
        /// A null batch throws. Otherwise the batch is materialised once, because it is used for
        /// the builder, the graphs and the per-well grouping.
        /// </summary>
        public virtual void AddResults(IEnumerable<Models.Result> results, bool updateWells = true)
        {
            if (results == null)
            {
                throw new ArgumentNullException("results");
            }
            
            // ReSharper disable once PossibleMultipleEnumeration
            var resultList = results as IList<Models.Result> ?? results.ToList();
            if (ResultBuilder == null)
            {
                ResultBuilder = CreateResultBuilder(Wells);
            }

            // Formatting is refreshed before adding so the new results use the current DataType
            // and settings.
            ResultBuilder.UpdateNumberFormatting(NumberFormat, NumberFormatType);
            ResultBuilder.AddResults(resultList);
            if (ResultBuilder.RangeUpdated)
            {
                UpdateMinMaxValues();
            }

            // When the builder requests a full update, its Results are copied first because
            // ClearResults empties the builder. All of them are then fed back with _updatingAll
            // set, so the nested call skips this branch and updates graphs and wells. The return
            // keeps the original batch from reaching graphs and wells a second time.
            if (ResultBuilder.UpdateAll && !_updatingAll)
            {
                var resultBuilderResults = ResultBuilder.Results.ToList();
                try
                {
                    _updatingAll = true;
                    ClearResults();
                    AddResults(resultBuilderResults, updateWells);
                }
                finally
                {
                    _updatingAll = false;
                }

                return;
            }
            // Graphs get only this batch plus whether the value range changed, so they can
            // rescale.
            AddResultsToGraphs(resultList, ResultBuilder.RangeUpdated);

            // The coordinate dictionary throws if two wells share a coordinate.
            if (updateWells)
            {
                // ReSharper disable once PossibleMultipleEnumeration
                var wellDict = Wells.Cast<ResultWellViewModel>().ToDictionary(w => w.GetCoordinates());
                // ReSharper disable once PossibleMultipleEnumeration
                foreach (var wellGroup in resultList.GroupBy(r => r.WellCoordinate))
                {
                    // Results with no coordinate, or with a coordinate no well has, are dropped
                    // silently.
                    if (wellGroup.Key != null)
                    {
                        if (wellDict.ContainsKey(wellGroup.Key))
                        {
                            wellDict[wellGroup.Key].AddResults(wellGroup.ToList());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The argument is ignored; bindings re-read the settings through the singleton when these
        /// notifications fire.
        /// </summary>
        internal void ApplicationSettingsChanged(ApplicationSettings appSettings)
        {
            OnPropertyChanged(() => ApplicationSettings);
            OnPropertyChanged(() => NumberFormat);
            OnPropertyChanged(() => NumberFormatType);
        }

        /// <summary>
        /// No-op hook for subclasses that show graphs.
        /// </summary>
        protected virtual void AddResultsToGraphs(IEnumerable<Models.Result> results, bool rangeUpdated)
        {}

        protected virtual void UpdateMinMaxValues()
        {
            OnPropertyChanged(() => MinValue);
            OnPropertyChanged(() => MaxValue);
        }

        /// <summary>
        /// Each well gets a builder over only itself, built through the virtual
        /// CreateResultBuilder, so subclass builders also apply per well.
        /// </summary>
        protected override WellViewModel CreateWellViewModel(int index, SessionModule.Layout.Model.Well well)
        {
            var viewModel = new ResultWellViewModel(ResultType, this, well, index, ViewId);
            viewModel.ResultBuilder = CreateResultBuilder(new List<WellViewModel> { viewModel });
            return viewModel;
        }

        /// <summary>
        /// Same per-well builder setup as the overload above, for wells made from grid indices.
        /// </summary>
        protected override WellViewModel CreateWellViewModel(int index, int column, int row)
        {
            var viewModel = new ResultWellViewModel(ResultType, this, index, column, row, ViewId);
            viewModel.ResultBuilder = CreateResultBuilder(new List<WellViewModel> { viewModel });
            return viewModel;
        }

        /// <summary>
        /// Returns null for a null coordinate or when the item at X, Y is not a
        /// ResultWellViewModel.
        /// </summary>
        protected ResultWellViewModel GetWell(WellCoordinate coordinate)
        {
            if (coordinate == null)
            {
                return null;
            }

            // ReSharper disable ExpressionIsAlwaysNull
            return GetItem(coordinate.X, coordinate.Y) as ResultWellViewModel;
            // ReSharper restore ExpressionIsAlwaysNull
        }

        /// <summary>
        /// For session "S" and result "R" this gives "S - R".
        /// </summary>
        protected string GetDialogTitle()
        {
            return string.Format("{0} - {1}", ResultLayout.ResultEntity.SessionName, ResultLayout.ResultEntity.Name);
        }

        /// <summary>
        /// The null checks let disposal run even when the layout or its entity is already gone, and
        /// the base class is disposed in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !ReferenceEquals(ResultLayout, null) && !ReferenceEquals(ResultLayout.ResultEntity, null))
            {
                ((INotifyPropertyChanged)ResultLayout.ResultEntity).PropertyChanged -= ResultEntityOnPropertyChanged;
            }

            base.Dispose(disposing);
        }

        protected virtual void OnResultEntityNameChanged()
        {}

        protected virtual void OnSessionNameChanged()
        {}

        /// <summary>
        /// Alpha calculation is on only for single results in an exact ResultPlateViewModel.
        /// Derived types get false through the GetType comparison even if they do not override this
        /// method. The items must implement IKeyedNumberFormatSelectableItem for the cast.
        /// </summary>
        protected virtual Builders.IOneDimensionalResultBuilder CreateResultBuilder(IEnumerable<IKeyedSelectableItem> items)
        {
            var calculateAlpha = ResultType == WellResultType.Single && GetType() == typeof(ResultPlateViewModel);
            return new OneDimensionalResultBuilder(items.Cast<IKeyedNumberFormatSelectableItem>(), _wavelengthType, calculateAlpha);
        }

        /// <summary>
        /// Each property name is checked independently. SessionName and Name go to the hooks, and a
        /// DataType change re-raises both format properties because their values depend on it.
        /// </summary>
        private void ResultEntityOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SessionName")
            {
                OnSessionNameChanged();
            }

            if (e.PropertyName == "Name")
            {
                OnResultEntityNameChanged();
            }

            if (e.PropertyName == "DataType")
            {
                OnPropertyChanged(() => NumberFormat);
                OnPropertyChanged(() => NumberFormatType);
            }
        }
        
    }
}
