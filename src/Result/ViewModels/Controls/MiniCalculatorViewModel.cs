using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.SessionModule.Result.Utilities;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Controls
{
    /// <summary>Provides a view model for a mini calculator control.</summary>
    public class MiniCalculatorViewModel : ViewModelBase
    {
        private PlateLayout _plateLayout;
        private List<SampleGroup> _sampleGroups; // for sample and replicate symbols

        /// <summary>Initialises a new instance of the Brimerel.MIP.UI.SessionModule.Result.ViewModels.Controls.MiniCalculatorViewModel class.</summary>
        /// <param name="viewId">The unique identifier of the view.</param>
        public MiniCalculatorViewModel(Guid viewId)
            : base(viewId)
        {
            CalculatorFormula = new CalculatorFormulaViewModel(viewId);
            VariableItems = new ObservableCollection<string>();

            RefreshVariablesCommand = new RelayCommand(o => UpdateVariables());
            AddVariableCommand = new RelayCommand(o => AddVariable(), o => CanAddVariable());

        }

        #region Commands

        /// <summary>Gets the refresh variables command.</summary>
        public RelayCommand RefreshVariablesCommand { get; private set; }

        /// <summary>Gets the add variable command.</summary>
        public RelayCommand AddVariableCommand { get; private set; }

        #endregion Commands

        #region View Model Properties

        /// <summary>Gets the calculator formula.</summary>
        public CalculatorFormulaViewModel CalculatorFormula { get; private set; }

        /// <summary>Gets the collection of available variable items.</summary>
        public ObservableCollection<string> VariableItems { get; private set; }

        /// <summary>Gets or sets the selected variable item.</summary>
        public string SelectedVariableItem
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        #endregion View Model Properties

        #region Public Methods

        /// <summary>Resets the view model.</summary>
        /// <param name="layout">The plate layout information.</param>
        public void Reset(PlateLayout layout)
        {
            Reset(layout, null);
        }

        /// <summary>Resets the view model.</summary>
        /// <param name="layout">The plate layout information.</param>
        /// <param name="sampleGroups">The sample group information.</param>
        public void Reset(PlateLayout layout, List<SampleGroup> sampleGroups)
        {
            _plateLayout = layout;
            // The groups are copied so that later changes to the caller's list do not change the
            // symbols offered.
            _sampleGroups = sampleGroups != null ? sampleGroups.ToList() : null;

            // Clearing the selection also turns off AddVariableCommand until a new variable is
            // chosen.
            SelectedVariableItem = null;
        }

        /// <summary>Releases the resources used by this instance.</summary>
        /// <param name="disposing">Indicates whether this instance is being disposed.</param>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    CalculatorFormula.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion Public Methods

        #region Private Methods

        private void UpdateVariables()
        {
            List<string> sampleSymbols = SampleSelectionUtilities.GetSampleAndReplicateSymbols(_plateLayout, _sampleGroups);
            // The collection is replaced rather than refilled, so the change has to be raised by
            // hand for the binding to pick up the new instance.
            VariableItems = new ObservableCollection<string>(sampleSymbols);
            OnPropertyChanged(() => VariableItems);
        }

        private void AddVariable()
        {
            if (SelectedVariableItem == null)
            {
                return;
            }

            // Variables are put into the formula inside square brackets, for example "[S1]", and
            // go in at the cursor like any other symbol.
            string variable = "[" + SelectedVariableItem + "]";
            CalculatorFormula.AddSymbol(variable);
        }

        private bool CanAddVariable()
        {
            return SelectedVariableItem != null;
        }

        #endregion Private Methods
    }
}
