/*
 * Edits the list of TRF filter pairs on a step, each being an emission filter with a delay and an
 * integration time, in either single-entity or multi-entity mode. In multi-entity mode the
 * editable delay and integration values are kept in fields until a new pair is built from them; in
 * single-entity mode they are written straight into the single pair. Each time the protocol rules
 * change, the emission filters offered and the delay and integration limits are rebuilt. Three
 * validation handlers record their results in flag fields, and the add check reads those flags, so
 * validation has to run before an add can be allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.Validations;
using Brimerel.MIP.UI.SessionModule.Protocol.Helpers;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    /// <inheritdoc cref="ITrfMultiFilterSelectionViewModel"/>
    public class TrfMultiFilterSelectionViewModel<TStep> : MultiEntityViewModel<TStep, TRFFilterPair>, ITrfMultiFilterSelectionViewModel where TStep : TRFFilterMeasurementStep
    {
        /// <summary>
        /// In multi-entity mode these hold the values typed in for the next pair; in single-entity
        /// mode they seed a new single pair.
        /// </summary>
        private int _editableDelayTime;
        private int _editableIntegrationTime;
        /// <summary>
        /// Written only by the validation handlers; all three stay false until their handler runs
        /// with a model present.
        /// </summary>
        private bool _isEditableDelayTimeValid;
        private bool _isEditableIntegrationTimeValid;
        private bool _isFilterWavelengthValid;
        private int _delayTimeMin;
        private int _delayTimeMax;
        private int _integrationTimeMin;
        private int _integrationTimeMax;

        public TrfMultiFilterSelectionViewModel(ProtocolStepViewModel<TStep> stepViewModel)
            : base(stepViewModel)
        {
            // Starts out empty rather than null, so the lookups and FirstOrDefault work before any
            // rules are set.
            AvailableEmissionFilterItems = new List<TRFFilter>();
            ValidationManager.PropertyMapper.AddPropertyMapping(nameof(Entities), "Filters");
            ValidationManager.HandlerEngine.AddValidationHandler(nameof(EditableDelayTime), DelayValidationHandler);
            ValidationManager.HandlerEngine.AddValidationHandler(nameof(EditableIntegrationTime), IntegrationValidationHandler);
            ValidationManager.HandlerEngine.AddValidationHandler(nameof(EmissionFilterToBeAdded), FiltersWavelengthValidationHandler);
        }

        public List<TRFFilter> AvailableEmissionFilterItems
        {
            get => Get<List<TRFFilter>>();
            protected set
            {
                Set(value);
                // Both dependent properties resolve against this list, so they are re-announced
                // whenever it is replaced.
                OnPropertyChanged(() => EmissionFilterToBeAdded);
                OnPropertyChanged(() => SelectedSingleEmissionFilter);
            }
        }

        public TRFFilter EmissionFilterToBeAdded { get => Get<TRFFilter>(); set => Set(value); }

        public TRFFilter SelectedSingleEmissionFilter
        {
            get
            {
                // Returns the matching instance from the available list rather than the stored
                // filter, so the view's selection finds an item it holds.
                var index = FindFilterIndex(SingleEntityOrDummy.EmissionFilter);
                return index >= 0 ? AvailableEmissionFilterItems[index] : null;
            }

            set
            {
                // A null selection is ignored, leaving the stored emission filter as it was.
                if (value == null)
                {
                    return;
                }

                // If no single pair exists yet, one is created from the current editable values
                // before the filter is stored on it.
                var single = SingleTrfFilterOrDefault;
                single.EmissionFilter = value;
                SingleEntity = single;

                OnPropertyChanged(nameof(SelectedSingleEmissionFilter));
            }
        }

        public int FixedExcitationFilterWavelength
        {
            get { return 334; }
        }

        public int EditableDelayTime
        {
            // The source of the value depends on the mode: the field in multi-entity mode,
            // otherwise the single pair, or the fallback when there is none.
            get => IsMultipleEntitiesMode ? _editableDelayTime : SingleEntityOrDummy.Delay;

            set
            {
                if (IsMultipleEntitiesMode)
                {
                    _editableDelayTime = value;
                }
                else
                {
                    // In single-entity mode the change is written straight back as the single
                    // entity.
                    var single = SingleTrfFilterOrDefault;
                    single.Delay = value;
                    SingleEntity = single;
                }

                OnPropertyChanged(nameof(EditableDelayTime));

                // Both validators take delay and integration together, so changing the delay
                // re-runs the integration check too.
                ValidationManager.HandlerEngine.RunValidationHandler(PropertyHelper.GetPropertyName(() => EditableIntegrationTime));
            }
        }

        public int EditableIntegrationTime
        {
            get => IsMultipleEntitiesMode ? _editableIntegrationTime : SingleEntityOrDummy.Integration;

            set
            {
                if (IsMultipleEntitiesMode)
                {
                    _editableIntegrationTime = value;
                }
                else
                {
                    var single = SingleTrfFilterOrDefault;
                    single.Integration = value;
                    SingleEntity = single;
                }

                OnPropertyChanged(nameof(EditableIntegrationTime));

                // Mirrors the delay setter: an integration change can alter whether the delay is
                // valid.
                ValidationManager.HandlerEngine.RunValidationHandler(PropertyHelper.GetPropertyName(() => EditableDelayTime));
            }
        }

        public int DelayTimeMin
        {
            get { return _delayTimeMin; }
            set
            {
                // Setting the same value returns early, so limit refreshes raise no extra
                // notifications.
                if (value == _delayTimeMin)
                {
                    return;
                }

                _delayTimeMin = value;
                OnPropertyChanged(nameof(DelayTimeMin));
            }
        }

        public int DelayTimeMax
        {
            get { return _delayTimeMax; }
            set
            {
                if (value == _delayTimeMax)
                {
                    return;
                }

                _delayTimeMax = value;
                OnPropertyChanged(nameof(DelayTimeMax));
            }
        }

        public int IntegrationTimeMin
        {
            get { return _integrationTimeMin; }
            set
            {
                if (value == _integrationTimeMin)
                {
                    return;
                }

                _integrationTimeMin = value;
                OnPropertyChanged(nameof(IntegrationTimeMin));
            }
        }

        public int IntegrationTimeMax
        {
            get { return _integrationTimeMax; }
            set
            {
                if (value == _integrationTimeMax)
                {
                    return;
                }

                _integrationTimeMax = value;
                OnPropertyChanged(nameof(IntegrationTimeMax));
            }
        }

        /// <summary>
        /// The fallback pair gets a new Guid and the multi-mode field values; it is only stored
        /// once a setter assigns it to SingleEntity.
        /// </summary>
        private TRFFilterPair SingleTrfFilterOrDefault => SingleEntity ?? new TRFFilterPair
        {
            Id = Guid.NewGuid(),
            Delay = _editableDelayTime,
            Integration = _editableIntegrationTime
        };

        /// <summary>
        /// The emission filter is copied under a fresh Guid. When no filter is available at all, a
        /// pair with a null EmissionFilter is still returned.
        /// </summary>
        protected override TRFFilterPair CreateEntityToBeAdded()
        {
            var emissionFilter = EmissionFilterToBeAdded ?? AvailableEmissionFilterItems.FirstOrDefault();
            var newFilterItem = emissionFilter == null ? null : new TRFFilter
            {
                Id = Guid.NewGuid(),
                Name = emissionFilter.Name,
                FilterPosition = emissionFilter.FilterPosition,
                Wavelength = emissionFilter.Wavelength,
                Bandwidth = emissionFilter.Bandwidth
            };

            var newEntity = new TRFFilterPair
            {
                Id = Guid.NewGuid(),
                EmissionFilter = newFilterItem,
                Delay = _editableDelayTime,
                Integration = _editableIntegrationTime
            };
            return newEntity;
        }

        protected int FindFilterIndex(TRFFilter filter)
        {
            // As with the available list, the Id is ignored because rebuilt items get new Guids;
            // position, wavelength and bandwidth identify a filter.
            return filter == null ? -1 : AvailableEmissionFilterItems.FindIndex(x => x.FilterPosition == filter.FilterPosition &&
                                                                                    x.Wavelength == filter.Wavelength &&
                                                                                    x.Bandwidth == filter.Bandwidth);
        }

        protected override void NotifyEditableEntityChanged()
        {
            OnPropertyChanged(() => EmissionFilterToBeAdded);
            OnPropertyChanged(() => SelectedSingleEmissionFilter);
            OnPropertyChanged(() => EditableDelayTime);
            OnPropertyChanged(() => EditableIntegrationTime);
        }

        /// <summary>
        /// If the pair's filter is missing from the available list, the selection is left as it
        /// was, but delay and integration are still copied. Those setters then re-run validation.
        /// </summary>
        protected override void UpdateEditableEntity(TRFFilterPair filter)
        {
            var index = FindFilterIndex(filter.EmissionFilter);
            var trfFilter = index < 0 ? null : AvailableEmissionFilterItems[index];
            if (trfFilter != null)
            {
                if (IsMultipleEntitiesMode)
                {
                    EmissionFilterToBeAdded = trfFilter;
                }
                else
                {
                    SelectedSingleEmissionFilter = trfFilter;
                }
            }

            EditableDelayTime = filter.Delay;
            EditableIntegrationTime = filter.Integration;
        }

        protected override bool CanEditableEntityBeAdded()
        {
            var selectedFilter = EmissionFilterToBeAdded;
            // An empty selection or five existing pairs blocks adding at once.
            if (selectedFilter == null || Entities.Count >= 5)
            {
                return false;
            }

            // Example: with a pair at position 3, wavelength 615 and bandwidth 10, selecting the
            // same filter blocks the add. It also needs both time flags, the wavelength flag and
            // multi-entity mode.
            return !Entities.Any(x => x.EmissionFilter.FilterPosition == selectedFilter.FilterPosition &&
                                      x.EmissionFilter.Bandwidth == selectedFilter.Bandwidth &&
                                      x.EmissionFilter.Wavelength == selectedFilter.Wavelength)
                   && _isEditableDelayTimeValid
                   && _isEditableIntegrationTimeValid
                   && (IsMultipleEntitiesMode && _isFilterWavelengthValid);
        }

        protected override void OnProtocolStepSet()
        {
            base.OnProtocolStepSet();
            // Limits depend on the rules and the step, so they are refreshed both here and when
            // the rules change.
            UpdateDelayAndIntegrationLimits();
        }

        protected override void OnProtocolRulesSet()
        {
            base.OnProtocolRulesSet();
            // The filters are rebuilt before the limits so that selections resolve against the new
            // list.
            UpdateAvailableEmissionFilters();
            UpdateDelayAndIntegrationLimits();
        }

        protected override IEnumerable<TRFFilterPair> GetSortedEntities()
        {
            return ModelOrDummy.GetFilters();
        }

        protected override void SetEntities(List<TRFFilterPair> entities)
        {
            ModelOrDummy.Filters = entities;
        }

        private List<ValidationError> DelayValidationHandler()
        {
            // Without a model no errors are returned and the flag keeps its earlier value.
            if (Model == null)
            {
                return null;
            }

            var errors = new List<ValidationError>();
            _isEditableDelayTimeValid = ValidationUtils.IsDelayValid(ProtocolRules, Model.Id, EditableDelayTime, EditableIntegrationTime, errors);
            return errors.TakeSingleMostSevere();
        }

        private List<ValidationError> IntegrationValidationHandler()
        {
            if (Model == null)
            {
                return null;
            }

            var errors = new List<ValidationError>();
            _isEditableIntegrationTimeValid = ValidationUtils.IsIntegrationValid(ProtocolRules, Model.Id, EditableIntegrationTime, EditableDelayTime, errors);
            return errors.TakeSingleMostSevere();
        }

        private void UpdateDelayAndIntegrationLimits()
        {
            int delayMin;
            int delayMax;
            int integrationMin;
            int integrationMax;
            // All four limits are derived from ProtocolRules in a single call and then pushed
            // through the setters, which skip unchanged values.
            ValidationUtils.GetDelayAndIntegrationLimits(ProtocolRules, out delayMin, out delayMax, out integrationMin, out integrationMax);
            DelayTimeMin = delayMin;
            DelayTimeMax = delayMax;
            IntegrationTimeMin = integrationMin;
            IntegrationTimeMax = integrationMax;
        }

        private void UpdateAvailableEmissionFilters()
        {
            if (ProtocolRules == null)
            {
                AvailableEmissionFilterItems = new List<TRFFilter>();
                return;
            }

            var trfFilters = ProtocolRules.InstrumentCapability
                .GetFilters(InstrumentModuleType.TrfFilter, FilterContainerType.Emission)
                .Select(x => new TRFFilter
                {
                    Id = Guid.NewGuid(),
                    FilterPosition = x.Position,
                    Wavelength = x.Wavelength,
                    Bandwidth = x.Bandwidth ?? 0,
                    Name = x.Name
                })
                .OrderBy(x => x.FilterPosition).ToList();

            AvailableEmissionFilterItems = trfFilters;
        }

        private List<ValidationError> FiltersWavelengthValidationHandler()
        {
            var errors = new List<ValidationError>();
            // Outside multi-entity mode this always passes; the null check keeps the wavelength
            // lookup away from an empty selection.
            var isValid = !IsMultipleEntitiesMode || (EmissionFilterToBeAdded != null && !IsEditableWavelengthPairAlreadyAdded(errors));
            _isFilterWavelengthValid = isValid;
            return errors.TakeSingleMostSevere();
        }

        private bool IsEditableWavelengthPairAlreadyAdded(List<ValidationError> errors)
        {
            // Compares the emission wavelength only, unlike the add check, which compares all
            // three filter fields.
            var isError = Entities.Any(x => x.EmissionFilter.Wavelength == EmissionFilterToBeAdded.Wavelength);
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
