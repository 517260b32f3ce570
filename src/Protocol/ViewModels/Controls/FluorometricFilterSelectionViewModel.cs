using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.Validations;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    /// <summary>
    /// View model for selecting the fluorometric filter pairs of a measurement step
    /// </summary>
    public class FluorometricFilterSelectionViewModel<TStep> : MultiEntityViewModel<TStep, FluorometricFilterPair>, IFluorometricFilterSelectionViewModel where TStep : FluorometricFilterMeasurementStep
    {
        /// <summary>
        /// Written only by FiltersWavelengthValidationHandler and read by CanEditableEntityBeAdded,
        /// so the add state lags until validation has run; it starts false so nothing can be added
        /// before then.
        /// </summary>
        private bool _isFilterWavelengthValid = false;

        /// <summary>
        /// Initializes a new instance of the FluorometricFilterSelectionViewModel class.
        /// </summary>
        public FluorometricFilterSelectionViewModel(ProtocolStepViewModel<TStep> stepViewModel)
            : base(stepViewModel)
        {
            AvailableFilterPairItems = new List<FluorometricFilterPair>();

            // Errors raised on "Entities" are shown under the "Filters" name, the same name the
            // duplicate wavelength error uses.
            ValidationManager.PropertyMapper.AddPropertyMapping("Entities", "Filters");
            // Runs the wavelength check whenever FilterPairToBeAdded is validated, which keeps
            // _isFilterWavelengthValid current.
            ValidationManager.HandlerEngine.AddValidationHandler("FilterPairToBeAdded", FiltersWavelengthValidationHandler);
        }

        /// <summary>
        /// List of the available Filter Pair combinations which can be added to Entities for multiple/all filters mode
        /// </summary>
        public List<FluorometricFilterPair> AvailableFilterPairItems  
        {  
            get
            {
                return Get<List<FluorometricFilterPair>>();
            }  
            protected set 
            { 
                Set(value); 
                // The list was rebuilt, so a selection from the old list is notified again to make
                // the control re-match it.
                if (FilterPairToBeAdded != null)
                {
                    OnPropertyChanged(() => FilterPairToBeAdded);
                }
                OnPropertyChanged(() => SelectedSingleFilterPair);
            }
        }

        /// <summary>
        /// It stores the new selected FilterPair from the user. After clicked the "add" button, it will be added to Entities.
        /// </summary>
        public FluorometricFilterPair FilterPairToBeAdded
        {  
            get
            {
                return Get<FluorometricFilterPair>();
            }  
            set
            {
                // Compares the add state before and after the change so the notification fires
                // only when the add action turns on or off.
                bool canAddOld = CanEditableEntityBeAdded();
                Set(value);
                bool canAddNew = CanEditableEntityBeAdded();
                if (canAddOld != canAddNew)
                {
                    OnPropertyChanged(() => FilterPairToBeAdded);
                }
            }
        }

        /// <summary>
        /// It stores the single Filter Pair which Selected from Available Filter Pair items.
        /// </summary>
        public FluorometricFilterPair SelectedSingleFilterPair
        {
            get
            {
                // Matches the stored pair to an available item by content, not by reference,
                // because every item built in UpdateAvailableFilters gets a fresh Id and object.
                int index = FindFilterIndex(SingleEntityOrDummy);
                if (index >= 0)
                {
                    // Returns the available list's instance so the selection control can recognise
                    // it as one of its items.
                    return AvailableFilterPairItems[index];
                }
                return null;
            }
            set
            {
                // A null from the control, such as when its item list is being replaced, is
                // ignored so the stored single pair is kept.
                if (value == null)
                {
                    return;
                }

                // The fallback pair from SingleFilterPairOrDefault is replaced straight away, so
                // SingleEntity ends up as the chosen available item itself.
                var singleFilterPair = SingleFilterPairOrDefault;
                singleFilterPair = value;
                SingleEntity = singleFilterPair;

                OnPropertyChanged(nameof(SelectedSingleFilterPair));
            }
        }

        /// <summary>
        /// Get or create a new Single Entity.
        /// </summary>
        private FluorometricFilterPair SingleFilterPairOrDefault
        {
            get
            {
                var singleFilterPair = SingleEntity;
                if (singleFilterPair == null)
                {
                    singleFilterPair = new FluorometricFilterPair();
                    singleFilterPair.Id = Guid.NewGuid();
                }

                return singleFilterPair;
            }
        }

        /// <summary>
        /// Create an EntityToBeAdded.
        /// </summary>
        /// <returns>the new created EntityToBeAdded</returns>
        protected override FluorometricFilterPair CreateEntityToBeAdded()
        {
            FluorometricFilterPair newFilterPair = null;
            // With nothing chosen, falls back to the first available pair, the one with the lowest
            // excitation position; returns null only when no pairs are available.
            FluorometricFilterPair filterPairValue = FilterPairToBeAdded ?? AvailableFilterPairItems.FirstOrDefault();
            if (filterPairValue != null)
            {
                // Copies the values into a new pair with its own Id, so the entity added to the
                // step is never one of the available items.
                newFilterPair = new FluorometricFilterPair
                {
                    Id = Guid.NewGuid(),
                    ExcitationPosition = filterPairValue.ExcitationPosition,
                    ExcitationWavelength = filterPairValue.ExcitationWavelength,
                    EmissionPosition = filterPairValue.EmissionPosition,
                    EmissionWavelength = filterPairValue.EmissionWavelength,
                    ScalingFactorNormal = filterPairValue.ScalingFactorNormal,
                    ScalingFactorSmall = filterPairValue.ScalingFactorSmall
                };
            }
            return newFilterPair;
        }

        /// <summary>
        /// Find the overall index of the filters in AvailableFilterPairItems based on excitation and emission positions and wavelengths
        /// </summary>
        /// <returns>-1 if not in the list</returns>
        protected int FindFilterIndex(FluorometricFilterPair filter, bool emission = true)
        {
            // A false emission argument skips only the empty-list test; FindIndex gives -1 on an
            // empty list anyway.
            if ((emission && AvailableFilterPairItems.Count == 0) || filter == null)
            {
                return -1;
            }

            return AvailableFilterPairItems.FindIndex(x =>
                x.ExcitationPosition == filter.ExcitationPosition
                && x.ExcitationWavelength == filter.ExcitationWavelength
                && x.EmissionPosition == filter.EmissionPosition
                && x.EmissionWavelength == filter.EmissionWavelength);
        }

        /// <summary>
        /// Update the editable entity when the entities has been changed or user selected a new(Edit) item from the List or SelectionResultData
        /// </summary>
        protected override void NotifyEditableEntityChanged()
        {
            var selectedFilterPair = FilterPairToBeAdded;
            if (selectedFilterPair != null)
            {
                OnPropertyChanged(() => FilterPairToBeAdded);
            }

            if (IsSingleEntityMode && SelectedSingleFilterPair != null)
            {
                OnPropertyChanged(() => SelectedSingleFilterPair);
            }
        }

        /// <summary>
        /// Update the EditableEntity's value based on the new value from SelectionResultData or the changed Entities property
        /// </summary>
        protected override void UpdateEditableEntity(FluorometricFilterPair filter)
        {
            if (filter != null)
            {
                int selectedFilterIndex = FindFilterIndex(filter);
                // A pair the instrument no longer offers maps to null and leaves the current
                // selection as it is.
                FluorometricFilterPair selectedFilterPair = selectedFilterIndex < 0 ? null : AvailableFilterPairItems[selectedFilterIndex];
                if (selectedFilterPair != null && IsMultipleEntitiesMode)
                {
                    // Update only in MultiEntityMode
                    FilterPairToBeAdded = selectedFilterPair;
                }
            }
        }

        /// <summary>
        /// Check if selected filter can be added to Entities
        /// </summary>
        protected override bool CanEditableEntityBeAdded()
        {
            FluorometricFilterPair selectedFilterPair = FilterPairToBeAdded;
            // Caps the list at five pairs; at the fifth entry the add action is off whatever the
            // selection is.
            if (selectedFilterPair == null || Entities.Count >= 5)
            {
                return false;
            }

            // Refuses a duplicate by both position and wavelength of excitation and emission, and
            // only in multiple mode. _isFilterWavelengthValid also blocks a pair whose two
            // wavelengths match an entry at other positions, so both checks must pass.
            return !Entities.Any(x =>
                x.ExcitationPosition == selectedFilterPair.ExcitationPosition
                && x.ExcitationWavelength == selectedFilterPair.ExcitationWavelength
                && x.EmissionPosition == selectedFilterPair.EmissionPosition
                && x.EmissionWavelength == selectedFilterPair.EmissionWavelength)
                && IsMultipleEntitiesMode && _isFilterWavelengthValid;
        }

        /// <summary>
        /// Method is invoked when the protocol step is set
        /// </summary>
        protected override void OnProtocolStepSet()
        {
            // Update driven properties
            OnPropertyChanged(() => Entities);
            OnPropertyChanged(() => IsMultipleEntitiesMode);
            OnPropertyChanged(() => IsSingleEntityMode);

            NotifyEditableEntityChanged();
        }

        /// <summary>
        /// Method is invoked when the protocol rules are set
        /// Update all selectable instrument filters
        /// </summary>
        protected override void OnProtocolRulesSet()
        {
            // Runs the base handling before the filters are rebuilt from the new rules.
            base.OnProtocolRulesSet();

            UpdateAvailableFilters();
        }

        #region Override entity handling method
        protected override IEnumerable<FluorometricFilterPair> GetSortedEntities()
        {
            return ModelOrDummy.GetFilters();
        }

        protected override void SetEntities(List<FluorometricFilterPair> entities)
        {
            ModelOrDummy.Filters = entities;
        }
        #endregion

        /// <summary>
        /// Update the filter pairs available from the instrument capability.
        /// </summary>
        private void UpdateAvailableFilters()
        {
            if (ProtocolRules == null)
            {
                // With no rules, the list is emptied so no earlier instrument's pairs stay
                // selectable.
                AvailableFilterPairItems = new List<FluorometricFilterPair>();
                return;
            }

            // Pairs with position 0 on either side are dropped and are never offered.
            var pairs = ProtocolRules.InstrumentCapability.GetFilterPairs(InstrumentModuleType.ExFEmFReader)
                .Where(x => x.ExcitationPosition != 0
                    && x.EmissionPosition != 0).ToList();

            AvailableFilterPairItems = pairs.Select(x => new FluorometricFilterPair
            {
                Id = Guid.NewGuid(),
                ExcitationPosition = x.ExcitationPosition,
                ExcitationWavelength = x.ExcitationWavelength,
                EmissionPosition = x.EmissionPosition,
                EmissionWavelength = x.EmissionWavelength,
                ScalingFactorNormal = x.ScalingFactorNormal,
                ScalingFactorSmall = x.ScalingFactorSmall
            }).OrderBy(x => x.ExcitationPosition).ToList();
        }

        #region Validation Handler
        private List<ValidationError> FiltersWavelengthValidationHandler()
        {
            var errors = new List<ValidationError>();

            // In single mode the wavelength check always passes. In multiple mode a null selection
            // counts as invalid, so nothing can be added until a pair is chosen.
            _isFilterWavelengthValid = !IsMultipleEntitiesMode || (FilterPairToBeAdded != null && !IsEditableWavelengthPairAlreadyAdded(errors));
            //// it add the errors to errors.
            return errors.TakeSingleMostSevere();
        }

        private bool IsEditableWavelengthPairAlreadyAdded(List<ValidationError> errors)
        {
            // Compares wavelengths only, so one wavelength combination at other filter positions
            // still counts as already added.
            var result = Entities.Any(x =>
                    x.ExcitationWavelength == FilterPairToBeAdded.ExcitationWavelength
                    && x.EmissionWavelength == FilterPairToBeAdded.EmissionWavelength);
            if (result)
            {
                errors.Add(new ValidationError
                {
                    Category = ValidationErrorCategory.Protocol,
                    Property = "Filters",
                    Severity = Severity.Error,
                    Message = Resources.SessionModule.ProtocolStepErrorWavelengthPairAlreadyAdded,
                    StepId = EntityViewModel.Id
                });
            }

            return result;
        }
        #endregion
    }
}
