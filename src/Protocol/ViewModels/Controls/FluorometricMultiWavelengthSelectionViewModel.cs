/*
 * Edits the list of excitation/emission wavelength pairs of a fluorometric multi-wavelength
 * measurement step, and the single pair when the view is not in multiple-entities mode. In
 * multiple-entities mode the two editable values live in private fields until the base class adds
 * them as a new pair; otherwise they are read from and written straight to the single entity. Each
 * wavelength setter runs the validation handler of the other wavelength, because both handlers
 * judge the two values together. The handlers record validity flags that decide, together with a
 * cap on the list size, whether a pair may be added. The list itself is read from and stored in
 * the model's Wavelengths.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Protocol.Helpers;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    internal class FluorometricMultiWavelengthSelectionViewModel<T> : MultiWavelengthViewModel<T, FluorometricWavelengthPair>,
        IFluorometricMultiWavelengthSelectionViewModel where T : FluorometricMultiWLMeasurementStep
    {
        /// <summary>
        /// Pending pair values, used only in multiple-entities mode; CreateEntityToBeAdded copies
        /// them into the new pair.
        /// </summary>
        int _editableEmissionWavelength;
        int _editableExcitationWavelength;

        /// <summary>
        /// Written only by the validation handlers and read by CanEditableEntityBeAdded, so adding
        /// stays blocked until both handlers have run and passed.
        /// </summary>
        bool _isEditableEmissionWavelengthValid;
        bool _isEditableExcitationWavelengthValid;

        public FluorometricMultiWavelengthSelectionViewModel(ProtocolStepViewModel<T> stepViewModel)
            : base(stepViewModel)
        {
            // Links the Entities collection to the "Wavelengths" name that the duplicate-pair
            // error below uses as its Property.
            ValidationManager.PropertyMapper.AddPropertyMapping("Entities", "Wavelengths");
            ValidationManager.HandlerEngine.AddValidationHandler("EditableEmissionWavelength", EmissionWavelengthValidationHandler);
            ValidationManager.HandlerEngine.AddValidationHandler("EditableExcitationWavelength", ExcitationWavelengthValidationHandler);
        }

        #region Properties

        public int EditableEmissionWavelength
        {
            get
            {
                // In single mode the value comes from the one existing pair, so the field is
                // ignored.
                return IsMultipleEntitiesMode
                           ? _editableEmissionWavelength
                           : SingleEntityOrDummy.EmissionWavelength;
            }

            set
            {
                if (IsMultipleEntitiesMode)
                {
                    _editableEmissionWavelength = value;
                }
                else
                {
                    // The pair is changed and then assigned back through SingleEntity so that the
                    // change goes through that property's setter.
                    var wavelengths = SingleEntityOrDummy;
                    wavelengths.EmissionWavelength = value;
                    SingleEntity = wavelengths;
                }

                OnPropertyChanged(() => EditableEmissionWavelength);
                // Excitation limits are checked against the emission value, so changing emission
                // must re-check excitation too.
                ValidationManager.HandlerEngine.RunValidationHandler(
                    PropertyHelper.GetPropertyName(() => EditableExcitationWavelength));
            }
        }

        public int EditableExcitationWavelength
        {
            get
            {
                return IsMultipleEntitiesMode
                           ? _editableExcitationWavelength
                           : SingleEntityOrDummy.ExcitationWavelength;
            }

            set
            {
                if (IsMultipleEntitiesMode)
                {
                    _editableExcitationWavelength = value;
                }
                else
                {
                    var wavelengths = SingleEntityOrDummy;
                    wavelengths.ExcitationWavelength = value;
                    SingleEntity = wavelengths;
                }

                OnPropertyChanged(() => EditableExcitationWavelength);
                OnModelChanged();
                // Mirror of the emission setter: a new excitation value can change whether the
                // emission value is valid.
                ValidationManager.HandlerEngine.RunValidationHandler(
                    PropertyHelper.GetPropertyName(() => EditableEmissionWavelength));
            }
        }

        #endregion  Properties  

        #region Implementation of MultiEntityViewModel<Reader.Domain.FluorometricMultiWLMeasurementStep,FluorometricMultiWLMeasurementStep>

        /// <summary>
        /// Reads the fields rather than the properties, so it reflects what the user typed in
        /// multiple-entities mode; every added pair gets a fresh Guid.
        /// </summary>
        protected override FluorometricWavelengthPair CreateEntityToBeAdded()
        {
            return new FluorometricWavelengthPair
                {
                    Id = System.Guid.NewGuid(),
                    ExcitationWavelength = _editableExcitationWavelength,
                    EmissionWavelength = _editableEmissionWavelength
                };
        }

        protected override void NotifyEditableEntityChanged()
        {
            OnPropertyChanged(() => EditableExcitationWavelength);
            OnPropertyChanged(() => EditableEmissionWavelength);
        }

        /// <summary>
        /// Goes through the public setters, so each assignment stores the value for the current
        /// mode and runs the other wavelength's handler; the last assignment runs the excitation
        /// handler with both new values in place.
        /// </summary>
        protected override void UpdateEditableEntity(FluorometricWavelengthPair wavelength)
        {
            EditableExcitationWavelength = wavelength.ExcitationWavelength;
            EditableEmissionWavelength = wavelength.EmissionWavelength;
        }

        protected override bool CanEditableEntityBeAdded()
        {
            // Caps the list at five pairs: with five entries this returns false even when both
            // wavelengths are valid.
            return _isEditableEmissionWavelengthValid && _isEditableExcitationWavelengthValid && Entities.Count < 5;
        }

        protected override IEnumerable<FluorometricWavelengthPair> GetSortedEntities()
        {
            return ModelOrDummy.GetWavelengths();
        }

        protected override void SetEntities(List<FluorometricWavelengthPair> entities)
        {
            ModelOrDummy.Wavelengths = entities;
        }

        #endregion Implementation of MultiEntityViewModel<Reader.Domain.FluorometricMultiWLMeasurementStep,FluorometricMultiWLMeasurementStep>

        #region Private Interface

        /// <summary>
        /// In multiple-entities mode the duplicate check runs first and may add an error; the
        /// limits check runs anyway because of &amp;=, so the list can hold several errors, of
        /// which only the most severe is returned. In single mode no duplicate check is made.
        /// </summary>
        List<ValidationError> ExcitationWavelengthValidationHandler()
        {
            var errors = new List<ValidationError>();
            var isValid = !IsMultipleEntitiesMode || !IsEditableWavelengthPairAlreadyAdded(errors);
            isValid &= ValidationUtils.IsExcitationWavelengthValid(
                          ProtocolRules, Model, EditableExcitationWavelength, EditableEmissionWavelength, errors);
            _isEditableExcitationWavelengthValid = isValid;

            return errors.TakeSingleMostSevere();
        }

        List<ValidationError> EmissionWavelengthValidationHandler()
        {
            var errors = new List<ValidationError>();
            var isValid = !IsMultipleEntitiesMode || !IsEditableWavelengthPairAlreadyAdded(errors);
            isValid &= ValidationUtils.IsEmissionWavelengthValid(
                          ProtocolRules, Model, EditableEmissionWavelength, EditableExcitationWavelength, errors);
            _isEditableEmissionWavelengthValid = isValid;

            return errors.TakeSingleMostSevere();
        }

        /// <summary>
        /// Matches on both wavelengths: with a stored pair of 485/535, editing 485/535 reports a
        /// duplicate, but 485/520 does not.
        /// </summary>
        bool IsEditableWavelengthPairAlreadyAdded(List<ValidationError> errors)
        {
            var exists =
                Entities.Any(
                    x =>
                    x.EmissionWavelength == EditableEmissionWavelength && x.ExcitationWavelength == EditableExcitationWavelength);

            if (exists)
            {
                errors.Add(new ValidationError
                   {
                       Category = ValidationErrorCategory.BusinessRule,
                       Property = "Wavelengths",
                       Severity = Severity.Error,
                       Message = SessionModule.Resources.SessionModule.ProtocolStepErrorWavelengthPairAlreadyAdded,
                       StepId = EntityViewModel.Id
                   });
            }

            return exists;
        }

        #endregion Private Interface
    }
}
