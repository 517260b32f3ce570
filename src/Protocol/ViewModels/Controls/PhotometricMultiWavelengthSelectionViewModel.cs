/*
 * Edits the wavelengths of a photometric multi-wavelength step. In single mode the editable
 * wavelength reads and writes the step's one wavelength directly. In multi mode it holds a pending
 * value that AddEntityCommand turns into a new entry, up to five entries. A validation handler on
 * EditableWavelength flags duplicates in multi mode and out-of-range excitation wavelengths. Its
 * result also decides whether adding is allowed.
 */
using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.Validations;
using Brimerel.MIP.UI.SessionModule.Protocol.Helpers;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    public class PhotometricMultiWavelengthSelectionViewModel<T> :
                      MultiWavelengthViewModel<T, PhotometricWavelength>,
                      IPhotometricMultiWavelengthSelectionViewModel
        where T : PhotometricMultiWavelengthMeasurementStep
    {
        /// <summary>
        /// Pending value, used only in multi mode.
        /// </summary>
        private int _editableWavelength;
        /// <summary>
        /// Written only by WavelengthValidationHandler; false until the handler has run.
        /// </summary>
        private bool _isEditableWavelengthValid;
        private IDictionary<string, List<ValidationError>> _internalErrors = new Dictionary<string, List<ValidationError>>();

        public PhotometricMultiWavelengthSelectionViewModel(ProtocolStepViewModel<T> stepViewModel)
            : base(stepViewModel)
        {
            // Maps Entities to the model's Wavelengths so errors on the list show on this control.
            ValidationManager.PropertyMapper.AddPropertyMapping("Entities", "Wavelengths");

            ValidationManager.HandlerEngine.AddValidationHandler(EditableWavelengthPropertyName,
                                                     new PropertyValidator<ValidationError>.ValidationHandler(WavelengthValidationHandler));
        }

        private string EditableWavelengthPropertyName
        {
            get
            {
                return "EditableWavelength";
            }
        }

        public int EditableWavelength
        {
            get
            {
                if (!IsMultipleEntitiesMode)
                {
                    // With an empty list the dummy entity supplies its default wavelength.
                    return SingleEntityOrDummy.Wavelength;
                }

                return _editableWavelength;
            }

            set
            {
                if (IsMultipleEntitiesMode)
                {
                    _editableWavelength = value;
                }
                else
                {
                    // Writing through SingleEntity replaces the whole list with this one entity,
                    // so an empty list gains one entry.
                    var wavelength = SingleEntityOrDummy;
                    wavelength.Wavelength = value;
                    SingleEntity = wavelength;
                }

                OnPropertyChanged();
            }
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void NotifyEditableEntityChanged()
        {
            OnPropertyChanged(() => EditableWavelength);
        }

        protected override void UpdateEditableEntity(PhotometricWavelength wavelength)
        {
            EditableWavelength = wavelength.Wavelength;
        }

        protected override PhotometricWavelength CreateEntityToBeAdded()
        {
            var newWavelength = new PhotometricWavelength();
            newWavelength.Id = Guid.NewGuid();
            // The new entry takes the pending value, not the single-mode value.
            newWavelength.Wavelength = _editableWavelength;
            return newWavelength;
        }

        protected override bool CanEditableEntityBeAdded()
        {
            // Example: with five entries already present, adding is refused even for a valid
            // value.
            return _isEditableWavelengthValid && Entities.Count < 5;
        }

        protected override IEnumerable<PhotometricWavelength> GetSortedEntities()
        {
            return ModelOrDummy.GetWavelengths();
        }

        protected override void SetEntities(List<PhotometricWavelength> entities)
        {
            ModelOrDummy.Wavelengths = entities;
        }

        private List<ValidationError> WavelengthValidationHandler()
        {
            if (IsValidationDisabled)
            {
                return new List<ValidationError>();
            }

            List<ValidationError> errors = new List<ValidationError>();
            // Duplicates are checked only in multi mode. Example: entries 405 and 450 with an
            // editable value of 450 gives invalid.
            bool isValid = !IsMultipleEntitiesMode || Entities.All(x => x.Wavelength != EditableWavelength);
            if (!isValid)
            {
                errors.Add(new ValidationError() { 
                                Category = ValidationErrorCategory.PropertySemantic,
                                Property = "Wavelengths",
                                Severity = Severity.Invalid,
                                Message = Resources.SessionModule.ProtocolStepErrorWavelengthAlreadyAdded,
                                StepId = EntityViewModel.Id
                });
            }

            // The &= keeps a duplicate failure even when the range check passes; range errors are
            // appended to the same list.
            isValid &= ValidationUtils.IsExcitationWavelengthValid(ProtocolRules, Model, EditableWavelength, null, errors);
            _isEditableWavelengthValid = isValid;
            // Only the most severe error is reported.
            return errors.TakeSingleMostSevere();
        }
    }
}
