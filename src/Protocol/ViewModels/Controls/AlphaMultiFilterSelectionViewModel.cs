/*
 * Holds the list of AlphaFilter entries on the step's model and decides when another one may be
 * added. Available filters come from the instrument's TRF emission filters, sorted by position;
 * the candidate is the selected item or, failing that, the first available one. Whether it may be
 * added combines a limit of five entries, a duplicate check on position, wavelength and bandwidth,
 * multi-entity mode, and the result of a wavelength validation handler. That handler stores its
 * result in a field, so it must have run before the add check can pass.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.Validations;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    /// <inheritdoc cref="IAlphaMultiFilterSelectionViewModel"/>
    public class AlphaMultiFilterSelectionViewModel<TStep> : MultiFilterViewModel<TStep, AlphaFilter>, IAlphaMultiFilterSelectionViewModel where TStep : AlphaFilterMeasurementStep
    {
        /// <summary>
        /// Set only by the wavelength validation handler and read by the add check; it stays false
        /// until the handler first runs.
        /// </summary>
        private bool _isFilterWavelengthValid;

        public AlphaMultiFilterSelectionViewModel(ProtocolStepViewModel<TStep> stepViewModel)
            : base(stepViewModel)
        {
            // Links the Entities property with the model's "Filters" name so validation results
            // are matched between them.
            ValidationManager.PropertyMapper.AddPropertyMapping(nameof(Entities), "Filters");
            ValidationManager.HandlerEngine.AddValidationHandler(nameof(FilterItemToBeAdded), FiltersWavelengthValidationHandler);
        }

        protected override AlphaFilter CreateEntityToBeAdded()
        {
            // Falls back to the first available filter when nothing is selected; null is returned
            // only when the available list is empty too.
            var filter = FilterItemToBeAdded ?? AvailableFilterItems.FirstOrDefault();
            if (filter == null)
            {
                return null;
            }

            var result = new AlphaFilter
            {
                Id = filter.Id,
                Name = filter.Name,
                FilterPosition = filter.FilterPosition,
                Wavelength = filter.Wavelength,
                Bandwidth = filter.Bandwidth
            };

            return result;
        }

        protected override int FindAvailableFilterIndex(AlphaFilter filter)
        {
            // Matches on position, wavelength and bandwidth but never on Id, because each rebuild
            // of the available list gives its items new Guids.
            return filter == null || AvailableFilterItems == null ? -1 : AvailableFilterItems.FindIndex(x => x.FilterPosition == filter.FilterPosition && x.Wavelength == filter.Wavelength && x.Bandwidth == filter.Bandwidth);
        }


        protected override void UpdateAvailableFilters()
        {
            if (ProtocolRules == null)
            {
                AvailableFilterItems = new List<AlphaFilter>();
                return;
            }

            // A missing bandwidth becomes 0, so it compares equal to a filter whose bandwidth is
            // explicitly 0.
            var alphaFilters = ProtocolRules.InstrumentCapability
                .GetFilters(InstrumentModuleType.TrfFilter, FilterContainerType.Emission)
                .Select(x => new AlphaFilter
                {
                    Id = System.Guid.NewGuid(),
                    FilterPosition = x.Position,
                    Wavelength = x.Wavelength,
                    Bandwidth = x.Bandwidth ?? 0,
                    Name = x.Name
                })
                .OrderBy(x => x.FilterPosition).ToList();

            AvailableFilterItems = alphaFilters;
        }

        protected override bool CanEditableEntityBeAdded()
        {
            // Five is the cap on entries: with five already in the list, nothing more is added,
            // whatever is selected.
            if (FilterItemToBeAdded == null || Entities.Count >= 5)
            {
                return false;
            }

            var selectedFilter = FilterItemToBeAdded;
            // Example: an entry at position 2 with wavelength 615 and bandwidth 10 blocks a
            // candidate with the same three values. The add also needs multi-entity mode and a
            // passing wavelength check.
            return !Entities.Any(x => x.Bandwidth == selectedFilter.Bandwidth &&
                                      x.FilterPosition == selectedFilter.FilterPosition &&
                                      x.Wavelength == selectedFilter.Wavelength) && IsMultipleEntitiesMode && _isFilterWavelengthValid;
        }

        protected override IEnumerable<AlphaFilter> GetSortedEntities()
        {
            return ModelOrDummy.GetFilters();
        }

        protected override void SetEntities(List<AlphaFilter> entities)
        {
            ModelOrDummy.Filters = entities;
        }

        protected override void OnProtocolStepSet()
        {
            OnPropertyChanged(() => Entities);
            OnPropertyChanged(() => IsMultipleEntitiesMode);
            OnPropertyChanged(() => IsSingleEntityMode);

            NotifyEditableEntityChanged();
        }

        private List<ValidationError> FiltersWavelengthValidationHandler()
        {
            var errors = new List<ValidationError>();
            // Outside multi-entity mode the check always passes. Otherwise a null selection fails,
            // and the short-circuit keeps the null selection away from the wavelength lookup.
            var isValid = !IsMultipleEntitiesMode || (FilterItemToBeAdded != null && !IsEditableWavelengthPairAlreadyAdded(errors));
            _isFilterWavelengthValid = isValid;
            return errors.TakeSingleMostSevere();
        }

        private bool IsEditableWavelengthPairAlreadyAdded(List<ValidationError> errors)
        {
            // Only the wavelength is compared here, so two filters at different positions but with
            // the same wavelength already count as a clash.
            var isError = Entities.Any(x => x.Wavelength == FilterItemToBeAdded.Wavelength);
            if (isError)
            {
                errors.Add(new ValidationError
                {
                    Category = ValidationErrorCategory.PropertyError,
                    Property = "Wavelengths",
                    Severity = Severity.Error,
                    Message = Resources.SessionModule.ProtocolStepErrorWavelengthPairAlreadyAdded,
                    StepId = EntityViewModel.Id
                });
            }

            return isError;
        }
    }
}
