namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Linq.Expressions;
    using MIP.Reader.Domain;
    using Platform.Domain;
    using Reader.ResultDataStructures;
    using Result.ViewModels.Steps;
    using UI.App.WpfUI.Common.Commands;

    /// <summary>
    /// Parameters for the dose-response step. It manages up to three ED levels, the choice of
    /// maximum value and the sample groups used, and it requests a recalculation on changes.
    /// </summary>
    public class DoseResponseParametersModel : CurveFitParametersModel<DoseResponseStep>, IDoseResponseParameters
    {
        #region fields

        /// <summary>
        /// Is the max assay value used for curve fitting
        /// </summary>
        private bool _useMaximumValue;

        /// <summary>
        /// The _session.
        /// </summary>
        private Session _session;

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CurveFitParametersModel&lt;TStep&gt;" /> class.
        /// </summary>
        /// <param name="step">
        /// the step to be handled
        /// </param>
        /// <param name="wavelengthInfo">
        /// The wavelength info.
        /// </param>
        /// <param name="session">
        /// The current session.
        /// </param>
        /// <param name="requestRecalculation">
        /// request a recalculation of the current user interface.
        /// </param>
        public DoseResponseParametersModel(DoseResponseStep step, WavelengthInfo wavelengthInfo, Session session, Action<int> requestRecalculation)
            : base(step, wavelengthInfo, requestRecalculation)
        {
            this._session = session;

            this.AddEdValueCommand = new RelayCommand(this.AddEdValue, this.CanAddEdValue);
            this.RemoveEdValueCommand = new RelayCommand(this.RemoveEdValue);

            // Called here only to set CanAddNewValue from the current EdValues. This assumes the
            // base constructor has already filled EdValues through Initialize.
            this.CanAddEdValue(null);
            this.SetSampleGroups();
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the command to add another EDValue
        /// </summary>
        public RelayCommand AddEdValueCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the command to remove already defined EDValues.
        /// </summary>
        public RelayCommand RemoveEdValueCommand
        {
            get;
            private set;
        }


        /// <summary>
        /// Gets or sets the list of EDValues.
        /// </summary>
        public ObservableCollection<EdValueModel> EdValues
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets whether the max measured value is used instead of the plateau value.
        /// </summary>
        /// <remarks>If Max. assay value for curvefit is selected by user this 
        /// flag is set to True. Might be necessary to set - for each measured 
        /// sample - if one of the replicates has been excluded from 
        /// curvefit by user interaction.</remarks>
        public bool UseMaximumValue
        {
            get
            {
                return this._useMaximumValue;
            }

            set
            {
                if (value != this._useMaximumValue)
                {
                    this._useMaximumValue = value;
                    // FixUpperAuto is notified because it depends on this flag. The value is also
                    // written through to the step so it is stored.
                    this.OnPropertyChanged(() => this.FixUpperAuto);
                    this.Step.UseMaximumValue = this._useMaximumValue;
                }
            }
        }


        /// <summary>
        /// Gets all sample groups
        /// </summary>
        public IList<SampleGroup> AllSampleGroups
        {
            get
            {
                // Groups are sorted by name, so both the picker and the rebuilt Step.SampleGroups
                // follow name order, whatever order the user selected in.
                return this._session.PlateLayout.SampleGroups.OrderBy(x => x.Name).ToList();
            }
        }

        /// <summary>
        /// Gets or sets additional used sample groups.
        /// </summary>
        public List<object> SelectedSampleGroups
        {
            get
            {
                if (this.Step == null || this.Step.SampleGroups == null)
                {
                    return new List<object>();
                }

                return this.Step.SampleGroups.Cast<object>().ToList();
            }

            set
            {
                bool didGroupsChange = false;

                if (this.Step != null)
                {
                    // Use goldies to remember the previous sample group configuration as selected by the user
                    if (value == null || value.Count == 0)
                    {
                        didGroupsChange = this.Step.SampleGroups != null && this.Step.SampleGroups.Count > 0;
                        this.Step.SampleGroups = new List<SampleGroup>();
                    }
                    else
                    {
                        // Selection is compared by Id, so a different set of instances for the
                        // same groups does not count as a change.
                        var goldies = new HashSet<Guid>(value.Select(s => ((SampleGroup)s).Id));

                        didGroupsChange = this.Step.SampleGroups == null || this.Step.SampleGroups.Count == 0;

                        if (!didGroupsChange)
                        {
                            var stepGroups = new HashSet<Guid>(this.Step.SampleGroups.Select(s => s.Id));
                            if (!goldies.SetEquals(stepGroups))
                            {
                                didGroupsChange = true;
                            }
                        }

                        // Step groups are rebuilt from the session's groups. Selected items that
                        // are not in the session layout are dropped.
                        this.Step.SampleGroups = new List<SampleGroup>(this.AllSampleGroups.Where(x => goldies.Contains(x.Id)));
                    }
                }


                this.OnPropertyChanged("SelectedSampleGroups");

                if (this.Step != null && didGroupsChange)
                {
                    // Recalculation runs only when the set of groups actually changed.
                    // Re-selecting the same groups only raises the property notification.
                    this.RequestRecalculation(int.MinValue);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether adding more EdValues is allowed.
        /// </summary>
        public bool CanAddNewValue
        {
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether DoseResponse step is enabled or not
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Initializes this instance with step-specific values.
        /// </summary>
        protected override void Initialize()
        {
            if (this.Step.UseMaximumValue != null)
            {
                // A missing stored flag defaults to false. Going through the property setter also
                // writes it back to the step.
                this.UseMaximumValue = (bool)this.Step.UseMaximumValue;
            }
            else
            {
                this.UseMaximumValue = false;
            }

            if (this.EdValues == null)
            {
                this.EdValues = new ObservableCollection<EdValueModel>();
            }
            else
            {
                this.EdValues.Clear();
            }

            foreach (var edValue in this.Step.EDValues)
            {
                // Each ED level gets its own model wired to the recalculation request, so editing
                // a value triggers a recalculation.
                this.EdValues.Add(new EdValueModel(edValue, this.RequestRecalculation));
            }
        }

        /// <summary>
        /// Adds a new EDValue to the list and reflects this in the step.
        /// </summary>
        /// <param name="parameter">Ignored.</param>
        private void AddEdValue(object parameter)
        {
            // Checked again here because Execute can be invoked without a prior CanExecute. This
            // also keeps the limit of three levels.
            if (!this.CanAddEdValue(null))
            {
                return;
            }

            // Every new level starts at 1. This can duplicate an existing level, and a duplicate
            // shares one column in the result grid.
            EDValue newValue = new EDValue { Id = Guid.NewGuid(), Enabled = true, Value = this.GetNextEdValue() };

            this.Step.EDValues.Add(newValue);
            this.EdValues.Add(new EdValueModel(newValue, this.RequestRecalculation));

            this.RequestRecalculation(int.MinValue);
        }

        /// <summary>
        /// Gets the next EDValue.
        /// </summary>
        /// <returns>the next EDValue</returns>
        private int GetNextEdValue()
        {
            return 1;
        }

        /// <summary>
        /// Determines whether adding another EDValue is allowed.
        /// </summary>
        /// <param name="parameter">ignored.</param>
        /// <returns>
        /// True, if addition is allowed, false otherwise.
        /// </returns>
        private bool CanAddEdValue(object parameter)
        {
            // This CanExecute check also updates the bound CanAddNewValue flag and raises its
            // change notification as a side effect.
            this.CanAddNewValue = this.EdValues.Count < 3;
            this.OnPropertyChanged(() => this.CanAddNewValue);

            return this.CanAddNewValue;
        }

        /// <summary>
        /// Removes an EDValue from the list and reflects this in the step.
        /// </summary>
        /// <param name="parameter">the EDValueModel to be deleted</param>
        private void RemoveEdValue(object parameter)
        {
            EdValueModel edValue = parameter as EdValueModel;

            if (edValue != null)
            {
                this.Step.EDValues.Remove(edValue.EdValue);
                this.EdValues.Remove(edValue);
                // Removing a level re-enables adding once fewer than three remain.
                this.CanAddEdValue(null);

                this.RequestRecalculation(int.MinValue);
            }
        }

        /// <summary>
        /// Resolves the selected sample groups.
        /// </summary>
        private void SetSampleGroups()
        {
            if (this._session != null)
            {
                // With an empty selection, this runs the setter with an empty list, so the step
                // holds an empty group list rather than none.
                if (this.SelectedSampleGroups.Count == 0)
                {
                    this.SelectedSampleGroups = new List<object>();
                }
                else
                {
                    this.OnPropertyChanged(() => this.SelectedSampleGroups);
                }
            }
            else
            {
                // Without a session, no group can be resolved, so the step's selection is cleared.
                this.Step.SampleGroups = new List<SampleGroup>();
                this.SelectedSampleGroups = this.Step.SampleGroups.Cast<object>().ToList();
            }
        }
    }
}
