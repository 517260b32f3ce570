/*
 * Shows a standard-curve result step. It keeps each sample group's grid layout across result
 * reloads, listens for saved-curve events from the session facade and from each group model, and
 * opens a dialog for saving calibrator points as a curve. When new result data arrives,
 * AddResultData removes those handlers and stores every group's grid layout in a dictionary keyed
 * by sample group id before passing the data to the base; Reloaded adds the handlers back and
 * refreshes the list of compatible saved curves. Curve lists are filtered by instrument type and
 * measurement technology, so curves for other instruments are ignored. Dispose removes the same
 * handlers and closes and disposes any open save dialog.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using DevExpress.Xpf.Core;

    using Platform.Domain;

    using Reader.Domain;
    using Reader.ResultDataStructures;

    using App.WpfUI.Common;


    using Resources;


    /// <summary>
    /// Standard curve step view model
    /// </summary>
    public class StandardCurveStepViewModel : CurveFitStepViewModel<StandardCurveStep, CurveFitResultRow, IStandardCurveCalculation, 
                                                                    StandardCurveParametersModel, StandardCurveGroupModel>
    {
        #region Private Fields

        /// <summary>
        /// The authorization
        /// </summary>
        private readonly IAuthorization _authorization;

        /// <summary>
        /// The grid settings
        /// </summary>
        private Dictionary<Guid, Tuple<MemoryStream, MemoryStream>> _gridSettings = new Dictionary<Guid, Tuple<MemoryStream, MemoryStream>>();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardCurveStepViewModel" /> class.
        /// </summary>
        /// <param name="step">
        /// The step.
        /// </param>
        /// <param name="plateTemplate">
        /// The plate template.
        /// </param>
        /// <param name="viewId">
        /// The view identifier.
        /// </param>
        /// <param name="resultDisableAction">
        /// The result disable action.
        /// </param>
        /// <param name="updateSessionXmlDataAction">Action to call to update session xml in database.</param>
        /// <param name="authorization">
        /// The authorization.
        /// </param>
        /// <param name="setSessionDirty">
        /// The set session dirty.
        /// </param>
        public StandardCurveStepViewModel(ResultStep step, PlateTemplate plateTemplate, Guid viewId, Action<List<Guid>, bool> resultDisableAction, 
                                          Action<bool> updateSessionXmlDataAction, IAuthorization authorization, Action setSessionDirty)
            : base(
                step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty)
        {
            // Kept so that each StandardCurveGroupModel built in CreateCurveFitGroupModel gets the
            // same authorization.
            _authorization = authorization;

            // This check runs after the base constructor has already received step.
            if (step == null)
            {
                throw new ArgumentNullException("step");
            }

            // IsExportEnabled has a private setter and is assigned only here, so with no
            // authorization this class never sets it.
            if (authorization != null)
            {
                IsExportEnabled = authorization.HasRightsForAny(Activity.ResultExport);
            }
        }

        #endregion

        /// <summary>
        /// Gets the save curve view model.
        /// </summary>
        public SaveCurveViewModel SaveCurveViewModel { get; private set; }

        /// <summary>
        /// Gets a value indicating whether is export enabled.
        /// </summary>
        public bool IsExportEnabled
        {
            get
            {
                // The value lives in the base class's named property store, reached through Get
                // and Set under the key "IsExportEnabled".
                return Get<bool>("IsExportEnabled");
            }

            private set
            {
                Set(value, "IsExportEnabled");
            }
        }

        /// <summary>
        /// Adds the result data.
        /// </summary>
        /// <param name="resultData">
        /// The result data.
        /// </param>
        /// <param name="session"></param>
        public override void AddResultData(ResultData resultData, Session session)
        {
            // Handlers are removed before the data is replaced because Reloaded adds them again
            // with +=. Without this step each reload would add a second subscription, and each
            // event would then refresh the curves more than once.
            if (SessionFacade != null)
            {
                SessionFacade.CurveSavedEvent -= OnCurveSavedEvent;
                SessionFacade.CurvesUpdated -= SessionFacade_CurvesUpdated;
            }

            foreach (var grpModel in SampleGroups)
            {
                grpModel.SaveCurveRequest -= OnSaveCurveRequest;
            }

            // Layouts are taken from the current group grid models before the base receives the
            // new data, so GetGridSettings can hand them back afterwards.
            StoreGridSettings();
            base.AddResultData(resultData, session);

            GC.Collect();
        }

        /// <summary>
        /// Gets the grids.
        /// </summary>
        /// <returns></returns>
        public override Dictionary<Guid, ResultsGridViewModel> GetGrids()
        {
            // With no groups the method returns an empty dictionary rather than null.
            if (SampleGroups == null)
            {
                return new Dictionary<Guid, ResultsGridViewModel>();
            }

            // Groups that lack graph settings, a sample group or a grid model are left out.
            // ToDictionary throws if two groups share a sample group id.
            return
                SampleGroups.Where(
                    x => x.GraphSettings != null && x.GraphSettings.Settings.SampleGroup != null && x.GridModel != null).
                    ToDictionary(x => x.GraphSettings.Settings.SampleGroup.Id, y => y.GridModel);
        }

        /// <summary>
        /// Sets the grid settings.
        /// </summary>
        /// <param name="gridSettings">The grid settings.</param>
        public override void SetGridSettings(Dictionary<Guid, Tuple<MemoryStream, MemoryStream>> gridSettings)
        {
            // The caller's dictionary is kept by reference, so later StoreGridSettings calls write
            // into that same dictionary.
            _gridSettings = gridSettings;
        }

        /// <summary>
        /// Gets the grid settings.
        /// </summary>
        /// <param name="sampleGroupId">The sample group identifier.</param>
        /// <returns></returns>
        public override Tuple<MemoryStream, MemoryStream> GetGridSettings(Guid sampleGroupId)
        {
            if (_gridSettings == null)
            {
                return null;
            }

            Tuple<MemoryStream, MemoryStream> grid;
            // TryGetValue leaves grid null when the id is missing, so an unknown sample group
            // returns null, the same result as when there is no dictionary.
            _gridSettings.TryGetValue(sampleGroupId, out grid);
            return grid;
        }

        /// <summary>
        /// Called when [application settings changed].
        /// </summary>
        /// <param name="appSettings">The application settings.</param>
        protected override void OnApplicationSettingsChanged(ApplicationSettings appSettings)
        {
            foreach (var grpModel in SampleGroups)
            {
                // A local copy is made so the lambda below captures this group and not the loop
                // variable.
                var model = grpModel;
                var graphSettings = model.GraphSettings == null ? null : model.GraphSettings.Settings;
                var sampleGroup = graphSettings == null ? null : graphSettings.SampleGroup;
                // Groups with no graph settings or no sample group are skipped and keep their
                // current state.
                if (sampleGroup != null && model != null)
                {
                    // Each group is rebuilt through DispatcherHelper from the calculation's
                    // per-group items. It is given a new list that copies its current errors, so
                    // Reset does not receive the collection it may replace.
                    DispatcherHelper.Execute(() => model.Reset(sampleGroup, MySession,
                        GetItemForGroup(sampleGroup.Id, Calculation.CurveFits),
                        GetItemForGroup(sampleGroup.Id, Calculation.GraphData),
                        graphSettings, GetItemForGroup(sampleGroup.Id, Calculation.StandardRows),
                        GetItemForGroup(sampleGroup.Id, Calculation.TargetRows),
                        model.Errors.ToList()));
                }
            }
        }

        /// <summary>
        /// Creates the curve fit group model.
        /// </summary>
        /// <param name="sampleGroup">The sample group.</param>
        /// <param name="session">The session.</param>
        /// <param name="graphSettings">The graph settings.</param>
        /// <param name="errors">The errors.</param>
        /// <returns></returns>
        protected override StandardCurveGroupModel CreateCurveFitGroupModel(SampleGroup sampleGroup, Session session, CurveFitGraphSetting graphSettings, List<ValidationError> errors)
        {
            // With no stored settings for this group, a new setting with a fresh id and bound to
            // the group is made, so Reset always gets non-null settings.
            if (graphSettings == null)
            {
                graphSettings = new CurveFitGraphSetting { Id = Guid.NewGuid(), SampleGroup = sampleGroup };
            }

            var model = new StandardCurveGroupModel(this, DisableResultAction, _authorization);
            // Reset gets four per-group calculation items looked up by sample group id: curve
            // fits, graph data, standard rows and target rows, in that order.
            model.Reset(sampleGroup, session, GetItemForGroup(sampleGroup.Id, Calculation.CurveFits), GetItemForGroup(sampleGroup.Id, Calculation.GraphData), graphSettings, GetItemForGroup(sampleGroup.Id, Calculation.StandardRows), GetItemForGroup(sampleGroup.Id, Calculation.TargetRows), errors);
            return model;
        }

        /// <summary>
        /// Updates the group model.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="sampleGroup">The sample group.</param>
        /// <param name="session">The session.</param>
        /// <param name="graphSettings">The graph settings.</param>
        /// <param name="errors">The errors.</param>
        protected override void UpdateGroupModel(StandardCurveGroupModel model, SampleGroup sampleGroup, Session session, CurveFitGraphSetting graphSettings, List<ValidationError> errors)
        {
            // Unlike CreateCurveFitGroupModel, this passes graphSettings on as is, even when it is
            // null.
            model.UpdateGroup(sampleGroup, session, GetItemForGroup(sampleGroup.Id, Calculation.CurveFits), GetItemForGroup(sampleGroup.Id, Calculation.GraphData), graphSettings, GetItemForGroup(sampleGroup.Id, Calculation.StandardRows), GetItemForGroup(sampleGroup.Id, Calculation.TargetRows), errors);
        }

        /// <summary>
        /// Instantiate a CurveFitParametersModel
        /// </summary>
        /// <returns>CurveFitParametersModel</returns>
        protected override StandardCurveParametersModel CreateCurveFitParametersModel()
        {
            // The new parameters model takes the step's enabled state when it is created; Reloaded
            // copies IsEnabled again after each reload.
            return new StandardCurveParametersModel(Model, Calculation.ParentItem.WavelengthInfo, RequestRecalculation)
            {
                IsEnabled = IsEnabled
            };
        }

        /// <summary>
        /// Reloaded this instance.
        /// </summary>
        protected override void Reloaded()
        {
            // These subscriptions are the counterpart of the removals in AddResultData and
            // Dispose.
            if (SessionFacade != null)
            {
                SessionFacade.CurveSavedEvent += OnCurveSavedEvent;
                SessionFacade.CurvesUpdated += SessionFacade_CurvesUpdated;
            }

            foreach (var grpModel in SampleGroups)
            {
                grpModel.SaveCurveRequest += OnSaveCurveRequest;
            }

            // GetCurves is async void, so it returns before the curves arrive; the saved-curve
            // list in Parameters is filled later.
            GetCurves();
            Parameters.IsEnabled = IsEnabled;
            // Change notification is raised for Parameters so that bindings pick up the IsEnabled
            // value copied just above.
            OnPropertyChanged(() => Parameters);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The _disposed guard skips the cleanup on repeated calls, but base.Dispose is still
            // called every time.
            if (!_disposed)
            {
                if (disposing)
                {
                    if (SessionFacade != null)
                    {
                        SessionFacade.CurveSavedEvent -= OnCurveSavedEvent;
                        SessionFacade.CurvesUpdated -= SessionFacade_CurvesUpdated;
                    }

                    foreach (var grpModel in SampleGroups)
                    {
                        grpModel.SaveCurveRequest -= OnSaveCurveRequest;
                        grpModel.Dispose();
                    }

                    // The dialog is closed, and the property cleared and announced, before the
                    // view model is disposed, so the bound view lets go of it first.
                    if (SaveCurveViewModel != null)
                    {
                        if (SaveCurveViewModel.IsOpen)
                        {
                            SaveCurveViewModel.IsOpen = false;
                        }

                        var vm = SaveCurveViewModel;
                        SaveCurveViewModel = null;
                        OnPropertyChanged(() => SaveCurveViewModel);
                        vm.Dispose();
                    }

                    UpdateSessionXmlDataAction = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Called when [save curve request].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="curvePoints">The curve points.</param>
        private void OnSaveCurveRequest(object sender, List<CurvePoint> curvePoints)
        {
            // A request that arrives while the save dialog is open is ignored. A closed dialog
            // left from an earlier request is disposed and replaced.
            if (SaveCurveViewModel != null)
            {
                if (SaveCurveViewModel.IsOpen)
                {
                    return;
                }
                var vm = SaveCurveViewModel;
                SaveCurveViewModel = null;
                OnPropertyChanged(() => SaveCurveViewModel);
                vm.Dispose();
            }

            // Without calibrator points a message box is shown and no dialog opens.
            if (curvePoints == null || !curvePoints.Any())
            {
                DXMessageBox.Show(SessionModule.SavedCurveInvalidCalibrators, SessionModule.SavedCurveInvalidCalibratorsCaption, System.Windows.MessageBoxButton.OK);
                return;
            }

            // The curve takes the session name without extension as its name and the full session
            // name as its description. It is tagged with this step's instrument type id and
            // technology type, the same two values the saved and updated curve handlers check
            // before they refresh.
            var model = 
                new Curve
                    {
                        Id = Guid.NewGuid(), 
                        Name = SessionNameWithoutExtension, 
                        Description = SessionName, 
                        CreationDate = DateTime.UtcNow, 
                        CurveType = CurveType.StandardFlash, 
                        CurvePoints = curvePoints, 
                        InstrumentTypeId = InstrumentType.Id,
                        MeasurementTechnologyType = (int) Model.GetTechnologyType(),
                    };
            // SaveCurve is passed in as the dialog's save callback, along with the curves already
            // saved, and the dialog uses this step's theme.
            SaveCurveViewModel = new SaveCurveViewModel(model, Parameters.SavedCurves, SaveCurve) { Theme = Theme };
            OnPropertyChanged(() => SaveCurveViewModel);
            SaveCurveViewModel.IsOpen = true;
        }

        /// <summary>
        /// Called when [curve saved event].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="genericEvent">The generic event.</param>
        private void OnCurveSavedEvent(object sender, GenericEvent<Curve> genericEvent)
        {
            // Failed saves never refresh the list.
            if (!genericEvent.Success)
            {
                return;
            }

            // A refresh happens only for a curve with the same instrument type id and the same
            // technology type as this step; a curve saved for another instrument type leaves the
            // list unchanged.
            if (genericEvent.Result != null && genericEvent.Result.InstrumentTypeId == InstrumentType.Id
                && genericEvent.Result.MeasurementTechnologyType == (int)Model.GetTechnologyType())
            {
                GetCurves();
            }
        }

        /// <summary>
        /// Called when [curves updated].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="curve">The curve.</param>
        private void SessionFacade_CurvesUpdated(object sender, Curve curve)
        {
            if (curve != null && curve.InstrumentTypeId == InstrumentType.Id                  // Our instrument
                && curve.MeasurementTechnologyType == (int)Model.GetTechnologyType())
            {
                // Unlike OnCurveSavedEvent, the refresh here runs through DispatcherHelper.
                DispatcherHelper.Execute(() =>
                {
                    GetCurves();  
                });
            }
        }

        /// <summary>
        /// Saves the curve.
        /// </summary>
        /// <param name="curve">The curve.</param>
        private void SaveCurve(Curve curve)
        {
            // With no session facade the curve is not saved and no error is shown.
            if (SessionFacade != null)
            {
                SessionFacade.SaveCurve(curve);
            }
        }

        /// <summary>
        /// Gets the curves.
        /// </summary>
        private async void GetCurves()
        {
            if (SessionFacade != null)
            {
                // The fetched curves replace the saved-curve list in Parameters through
                // ResetSavedCurves.
                var curves = await SessionFacade.GetCompatibleCurves(Model.GetTechnologyType(), InstrumentType);
                Parameters.ResetSavedCurves(curves);
            }
        }

        /// <summary>
        /// Stores the grid settings.
        /// </summary>
        private void StoreGridSettings()
        {
            if (SampleGroups == null)
            {
                return;
            }

            foreach (var model in SampleGroups)
            {
                if (model.GridModel != null)
                {
                    // The save-layout command runs first so that LayoutStream holds the grid's
                    // current layout when it is read below.
                    model.GridModel.SaveLayoutCommand.Execute(null);
                    // A group with no sample group gets a new random id, so its layout is stored
                    // under a key that no sample group id passed to GetGridSettings will match.
                    var id = model.GraphSettings == null || model.GraphSettings.Settings.SampleGroup == null ? Guid.NewGuid() : model.GraphSettings.Settings.SampleGroup.Id;
                    var start = model.GridModel == null ? null : model.GridModel.InitialLayoutStream;
                    var stream = model.GridModel.LayoutStream;
                    // The indexer overwrites any entry with the same id, so the latest layout
                    // wins. The tuple holds the initial layout first and the current layout
                    // second.
                    _gridSettings[id] = new Tuple<MemoryStream, MemoryStream>(start, stream);
                }
            }
        }
    }
}
