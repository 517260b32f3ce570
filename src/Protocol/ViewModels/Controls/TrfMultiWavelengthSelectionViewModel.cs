/*
 * Edits a step's list of TRF wavelength pairs. Each pair has an excitation wavelength, an emission
 * wavelength, a delay and an integration time, and the list holds at most five pairs. In
 * multiple-entities mode the four Editable properties hold a draft in private fields, and
 * CreateEntityToBeAdded builds a new pair from that draft. In the other mode they read and write
 * the single pair directly. Each setter reruns the validation handler of its partner field,
 * because each check takes both values: excitation pairs with emission, delay with integration.
 * The handlers store their outcome in flags that CanEditableEntityBeAdded combines. Delay and
 * integration limits are reloaded from the rules whenever the step or the rules are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Protocol.Helpers;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    internal class TrfMultiWavelengthSelectionViewModel<T> : MultiWavelengthViewModel<T, TRFWavelengthPair>, ITrfMultiWavelengthSelectionViewModel
        where T : TRFMultiWLMeasurementStep
    {
        private int _editableEmissionWavelength;
        private int _editableExcitationWavelength;
        private int _editableDelayTime;
        private int _editableIntegrationTime;

        private bool _isEditableEmissionWavelengthValid;
        private bool _isEditableExcitationWavelengthValid;
        private bool _isEditableDelayTimeValid;
        private bool _isEditableIntegrationTimeValid;

        private int _delayTimeMin;
        private int _delayTimeMax;
        private int _integrationTimeMin;
        private int _integrationTimeMax;

        public TrfMultiWavelengthSelectionViewModel(ProtocolStepViewModel<T> stepViewModel)
            : base(stepViewModel)
        {
            // Links the Entities property to the name "Wavelengths". That name is the step's list
            // property and the property named by the duplicate-pair error below.
            ValidationManager.PropertyMapper.AddPropertyMapping(nameof(Entities), "Wavelengths");
            ValidationManager.HandlerEngine.AddValidationHandler(nameof(EditableEmissionWavelength), EmissionWavelengthValidationHandler);
            ValidationManager.HandlerEngine.AddValidationHandler(nameof(EditableExcitationWavelength), ExcitationWavelengthValidationHandler);
            ValidationManager.HandlerEngine.AddValidationHandler(nameof(EditableDelayTime), DelayValidationHandler);
            ValidationManager.HandlerEngine.AddValidationHandler(nameof(EditableIntegrationTime), IntegrationValidationHandler);
        }

        public int EditableEmissionWavelength
        {
            get { return IsMultipleEntitiesMode ? _editableEmissionWavelength : SingleEntityOrDummy.EmissionWavelength; }
            set
            {
                // In multiple-entities mode only the draft field changes, and the list stays
                // untouched until a pair is added.
                if (IsMultipleEntitiesMode)
                    _editableEmissionWavelength = value;
                else
                {
                    // Assigning the pair back to SingleEntity routes the change through that
                    // property's setter.
                    var wlPair = SingleEntityOrDummy;
                    wlPair.EmissionWavelength = value;
                    SingleEntity = wlPair;
                }

                OnPropertyChanged(nameof(EditableEmissionWavelength));
                // Emission validity is checked against the excitation value, so the excitation
                // handler reruns with the new emission value.
                ValidationManager.HandlerEngine.RunValidationHandler(PropertyHelper.GetPropertyName(() => EditableExcitationWavelength));
            }
        }

        public int EditableExcitationWavelength
        {
            get { return IsMultipleEntitiesMode ? _editableExcitationWavelength : SingleEntityOrDummy.ExcitationWavelength; }
            set
            {
                if (IsMultipleEntitiesMode)
                    _editableExcitationWavelength = value;
                else
                {
                    var wlPair = SingleEntityOrDummy;
                    wlPair.ExcitationWavelength = value;
                    SingleEntity = wlPair;
                }

                OnPropertyChanged(nameof(EditableExcitationWavelength));
                OnModelChanged();
                ValidationManager.HandlerEngine.RunValidationHandler(PropertyHelper.GetPropertyName(() => EditableEmissionWavelength));
            }
        }

        public int EditableDelayTime
        {
            get { return IsMultipleEntitiesMode ? _editableDelayTime : SingleEntityOrDummy.Delay; }
            set
            {
                if (IsMultipleEntitiesMode)
                    _editableDelayTime = value;
                else
                {
                    var wlPair = SingleEntityOrDummy;
                    wlPair.Delay = value;
                    SingleEntity = wlPair;
                }

                OnPropertyChanged(nameof(EditableDelayTime));
                // Delay is validated together with integration, so the integration handler reruns
                // here, and the integration setter does the reverse.
                ValidationManager.HandlerEngine.RunValidationHandler(PropertyHelper.GetPropertyName(() => EditableIntegrationTime));
            }
        }

        public int EditableIntegrationTime
        {
            get { return IsMultipleEntitiesMode ? _editableIntegrationTime : SingleEntityOrDummy.Integration; }
            set
            {
                if (IsMultipleEntitiesMode)
                    _editableIntegrationTime = value;
                else
                {
                    var wlPair = SingleEntityOrDummy;
                    wlPair.Integration = value;
                    SingleEntity = wlPair;
                }

                OnPropertyChanged(nameof(EditableIntegrationTime));
                ValidationManager.HandlerEngine.RunValidationHandler(PropertyHelper.GetPropertyName(() => EditableDelayTime));
            }
        }

        public int DelayTimeMin
        {
            get { return _delayTimeMin; }
            set
            {
                // Each limit setter returns early on an unchanged value, so reloading identical
                // limits raises no notifications.
                if (value == _delayTimeMin) return;
                _delayTimeMin = value;
                OnPropertyChanged(() => DelayTimeMin);
            }
        }

        public int DelayTimeMax
        {
            get { return _delayTimeMax; }
            set
            {
                if (value == _delayTimeMax) return;
                _delayTimeMax = value;
                OnPropertyChanged(() => DelayTimeMax);
            }
        }

        public int IntegrationTimeMin
        {
            get { return _integrationTimeMin; }
            set
            {
                if (value == _integrationTimeMin) return;
                _integrationTimeMin = value;
                OnPropertyChanged(() => IntegrationTimeMin);
            }
        }

        public int IntegrationTimeMax
        {
            get { return _integrationTimeMax; }
            set
            {
                if (value == _integrationTimeMax) return;
                _integrationTimeMax = value;
                OnPropertyChanged(() => IntegrationTimeMax);
            }
        }

        /// <summary>
        /// Builds the pair only from the draft fields, so it reflects what the user typed in
        /// multiple-entities mode. Each new pair gets a fresh Guid.
        /// </summary>
        protected override TRFWavelengthPair CreateEntityToBeAdded()
        {
            var newEntity = new TRFWavelengthPair 
            {
                Id = Guid.NewGuid(), 
                ExcitationWavelength = _editableExcitationWavelength,
                EmissionWavelength = _editableEmissionWavelength,
                Delay = _editableDelayTime,
                Integration = _editableIntegrationTime
            };

            return newEntity;
        }

        protected override void NotifyEditableEntityChanged()
        {
            OnPropertyChanged(() => EditableExcitationWavelength);
            OnPropertyChanged(() => EditableEmissionWavelength);
            OnPropertyChanged(() => EditableDelayTime);
            OnPropertyChanged(() => EditableIntegrationTime);
        }

        /// <summary>
        /// Goes through the public setters, so in multiple-entities mode loading a pair into the
        /// draft also reruns the partner validation handlers.
        /// </summary>
        protected override void UpdateEditableEntity(TRFWavelengthPair wavelength)
        {
            EditableExcitationWavelength = wavelength.ExcitationWavelength;
            EditableEmissionWavelength = wavelength.EmissionWavelength;
            EditableDelayTime = wavelength.Delay;
            EditableIntegrationTime = wavelength.Integration;
        }

        protected override bool CanEditableEntityBeAdded()
        {
            // The four flags start false and become true only after their handlers have run and
            // passed. The count limit allows a fifth pair when four exist and blocks any more at
            // five.
            return _isEditableExcitationWavelengthValid && _isEditableEmissionWavelengthValid && _isEditableDelayTimeValid && _isEditableIntegrationTimeValid && Entities.Count < 5;
        }

        protected override void OnProtocolStepSet()
        {
            base.OnProtocolStepSet();
            UpdateDelayAndIntegrationLimits();
        }

        protected override IEnumerable<TRFWavelengthPair> GetSortedEntities()
        {
            return ModelOrDummy.GetWavelengths();
        }

        protected override void SetEntities(List<TRFWavelengthPair> entities)
        {
            ModelOrDummy.Wavelengths = entities;
        }

        protected override void OnProtocolRulesSet()
        {
            base.OnProtocolRulesSet();
            UpdateDelayAndIntegrationLimits();
        }

        private List<ValidationError> ExcitationWavelengthValidationHandler()
        {
            var errors = new List<ValidationError>();
            // In single-entity mode the duplicate check is skipped. The &= still calls the
            // wavelength check after a duplicate is found, so both errors are collected and
            // TakeSingleMostSevere returns one of them.
            var valid = !IsMultipleEntitiesMode || !IsEditableWavelengthPairAlreadyAdded(errors);
            valid &= ValidationUtils.IsExcitationWavelengthValid(ProtocolRules, Model, EditableExcitationWavelength, EditableEmissionWavelength, errors);
            _isEditableExcitationWavelengthValid = valid;
            return errors.TakeSingleMostSevere();

        }

        private List<ValidationError> EmissionWavelengthValidationHandler()
        {
            var errors = new List<ValidationError>();
            var valid = !IsMultipleEntitiesMode || !IsEditableWavelengthPairAlreadyAdded(errors);
            valid &= ValidationUtils.IsEmissionWavelengthValid(ProtocolRules, Model, EditableEmissionWavelength, EditableExcitationWavelength, errors);
            _isEditableEmissionWavelengthValid = valid;
            return errors.TakeSingleMostSevere();
        }

        private List<ValidationError> DelayValidationHandler()
        {
            // With no model the handler returns null and leaves the delay flag at its last value.
            if (Model == null)
                return null;

            var errors = new List<ValidationError>();
            // The result comes from the rules and the step id, checking the delay together with
            // the current integration time.
            _isEditableDelayTimeValid = ValidationUtils.IsDelayValid(ProtocolRules, Model.Id, EditableDelayTime, EditableIntegrationTime, errors);
            return errors.TakeSingleMostSevere();
        }

        private List<ValidationError> IntegrationValidationHandler()
        {
            if (Model == null)
                return null;

            var errors = new List<ValidationError>();
            _isEditableIntegrationTimeValid = ValidationUtils.IsIntegrationValid(ProtocolRules, Model.Id, EditableIntegrationTime, EditableDelayTime, errors);
            return errors.TakeSingleMostSevere();
        }

        /// <summary>
        /// Reloaded on both step and rule changes, so the view's bounds follow whichever arrives
        /// last.
        /// </summary>
        private void UpdateDelayAndIntegrationLimits()
        {
            int delayMin;
            int delayMax;
            int integrationMin;
            int integrationMax;

            ValidationUtils.GetDelayAndIntegrationLimits(ProtocolRules, out delayMin, out delayMax, out integrationMin, out integrationMax);
            DelayTimeMin = delayMin;
            DelayTimeMax = delayMax;
            IntegrationTimeMin = integrationMin;
            IntegrationTimeMax = integrationMax;
        }

        private bool IsEditableWavelengthPairAlreadyAdded(List<ValidationError> errors)
        {
            // Only the two wavelengths are compared; a pair with the same excitation and emission
            // but a different delay or integration still counts as a duplicate. For example,
            // editing 340/615 while 340/615 is already listed fails.
            var isAdded = Entities.Any(x => x.EmissionWavelength == EditableEmissionWavelength && x.ExcitationWavelength == EditableExcitationWavelength);
            if (isAdded)
            {
                var badWl = new ValidationError
                {
                    Category = ValidationErrorCategory.Invalid,
                    Property = "Wavelengths",
                    Severity = Severity.Error,
                    Message = Resources.SessionModule.ProtocolStepErrorWavelengthPairAlreadyAdded,
                    StepId = EntityViewModel.Id
                };
                errors.Add(badWl);
            }
            return isAdded;
        }
    }
}
