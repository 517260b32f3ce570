/*
 * Shows one formula variable as a row of the variable dialog. It keeps its own copy of the
 * variable and derives the row's name, the source step name and a readable description of field,
 * sample or replicate, and wavelengths. It reports an optional validation error through
 * INotifyDataErrorInfo. Assigning Variable recomputes the cached well description and raises
 * change notifications for the displayed texts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.Resources;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Controls.CustomFormulaVariableDialog
{
    public class VariableItem : ViewModelBase, INotifyDataErrorInfo
    {
        private PlateLayout _plateLayout;
        /// <summary>
        /// Chains to the three-argument constructor with no error, then sets the layout and copies
        /// the variable again, which triggers a second Update.
        /// </summary>
        public VariableItem(FormulaVariable variable, PlateLayout plateLayout) : this(variable, plateLayout, null)
        {
            _plateLayout = plateLayout;
            CloneVariable(variable);
        }

        public VariableItem(FormulaVariable variable, PlateLayout plateLayout, ValidationError error) : base(Guid.Empty)
        {
            // The layout must be set before CloneVariable, because the Variable setter calls
            // Update, which reads _plateLayout to find the well.
            _plateLayout = plateLayout;
            CloneVariable(variable);
            Error = error;
            OnPropertyChanged(() => Error);
            OnPropertyChanged(() => HasErrors);
            // Raises ErrorsChanged only if a handler is already attached.
            if (ErrorsChanged != null) ErrorsChanged.Invoke(this, new DataErrorsChangedEventArgs("Error"));
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Error is assigned only in the constructor, so this value is fixed for the item's
        /// lifetime.
        /// </summary>
        public bool HasErrors { get { return Error != null; } }

        public FormulaVariable Variable
        {
            get { return Get<FormulaVariable>(); }
            private set
            {
                Set(value);
                // Each assignment refreshes WellDescription and notifies Name, StepName and Value.
                Update();
            }
        }

        public ValidationError Error { get; private set; }

        public string Name { get { return Variable.Name; } }
        public string StepName
        {
            get
            {
                // A variable without a data source step shows an empty step name.
                if (Variable.DataSourceStep == null) return String.Empty;
                return Variable.DataSourceStep.Name;
            }
        }
        /// <summary>
        /// Rebuilt on every read: the field and sample part comes first, then any wavelength part.
        /// </summary>
        public string Value
        {
            get
            {
                string description = string.Empty;
                AddFieldAndSampleDescription(ref description);
                AddWavelengthDescription(ref description);
                return description;
            }
        }

        /// <summary>
        /// Cached; it changes only when Update runs, not when the layout's wells change.
        /// </summary>
        private string WellDescription { get; set; }
        private ResultField Field => Variable.Field;

        private string Wavelength
        {
            get
            {
                // Example: emission 520 and excitation 485 give "520/485"; with only emission set
                // the result is "520" and no slash is added.
                string emissionWL = Variable.EmissionWavelength.HasValue ? Variable.EmissionWavelength.ToString() : string.Empty;
                string excitationWL = Variable.ExcitationWavelength.HasValue ? Variable.ExcitationWavelength.ToString() : string.Empty;
                string slash = string.IsNullOrEmpty(emissionWL) || string.IsNullOrEmpty(excitationWL) ? string.Empty : "/";
                return emissionWL + slash + excitationWL;
            }
        }

        public void Update()
        {
            WellDescription = GetWellDescription();
            OnPropertyChanged(() => Name);
            OnPropertyChanged(() => StepName);
            OnPropertyChanged(() => Value);
        }

        /// <summary>
        /// Returns the same single error for every property name, or an empty list when there is
        /// none.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (Error == null) return new List<ValidationError>();
            return new List<ValidationError> { Error };
        }

        private void CloneVariable(FormulaVariable variable)
        {
            // Copies the listed properties onto a new FormulaVariable, so reassigning properties
            // on the passed-in variable afterwards does not change this item.
            var clone = new FormulaVariable();
            clone.Id = variable.Id;
            clone.Name = variable.Name;
            clone.DataSourceStep = variable.DataSourceStep;
            clone.Field = variable.Field;
            clone.Sample = variable.Sample;
            clone.Replicate = variable.Replicate;
            clone.EmissionWavelength = variable.EmissionWavelength;
            clone.ExcitationWavelength = variable.ExcitationWavelength;
            Variable = clone;
        }

        private string GetWellDescription()
        {
            // Returns empty unless there is a layout, a variable, a sample and a replicate.
            if (_plateLayout == null || Variable == null || Variable.Sample == null || Variable.Replicate == null) return string.Empty;
            // Takes the first well whose replicate has the same Id as the variable's replicate; no
            // match returns empty below.
            var well = _plateLayout.GetAllWells().Where(x => x.Replicate != null && x.Replicate.Id == Variable.Replicate.Id).FirstOrDefault();
            var wellCoordinate = well?.GetCoordinate();
            if (wellCoordinate == null) return string.Empty;

            return CommonHelpers.GetWellAddress(wellCoordinate.Y, wellCoordinate.Y + 1, wellCoordinate.X);
        }

        private void AddFieldAndSampleDescription(ref string description)
        {
            // Three cases: no sample means all samples, a sample without a replicate describes
            // that sample, and a replicate adds WellDescription. In each case, Field equal to
            // NoField selects the text that names no field.
            if (Variable.Sample == null)
            {
                description += Variable.Field != ResultField.NoField ? string.Format(Resources.SessionModule.CustomFormulaVariableOfEachSampleValue, Variable.Field.ToString()) : Resources.SessionModule.CustomFormulaVariableAllSamplesValue;
            }
            else if (Variable.Replicate == null)
            {
                description += Variable.Field != ResultField.NoField ? string.Format(Resources.SessionModule.CustomFormulaVariableOfSampleValue, Variable.Field.ToString(), Variable.Sample.Name) :
                                                                   string.Format(Resources.SessionModule.CustomFormulaVariableSampleAverageValue, Variable.Sample.Name);
            }
            else
            {
                description += Variable.Field != ResultField.NoField ? string.Format(Resources.SessionModule.CustomFormulaVariableOfReplicateValue, Variable.Field.ToString(), WellDescription, Variable.Sample.Name) :
                                                                   string.Format(Resources.SessionModule.CustomFormulaVariableReplicateValue, WellDescription, Variable.Sample.Name);
            }
        }

        private void AddWavelengthDescription(ref string description)
        {
            // Nothing is appended when neither wavelength is set; otherwise a space separates this
            // part from the sample text.
            if (!Variable.EmissionWavelength.HasValue && !Variable.ExcitationWavelength.HasValue) return;
            description += " ";
            if (Variable.EmissionWavelength.HasValue && Variable.ExcitationWavelength.HasValue)
            {
                // The format receives excitation first, then emission, when both are set.
                description += string.Format(Resources.SessionModule.CustomFormulaVariableEmissionAndExcitationWavelength, Variable.ExcitationWavelength.Value,
                    Variable.EmissionWavelength.Value);
            }
            else
            {
                // When only one wavelength is set, whichever one has a value fills the
                // single-wavelength text.
                description += string.Format(Resources.SessionModule.CustomFormulaVariableWavelength, Variable.EmissionWavelength.HasValue ? Variable.EmissionWavelength.Value :
                                                                                          Variable.ExcitationWavelength.Value);
            }
        }
    }
}
