/*
 * Holds the result view model for a set of cuvettes. It owns a one-dimensional result builder that
 * gathers incoming results, supplies the minimum and maximum the view shows, and formats numbers
 * by the result's data type. AddResults creates the builder lazily from the current cuvettes and
 * feeds it results. It then passes them to a graph hook and, grouped by plate, to each matching
 * cuvette. When the builder asks for a full update, the method clears everything and re-adds the
 * whole result set once, guarded by a flag so it cannot loop. Each cuvette created here also gets
 * its own builder over itself alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using C1.WPF.C1Chart3D;
using DevExpress.Xpf.Grid;
using Microsoft.Practices.Prism.Events;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.Layout.ViewModels;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using WavelengthType = Brimerel.MIP.UI.SessionModule.Result.Models.WavelengthType;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Builders;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    public class ResultCuvettesViewModel : CuvettesViewModelBase
    {
        /// <summary>
        /// Read once from the result entity at construction; later changes to the entity's
        /// wavelength type do not reach builders created afterwards.
        /// </summary>
        private readonly WavelengthType _wavelengthType;

        private readonly ResultLayoutViewModel _resultLayout;

        /// <summary>
        /// Stays null until the first AddResults that finds at least one cuvette, or until assigned
        /// through ResultBuilder.
        /// </summary>
        private IOneDimensionalResultBuilder _resultBuilder;

        /// <summary>
        /// Set while AddResults re-adds the whole result set, so the nested call does not start
        /// another full rebuild.
        /// </summary>
        private bool _updatingAll;

        public ResultCuvettesViewModel(ResultLayoutViewModel resultLayout, WellResultType resultType, Guid viewId, IEventAggregator eventAggregator)
            : base(viewId, eventAggregator)
        {
            ResultType = resultType;

            _updatingAll = false;
            _resultBuilder = null;

            _resultLayout = resultLayout;
            _wavelengthType = resultLayout.ResultEntity.WavelengthType;
        }

        public IOneDimensionalResultBuilder ResultBuilder
        {
            get { return _resultBuilder; }
            set
            {
                _resultBuilder = value;
                OnPropertyChanged("ResultBuilder");
            }
        }

        public ResultLayoutViewModel ResultLayout
        {
            get { return _resultLayout; }
        }

        public int NumberFormat
        {
            get
            {
                // Measured data types each use their own format setting; any other type falls back
                // to the calculated-data format.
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

        public CalculatedDataNumberFormatType NumberFormatType
        {
            get
            {
                // Measured data types get fixed format types; only the default case reads the
                // stored setting.
                switch (ResultLayout.ResultEntity.DataType)
                {
                    case MeasurementResultDataType.Absorbance:
                        return CalculatedDataNumberFormatType.General;

                    case MeasurementResultDataType.AlphaScreen:
                        return CalculatedDataNumberFormatType.Exact;

                    case MeasurementResultDataType.Fluorescence:
                        return CalculatedDataNumberFormatType.Exact;

                    case MeasurementResultDataType.Luminescence:
                        return CalculatedDataNumberFormatType.Exact;

                    case MeasurementResultDataType.TRF:
                        return CalculatedDataNumberFormatType.Exact;

                    default:
                        // Enum.Parse throws ArgumentException if the stored setting string is not
                        // a member name of CalculatedDataNumberFormatType.
                        return (CalculatedDataNumberFormatType) Enum.Parse(typeof (CalculatedDataNumberFormatType), ApplicationSettings.CalculatedDataNumberFormatType);
                }
            }
        }

        public ApplicationSettings ApplicationSettings
        {
            get { return UI.SessionModule.General.ApplicationSettingsSingleton.Instance.ApplicationSettings; }
        }

        /// <summary>
        /// With no builder yet, MinValue is 0 and MaxValue is 1, giving a fixed range of 0 to 1.
        /// </summary>
        public double MinValue
        {
            get { return _resultBuilder == null ? 0 : _resultBuilder.GetMinValue(); }
        }

        public double MaxValue
        {
            get { return _resultBuilder == null ? 1 : _resultBuilder.GetMaxValue(); }
        }

        public WellResultType ResultType { get; private set; }

        public virtual void ClearResults(bool notFromDialogs = false)
        {
            if (_resultBuilder != null)
            {
                _resultBuilder.ClearResults();
            }

            // Raised after the builder is cleared so the view re-reads the emptied range.
            UpdateMinMaxValues();

            foreach (var cuvette in Cuvettes.Cast<ResultCuvetteViewModel>())
            {
                cuvette.ClearResults(false);
            }
        }

        public virtual void AddResults(IEnumerable<UI.SessionModule.Result.Models.Result> results, bool updateWells = true)
        {
            if (results == null)
            {
                throw new ArgumentNullException("results");
            }

            // With no cuvettes, nothing happens and no builder is created, so a later call made
            // after cuvettes exist still builds one over them.
            if (!Cuvettes.Any())
                return;

            // Materialized once because the results are enumerated several times below.
            var resultList = results as IList<UI.SessionModule.Result.Models.Result> ?? results.ToList();

            if (_resultBuilder == null)
            {
                // Created lazily over the cuvettes present at the first call that has any.
                _resultBuilder = CreateResultBuilder(Cuvettes);
            }

            // Formatting is pushed before every add, so a settings change takes effect with the
            // next batch.
            _resultBuilder.UpdateNumberFormatting(NumberFormat, NumberFormatType);
            _resultBuilder.AddResults(resultList);

            UpdateMinMaxValues();

            // When the builder asks for a full update and none is already running, every stored
            // result is cleared and re-added in one nested call.
            if (_resultBuilder.UpdateAll && !_updatingAll)
            {
                // Copied into a new list before ClearResults clears the builder, so the nested
                // call receives the complete set.
                var allResults = _resultBuilder.Results.ToList();

                try
                {
                    // Inside the nested call the flag is true, so that call skips this branch and
                    // ends in the normal graph and well updates; finally resets the flag even if
                    // re-adding throws.
                    _updatingAll = true;

                    ClearResults();
                    AddResults(allResults, updateWells);
                }
                finally
                {
                    _updatingAll = false;
                }

                // The nested call has already updated graphs and wells, so continuing here would
                // add the results twice.
                return;
            }

            AddResultsToGraphs(resultList, _resultBuilder.RangeUpdated);

            if (updateWells)
            {
                // ToDictionary throws ArgumentException if two cuvettes share a PlateId.
                var cuvettes = Cuvettes.Cast<ResultCuvetteViewModel>().ToDictionary(c => c.PlateId);

                // Example: results for plates A, A and B with only a cuvette for A give that
                // cuvette both A results in one call, and the B result reaches no cuvette.
                foreach (var group in resultList.GroupBy(r => r.PlateId))
                {
                    if (cuvettes.ContainsKey(group.Key))
                    {
                        cuvettes[group.Key].AddResults(group.ToList());
                    }
                }
            }
        }

        public virtual void ClearCuvettes()
        {
            // Like ClearResults, the builder may still be null if no results have been added yet.
            if (_resultBuilder != null)
            {
                _resultBuilder.ClearResults();
            }
        }

        internal void ApplicationSettingsChanged(ApplicationSettings appSettings)
        {
            // Raises change notices so bindings re-read the singleton's settings and the derived
            // formats; the builder itself gets new formatting only at the next AddResults.
            OnPropertyChanged(() => ApplicationSettings);
            OnPropertyChanged(() => NumberFormat);
            OnPropertyChanged(() => NumberFormatType);
        }

        protected virtual IOneDimensionalResultBuilder CreateResultBuilder(IEnumerable<IKeyedSelectableItem> items)
        {
            // The range flag is true only for K results in this exact class; subclasses get false
            // even for K.
            var range = ResultType == WellResultType.K && GetType() == typeof(ResultCuvettesViewModel);
            return new OneDimensionalResultBuilder(items.Cast<IKeyedNumberFormatSelectableItem>(), _wavelengthType, range);
        }

        /// <summary>
        /// Empty hook for subclasses; rangeUpdated carries the builder's RangeUpdated value from
        /// the same add.
        /// </summary>
        protected virtual void AddResultsToGraphs(IEnumerable<UI.SessionModule.Result.Models.Result> results, bool rangeUpdated)
        {
        }

        protected virtual void UpdateMinMaxValues()
        {
            OnPropertyChanged(() => MinValue);
            OnPropertyChanged(() => MaxValue);
        }

        /// <summary>
        /// This container builds its items through CreateCuvette; both well-creation overloads
        /// throw NotImplementedException if reached.
        /// </summary>
        protected override WellViewModel CreateWellViewModel(int index, SessionModule.Layout.Model.Well well)
        {
            throw new NotImplementedException("Create cuvette method should be used.");
        }

        protected override WellViewModel CreateWellViewModel(int index, int column, int row)
        {
            throw new NotImplementedException("Create cuvette method should be used.");
        }

        protected override CuvetteViewModelBase CreateCuvette(CuvettesViewModelBase container, int index, SessionModule.Layout.Model.Plate plate, SessionModule.Layout.Model.Well well)
        {
            var cuvette = new ResultCuvetteViewModel(this, plate, well, index, ViewId);
            // Each cuvette gets its own builder over just itself, separate from the container's
            // shared builder, made through the virtual CreateResultBuilder so subclass overrides
            // apply here as well.
            cuvette.ResultBuilder = CreateResultBuilder(new List<WellViewModel> {cuvette});

            return cuvette;
        }
    }
}
