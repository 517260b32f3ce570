/*
 * Shows one sample group's standard-curve fit: its fit, graph data, graph settings and standard
 * rows, for a standard-curve or dose-response step. Reset or UpdateGroup pass in new data; Reload
 * then filters the standards into the Standards and StandardAverages collections, builds one
 * StandardSampleResultRow per average row, and replaces and re-subscribes the GraphSettings view
 * model. Later changes to the graph settings call back into the owner step. The disable and enable
 * commands go up the parent chain to the raw-data step, gather the result ids for a sample or
 * replicate, and pass them to the disable callback given to the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Media;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.SessionModule.Result.Converters;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    /// <summary>
    /// TM is the owning step view model, TS its step model and TR the target row type handed to the
    /// base Reset.
    /// </summary>
    public abstract class CurveFitGroupModel<TM, TS, TR> : GridViewModelBase<TM, TS, TR>, ICurveFitGroup
        where TM : ResultStepViewModel<TS>, ICurveFitStep
        where TS : ResultStep
        where TR : ResultRow
    {

        #region Fields

        /// <summary>
        /// Stays null until Reset runs, so Name falls back to an empty string and SampleGroupId to
        /// Guid.Empty.
        /// </summary>
        private SampleGroup _sampleGroup;
        /// <summary>
        /// Backing lists for the read-only collections; Reload clears and refills them in place.
        /// </summary>
        private readonly List<CurveFitResultRow> _standards = new List<CurveFitResultRow>();
        private readonly List<CurveFitAverageRow> _standardAverages = new List<CurveFitAverageRow>();
        private readonly ObservableCollection<StandardSampleResultRow> _standardSamples = new ObservableCollection<StandardSampleResultRow>();
        /// <summary>
        /// Called with the result ids and true to disable or false to enable; Dispose sets it to
        /// null, after which the commands do nothing.
        /// </summary>
        private Action<List<Guid>, bool> _disableAction;
        /// <summary>
        /// Passed to each StandardSampleResultRow built in Reload.
        /// </summary>
        private bool _aggregated;
        private IGraphData _graphdata;
        private StandardCurveStepViewModel _stdViewModel;
        private DoseResponseStepViewModel _dosViewModel;
        private Guid _stepId;

        #endregion


        #region Constructors and Destructor

        protected CurveFitGroupModel(TM ownerModele, Action<List<Guid>, bool> disableAction, IAuthorization authorization)
            : base(ownerModele, authorization)
        {
            _disableAction = disableAction;
            // At most one of these casts usually succeeds; the other field stays null, and
            // GetUpdateSessionXmlDataAction checks them in that order.
            _stdViewModel = ownerModele as StandardCurveStepViewModel;
            _dosViewModel = ownerModele as DoseResponseStepViewModel;
            // Starts with default settings and both scale toggles enabled; Reload replaces it once
            // graph data arrives.
            GraphSettings = new GraphSettingsViewModel(new CurveFitGraphSetting(), GetUpdateSessionXmlDataAction(), true, true);

            Standards = new ReadOnlyCollection<CurveFitResultRow>(_standards);
            StandardAverages = new ReadOnlyCollection<CurveFitAverageRow>(_standardAverages);
            StandardSamples = new ReadOnlyObservableCollection<StandardSampleResultRow>(_standardSamples);

            GroupColor = Brushes.Black;

            if (_stdViewModel != null)
            {
                // Aggregated is tested as a flag, so a ResultDataType that combines it with other
                // flags still counts.
                if (_stdViewModel.Calculation.Item.ResultDataType.HasFlag(ResultDataType.Aggregated))
                {
                    _aggregated = true;
                }
                _stepId = _stdViewModel.Step.Id;
            }

            if (_dosViewModel != null)
            {
                if (_dosViewModel.Calculation.Item.ResultDataType.HasFlag(ResultDataType.Aggregated))
                {
                    _aggregated = true;
                }
                _stepId = _dosViewModel.Step.Id;
            }

            // The command parameter must be a ResultDisableType; any other object makes the cast
            // throw.
            DisableStandardCommand = new RelayCommand(x => SetStandardResultsDisabledAsync((ResultDisableType)x, true));
            EnableStandardCommand = new RelayCommand(x => SetStandardResultsDisabledAsync((ResultDisableType)x, false));
            StandardMenuResultRows = new ObservableCollection<CurveFitResultRow>();
        }

        #endregion

        #region Properties

        public RelayCommand DisableStandardCommand { get; private set; }

        public RelayCommand EnableStandardCommand { get; private set; }

        /// <summary>
        /// Filled from outside with the rows under a context menu; DoSetStandardResultsDisabled
        /// reads only its first item.
        /// </summary>
        public ObservableCollection<CurveFitResultRow> StandardMenuResultRows { get; set; }

        public ICurveFitStep Step
        {
            get { return OwnerModel; }
        }

        public string Name
        {
            get { return _sampleGroup != null ? _sampleGroup.Name : string.Empty; }
        }

        public Guid SampleGroupId
        {
            get { return _sampleGroup != null ? _sampleGroup.Id : Guid.Empty; }
        }

        public string Title
        {
            get { return GraphSettings != null ? GraphSettings.Settings.Title : string.Empty; }
            // Writes straight into the settings object and raises a change only when the text
            // really differs. With no GraphSettings the value is dropped.
            set
            {
                if (GraphSettings != null && GraphSettings.Settings.Title != value)
                {
                    GraphSettings.Settings.Title = value;
                    OnPropertyChanged(() => Title);
                }
            }
        }

        public bool HasNegativeLog
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Recomputed on every read from the current Standards, so Reload raises a change for it
        /// after refilling them.
        /// </summary>
        public override string StandardUnit
        {
            get { return GetCommonStandardUnit(); }
        }

        public SolidColorBrush GroupColor { get; set; }

        public ICurveFit CurveFit { get; private set; }

        /// <summary>
        /// A fit object with a null or empty equation string counts as no fit.
        /// </summary>
        public bool HasCurveFit
        {
            get { return CurveFit != null && !string.IsNullOrEmpty(CurveFit.EquationString); }
        }

        public IGraphData GraphData
        {
            get { return _graphdata; }
            // A log warning on an axis disables that axis's scale toggle and forces it back to
            // linear; without the warning the toggle is turned on again. Setting null changes
            // nothing in GraphSettings.
            set
            {
                _graphdata = value;
                if (_graphdata != null && GraphSettings != null)
                {
                    if (_graphdata.LogYWarning)
                    {
                        GraphSettings.IsYScaleEnabled = false;
                        GraphSettings.YScale = ScaleType.Linear;
                    }
                    else
                    {
                        GraphSettings.IsYScaleEnabled = true;
                    }

                    if (_graphdata.LogXWarning)
                    {
                        GraphSettings.IsXScaleEnabled = false;
                        GraphSettings.XScale = ScaleType.Linear;
                    }
                    else
                    {
                        GraphSettings.IsXScaleEnabled = true;
                    }
                }
            }
        }

        public ReadOnlyCollection<CurveFitResultRow> Standards { get; private set; }

        public ReadOnlyCollection<CurveFitAverageRow> StandardAverages { get; private set; }

        public ReadOnlyCollection<StandardSampleResultRow> StandardSamples { get; private set; }

        public ObservableCollection<ValidationError> Errors { get; set; }

        /// <summary>
        /// Reload reads this to decide whether replicates can be shown.
        /// </summary>
        public bool HasAnyStandarMoreThanOneReplicate
        {
            get { return GridCollectionBase.HasMoreThanOneReplicate(Standards); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Maps a binding path string to data. The two curve paths turn the arrays into point
        /// lists, passing null when there is no GraphData; an unknown, null or empty name returns
        /// null.
        /// </summary>
        public virtual IEnumerable GetDataSource(string sourcePropertName)
        {
            if (!string.IsNullOrEmpty(sourcePropertName))
            {
                switch (sourcePropertName)
                {
                    case "GraphData.ExtrapolationCurve":
                        {
                            var data = GraphData == null ? null : GraphData.ExtrapolationCurve;
                            return ArrayToPointsConverter.ToPointList(data);
                        }
                    case "GraphData.InterpolationCurve":
                        {
                            var data = GraphData == null ? null : GraphData.InterpolationCurve;
                            return ArrayToPointsConverter.ToPointList(data);
                        }
                    case "Standards":
                        return Standards;
                    case "StandardAverages":
                        return StandardAverages;
                    case "ValidResultRows":
                        return ValidResultRows;
                }
            }
            return null;
        }

        /// <summary>
        /// Reset with new SampleGroup and new Session, mainly used when new MasterDesignUpdated.
        /// </summary>
        public virtual void Reset(SampleGroup sampleGroup, Session session, ICurveFit curveFits, IGraphData graphData, CurveFitGraphSetting settings, List<CurveFitResultRow> standardRows, List<TR> targetRows, List<ValidationError> errors)
        {
            // Only Reset checks this; UpdateGroup relies on the group stored here.
            if (sampleGroup == null)
            {
                throw new ArgumentNullException("sampleGroup");
            }

            _sampleGroup = sampleGroup;
            OnPropertyChanged(() => Name);

            Errors = errors != null ? new ObservableCollection<ValidationError>(errors) : null;
            OnPropertyChanged(() => Errors);

            var stepModel = OwnerModel == null ? default(TS) : OwnerModel.Model; //We don't have to call reset for owner model, as we've already done this in a parent

            // Reload runs before the base Reset, so the standards and graph settings are in place
            // when the target rows are reset.
            Reload(curveFits, graphData, settings, standardRows);
            Reset(stepModel, session, targetRows);

            // With no valid unknown rows, unknowns are hidden in the graph settings. UpdateGroup
            // does not do this.
            if (!ValidResultRows.Any() && GraphSettings != null)
            {
                GraphSettings.Settings.ShowUnknowns = false;
            }
        }

        public void UpdateGroup(SampleGroup sampleGroup, Session session, ICurveFit curveFits, IGraphData graphData, CurveFitGraphSetting settings,
            List<CurveFitResultRow> standardRows, List<TR> targetRows, List<ValidationError> errors)
        {
            Errors = errors != null ? new ObservableCollection<ValidationError>(errors) : null;
            OnPropertyChanged(() => Errors);

            // Copies only the name into the group stored by Reset, so Reset must have run first or
            // _sampleGroup is null and this throws. The group's identity does not change.
            _sampleGroup.Name = sampleGroup.Name;
            OnPropertyChanged(() => Name);

            Reload(curveFits, graphData, settings, standardRows);

            var stepModel = OwnerModel == null ? default(TS) : OwnerModel.Model; //We don't have to call reset for owner model, as we've already done this in a parent
            Reset(stepModel, session, targetRows);
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing the callback first makes any later command call stop at the null check in
            // DoSetStandardResultsDisabled.
            _disableAction = null;
            // Removes the handler before the base dispose, so later settings changes no longer
            // reach the owner step.
            UnsubscribeFromGraphSettings();
            if (GridModel != null)
            {
                GridModel.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Private Methods

        protected virtual void Reload(ICurveFit curveFits, IGraphData graphData, CurveFitGraphSetting settings, List<CurveFitResultRow> standardRows)
        {
            CurveFit = curveFits;
            OnPropertyChanged(() => CurveFit);
            OnPropertyChanged(() => HasCurveFit);

            GraphData = graphData;
            OnPropertyChanged(() => GraphData);

            // Cleared here and set again below whenever a point has to be dropped because it
            // cannot go on a log axis.
            HasNegativeLog = false;
            // Average rows are sorted by sample name. A null standardRows gives empty lists, and
            // then empty collections and no standard samples.
            var averages = standardRows == null ? new List<CurveFitResultRow>() : standardRows.Where(r => r.RowType == CurveFitRowType.Average).OrderBy(s => s.Sample.Name).ToList();
            var resultRows = standardRows != null ? standardRows.Where(r => r.RowType == CurveFitRowType.Raw) : new List<CurveFitResultRow>();
            _standards.Clear();
            _standardAverages.Clear();

            bool xScaleLog = settings != null && settings.XScale == ScaleType.Log;
            bool yScaleLog = settings != null && settings.YScale == ScaleType.Log;

            // Disabled or saturated raw rows are never plotted. The query is lazy until AddRange
            // runs it.
            var validResultRows = resultRows.Where(r => !r.Disabled && !r.Saturated);
            if (xScaleLog)
            {
                // Example: on a log X axis, raw concentrations -1, 0 and 5 set HasNegativeLog and
                // keep 0 and 5; zero passes this filter.
                if (validResultRows.Any(x => x.Concentration < 0))
                {
                    HasNegativeLog = true;
                    validResultRows = validResultRows.Where(x => x.Concentration >= 0);
                }
            }

            // The Y test uses ParentValue for raw rows but AVG for the average rows below.
            if (yScaleLog)
            {
                if (validResultRows.Any(x => x.ParentValue < 0))
                {
                    HasNegativeLog = true;
                    validResultRows = validResultRows.Where(x => x.ParentValue >= 0);
                }
            }

            _standards.AddRange(validResultRows);
            var validResultAverages = averages.Where(r => !r.Disabled && !r.Saturated);
            foreach (var average in validResultAverages)
            {
                var avgRow = average as CurveFitAverageRow;

                if (avgRow != null)
                {
                    // Unlike raw rows, an average with a negative X value is dropped even if its Y
                    // value is fine, because the else-if chain skips the Y check. Averages that
                    // are not CurveFitAverageRow are skipped without notice.
                    if (xScaleLog && avgRow.Concentration < 0)
                    {
                        HasNegativeLog = true;
                    }
                    else if (yScaleLog && avgRow.AVG < 0)
                    {
                        HasNegativeLog = true;
                    }
                    else
                    {
                        _standardAverages.Add(avgRow);
                    }
                }
            }

            // Standard samples use all average rows, including disabled, saturated and negative
            // ones, and their replicates come from all raw rows, so the grid still lists what the
            // graph leaves out.
            _standardSamples.Clear();
            foreach (var average in averages)
            {
                // A hard cast: every Average row must be a CurveFitAverageRow, or this throws
                // InvalidCastException. Averages without a Sample get no row.
                var avgRow = (CurveFitAverageRow)average;
                if (avgRow.Sample != null)
                {
                    var sampleGuid = avgRow.Sample.Id;
                    // Replicates match the average's sample by Id and are sorted by well with
                    // WellComparer.
                    var replicates = resultRows.Where(s => s.Sample != null && s.Sample.Id == sampleGuid).OrderBy(r => r.Well, new WellComparer());
                    var row = new StandardSampleResultRow(this, avgRow, replicates) {Aggregated = _aggregated};
                    _standardSamples.Add(row);
                }
            }

            // New wrappers over the refilled lists, so the diagram's series read them again.
            Standards = new ReadOnlyCollection<CurveFitResultRow>(_standards);
            StandardAverages = new ReadOnlyCollection<CurveFitAverageRow>(_standardAverages);
            OnCollectionChanged(Standards);
            OnCollectionChanged(StandardAverages);
            OnCollectionChanged(StandardSamples);

            OnPropertyChanged(() => Standards);
            OnPropertyChanged(() => StandardAverages);
            OnPropertyChanged(() => StandardSamples);
            OnPropertyChanged(() => HasAnyStandarMoreThanOneReplicate);

            if (settings == null)
            {
                settings = new CurveFitGraphSetting();
            }

            // With at most one replicate per standard, replicates are turned off in the settings
            // so the graph shows no replicate layer.
            if (!HasAnyStandarMoreThanOneReplicate)
            {
                settings.ShowReplicates = false;
            }

            // The old settings view model is unsubscribed before it may be replaced, so a dropped
            // instance cannot still call OnGraphSettingsChanged.
            UnsubscribeFromGraphSettings();
            if (graphData != null)
            {
                // Forces the stored scale to linear to match the disabled toggle passed to the new
                // view model below.
                if (graphData.LogYWarning)
                {
                    settings.YScale = ScaleType.Linear;
                }

                if (graphData.LogXWarning)
                {
                    settings.XScale = ScaleType.Linear;
                }

                // When graphData is null the current GraphSettings stays and is only
                // re-subscribed, and the settings argument is not attached.
                GraphSettings = new GraphSettingsViewModel(settings, GetUpdateSessionXmlDataAction(), !graphData.LogYWarning, !graphData.LogXWarning);
            }
            SubscribeToGraphSettings();
            OnPropertyChanged(() => GraphSettings);
            OnPropertyChanged(() => StandardUnit);
        }

        /// <summary>
        /// Returns the session-save callback of whichever owner type matched in the constructor, or
        /// null for any other owner.
        /// </summary>
        private Action<bool> GetUpdateSessionXmlDataAction()
        {
            if (_stdViewModel != null)
            {
                return _stdViewModel.UpdateSessionXmlDataAction;
            }
            if (_dosViewModel != null)
            {
                return _dosViewModel.GetUpdateSessionXmlDataAction();

            }
            return null;
        }

        private void SubscribeToGraphSettings()
        {
            if (GraphSettings == null)
            {
                return;
            }

            GraphSettings.PropertyChanged += OnGraphSettingsChanged;
        }

        private void UnsubscribeFromGraphSettings()
        {
            if (GraphSettings == null)
            {
                return;
            }

            GraphSettings.PropertyChanged -= OnGraphSettingsChanged;
        }

        /// <summary>
        /// The owner always gets the current settings; a change to Title skips the full owner
        /// Refresh, other properties trigger it.
        /// </summary>
        void OnGraphSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            OwnerModel.RefreshGraphSettings(GraphSettings);

            if (e.PropertyName != "Title")
            {
                OwnerModel.Refresh();
            }
        }

        /// <summary>
        /// Gets a string that represents the concentration units.
        /// Returns empty string if different units are specified in results, otherwise the common unit of the standards is returned.
        /// </summary>
        private string GetCommonStandardUnit()
        {
            // Example: units "ng/mL" on all standards give " [ng/mL]", with a leading space; a mix
            // of units, or a blank unit, gives an empty string.
            var first = Standards.FirstOrDefault();
            if (first == null)
            {
                return string.Empty;
            }

            var unit = first.Sample.Unit;
            foreach (var standard in Standards)
            {
                if (unit != standard.Sample.Unit)
                {
                    return string.Empty;
                }
            }

            return string.IsNullOrWhiteSpace(unit) ? string.Empty : " [" + unit + "]";
        }

        /// <summary>
        /// IsBusy is true only while the disable work runs in this call.
        /// </summary>
        private void SetStandardResultsDisabledAsync(ResultDisableType type, bool disabled)
        {
            IsBusy = true;
            DoSetStandardResultsDisabled(type, disabled);
            IsBusy = false;
        }

        /// <summary>
        /// Sample clears or sets every result of the first menu row's sample, Replicate only that
        /// row's replicate; any other type leaves the id list empty, so nothing is called.
        /// </summary>
        private void DoSetStandardResultsDisabled(ResultDisableType resultDisableType, bool disabled)
        {
            var resultRowIds = new List<Guid>();
            if (resultDisableType == ResultDisableType.Sample)
            {
                var curveFitResultRow = StandardMenuResultRows.FirstOrDefault();
                var sample = curveFitResultRow == null ? null : curveFitResultRow.Sample;
                resultRowIds = GetResultRowsFromRawData(sample);
            }
            else if (resultDisableType == ResultDisableType.Replicate)
            {
                var curveFitResultRow = StandardMenuResultRows.FirstOrDefault();
                var replicate = curveFitResultRow == null ? null : curveFitResultRow.Replicate;
                resultRowIds = GetResultRowsFromRawData(replicate);
            }

            // Nothing happens when no ids were found or after Dispose cleared the callback.
            if (resultRowIds.Count == 0 || _disableAction == null)
            {
                return;
            }

            _disableAction(resultRowIds, disabled);
        }

        private StandardSampleResultRow FindStandardSampleResultRow(CurveFitResultRow curveFitResultRow)
        {
            if (curveFitResultRow == null)
            {
                return null;
            }

            return StandardSamples.FirstOrDefault(x => x.Replicates.Any(y => y.Id == curveFitResultRow.Id));
        }

        /// <summary>
        /// A basic calculation step has no raw results of its own, so ids are gathered from both of
        /// its data sources that are protocol result steps. Any other node is matched on its own
        /// Results. A missing node or sample gives an empty list.
        /// </summary>
        private List<Guid> GetResultRowsFromRawData(Sample sample)
        {
            var rawDataNode = FindRawDataNode();
            if (rawDataNode == null || sample == null)
            {
                return new List<Guid>();
            }

            var basicCalculationStep = rawDataNode as BasicCalculationStepViewModel;
            if (basicCalculationStep != null)
            {
                var sampleResultIds = new List<Guid>();
                var dataSourceAStep = basicCalculationStep.DataSourceA.Step as IProtocolStepResultViewModel;
                if (dataSourceAStep != null)
                {
                    var idsFromDataSourceA = dataSourceAStep.Results.Where(x => x.SampleId == sample.Id).Select(x => x.Id).ToList();
                    sampleResultIds.AddRange(idsFromDataSourceA);
                }
                var dataSourceBStep = basicCalculationStep.DataSourceB.Step as IProtocolStepResultViewModel;
                if (dataSourceBStep != null)
                {
                    var idsFromDataSourceB = dataSourceBStep.Results.Where(x => x.SampleId == sample.Id).Select(x => x.Id).ToList();
                    sampleResultIds.AddRange(idsFromDataSourceB);
                }
                return sampleResultIds;
            }
            return rawDataNode.Results.Where(x => x.SampleId == sample.Id).Select(x => x.Id).ToList();
        }

        /// <summary>
        /// Same lookup as the sample overload, but matching results by ReplicaId.
        /// </summary>
        private List<Guid> GetResultRowsFromRawData(Replicate replicate)
        {
            var rawDataNode = FindRawDataNode();
            if (rawDataNode == null || replicate == null)
            {
                return new List<Guid>();
            }

            var basicCalculationStep = rawDataNode as BasicCalculationStepViewModel;
            if (basicCalculationStep != null)
            {
                var replicteResultIds = new List<Guid>();
                var dataSourceAStep = basicCalculationStep.DataSourceA.Step as IProtocolStepResultViewModel;
                if (dataSourceAStep != null)
                {
                    var idsFromDataSourceA = dataSourceAStep.Results.Where(x => x.ReplicaId == replicate.Id).Select(x => x.Id).ToList();
                    replicteResultIds.AddRange(idsFromDataSourceA);
                }

                var dataSourceBStep = basicCalculationStep.DataSourceB.Step as IProtocolStepResultViewModel;
                if (dataSourceBStep != null)
                {
                    var idsFromDataSourceB = dataSourceBStep.Results.Where(x => x.ReplicaId == replicate.Id).Select(x => x.Id).ToList();
                    replicteResultIds.AddRange(idsFromDataSourceB);
                }
                return replicteResultIds;
            }
            return rawDataNode.Results.Where(x => x.ReplicaId == replicate.Id).Select(x => x.Id).ToList();
        }

        /// <summary>
        /// Walks up the Parent chain from the owner. A protocol result step is accepted at any
        /// level, the owner included, while basic calculation and custom formula steps are accepted
        /// only as ancestors. Returns null when the chain ends without a match.
        /// </summary>
        private IResultEntityViewModel FindRawDataNode()
        {
            IResultEntityViewModel entityViewModel = OwnerModel;
            while (entityViewModel != null)
            {
                if (entityViewModel is IProtocolStepResultViewModel)
                {
                    return entityViewModel;
                }

                // A parent that is not an IResultEntityViewModel becomes null here and ends the
                // loop.
                entityViewModel = entityViewModel.Parent as IResultEntityViewModel;

                var basicCalculationStep = entityViewModel as BasicCalculationStepViewModel;
                var customFormulaStep = entityViewModel as CustomFormulaStepViewModel;
                if (basicCalculationStep != null)
                {
                    return basicCalculationStep;
                }

                if (customFormulaStep != null)
                {
                    return customFormulaStep;
                }
            }

            return null;
        }
        #endregion
    }
}
