/*
 * Builds the list of luminometric emission filters the instrument offers and lets the user add up
 * to five of them to the step's filter list. UpdateAvailableFilters fills AvailableFilterItems
 * from the instrument's emission filters, or from its filter pairs, depending on
 * CapabilityKnowledge.IsFilterPairs. CreateEntityToBeAdded copies the selected or first available
 * item, and CanEditableEntityBeAdded decides whether the add is allowed. The wavelength validation
 * handler registered in the constructor is the only writer of _isFilterWavelengthValid, so adding
 * stays blocked until that handler has run for the current selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.Validations;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

using Filter = Brimerel.MIP.Reader.Domain.LuminometricFilter;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    public class LuminometricMultiFilterSelectionViewModel<TStep> : MultiFilterViewModel<TStep, Filter>, ILuminometricMultiFilterSelectionViewModel
        where TStep : LuminometricMeasurementStep
    {
        /// <summary>
        /// Result of the last wavelength validation run. It starts false, so
        /// CanEditableEntityBeAdded refuses until FiltersWavelengthValidationHandler has run.
        /// </summary>
        private bool _isFilterWavelengthValid;

        public LuminometricMultiFilterSelectionViewModel(ProtocolStepViewModel<TStep> stepViewModel)
            : base(stepViewModel)
        {
            AvailableFilterItems = new List<Filter>();
            // Ties the view model's Entities collection to the model's Filters property, which
            // SetEntities writes, so validation on one maps to the other.
            ValidationManager.PropertyMapper.AddPropertyMapping("Entities", "Filters");
            // Runs the wavelength check whenever FilterItemToBeAdded is validated. This keeps
            // _isFilterWavelengthValid in step with the current selection.
            ValidationManager.HandlerEngine.AddValidationHandler("FilterItemToBeAdded", FiltersWavelengthValidationHandler);
        }

        protected override Filter CreateEntityToBeAdded()
        {
            // With no explicit selection, the first available filter is used. An empty list yields
            // null and nothing is created.
            Filter selectedFilter = FilterItemToBeAdded ?? AvailableFilterItems.FirstOrDefault();
            if (selectedFilter == null)
            {
                return null;
            }

            // A new object is built so the added entity is not the same instance as the entry in
            // AvailableFilterItems. The Id is carried over from the selected item.
            var newFilter = new Filter
            {
                Id = selectedFilter.Id,
                Name = selectedFilter.Name,
                FilterPosition = selectedFilter.FilterPosition,
                Wavelength = selectedFilter.Wavelength,
                Bandwidth = selectedFilter.Bandwidth
            };

            return newFilter;
        }

        protected override int FindAvailableFilterIndex(Filter filter)
        {
            if (filter == null)
            {
                return -1;
            }

            // Matching is by position, wavelength and bandwidth, never by Id, because available
            // items get a fresh Guid each time UpdateAvailableFilters rebuilds the list.
            return AvailableFilterItems.FindIndex(x => (x.FilterPosition == filter.FilterPosition) && (x.Wavelength == filter.Wavelength) && (x.Bandwidth == filter.Bandwidth));
        }

        protected override void UpdateAvailableFilters()
        {
            if (ProtocolRules == null)
            {
                // Without protocol rules there is no instrument to ask, so the list is emptied
                // rather than left stale.
                AvailableFilterItems = new List<Filter>();
            }
            else if (!ProtocolRules.CapabilityKnowledge.IsFilterPairs)
            {
                IList<Brimerel.MIP.Platform.Domain.Filter> allFilters = ProtocolRules.InstrumentCapability.GetFilters(InstrumentModuleType.Reader, FilterContainerType.Emission);

                // A missing bandwidth becomes 0, so it still compares equal in
                // FindAvailableFilterIndex and CanEditableEntityBeAdded. Items are sorted by
                // filter position.
                AvailableFilterItems = allFilters.Select(x => new Filter
                                                              {
                                                                  Id = Guid.NewGuid(),
                                                                  FilterPosition = x.Position,
                                                                  Wavelength = x.Wavelength,
                                                                  Bandwidth = x.Bandwidth ?? 0,
                                                                  Name = x.Name
                                                              }).OrderBy(x => x.FilterPosition).ToList();
            }
            else
            {
                // Keeps pairs that have an emission position and no excitation position. Positions
                // of 7 or more are dropped only for product id 392, or for 374 when the identifier
                // ends in "FL". For example, position 8 on a 374 whose identifier does not end in
                // "FL" is kept.
                List<FilterPair> pairs = ProtocolRules.InstrumentCapability.GetFilterPairs(InstrumentModuleType.Reader).Where(x => (x.EmissionPosition != 0) && (x.ExcitationPosition == 0)
                                                                                                                   && (x.EmissionPosition < 7
                                                                                                                       || (ProtocolRules.CurrentSession.Instrument.InstrumentType.ProductId != 392
                                                                                                                           && (ProtocolRules.CurrentSession.Instrument.InstrumentType.ProductId != 374
                                                                                                                               || !ProtocolRules.CurrentSession.Instrument.InstrumentType.Identifier.EndsWith("FL"))))).ToList();

                // Bandwidth is left unset here; only position, emission wavelength and name come
                // from the pair.
                AvailableFilterItems = pairs.Select(x => new Filter
                                                         {
                                                             Id = Guid.NewGuid(),
                                                             FilterPosition = x.EmissionPosition,
                                                             Wavelength = x.EmissionWavelength,
                                                             Name = x.Name
                                                         }).OrderBy(x => x.FilterPosition).ToList();
            }
        }

        protected override bool CanEditableEntityBeAdded()
        {
            if (FilterItemToBeAdded == null)
            {
                return false;
            }

            // The step holds at most five filters. With five entries, adding is refused regardless
            // of the selection.
            if (Entities.Count >= 5)
            {
                return false;
            }

            Filter selectedFilter = FilterItemToBeAdded;

            // Refuses an exact duplicate (same bandwidth, position and wavelength), single-entity
            // mode, or a failed wavelength check. The wavelength check is stricter than the
            // duplicate test, since it rejects any filter with an already used wavelength.
            return !Entities.Any(x => x.Bandwidth == selectedFilter.Bandwidth && x.FilterPosition == selectedFilter.FilterPosition && x.Wavelength == selectedFilter.Wavelength) && IsMultipleEntitiesMode && _isFilterWavelengthValid;
        }

        protected override IEnumerable<Filter> GetSortedEntities()
        {
            return ModelOrDummy.GetFilters();
        }

        protected override void SetEntities(List<Filter> entities)
        {
            ModelOrDummy.Filters = entities;
        }

        private List<ValidationError> FiltersWavelengthValidationHandler()
        {
            var validationErrors = new List<ValidationError>();

            // In single-entity mode the check always passes. In multiple mode it needs a
            // selection, and no existing entity may share its wavelength.
            _isFilterWavelengthValid = !IsMultipleEntitiesMode || (FilterItemToBeAdded != null && !IsEditableWavelengthPairAlreadyAdded(validationErrors));

            return validationErrors.TakeSingleMostSevere();
        }

        private bool IsEditableWavelengthPairAlreadyAdded(List<ValidationError> errors)
        {
            // Only wavelength is compared. A filter at another position with the same wavelength
            // still counts as already added.
            bool containsFilter = Entities.Any(x => x.Wavelength == FilterItemToBeAdded.Wavelength);
            if (containsFilter)
            {
                // The error is reported under "Wavelengths" and tagged with the step's id so it
                // can be tied to this step.
                errors.Add(
                    new ValidationError
                    {
                        Category = ValidationErrorCategory.ViewModel,
                        Property = "Wavelengths",
                        Severity = Severity.Error,
                        Message = Resources.SessionModule.ProtocolStepErrorWavelengthPairAlreadyAdded,
                        StepId = EntityViewModel.Id
                    });
            }

            return containsFilter;
        }
    }
}
