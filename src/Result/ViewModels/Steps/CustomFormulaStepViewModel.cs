/*
 * Edits a custom-formula result step. It keeps the calculator formula text, the defined variables
 * and the chosen sample groups in line with the step model, and asks for a recalculation when one
 * of them actually changes. Formula edits arrive through the CalculatorFormula PropertyChanged
 * event and restart a delay timer, whose handler requests the recalculation on the dispatcher.
 * Variable edits come back from the variable dialog's callback into UpdateVariables. Result data
 * passed to AddResultData can drop variables tied to failing steps, and it stores the session
 * plate layout, seeds a first sample group and decides whether the plate view may be chosen.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Timers;
    using System.Windows.Threading;
    using MIP.Reader.ResultDataStructures;
    using Platform.Common;
    using Platform.Domain;
    using Reader.Domain;
    using UI.App.WpfUI.Common;
    using UI.App.WpfUI.Common.Commands;
    using UI.SessionModule.Result.ViewModels.Controls;
    using UI.SessionModule.Result.ViewModels.Controls.CustomFormulaVariableDialog;
    using UI.SessionModule.Result.ViewModels.Interfaces;
    using UI.SessionModule.ViewModels.Results;

    public class CustomFormulaStepViewModel : ResultStepViewModel<CustomFormulaStep>, ISampleGroupSelection
    {
        /// <summary>
        /// Delay in milliseconds between the last formula edit and the recalculation it triggers.
        /// </summary>
        private const int RecalculationInterval = 2500;

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so its handler goes back
        /// through DispatcherHelper before touching the view model.
        /// </summary>
        private readonly Timer _recalculationTimer = new Timer();

        /// <summary>
        /// Null until the first AddResultData; while null, SampleGroups is empty.
        /// </summary>
        private PlateLayout _plateLayout;

        public CustomFormulaStepViewModel(ResultStep step, PlateTemplate plateTemplate, Guid viewId, Action<List<Guid>, bool> resultDisableAction, Action<bool> updateSessionXmlDataAction, IAuthorization authorization, Action setSessionDirty)
            : base(step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty)
        {
            // Created before UpdateCalculatorFormula runs, which would otherwise return without
            // loading the model's formula.
            this.CalculatorFormula = new CalculatorFormulaViewModel(viewId);
            this.CalculatorFormula.PropertyChanged += this.CalculatorFormula_PropertyChanged;

            this.UpdateCalculatorFormula();

            this.DefineVariablesCommand = new RelayCommand(o => this.OpenVariableDialog());
            this.CalculateCommand = new RelayCommand(o => this.RequestRecalculation());
            this.RefreshSampleGroupsCommand = new RelayCommand(o => this.OnPropertyChanged(() => this.SampleGroups));

            // Maps view property names to model property names so that validation errors on the
            // model show on the bound view properties.
            this.ValidationManager.PropertyMapper.AddPropertyMapping(PropertyHelper.GetPropertyName(() => this.SelectedSampleGroups), PropertyHelper.GetPropertyName(() => this.ModelOrDummy.SampleGroups));
            this.ValidationManager.PropertyMapper.AddPropertyMapping(PropertyHelper.GetPropertyName(() => this.CalculatorFormula), PropertyHelper.GetPropertyName(() => this.ModelOrDummy.Formula));
            this.ValidationManager.PropertyMapper.AddPropertyMapping(PropertyHelper.GetPropertyName(() => this.VariableNames), PropertyHelper.GetPropertyName(() => this.ModelOrDummy.Variables));
        }

        public RelayCommand DefineVariablesCommand { get; private set; }

        public RelayCommand CalculateCommand { get; private set; }

        public RelayCommand RefreshSampleGroupsCommand { get; private set; }

        public VariableDialogViewModel VariableDialogViewModel { get; private set; }

        public CalculatorFormulaViewModel CalculatorFormula { get; private set; }

        public ObservableCollection<string> VariableNames
        {
            get
            {
                // A new collection is built on every read, so bindings only see changes after a
                // VariableNames notification; a null Variables list gives an empty collection.
                return new ObservableCollection<string>(this.ModelOrDummy.Variables?.Select(x => x.Name).ToList() ?? new List<string>());
            }
        }

        public ObservableCollection<SampleGroup> SampleGroups
        {
            get
            {
                // Sorted by name and rebuilt on each read, which is why RefreshSampleGroupsCommand
                // only has to raise a change notification.
                return new ObservableCollection<SampleGroup>((this._plateLayout != null ? this._plateLayout.SampleGroups : new List<SampleGroup>()).OrderBy(x => x.Name));
            }
        }

        public List<object> SelectedSampleGroups
        {
            get
            {
                // Matches on Id, so the model's groups are returned as the layout's own instances.
                return this.SampleGroups.Where(x => this.ModelOrDummy.SampleGroups.Any(y => y.Id == x.Id)).Cast<object>().ToList();
            }

            set
            {
                var oldSampleGroups = this.ModelOrDummy.SampleGroups.Select(s => s.Id).ToList();
                // Only groups in the current layout survive, matched by Id; every item in value
                // must be a SampleGroup or the cast throws.
                this.ModelOrDummy.SampleGroups = this.SampleGroups.Where(x => value.Any(y => ((SampleGroup)y).Id == x.Id)).ToList();
                var newSampleGroups = this.ModelOrDummy.SampleGroups.Select(s => s.Id).ToList();
                this.OnPropertyChanged("SelectedSampleGroups");

                // SequenceEqual compares order too, and the new list follows the name order of
                // SampleGroups, so stored Ids [B, A] re-set as [A, B] still count as a change.
                var recalculate = !oldSampleGroups.SequenceEqual(newSampleGroups);
                if (recalculate)
                {
                    this.RequestRecalculation();
                }
            }
        }

        public override void AddResultData(ResultData resultData, Session session)
        {
            base.AddResultData(resultData, session);

            var variablesChanged = false;

            // Errors that point at a step remove the variable that depends on it, but only once
            // the variable dialog has been created.
            if (resultData.Errors.Any())
            {
                foreach (var error in resultData.Errors)
                {
                    if (error.StepCausingError != Guid.Empty && this.VariableDialogViewModel != null)
                    {
                        if (this.VariableDialogViewModel.RemoveInvalidDefinedVariable(error.StepCausingError))
                        {
                            variablesChanged = true;
                        }
                    }
                }
            }

            // After a variable is removed the method stops here without storing the layout;
            // UpdateVariables asks for a new calculation whose result comes back through this
            // method.
            if (variablesChanged)
            {
                this.UpdateVariables();
                return;
            }

            // Read before _plateLayout is overwritten below.
            var firstTimePlateLayoutSet = this._plateLayout == null;

            this._plateLayout = session.PlateLayout;
            this.UpdateGridColumns();

            if (firstTimePlateLayoutSet)
            {
                // Only the first layout seeds a default selection, so later results do not refill
                // a selection the user has cleared.
                this.InitSampleGroup();
            }

            this.UpdatePlateViewAvailability(resultData);
        }

        protected override void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    this._recalculationTimer.Dispose();

                    // Unsubscribed before disposal so this instance stops receiving formula
                    // notifications.
                    this.CalculatorFormula.PropertyChanged -= this.CalculatorFormula_PropertyChanged;
                    this.CalculatorFormula.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        protected override void OnModelSet()
        {
            base.OnModelSet();

            // Pushes the formula of the newly set model into the editor.
            this.UpdateCalculatorFormula();
        }

        protected override void OnSampleGroupsChanged(PlateLayout plateLayout)
        {
            base.OnSampleGroupsChanged(plateLayout);

            // Except uses SampleGroup equality here, while the other selection code matches on Id.
            var removedSampleGroups = this.SampleGroups.Except(plateLayout.SampleGroups).ToList();
            if (removedSampleGroups.Any())
            {
                var remaining = this.SelectedSampleGroups.Cast<SampleGroup>().ToList();

                foreach (var removedSampleGroup in removedSampleGroups)
                {
                    if (remaining.Contains(removedSampleGroup))
                    {
                        remaining.Remove(removedSampleGroup);
                    }
                }

                // Goes through the setter so the smaller selection is stored on the model and
                // triggers a recalculation.
                this.SelectedSampleGroups = remaining.ToList<object>();
            }
        }

        private void UpdateVariables()
        {
            if (this.VariableDialogViewModel == null)
            {
                return;
            }

            // Copies the dialog's defined variables into the model.
            this.ModelOrDummy.Variables = this.VariableDialogViewModel.DefinedVariables.ToList();
            this.OnPropertyChanged(() => this.VariableNames);
            this.RequestRecalculation();
        }

        private void OpenVariableDialog()
        {
            // Keeps a second dialog from opening while one is open; a closed dialog is replaced by
            // a new instance.
            if (this.VariableDialogViewModel != null && this.VariableDialogViewModel.IsOpen)
            {
                return;
            }

            this.VariableDialogViewModel = new VariableDialogViewModel(this, this.ViewId, o => this.UpdateVariables()) { Theme = ThemeObject.DefaultInstance.Theme };
            this.OnPropertyChanged(() => this.VariableDialogViewModel);

            // The dialog receives the errors stored under "Variables", or an empty list when there
            // are none.
            if (!this.ValidationErrors.TryGetValue("Variables", out List<ValidationError> errors))
            {
                errors = new List<ValidationError>();
            }

            this.VariableDialogViewModel.Update(this.ModelOrDummy.Variables, errors, this._plateLayout);
            this.VariableDialogViewModel.IsOpen = true;
        }

        private void UpdateCalculatorFormula()
        {
            if (this.CalculatorFormula == null)
            {
                return;
            }

            // A null model formula shows as an empty editor.
            this.CalculatorFormula.Formula = this.ModelOrDummy.Formula ?? string.Empty;
        }

        private void OnCalculatorFormulaChanged()
        {
            var formula = this.CalculatorFormula.Formula;
            // Stops echoes from UpdateCalculatorFormula and notifications that leave the text
            // unchanged.
            if (formula == this.ModelOrDummy.Formula)
            {
                return;
            }

            this.ModelOrDummy.Formula = formula;
            this.OnModelChanged();

            // when the user writes fast the results calculated are wrong, so we introduce a delay.
            this._recalculationTimer.Stop();
            // Removing before adding keeps a single handler attached however many edits arrive;
            // Stop then Start restarts the countdown, so typing continuously for 10 seconds gives
            // one recalculation 2.5 seconds after the last keystroke.
            this._recalculationTimer.Elapsed -= this.RcalculationTimer_Elapsed;
            this._recalculationTimer.Elapsed += this.RcalculationTimer_Elapsed;
            this._recalculationTimer.Interval = RecalculationInterval;
            this._recalculationTimer.Start();
        }

        private void RcalculationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Makes the timer one-shot: it stays stopped and detached until the next formula edit.
            this._recalculationTimer.Stop();
            this._recalculationTimer.Elapsed -= this.RcalculationTimer_Elapsed;

            // Returns to the UI thread before recalculating.
            DispatcherHelper.Execute(() => this.RequestRecalculation());
        }

        private void InitSampleGroup()
        {
            // Keeps an existing selection, and does nothing when the layout has no groups.
            if (this.SelectedSampleGroups.Count > 0 || this.SampleGroups.Count == 0)
            {
                return;
            }

            var firstItem = this.SampleGroups.First();
            // Uses the setter, so the first group by name is stored on the model and, since the
            // selection changed from empty, a recalculation is requested.
            this.SelectedSampleGroups = new List<object> { firstItem };

            this.OnPropertyChanged(() => this.SampleGroups);
        }

        private void UpdateGridColumns()
        {
            // Only the FlashFrequencies column is touched, and it is shown only when the current
            // result item is kinetic.
            var column = this.ResultGrid.Settings.Columns.FirstOrDefault(x => x.DataType == CalculationDataType.FlashFrequencies);
            if (column == null)
            {
                return;
            }

            var kineticSourceDetected = this.ResultItem != null && this.ResultItem.IsKinetic;
            column.IsVisible = kineticSourceDetected;
        }

        private void UpdatePlateViewAvailability(ResultData resultData)
        {
            // With no results at all, the view mode stays selectable.
            if (resultData.Results.Count > 0)
            {
                // The plate view needs at least one result tied to a well or a top-left well.
                var plateViewDataAvailable = resultData.Results.Any(x => x.Well != null || x.TopLeftWell != null);
                if (!plateViewDataAvailable)
                {
                    // Queued at background priority; grid view is forced and switching is
                    // disabled.
                    DispatcherHelper.Execute(() =>
                    {
                        if (this.ViewMode != ResultViewMode.GridView)
                        {
                            this.ViewMode = ResultViewMode.GridView;
                        }
                        this.IsViewModeSelectable = false;
                    }, DispatcherPriority.Background);
                    return;
                }
            }
            DispatcherHelper.Execute(() => this.IsViewModeSelectable = true, DispatcherPriority.Background);
        }

        private void CalculatorFormula_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnCalculatorFormulaChanged();
        }
    }
}
