/*
 * Defines the view models for a curve-fit result step. GraphSettingsViewModel wraps one
 * CurveFitGraphSetting, writes each changed value straight into it, raises a change notification
 * and calls a supplied callback with true. The generic CurveFitStepViewModel receives a
 * calculation through AddResultData. Update then rebuilds the parameters model, groups the
 * calculation errors by sample group, reconciles the stored graph settings, and adds, updates or
 * disposes per-group models in SampleGroups before calling the derived Reloaded hook.
 * RefreshGraphSettings pushes an edited GraphSettingsViewModel back into the step model, and
 * Refresh repeats Update; both rely on Calculation and Parameters already set by an earlier
 * Update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Extensions;
using Brimerel.MIP.UI.App.WpfUI.Common.Resources;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.UI.SessionModule.Resources;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    /// <summary>
    /// Edits one graph setting in place. Each setter returns early when the value is unchanged, so
    /// assigning an equal value neither raises PropertyChanged nor invokes the callback.
    /// </summary>
    public class GraphSettingsViewModel : NotifyBaseClass
    {
        /// <summary>
        /// May be null; edits then only change Settings and nothing is persisted.
        /// </summary>
        readonly Action<bool> _updateSessionXmlData;

        /// <summary>
        /// The settings object is stored as given, so every setter below writes into the caller's
        /// instance rather than into a private copy.
        /// </summary>
        public GraphSettingsViewModel(CurveFitGraphSetting settings, Action<bool> updateSessionXmlData, bool yScaleEnabled, bool xScaleEnabled)
        {
            Settings = settings;
            _updateSessionXmlData = updateSessionXmlData;
            IsYScaleEnabled = yScaleEnabled;
            IsXScaleEnabled = xScaleEnabled;
        }

        public CurveFitGraphSetting Settings { get; private set; }

        public bool ShowUnknowns
        {
            get { return Settings.ShowUnknowns; }
            set
            {
                if (Settings.ShowUnknowns != value)
                {
                    Settings.ShowUnknowns = value;

                    OnPropertyChanged("ShowUnknowns");
                    TryUpdateSessionXmlData();

                }
            }
        }

        public bool ShowReplicates
        {
            get { return Settings.ShowReplicates; }
            set
            {
                if (Settings.ShowReplicates != value)
                {
                    Settings.ShowReplicates = value;

                    OnPropertyChanged("ShowReplicates");
                    TryUpdateSessionXmlData();
                }
            }
        }

        public string Title
        {
            get { return Settings.Title; }
            set
            {
                if (Settings.Title != value)
                {
                    Settings.Title = value;

                    OnPropertyChanged("Title");
                    TryUpdateSessionXmlData();
                }
            }
        }

        public ScaleType XScale
        {
            get { return Settings.XScale; }
            set
            {
                if (Settings.XScale != value)
                {
                    Settings.XScale = value;

                    OnPropertyChanged("XScale");
                    TryUpdateSessionXmlData();
                }
            }
        }

        public ScaleType YScale
        {
            get { return Settings.YScale; }
            set
            {
                if (Settings.YScale != value)
                {
                    Settings.YScale = value;

                    OnPropertyChanged("YScale");
                    TryUpdateSessionXmlData();
                }
            }
        }

        /// <summary>
        /// Kept in the base class's property store, apart from Settings, so toggling it neither
        /// changes the setting nor calls the update callback.
        /// </summary>
        public bool IsYScaleEnabled
        {
            get { return Get<bool>(); }

            set { Set(value); }
        }

        public bool IsXScaleEnabled
        {
            get { return Get<bool>(); }

            set { Set(value); }
        }

        /// <summary>
        /// Runs after each real change, always with true.
        /// </summary>
        void TryUpdateSessionXmlData()
        {
            if (_updateSessionXmlData != null)
            {
                _updateSessionXmlData.Invoke(true);
            }
        }
    }

    /// <summary>
    /// TS is the step, TR the result row, TC the calculation, and TP the parameters model. TG has
    /// no constraint, so group models are cast to StandardCurveGroupModel wherever they must be
    /// updated or disposed.
    /// </summary>
    public abstract class CurveFitStepViewModel<TS, TR, TC, TP, TG> : ResultStepViewModel<TS>, ICurveFitStep
           where TS : CurveFitStep, new()
           where TR : ResultRow
           where TC : class, ICurveFitCalculation<TR>
           where TP : CurveFitParametersModel<TS>
    {
        /// <summary>
        /// Only this class changes the list; outside code sees it through the read-only
        /// SampleGroups wrapper built in the constructor.
        /// </summary>
        private readonly ObservableCollection<TG> _sampleGroups = new ObservableCollection<TG>();

        protected CurveFitStepViewModel(ResultStep step, PlateTemplate plateTemplate, Guid viewId,
                                        Action<List<Guid>, bool> resultDisableAction, Action<bool> updateSessionXmlDataAction,
                                        IAuthorization authorization, Action setSessionDirty)
            : base(step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty)
        {
            ResetPlateInfos(ResultLayout.Plates);
            SampleGroups = new ReadOnlyObservableCollection<TG>(_sampleGroups);
        }

        public ReadOnlyObservableCollection<TG> SampleGroups { get; private set; }

        public TC Calculation { get; private set; }

        public TP Parameters { get; private set; }

        /// <summary>
        /// Builds a new wrapper on each read; it is empty until a calculation has been set.
        /// </summary>
        public ReadOnlyCollection<ValidationError> Errors
        {
            get
            {
                return Calculation != null
                           ? new ReadOnlyCollection<ValidationError>(Calculation.Errors)
                           : new ReadOnlyCollection<ValidationError>(new List<ValidationError>());
            }
        }

        protected Session MySession { get; set; }

        protected abstract TG CreateCurveFitGroupModel(SampleGroup sampleGroup, Session session, CurveFitGraphSetting graphSettings, List<ValidationError> errors);

        protected abstract void UpdateGroupModel(StandardCurveGroupModel model, SampleGroup sampleGroup, Session session, CurveFitGraphSetting graphSettings, List<ValidationError> errors);

        protected abstract TP CreateCurveFitParametersModel();

        /// <summary>
        /// A null calculation also fails the type test, so both null and a wrong type throw before
        /// Update runs, after the base class has already taken the data.
        /// </summary>
        public override void AddResultData(ResultData resultData, Session session)
        {
            base.AddResultData(resultData, session);

            if (!(resultData.Calculation is TC))
                throw new ArgumentNullException("resultData", "Calculation property of the ResultData is null or wrong type.");

            Update((TC)resultData.Calculation, session);
        }

        /// <summary>
        /// Returns null here; derived steps override it to supply stored grid layouts for a group.
        /// </summary>
        public virtual Tuple<MemoryStream, MemoryStream> GetGridSettings(Guid sampleGroupId)
        {
            return null;
        }

        /// <summary>
        /// Needs an earlier Update, because it reads Parameters and Calculation. It keeps only the
        /// step's groups that have standard or target rows in the calculation, the same filter that
        /// Update uses.
        /// </summary>
        public void RefreshGraphSettings(GraphSettingsViewModel graphSettings = null)
        {
            var sg = Parameters.GetSampleGroupsFromStep().Where(g => Calculation.StandardRows.ContainsKey(g.Id) || Calculation.TargetRows.ContainsKey(g.Id)).ToList();
            UpdateGraphSettings(sg, graphSettings);
        }

        /// <summary>
        /// Rebuilds everything from the calculation and session kept by the last Update.
        /// </summary>
        public void Refresh()
        {
            Update(Calculation, MySession);
        }

        /// <summary>
        /// Returns null when the dictionary is null or has no entry for the group.
        /// </summary>
        protected T GetItemForGroup<T>(Guid sampleGroupId, IDictionary<Guid, T> dictionary) where T : class
        {
            if (dictionary == null || !dictionary.ContainsKey(sampleGroupId))
                return null;

            return dictionary[sampleGroupId];
        }

        /// <summary>
        /// Before the first Update there is no parameters model, so the new groups only reach the
        /// base class.
        /// </summary>
        protected override void OnSampleGroupsChanged(PlateLayout plateLayout)
        {
            base.OnSampleGroupsChanged(plateLayout);

            if (Parameters != null)
            {
                Parameters.SetSampleGroupsToStep(plateLayout.SampleGroups);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region Private Methods

        private void ResetPlateInfos(IEnumerable<ResultPlateViewModel> plates)
        {
        }

        /// <summary>
        /// Errors stored under the empty Guid apply to all groups and come first. For example, with
        /// {Empty:[e1], G:[e2]}, group G gets [e1, e2], while the empty Guid itself gets [e1] only
        /// once.
        /// </summary>
        private List<ValidationError> GetErrorsForGroup(Guid sampleGroupId, IDictionary<Guid, List<ValidationError>> dictionary)
        {
            if (dictionary == null)
                return new List<ValidationError>();

            var validationErrors = new List<ValidationError>();

            Guid everyOne = new Guid();
            if (sampleGroupId != everyOne &&
                dictionary.ContainsKey(everyOne)
                )
                validationErrors = validationErrors.Concat(dictionary[everyOne]).ToList();
            if (dictionary.ContainsKey(sampleGroupId))
                validationErrors = validationErrors.Concat(dictionary[sampleGroupId]).ToList();
            return validationErrors;
        }

        /// <summary>
        /// For each group it reuses the model's setting with that group Id, or creates one with a
        /// fresh Id. The list replaces ModelOrDummy.GraphSettings only when it is not empty, so
        /// with no groups and no edit the stored settings stay as they are.
        /// </summary>
        private void UpdateGraphSettings(List<SampleGroup> sampleGroups, GraphSettingsViewModel graphSettings = null)
        {
            var settings = new List<CurveFitGraphSetting>();
            if (sampleGroups.Count > 0)
            {
                foreach (var sampleGroup in sampleGroups)
                {
                    var gs =
                        ModelOrDummy.GraphSettings.FirstOrDefault(
                            x => x.SampleGroup != null && x.SampleGroup.Id == sampleGroup.Id) ??
                        new CurveFitGraphSetting { Id = Guid.NewGuid(), SampleGroup = sampleGroup };

                    //Let's update only the modifiedGroup
                    if (graphSettings != null && graphSettings.Settings.SampleGroup != null && graphSettings.Settings.SampleGroup.Id == sampleGroup.Id ||
                        graphSettings != null && graphSettings.Settings.SampleGroup == null)
                    {
                        // This branch also runs when the edited setting has no group, so one
                        // group-less edit is copied into every group's setting.
                        gs.ShowReplicates = graphSettings.ShowReplicates;
                        gs.ShowUnknowns = graphSettings.ShowUnknowns;
                        gs.Title = graphSettings.Title;
                        gs.XScale = graphSettings.XScale;
                        gs.YScale = graphSettings.YScale;
                    }
                    else if (ModelOrDummy.GraphSettings != null &&
                             ModelOrDummy.GraphSettings.Count == 1 &&
                             ModelOrDummy.GraphSettings.FirstOrDefault().SampleGroup == null)
                    {
                        // A single stored setting without a group serves as the default and seeds
                        // each group's setting.
                        var r = ModelOrDummy.GraphSettings.FirstOrDefault();
                        gs.ShowReplicates = r.ShowReplicates;
                        gs.ShowUnknowns = r.ShowUnknowns;
                        gs.Title = r.Title;
                        gs.XScale = r.XScale;
                        gs.YScale = r.YScale;
                    }

                    settings.Add(gs);
                }
            }
            else if (graphSettings != null)
            {
                // With no matching groups, the edit is kept as one group-less setting, which later
                // becomes the default through the branch above.
                settings.Add(new CurveFitGraphSetting { Id = Guid.NewGuid(), ShowReplicates = graphSettings.ShowReplicates,
                    ShowUnknowns = graphSettings.ShowUnknowns, Title = graphSettings.Title, XScale = graphSettings.XScale,
                    YScale = graphSettings.YScale });
            }

            if (settings.Count > 0)
                ModelOrDummy.GraphSettings = settings;
        }

        /// <summary>
        /// The order matters. State is set and announced first, then Parameters is replaced, graph
        /// settings are reconciled, and group models are built or updated last, because building
        /// them reads the settings that were just reconciled.
        /// </summary>
        private void Update(TC calculation, Session session)
        {
            // For qualitative analysis, every existing group model is torn down first, so the
            // branches below always start from an empty list. Only models of the standard-curve
            // layout type are disposed; others are just cleared.
            if (Step.Type == StepType.QualitativeAnalysis)
            {
                foreach (var group in _sampleGroups)
                {
                    CurveFitGroupLayoutModel<StandardCurveStepViewModel,
                        StandardCurveStep, CurveFitResultRow> g = group as CurveFitGroupLayoutModel<StandardCurveStepViewModel,
                        StandardCurveStep, CurveFitResultRow>;
                    if (g != null)
                    {
                        if (g.LayoutModel != null)
                            g.LayoutModel.Dispose();
                        g.Dispose();
                    }
                }
                // Fix for [Defect] #29544  Quick Run : Toggling between Run/Verify and Qualitative Analysis causes the Application to crash
                _sampleGroups.Clear();
                // Both values are cleared here and reassigned a few lines below.
                Calculation = null;
                MySession = null;
                GC.Collect();
            }

            ResetPlateInfos(ResultLayout.Plates);

            MySession = session;
            Calculation = calculation;
            OnPropertyChanged(() => Calculation);
            OnPropertyChanged(() => Errors);

            // Parameters is set to null before Dispose, so the property never exposes the disposed
            // instance.
            if (Parameters != null)
            {
                var m = Parameters;
                Parameters = null;
                m.Dispose();

            }
            Parameters = CreateCurveFitParametersModel();
            OnPropertyChanged(() => Parameters);


            // Keyed by each error's SampleGroup id. For example, errors for groups A, A and B give
            // {A:[e1, e2], B:[e3]}.
            var errors = new Dictionary<Guid, List<ValidationError>>();
            //Calculation errors, each of them has SampleGroupId
            if (Calculation.Errors != null)
            {
                foreach (var v in Calculation.Errors)
                {
                    if (!errors.ContainsKey(v.SampleGroup))
                    {
                        errors.Add(v.SampleGroup, new List<ValidationError> { v });
                    }
                    else
                    {
                        errors[v.SampleGroup].Add(v);
                    }
                }
            }

            var sampleGroups = Parameters.GetSampleGroupsFromStep().Where(g => Calculation.StandardRows.ContainsKey(g.Id) || Calculation.TargetRows.ContainsKey(g.Id)).ToList();
            // Runs before the group models below are created or updated, since they look up their
            // setting in Model.GraphSettings.
            UpdateGraphSettings(sampleGroups);

            // A standard curve gets the placeholder only while its list is also empty, so existing
            // models survive when no groups match. Qualitative analysis always gets it when no
            // groups match, because its list was cleared above. The placeholder uses the empty
            // Guid and a null setting, and receives only the errors that apply to all groups.
            if (((Step.Type == StepType.StandardCurve && sampleGroups.Count < 1 && _sampleGroups.Count < 1) || Step.Type == StepType.QualitativeAnalysis && sampleGroups.Count < 1))
            {
                //  Why create this dummy?
                // In the old RFU based QualitativeAnalysisStep
                // all settings were saved in the QualitativeAnalysisParameters step.
                // and this setting contains the SampleGroupsModel
                // So when the user switch Step to Qualitative Analysis (Run/Verify), the settings previouslty stored was restored.
                // In the new QualitativeAnalysisStepViewModel, QualitativeAnalysisStepRunViewModel
                // the settings is not stored, there is no SampleGroupsModel at all.
                // Hence we need this dummy created SampleGroup here for CurveFitStepViewModel.
                // If you design a new QualitativeAnalysisStep, you need to fully merge the responsibility
                // of CurveFitStepViewModel and QualitativeAnalysisStepRunViewModel.
                _sampleGroups.Add(CreateCurveFitGroupModel(new SampleGroup { Id = Guid.Empty, Name = AppWpf_UI_Common.NoResults }, session, null,
                                                       GetErrorsForGroup(Guid.Empty, errors)));
            }
            else if (Step.Type != StepType.QualitativeAnalysis)
            {
                // First fill: one model per matching group, with a null setting when none has that
                // group's Id.
                if (_sampleGroups.Count == 0)
                {
                    foreach (var sampleGroup in sampleGroups)
                    {
                        _sampleGroups.Add(CreateCurveFitGroupModel(sampleGroup, session, Model.GraphSettings.FirstOrDefault(s => s.SampleGroup.Id == sampleGroup.Id),
                                                                   GetErrorsForGroup(sampleGroup.Id, errors)));
                    }
                }
                else
                {
                    // Holds the Ids of groups that already have a model, so that only the missing
                    // ones are created below.
                    var usedGroups = new List<Guid>();

                    foreach (var sampleGroup in sampleGroups)
                    {
                        // Iterates over a snapshot, so models can be removed during the loop. A
                        // placeholder with the empty Guid is disposed as soon as any real group is
                        // processed.
                        foreach (var sampleGroupModel in _sampleGroups.ToList())
                        {
                            var model = sampleGroupModel as StandardCurveGroupModel;
                            if (model == null) continue;
                            var t = sampleGroup.Id;
                            if (t.Equals(model.SampleGroupId))
                            {
                                usedGroups.Add(model.SampleGroupId);
                                UpdateGroupModel(model, sampleGroup, session, Model.GraphSettings.FirstOrDefault(s => s.SampleGroup.Id == sampleGroup.Id), GetErrorsForGroup(sampleGroup.Id, errors));
                            }
                            else if (model.SampleGroupId == Guid.Empty)
                            {
                                if (model.LayoutModel != null)
                                    model.LayoutModel.Dispose();
                                model.Dispose();
                                _sampleGroups.Remove(sampleGroupModel);
                            }
                        }

                        // For example, with existing models for A and groups A and B, A is updated
                        // here and B is created.
                        if (!usedGroups.Contains(sampleGroup.Id))
                            _sampleGroups.Add(CreateCurveFitGroupModel(sampleGroup, session, Model.GraphSettings.FirstOrDefault(s => s.SampleGroup.Id == sampleGroup.Id), GetErrorsForGroup(sampleGroup.Id, errors)));
                    }

                    // Models whose group is no longer listed are disposed and removed.
                    if (sampleGroups.Count > 0)
                    {
                        // Models that are not StandardCurveGroupModel, or whose group is still
                        // listed, are kept.
                        foreach (var sampleGroupModel in _sampleGroups.ToList())
                        {
                            var model = sampleGroupModel as StandardCurveGroupModel;
                            if (model == null || sampleGroups.Any(g => g.Id == model.SampleGroupId)) continue;
                            if (model.LayoutModel != null)
                                model.LayoutModel.Dispose();
                            model.Dispose();
                            _sampleGroups.Remove(sampleGroupModel);
                        }
                    }
                }
            }
            else
            {
                // The list was emptied at the start for qualitative analysis, so every matching
                // group gets a new model.
                foreach (var sampleGroup in sampleGroups)
                {
                    _sampleGroups.Add(CreateCurveFitGroupModel(sampleGroup, session, Model.GraphSettings.FirstOrDefault(s => s.SampleGroup.Id == sampleGroup.Id),
                                                                   GetErrorsForGroup(sampleGroup.Id, errors)));
                }
            }
            // Derived steps react here, only once SampleGroups, Parameters and Calculation are all
            // final.
            Reloaded();
        }

        protected abstract void Reloaded();
        #endregion
    }
}
