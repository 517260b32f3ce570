/*
 * Drives a dialog for defining custom formula variables. Update loads the existing variables,
 * pairs each with its validation error by list position, and stores the plate layout. The Editing
 * view model builds a new variable, which AddEditedCommand appends once it is valid and its name
 * is unused, and RemoveCommand deletes the item passed as the command parameter. Accept is enabled
 * only while no item carries an error, and DefinedVariables hands the current variables back.
 * Update should run before any add, since new items and the editor reset use the stored layout.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Controls.CustomFormulaVariableDialog
{
    public class VariableDialogViewModel : ChildWindowViewModelBase<bool>
    {
        private readonly CustomFormulaStepViewModel _stepViewModel;
        /// <summary>
        /// The layout from the last Update call, reused for every new item and each editor reset;
        /// it is null before Update.
        /// </summary>
        private PlateLayout _plateLayout;
        public VariableDialogViewModel(CustomFormulaStepViewModel stepViewModel, Guid viewId, Action<bool> variablesDefinedCallback) : base(variablesDefinedCallback, viewId)
        {
            _stepViewModel = stepViewModel;
            VariableItems = new ObservableCollection<VariableItem>();
            Editing = new VariableEditingViewModel(_stepViewModel, viewId);
            AddEditedCommand = new RelayCommand(o =>
            {
                AddEditedItem();
            }, o => CanAdd());
            RemoveCommand = new RelayCommand(o =>
            {
                RemoveVariableItem(o as VariableItem);
            });
        }

        public RelayCommand AddEditedCommand { get; private set; }

        public RelayCommand RemoveCommand { get; private set; }

        public RelayCommand CloseCommand { get; private set; }

        public VariableEditingViewModel Editing { get; private set; }

        public ObservableCollection<VariableItem> VariableItems { get; private set; }

        public VariableItem SelectedItem { get; set; }

        public IList<FormulaVariable> DefinedVariables
        {
            get
            {
                // Builds a new list on each read; the variables are the copies held by the items,
                // not the objects passed to Update.
                return VariableItems.Select(x => x.Variable).ToList();
            }
        }

        public bool HasErrors { get { return VariableItems.Any(x => x.HasErrors); } }

        public void Update(List<FormulaVariable> variables, List<ValidationError> errors, PlateLayout plateLayout)
        {
            _plateLayout = plateLayout;
            Editing.Reset(plateLayout);
            UpdateItems(variables, errors);
        }

        public bool RemoveInvalidDefinedVariable(Guid datasourceStepId)
        {
            // Only the first item whose data source step has the given Id is removed; the return
            // value tells whether one was found.
            var removedVariableItem = VariableItems.FirstOrDefault(x => x.Variable.DataSourceStep != null && x.Variable.DataSourceStep.Id == datasourceStepId);
            if (removedVariableItem == null) return false;
            VariableItems.Remove(removedVariableItem);
            return true;
        }

        public override bool CanExecuteAcceptCommand()
        {
            // Same test as HasErrors, negated: any item carrying an error blocks acceptance.
            return VariableItems.All(x => x.Error == null);
        }

        private void UpdateItems(List<FormulaVariable> variables, List<ValidationError> errors)
        {
            VariableItems.Clear();
            if (variables == null) return;
            for (int i = 0; i < variables.Count; i++)
            {
                var variable = variables[i];
                // Errors are matched by CollectionIndex, the variable's position in the list; when
                // several errors share an index, only the first is attached.
                var error = errors.FirstOrDefault(x => x.CollectionIndex == i);
                VariableItems.Add(new VariableItem(variable, _plateLayout, error));
            }

            OnPropertyChanged(() => HasErrors);
        }

        private void AddEditedItem()
        {
            var variable = Editing.Variable;

            // A variable without an Id gets a fresh one before it is stored.
            if (variable.Id == Guid.Empty) variable.Id = Guid.NewGuid();

            // The item stores its own copy, so later property changes on the editor's variable
            // object do not show in the list.
            var variableItem = new VariableItem(variable, _plateLayout);
            VariableItems.Add(variableItem);
            // Resetting the editor after the add clears the form for the next variable.
            Editing.Reset(_plateLayout);

            OnPropertyChanged(() => HasErrors);
        }

        private void RemoveVariableItem(VariableItem item)
        {
            if (item == null) return;
            VariableItems.Remove(item);
            OnPropertyChanged(() => HasErrors);
        }

        private bool CanAdd()
        {
            // Names must differ by exact, case-sensitive comparison, so "A" and "a" can both be
            // added.
            return Editing.IsValid && VariableItems.All(x => x.Name != Editing.Name);
        }
    }
}
