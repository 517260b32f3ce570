namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Windows.Media;
    using MIP.Reader.Domain;
    using Platform.Domain;
    using Resources;
    using Result.ViewModels.Steps;
    using Brimerel.MIP.Reader.ResultDataStructures;
    using UI.App.WpfUI.Common;
    using UI.App.WpfUI.Common.Commands;
    using UI.App.WpfUI.Common.ViewModels;
    using UI.SessionModule.ViewModels;

    /// <summary>
    /// View model for the dose-response result step. It colours each sample group, builds one grid
    /// row per group with its effective-dose values, and exposes the chart settings shared by all
    /// groups.
    /// </summary>
    public class DoseResponseStepViewModel : CurveFitStepViewModel<DoseResponseStep, DoseResponseResultRow, IDoseResponseCalculation, DoseResponseParametersModel, DoseResponseGroupModel>, ICurveFitDiagramGraphSettings
    {
        /// <summary>
        /// All predefined group colors, to be applied for different groups.
        /// </summary>
        public static readonly List<SolidColorBrush> GroupColors = new List<SolidColorBrush>
        {
            Brushes.Blue,
            Brushes.Green,
            Brushes.Brown,
            Brushes.Magenta,
            Brushes.DarkTurquoise,
            Brushes.DarkOrange,
            Brushes.Gold,
            Brushes.Gray,
            Brushes.Black,
            Brushes.DarkOrange,
            Brushes.DarkCyan,
            Brushes.MediumPurple
        };

        /// <summary>
        /// The authorization.
        /// </summary>
        private readonly IAuthorization _authorization;

        /// <summary>
        /// The stream contains the grid layout. 
        /// </summary>
        private MemoryStream _layoutStream;

        /// <summary>
        /// The stream contains the initial grid layout. 
        /// </summary>
        private MemoryStream _initialLayoutStream;

        /// <summary>
        /// Initializes a new instance of the <see cref="DoseResponseStepViewModel"/> class.
        /// </summary>
        /// <param name="step">the step</param>
        /// <param name="plateTemplate">the plate template</param>
        /// <param name="viewId">Identifier for the view.</param>
        /// <param name="resultDisableAction">The result disable action.</param>
        /// <param name="updateSessionXmlDataAction">The update session XML data action.</param>
        /// <param name="authorization">Definition of the authorization enabled for this step.</param>
        /// <param name="setSessionDirty">The delegation to set the dirty state of the result or session.</param>
        public DoseResponseStepViewModel(
            ResultStep step,
            PlateTemplate plateTemplate,
            Guid viewId,
            Action<List<Guid>, bool> resultDisableAction,
            Action<bool> updateSessionXmlDataAction,
            IAuthorization authorization,
            Action setSessionDirty)
            : base(step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty)
        {
            // Reloaded replaces this collection rather than refilling it, so bindings must listen
            // for the ResultGridRows change notification.
            this.ResultGridRows = new ObservableRangeCollection<Dictionary<string, object>>();

            this.OpenFitParametersCommand = new RelayCommand(_ => this.IsFitParametersOpen = true);
            
            // Both layout streams start empty and are owned here. Their setters and Dispose close
            // whatever stream is currently held.
            this.LayoutStream = new MemoryStream();

            this.InitialLayoutStream = new MemoryStream();

            this.IsCrosshairEnabled = true;

            this._authorization = authorization;

            // This is freezing the brushes to avoid exception if displayed in 2 controls together.
            foreach (var color in GroupColors)
            {
                // Brushes from the Brushes class are usually frozen already, so CanFreeze guards
                // against calling Freeze on one that cannot be frozen.
                if (color.CanFreeze)
                {
                    color.Freeze();
                }
            }

            // With no authorization object, export stays disabled because IsExportEnabled keeps
            // its default of false.
            if (this._authorization != null)
            {
                this.IsExportEnabled = this._authorization.HasRightsForAny(Activity.ExportResults);
            }
        }

        /// <summary>
        /// Gets commands to open CurveFitParameters window
        /// </summary>
        public RelayCommand OpenFitParametersCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether is curve fit parameters open.
        /// </summary>
        /// <value>
        /// <c>true</c> if is fit parameters open; otherwise, <c>false</c>.
        /// </value>
        public bool IsFitParametersOpen
        {
            get { return this.Get<bool>(); }
            set { this.Set(value); }
        }

        public bool IsCrosshairEnabled
        {
            get
            {
                return this.Get<bool>();
            }

            set
            {
                this.Set(value);
            }
        }

        public bool IsExportEnabled
        {
            get { return this.Get<bool>(); }

            set { this.Set(value); }
        }


        public bool HasCurveFits
        {
            get
            {
                // Returns false when the groups are not built yet, so the chart can bind before
                // data arrives.
                if (SampleGroups != null)
                    return SampleGroups.Any(x => x.HasCurveFit);
                else
                    return false;
            }
        }

        /// <summary>
        /// Returns whether the step is negative log value or not
        /// </summary>
        public bool HasNegativeLog
        {
            get
            {
                if (SampleGroups != null)
                {
                    return SampleGroups.Any(x => x.HasNegativeLog);
                }
                else
                    return false;
            }
        }


        /// <summary>
        /// Gets holds the document layout.
        /// </summary>
        public MemoryStream LayoutStream
        {
            get
            {
                return _layoutStream;
            }

            set
            {
                // Assigning a new stream closes and disposes the previous one, so callers must not
                // keep using the old instance. Assigning the same instance again would dispose the
                // stream it is keeping.
                if (_layoutStream != null)
                {
                    _layoutStream.Close();
                    _layoutStream.Dispose();
                }

                _layoutStream = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the initial layout stream.
        /// </summary>
        /// <value>
        /// The initial layout stream.
        /// </value>
        public MemoryStream InitialLayoutStream
        {
            get
            {
                return _initialLayoutStream;
            }

            set
            {
                if (_initialLayoutStream != null)
                {
                    _initialLayoutStream.Close();
                    _initialLayoutStream.Dispose();
                }

                _initialLayoutStream = value;
            }
        }

        /// <summary>
        /// Gets or sets the title,
        /// which will appear in XAML
        /// </summary>
        public string Title
        {
            get
            {
                // Title reads from and writes to the shared graph settings. Before AddResultData
                // creates them, the getter returns an empty string and the setter does nothing.
                if (GraphSettings != null)
                {
                    return GraphSettings.Settings.Title;
                }

                return string.Empty;
            }

            set
            {
                if (GraphSettings != null && GraphSettings.Settings.Title != value)
                {
                    GraphSettings.Settings.Title = value;
                    OnPropertyChanged(() => this.Title);
                }
            }
        }
      
        /// <summary>
        /// Gets the axes title .
        /// </summary>
        public string XAxisLabel
        {
            get
            {
                // The unit suffix is added only when every standard in every group shares one
                // non-blank unit. For example, all standards in "nM" give "Concentration [nM]";
                // mixed units give the bare label.
                return Brimerel.MIP.UI.SessionModule.Resources.SessionModule.Concentration + this.GetCommonXUnit();
            }
        }

        /// <summary>
        /// Gets the graph's x unit.
        /// </summary>
        /// <value>
        /// The x unit.
        /// </value>
        public string XUnit
        {
            get
            {
                return this.GetCommonXUnit();
            }
        }

        /// <summary>
        /// Returns the settings model.
        /// </summary>
        public GraphSettingsViewModel GraphSettings
        {
            get;
            private set;
        }


        /// <summary>
        /// Gets the curve fit.
        /// </summary>
        public ICurveFit CurveFit
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns whether any group contains a standar with more than one replicate.
        /// </summary>
        public bool HasAnyStandarMoreThanOneReplicate
        {
            get
            {
                // Unlike HasCurveFits, this does not check SampleGroups for null, so it assumes
                // the groups have already been created.
                foreach (DoseResponseGroupModel g in this.SampleGroups)
                {
                    if (g.HasAnyStandarMoreThanOneReplicate)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns whether any group contains valid results for a specific channel.
        /// </summary>
        public bool HasAnyValidResults
        {
            get
            {
                foreach (DoseResponseGroupModel grpModel in this.SampleGroups)
                {
                    if (grpModel.HasAnyValidResults)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        
        /// <summary>
        /// The result grid rows.
        /// </summary>
        public ObservableRangeCollection<Dictionary<string, object>> ResultGridRows
        {
            get;
            private set;
        }

        /// <summary>
        /// Get the delegate to save the session meta data.
        /// </summary>
        /// <returns>the delegate to save the session meta data</returns>
        public Action<bool> GetUpdateSessionXmlDataAction()
        {
            // Returns null when any link in the chain to the session view model is missing.
            // GraphSettingsViewModel then receives no save delegate.
            return
                this.ResultRootViewModel != null
                && this.ResultRootViewModel.SummaryTreeManager != null
                && this.ResultRootViewModel.SummaryTreeManager.SessionViewModel != null
                    ? this.ResultRootViewModel.SummaryTreeManager.SessionViewModel.UpdateSessionXmlData
                    : (Action<bool>)null;
        }

        /// <summary>
        /// Adds the result data.
        /// </summary>
        /// <param name="resultData">The result data.</param>
        /// <param name="session">Teh current session.</param>
        public override void AddResultData(ResultData resultData, Session session)
        {
            // Only the first stored graph setting is used. A new one with a fresh Id is created
            // when the step has none.
            CurveFitGraphSetting graphSettings = Model.GraphSettings.FirstOrDefault();

            if (graphSettings == null)
            {
                graphSettings = new CurveFitGraphSetting { Id = Guid.NewGuid() };
            }

            // Detach from the old settings object before replacing it, so its change events no
            // longer refresh this view model.
            this.UnsubscribeFromGraphSettings();

            this.GraphSettings = new GraphSettingsViewModel(graphSettings, this.GetUpdateSessionXmlDataAction(), true, true);

            this.SubscribeToGraphSettings();

            // Settings must exist before the base call, because it builds the group models and
            // CreateCurveFitGroupModel reads this.GraphSettings.
            base.AddResultData(resultData, session);
            OnPropertyChanged(() => this.HasNegativeLog);
        }

        /// <summary>
        /// The base updates only standard curve group models; a dose response step holds none, so
        /// there is nothing to update here.
        /// </summary>
        protected override void UpdateGroupModel(StandardCurveGroupModel model, SampleGroup sampleGroup, Session session, CurveFitGraphSetting graphSettings, List<ValidationError> errors)
        {
        }

        /// <summary>
        /// Creates the curve fit group model.
        /// </summary>
        /// <param name="sampleGroup">the sample group</param>
        /// <param name="session">the current session</param>
        /// <param name="graphSettings">the graph settings</param>
        /// <param name="errors">the validation errors</param>
        /// <returns>the newly create group model</returns>
        protected override DoseResponseGroupModel CreateCurveFitGroupModel(SampleGroup sampleGroup, Session session, CurveFitGraphSetting graphSettings, List<ValidationError> errors)
        {
            DoseResponseGroupModel grpModel = new DoseResponseGroupModel(this, this.DisableResultAction, this._authorization);

            // Colours are assigned by creation order and wrap after twelve groups. For example,
            // the 13th group (Count 12) gets index 0 and shares the first group's colour.
            int colorIndex = this.SampleGroups.Count % GroupColors.Count;
            grpModel.GroupColor = GroupColors[colorIndex];

            // This is freezing the brushes to avoid exception if displayed in 2 controls together.
            if (grpModel.GroupColor.CanFreeze)
            {
                grpModel.GroupColor.Freeze();
            }

            // This is a fallback when no settings were made in AddResultData. A view model created
            // here is not subscribed to change events.
            if (this.GraphSettings == null)
            {
                this.GraphSettings = new GraphSettingsViewModel(graphSettings, this.GetUpdateSessionXmlDataAction(), true, true);
            }

            IGraphData graphData = this.GetItemForGroup(sampleGroup.Id, this.Calculation.GraphData);

            grpModel.Reset(
                sampleGroup,
                session,
                this.GetItemForGroup(sampleGroup.Id, this.Calculation.CurveFits),
                graphData,
                this.GraphSettings == null ? null : this.GraphSettings.Settings,
                this.GetItemForGroup(sampleGroup.Id, this.Calculation.StandardRows),
                this.GetItemForGroup(sampleGroup.Id, this.Calculation.TargetRows),
                errors);

            // A scale stays enabled in the shared settings only while every group allows it. One
            // group with the scale disabled turns it off for all groups, and it is never turned
            // back on here.
            if (this.GraphSettings.IsXScaleEnabled && !grpModel.GraphSettings.IsXScaleEnabled)
            {
                this.GraphSettings.IsXScaleEnabled = grpModel.GraphSettings.IsXScaleEnabled;
            }

            if (this.GraphSettings.IsYScaleEnabled && !grpModel.GraphSettings.IsYScaleEnabled)
            {
                this.GraphSettings.IsYScaleEnabled = grpModel.GraphSettings.IsYScaleEnabled;
            }

            return grpModel;
        }

        /// <summary>
        /// Creates the curve fit parameters model.
        /// </summary>
        /// <returns>the newly created parameters model</returns>
        protected override DoseResponseParametersModel CreateCurveFitParametersModel()
        {
            return new DoseResponseParametersModel(this.Model, this.Calculation.ParentItem.WavelengthInfo, this.Session, this.RequestRecalculation) { IsEnabled = this.IsEnabled };
        }

        /// <summary>
        /// Disposes related resources.
        /// </summary>
        /// <param name="disposing">True if being called directly.</param>
        protected override void Dispose(bool disposing)
        {
            // Group models and streams are released only on the first explicit dispose.
            // Unsubscribing and the base call still run on every call.
            if (!_disposed)
            {
                if (disposing)
                {
                    foreach (DoseResponseGroupModel grp in this.SampleGroups)
                    {
                        grp.Dispose();
                    }

                    if (_layoutStream != null)
                    {
                        _layoutStream.Close();
                        _layoutStream.Dispose();
                    }

                    if (_initialLayoutStream != null)
                    {
                        _initialLayoutStream.Close();
                        _initialLayoutStream.Dispose();
                    }
                }
            }

            this.UnsubscribeFromGraphSettings();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Fired after a session has been reloaded from file,
        /// so that the consumer can fire the complete EventAggregate
        /// for all outstanding property changes.
        /// (INotifyPropertyChanged.PropertyChanged is not compatible
        /// to EventAggregation, because we do not know the names of
        /// the properties that changed.
        /// </summary>
        protected override void Reloaded()
        {
            if (this.Calculation != null && this.Calculation.CurveFits != null && this.Calculation.CurveFits.Any())
            {
                // CurveFit exposes only the first calculated fit, not one per group.
                this.CurveFit = this.Calculation.CurveFits.First().Value;
            }

            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();

            foreach (DoseResponseGroupModel grpModel in this.SampleGroups)
            {
                // The "#FOREGROUND#" key carries the group colour for the grid row, next to the
                // group-name column.
                Dictionary<string, object> newRow = new Dictionary<string, object> { { "#FOREGROUND#", grpModel.GroupColor }, { Brimerel.MIP.UI.SessionModule.Resources.SessionModule.ColGroupHeader, grpModel.Name } };
                foreach (EdValueModel ed in this.Parameters.EdValues)
                {
                    double value = double.NaN;
                    // A missing result leaves NaN in the cell, so the column still exists for that
                    // group.
                    DoseResponseResultRow resultRow = this.FindResultRow(grpModel, ed.EdValue);
                    if (resultRow != null)
                    {
                        value = resultRow.Value.Value;
                    }

                    // Two ED levels with the same percentage map to the same column key. Only the
                    // first one is kept, so Add does not throw.
                    if (!newRow.ContainsKey(Brimerel.MIP.UI.App.WpfUI.Common.Resources.AppWpf_UI_Common.ED + " " + ed.Value + " %"))
                    {
                        newRow.Add(Brimerel.MIP.UI.App.WpfUI.Common.Resources.AppWpf_UI_Common.ED + " " + ed.Value + " %", value);
                    }
                }

                result.Add(newRow);
            }

            this.ResultGridRows = new ObservableRangeCollection<Dictionary<string, object>>(result);

            // Notify every derived property, because a reload can change all of them at once.
            OnPropertyChanged(() => this.ResultGridRows);
            OnPropertyChanged(() => this.CurveFit);
            OnPropertyChanged(() => this.GraphSettings);
            OnPropertyChanged(() => this.Title);
            OnPropertyChanged(() => this.HasAnyStandarMoreThanOneReplicate);
            OnPropertyChanged(() => this.HasAnyValidResults);
            OnPropertyChanged(() => this.HasCurveFits);
            OnPropertyChanged(() => this.XAxisLabel);
            OnPropertyChanged(() => this.XUnit);
            OnPropertyChanged(() => this.Parameters);
        }

        /// <summary>
        /// Called when [application settings changed].
        /// </summary>
        /// <param name="appSettings">The application settings.</param>
        protected override void OnApplicationSettingsChanged(ApplicationSettings appSettings)
        {
            foreach (DoseResponseGroupModel group in this.SampleGroups)
            {
                DoseResponseGroupModel grpModel = group;
                CurveFitGraphSetting graphSettings = grpModel.GraphSettings == null ? null : grpModel.GraphSettings.Settings;
                SampleGroup sampleGroup = graphSettings == null ? null : graphSettings.SampleGroup;

                if (sampleGroup != null && grpModel != null)
                {
                    // Reset runs through DispatcherHelper because it updates bound data. Each
                    // group is re-read from the current calculation with its existing errors.
                    DispatcherHelper.Execute(() => grpModel.Reset(
                        sampleGroup,
                        this.MySession,
                        this.GetItemForGroup(sampleGroup.Id, this.Calculation.CurveFits),
                        this.GetItemForGroup(sampleGroup.Id, this.Calculation.GraphData),
                        graphSettings,
                        this.GetItemForGroup(sampleGroup.Id, this.Calculation.StandardRows),
                        this.GetItemForGroup(sampleGroup.Id, this.Calculation.TargetRows),
                        grpModel.Errors.ToList()));
                }
            }
        }

        /// <summary>
        /// Finds result row for a specific EdValue in a group, taking in account a possilbe floating point inaccuracy.
        /// </summary>
        /// <param name="group">the group model.</param>
        /// <param name="edValue">the EdValue.</param>
        /// <returns>the matching result row.</returns>
        private DoseResponseResultRow FindResultRow(DoseResponseGroupModel group, EDValue edValue)
        {
            foreach (DoseResponseResultRow row in group.ValidResultRows)
            {
                // Adding 0.5 before truncating rounds a non-negative level to the nearest integer.
                // For example, 49.9999 gives 50 and matches ED 50.
                if (edValue.Value == (int)(row.EDLevel + 0.5))
                {
                    return row;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the common x unit of all groups and standards.
        /// </summary>
        /// <returns>the common x unit among all group.</returns>
        private string GetCommonXUnit()
        {
            // first(all) standards need to have the same x-units
            DoseResponseGroupModel grpModel = this.SampleGroups.FirstOrDefault();
            if (grpModel == null)
            {
                return string.Empty;
            }

            CurveFitResultRow first = grpModel.Standards.FirstOrDefault();
            if (first == null)
            {
                return string.Empty;
            }

            string unit = first.Sample.Unit;

            foreach (DoseResponseGroupModel g in this.SampleGroups)
            {
                foreach (CurveFitResultRow row in g.Standards)
                {
                    // Any differing unit, including null compared with a set unit, cancels the
                    // common unit.
                    if (unit != row.Sample.Unit)
                    {
                        return string.Empty;
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(unit))
            {
                return string.Empty;
            }

            return " [" + unit + "]";
        }

        /// <summary>
        /// Subscribes to graph setting changed event
        /// </summary>
        private void SubscribeToGraphSettings()
        {
            if (this.GraphSettings == null)
            {
                return;
            }

            this.GraphSettings.PropertyChanged += this.OnGraphSettingsChanged;
        }

        /// <summary>
        /// Unsubscribe graph setting changed event
        /// </summary>
        private void UnsubscribeFromGraphSettings()
        {
            if (this.GraphSettings == null)
            {
                return;
            }

            this.GraphSettings.PropertyChanged -= this.OnGraphSettingsChanged;
        }

        /// <summary>
        /// Handles the graph settings changed event.
        /// </summary>
        /// <param name="sender">the caller</param>
        /// <param name="e">the event arguments</param>
        private void OnGraphSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the settings refreshes the chart and notifies HasNegativeLog,
            // since a setting change can affect it.
            this.RefreshGraphSettings(this.GraphSettings);
            OnPropertyChanged(() => this.HasNegativeLog);
            OnPropertyChanged(() => this.GraphSettings);
         }
    }
}
