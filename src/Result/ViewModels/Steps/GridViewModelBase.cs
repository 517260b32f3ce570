/*
 * Base for the grid view models of curve-fit result steps. Reset is the entry point: it refills
 * two private lists, one with the rows that pass the subclass filter and one with their valid
 * subset. It then calls Reload, which disposes any previous ResultsGridViewModel and builds a new
 * one. Reload also turns each filtered row into a Result entry for the grid. Subclasses decide the
 * filtering, the validity rule and the standard unit. The owner model supplies the plate layout,
 * the saved grid layouts, the event aggregator and the actions passed to the grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Runtime.CompilerServices;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.Interfaces;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.Utilities;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.UI.SessionModule.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    public abstract class GridViewModelBase<TM, TS, TR> : GridCollectionBase where TM : ResultStepViewModel<TS>, ICurveFitStep where TS : ResultStep where TR : ResultRow
    {
        #region Fields

        /// <summary>
        /// Backing list for ResultRows; it is refilled in place only by Reset, so the wrapper made
        /// in the constructor always shows its current contents.
        /// </summary>
        private readonly List<TR> _results = new List<TR>();

        /// <summary>
        /// Backing list for ValidResultRows, refilled in Reset from _results and never directly
        /// from the incoming rows.
        /// </summary>
        private readonly List<TR> _validResults = new List<TR>();

        private ResultsGridViewModel _resultsGridViewModel;

        private ResultViewMode _viewMode = ResultViewMode.GridView;

        private readonly IAuthorization _authorization;

        #endregion
        #region Constructor

        protected GridViewModelBase(TM ownerModel, IAuthorization authorization)
        {
            OwnerModel = ownerModel;
            _authorization = authorization;
            Results = new ObservableRangeCollection<Models.Result>();
            ResultRows = new ReadOnlyCollection<TR>(_results);
            ValidResultRows = new ReadOnlyCollection<TR>(_validResults);
            // The plate column is shown only when the layout has more than one plate; Reset
            // computes this again.
            ShowPlateColumn = OwnerModel != null && OwnerModel.ResultLayout.Plates.Count() > 1;
            SignalColumnName = string.Empty;
            ShowHideGroupingAreaCommand = new RelayCommand
            (o =>
                {
                    // A parameter that is not a bool counts as hide. When hiding,
                    // RestoreResultGridLayout is published with a null payload before the group
                    // panel is switched off.
                    var show = o is bool && (bool)o;
                    if (!show && OwnerModel != null)
                    {
                        OwnerModel.GetEventAggregator().GetEvent<RestoreResultGridLayout>().Publish(null);
                    }
                    GridModel.Settings.ShowGroupPanel = show;
                }
            );
        }

        #endregion

        #region Properties

        public RelayCommand ShowHideGroupingAreaCommand { get; private set; }

        public ResultViewMode ViewMode
        {
            get
            {
                return _viewMode;
            }
            set
            {
                if (value != _viewMode)
                {
                    _viewMode = value;
                    OnPropertyChanged(() => ViewMode);
                }
            }
        }

        public ResultsGridViewModel GridModel
        {
            get
            {
                return _resultsGridViewModel;
            }
            private set
            {
                if (value != _resultsGridViewModel)
                {
                    _resultsGridViewModel = value;
                    OnPropertyChanged(() => GridModel);
                }
            }
        }

        public ReadOnlyCollection<TR> ResultRows
        {
            get; private set;
        }
        public ReadOnlyCollection<TR> ValidResultRows
        {
            get; private set;
        }

        public bool HasAnyValidResults => _validResults.Any();

        public ObservableRangeCollection<Models.Result> Results
        {
            get; private set;
        }

        public bool ShowPlateColumn { get; private set; }
        public string SignalColumnName { get; private set; }
        /// <summary>
        /// Stored through the base Get/Set under the key "PlateInfos", with the change raised
        /// explicitly afterwards.
        /// </summary>
        public ObservableCollection<IPlateInfo> PlateInfos
        {
            get
            {
                return Get<ObservableCollection<IPlateInfo>>("PlateInfos");
            }
            set
            {
                Set(value, "PlateInfos");                
                OnPropertyChanged("PlateInfos");
            }
        }
        public TM OwnerModel { get; private set; }
        public GraphSettingsViewModel GraphSettings { get; protected set; }

        #endregion

        #region Methods

        /// <summary>
        /// Before the first Reload there is no grid, so only the active flag changes; afterwards
        /// the grid refreshes using its current enabled state.
        /// </summary>
        public override void ActivateViewModel(Session session)
        {
            IsActive = true;
            if (GridModel != null)
            {
                GridModel.UpdateResults(GridModel.IsEnabled);
            }
        }
        /// <summary>
        /// Order matters: _results must be filled before _validResults, which is computed from it,
        /// and Reload reads _results. When targetRows is null both lists stay empty, but Reload
        /// still runs.
        /// </summary>
        public void Reset(ResultStep step, Session session, List<TR> targetRows)
        {
            ShowPlateColumn = OwnerModel != null && OwnerModel.ResultLayout.Plates.Count() > 1;
            OnPropertyChanged(() => ShowPlateColumn);

            // The lists are refilled in place; ValidResultRows, which the diagram shows, gets a new
            // wrapper over its list so bound views read it again.
            _results.Clear();
            if (targetRows != null)
                _results.AddRange(GetFilteredResults(targetRows));
            OnCollectionChanged(ResultRows);
            OnPropertyChanged(() => ResultRows);

            _validResults.Clear();
            // A row that the subclass filter dropped can never be valid, because only filtered
            // rows reach GetValidResults.
            _validResults.AddRange(GetValidResults(_results));
            ValidResultRows = new ReadOnlyCollection<TR>(_validResults);
            OnCollectionChanged(ValidResultRows);
            OnPropertyChanged(() => ValidResultRows);
            OnPropertyChanged(() => HasAnyValidResults);

            Reload(step, session);
        }

        /// <summary>
        /// The old grid is disposed and Results cleared before the null check, so a null step or
        /// session leaves an empty view with no grid.
        /// </summary>
        protected virtual void Reload(ResultStep step, Session session)
        {
            SignalColumnName = OwnerModel != null ? ResolveSignalColumnName(OwnerModel.Model.GetTechnologyType()) : string.Empty;
            OnPropertyChanged(() => SignalColumnName);

            if (GridModel != null)
            {
                GridModel.Dispose();
                GridModel = null;
            }
            Results.Clear();
            if (step == null || session == null)
                return;
            var concentrationUnit = string.Empty;
            // A unit such as "ng/mL" becomes " ng/mL"; a blank or whitespace unit gives an empty
            // string.
            if (!string.IsNullOrWhiteSpace(StandardUnit))
                concentrationUnit = " " + StandardUnit;
            var graphSetting = GraphSettings?.Settings;
            // Saved grid settings are looked up by sample group id. Without a sample group a fresh
            // Guid is used, so the lookup gets a key that no earlier call has used.
            var groupId = graphSetting.SampleGroup != null ? graphSetting.SampleGroup.Id : Guid.NewGuid();
            var layouts = OwnerModel.GetGridSettings(groupId);
            // Item1 of the settings tuple is the initial layout and Item2 the current one; a null
            // tuple leaves both unset.
            GridModel = new ResultsGridViewModel(OwnerModel, ViewId, step, Results, OwnerModel.DisableResultAction, OwnerModel.UpdateSessionXmlDataAction, concentrationUnit, _authorization)
            {
                InitialLayoutStream = layouts == null ? null : layouts.Item1,
                LayoutStream = layouts == null ? null : layouts.Item2
            };
            GridModel.IsSessionReady = true;
            GridModel.ShowPlateColumn(ShowPlateColumn);
            var allSamples = session.PlateLayout.GetAllSamples(true);
            var isKineticMeasure = false;
            var isPseudoKinetic = false;
            // Both kinetic flags stay false when the grid has no result item.
            if (GridModel.ResultEntity.ResultItem != null)
            {
                isKineticMeasure = GridModel.ResultEntity.ResultItem.IsKinetic;
                isPseudoKinetic = GridModel.ResultEntity.ResultItem.IsPseudoKinetic;
            }
            // Rows are processed in ascending MeasurementTime, and OrderBy keeps filter order for
            // equal times. Rows whose CreateResult returns null are skipped, so Results can hold
            // fewer entries than _results.
            foreach (var row in _results.OrderBy(x => x.MeasurementTime))
            {
                var result = row.CreateResult(session.PlateLayout, allSamples, step, null, null, isKineticMeasure, isPseudoKinetic);
                if (result != null)
                {
                    Results.Add(result);
                }
            }
            // The filled collection is assigned to the grid again and the grid made visible, and
            // then the change notifications are raised.
            GridModel.Results = Results;
            GridModel.IsViewVisible = true;
            OnPropertyChanged(() => Results);
            OnCollectionChanged(Results);
        }

        /// <summary>
        /// GetFilteredResults chooses which of the incoming rows are shown; GetValidResults chooses
        /// a subset of those shown rows.
        /// </summary>
        protected abstract List<TR> GetFilteredResults(List<TR> targetRows);
        protected abstract List<TR> GetValidResults(List<TR> targetRows);
        /// <summary>
        /// Passed to the grid as the concentration unit, with a leading space added when it is not
        /// blank.
        /// </summary>
        public abstract string StandardUnit { get; }

        #endregion
    }   
}
