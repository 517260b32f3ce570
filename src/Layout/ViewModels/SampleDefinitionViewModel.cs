/*
 * Edits the samples of the wells selected on a plate layout. SetSamples keeps the distinct samples
 * that are not specific blanks as originals and wraps clones of them in SampleViewModels, so edits
 * touch only the clones until ApplyChanges passes them to the plate layout's UpdateSamples;
 * DiscardChanges rebuilds the clones from the originals. A template sample, SampleValues, holds
 * values that SetToAll copies onto the edited samples for each field whose Selected flag is on.
 * Whether concentration, unit and dilution can be edited depends on the template's sample type or
 * on the edited samples' types, and clearing a flag resets that template field to its default.
 * Listeners on the edited view models are detached before the collection is replaced or values are
 * bulk-written, and reattached afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Sample = Brimerel.MIP.UI.SessionModule.Layout.Model.Sample;
using DomainSample = Brimerel.MIP.Platform.Domain.Sample;

namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    public class SampleDefinitionViewModel : PlateLayoutViewModelBase
    {
        /// <summary>
        /// Fixed list of the four types in the order Background, Standard, Target, Unknown;
        /// SampleTypesForAll filters a copy of it.
        /// </summary>
        private readonly ObservableCollection<SampleType> _sampleTypes;
        private readonly SampleGroupsViewModel _sampleGroups;
        private readonly PlateLayoutViewModel _plateLayout;
        private readonly RelayCommand _setToAllCommand;
        private readonly RelayCommand _applyChangesCommand;
        private readonly RelayCommand _discardChangesCommand;
        /// <summary>
        /// View models over clones of the originals, so edits stay local until ApplyChanges.
        /// </summary>
        private ObservableCollection<SampleViewModel> _samples;
        /// <summary>
        /// The untouched sample instances taken from the wells; DiscardChanges clones them again to
        /// drop edits.
        /// </summary>
        private ObservableCollection<Sample> _originalSamples;
        private bool _sampleTypeSelected;
        private bool _concentrationSelected;
        private bool _unitSelected;
        private bool _sampleGroupsSelected;
        /// <summary>
        /// The template whose values SetToAll copies; it is not one of the edited samples.
        /// </summary>
        private SampleViewModel _sampleValues;
        /// <summary>
        /// Snapshot of the current groups, rebuilt whenever SampleGroups raises a change for its
        /// SampleGroups list.
        /// </summary>
        private IList<ISampleGroup> _sampleGroupsList;
        private ILayoutManager _layoutManager;

        /// <summary>
        /// Starts true, so Apply is enabled before any samples are loaded.
        /// </summary>
        private bool _canApplyChanges;
        public SampleDefinitionViewModel(PlateLayoutWellSelectorViewModelBase wellSelector,
            SampleGroupsViewModel sampleGroupsViewModel, PlateLayoutViewModel plateLayout, ILayoutManager layoutManager, Guid viewId)
            : base(viewId)
        {
            // Arguments are checked before any field is assigned, so a failed construction leaves
            // no subscriptions behind.
            if (sampleGroupsViewModel == null)
            {
                throw new ArgumentNullException("sampleGroupsViewModel");
            }
            if (wellSelector == null)
            {
                throw new ArgumentNullException("wellSelector");
            }
            if (plateLayout == null)
            {
                throw new ArgumentNullException("plateLayout");
            }
            if (layoutManager == null)
            {
                throw new ArgumentNullException("layoutManager");
            }
            _layoutManager = layoutManager;
            // Template defaults are Unknown type, zero concentration, empty unit and dilution 1,
            // the same values ResetSampleValues restores.
            var defaultSample = new Sample
            {
                Id = Guid.NewGuid(),
                Name = "ValueSample",
                SampleType = SampleType.Unknown,
                Concentration = decimal.Zero,
                Unit = string.Empty,
                Dilution = decimal.One,
                IsSpecificBlank = false
            };
            _canApplyChanges = true;
            _plateLayout = plateLayout;
            _samples = new ObservableCollection<SampleViewModel>();
            _originalSamples = new ObservableCollection<Sample>();
            _sampleTypes = new ObservableCollection<SampleType> { SampleType.Background, SampleType.Standard, SampleType.Target, SampleType.Unknown };
            // The template is built with true as its last argument; edited samples are built with
            // false.
            _sampleValues = new SampleViewModel(defaultSample, this, layoutManager, viewId, true);
            _sampleGroups = sampleGroupsViewModel;
            _setToAllCommand = new RelayCommand(SetToAll, CanSetToAll);
            _applyChangesCommand = new RelayCommand(ApplyChanges);
            _discardChangesCommand = new RelayCommand(DiscardChanges);

            // Preselects the first group, setting both the model's group collection and the object
            // list so the two agree.
            if (SampleGroups.SampleGroups.Any())
            {
                SampleValues.Sample.SampleGroups = new ObservableCollection<ISampleGroup> { SampleGroups.SampleGroups.First() };
                SampleValues.SampleGroupObjectList = new List<object> { SampleGroups.SampleGroups.First() };
            }
            // These three subscriptions are removed again in Dispose.
            SampleValues.PropertyChanged += SampleValues_PropertyChanged;
            SampleValues.ErrorsChanged += SampleValues_ErrorsChanged;
            SampleGroups.PropertyChanged += SampleGroups_PropertyChanged;
            _sampleGroupsList = SampleGroups.SampleGroups.Cast<ISampleGroup>().ToList();
        }

        public IList<SampleViewModel> Samples { get { return _samples; } }

        public IList<SampleType> SampleTypes
        {
            get
            {
                return _sampleTypes;
            }
        }

        /// <summary>
        /// Background is dropped only when every edited sample HasSpesificBlank. With no samples,
        /// All is true, so the list has three types and no Background.
        /// </summary>
        public IList<SampleType> SampleTypesForAll
        {
            get
            {
                if (Samples.All(s => s.Sample != null && s.Sample.HasSpesificBlank))
                {
                    return _sampleTypes.Where(t => t != SampleType.Background).ToList();
                }
                return _sampleTypes;
            }
        }

        public SampleGroupsViewModel SampleGroups
        {
            get
            {
                return _sampleGroups;
            }
        }

        public ICommand SetToAllCommand
        {
            get
            {
                return _setToAllCommand;
            }
        }

        public ICommand ApplyChangesCommand
        {
            get
            {
                return _applyChangesCommand;
            }
        }

        public ICommand DiscardChangesCommand
        {
            get
            {
                return _discardChangesCommand;
            }
        }

        public bool SampleTypeSelected
        {
            get
            {
                return _sampleTypeSelected;
            }
            set
            {
                // Unchanged values return before any side effects run.
                if (Equals(_sampleTypeSelected, value))
                {
                    return;
                }
                _sampleTypeSelected = value;
                // Clearing the flag puts the template back to Unknown before editability is
                // recomputed.
                if (!value)
                {
                    SampleValues.SampleType = SampleType.Unknown;
                }
                OnPropertyChanged("SampleTypeSelected");
                // Editability is recomputed first, then UpdateSampleValues clears the template
                // values that no longer apply to the type.
                UpdateEditabilityAndSelections();
                UpdateSampleValues();
                _setToAllCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(() => IsSetToAllInvalid);
            }
        }

        public bool ConcentrationSelected
        {
            get
            {
                return _concentrationSelected;
            }
            set
            {
                // Forces the flag off when the field cannot be edited, so the field cannot be
                // ticked while disabled.
                if (value && !ConcentrationEditable)
                {
                    value = false;
                }
                // Returns early only if the flag is unchanged and, when off, the template already
                // holds zero. For example, flag off with concentration 5: setting it off again
                // still resets the concentration to 0.
                if (Equals(_concentrationSelected, value)
                    && (value || !value && SampleValues.Concentration == decimal.Zero))
                {

                    return;

                }
                _concentrationSelected = value;
                if (!value)
                {
                    SampleValues.Concentration = decimal.Zero;
                }
                OnPropertyChanged("ConcentrationSelected");
                _setToAllCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(() => IsSetToAllInvalid);
            }
        }

        public bool UnitSelected
        {
            get
            {
                return _unitSelected;
            }
            set
            {
                if (value && !UnitEditable)
                {
                    value = false;
                }
                // Same rule as concentration: an unchanged, unticked flag still clears a non-empty
                // unit.
                if (Equals(_unitSelected, value)
                   && (value || !value && SampleValues.Unit == string.Empty))
                {
                    return;
                }
                _unitSelected = value;
                if (!value)
                {
                    SampleValues.Unit = string.Empty;
                }
                OnPropertyChanged("UnitSelected");
                _setToAllCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(() => IsSetToAllInvalid);
            }
        }

        /// <summary>
        /// Unlike the other flags, this one is stored through this.Get/this.Set under the name
        /// "DilutionSelected" rather than in a field.
        /// </summary>
        public bool DilutionSelected
        {
            get
            {
                return this.Get<bool>("DilutionSelected");
            }
            set
            {
                if (value && !DilutionEditable)
                {
                    value = false;
                }
                // Early return needs an unchanged flag and, when off, a template dilution already
                // at 1.
                if (Equals(this.Get<bool>("DilutionSelected"), value)
                   && (value || !value && SampleValues.Dilution == decimal.One))
                {
                    return;
                }
                this.Set(value, "DilutionSelected");
                if (!value)
                {
                    SampleValues.Dilution = decimal.One;
                }
                _setToAllCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(() => IsSetToAllInvalid);
            }
        }

        public bool SampleGroupsSelected
        {
            get
            {
                return _sampleGroupsSelected;
            }
            set
            {
                if (Equals(_sampleGroupsSelected, value))
                {
                    return;
                }
                _sampleGroupsSelected = value;
                // Clearing the flag resets only the template's object list, to the first group or
                // to empty when there are no groups.
                if (!value)
                {
                    var samplegroups = new List<object>();
                    if (SampleGroups.SampleGroups.Any())
                    {
                        samplegroups.Add(SampleGroups.SampleGroups.First());
                    }
                    SampleValues.SampleGroupObjectList = samplegroups;
                }
                OnPropertyChanged("SampleGroupsSelected");
                _setToAllCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(() => IsSetToAllInvalid);
            }
        }

        /// <summary>
        /// With no type ticked, concentration is editable if any edited sample is Standard, because
        /// SetToAll writes it only to Standard samples. With a type ticked: Standard yes,
        /// Background only if some Standard sample HasSpesificBlank, Target and Unknown no.
        /// </summary>
        public bool ConcentrationEditable
        {
            get
            {
                if (!SampleTypeSelected)
                {
                    return Samples.Any(s => s.SampleType == SampleType.Standard);
                }
                if (SampleValues.SampleType == SampleType.Standard)
                {
                    return true;
                }
                if (SampleValues.SampleType == SampleType.Background)
                {
                    return Samples.Any(s => s.SampleType == SampleType.Standard && s.Sample.HasSpesificBlank);
                }
                return false;
            }
        }

        /// <summary>
        /// Follows exactly the same rules as ConcentrationEditable, since unit is also written only
        /// to Standard samples.
        /// </summary>
        public bool UnitEditable
        {
            get
            {
                if (!SampleTypeSelected)
                {
                    return Samples.Any(s => s.SampleType == SampleType.Standard);
                }
                if (SampleValues.SampleType == SampleType.Standard)
                {
                    return true;
                }
                if (SampleValues.SampleType == SampleType.Background)
                {
                    return Samples.Any(s => s.SampleType == SampleType.Standard && s.Sample.HasSpesificBlank);
                }
                return false;
            }
        }

        /// <summary>
        /// Mirrors the concentration rules with Unknown in place of Standard, because SetToAll
        /// writes dilution only to Unknown samples.
        /// </summary>
        public bool DilutionEditable
        {
            get
            {
                if (!SampleTypeSelected)
                {
                    return Samples.Any(s => s.SampleType == SampleType.Unknown);
                }
                if (SampleValues.SampleType == SampleType.Unknown)
                {
                    return true;
                }
                if (SampleValues.SampleType == SampleType.Background)
                {
                    return Samples.Any(s => s.SampleType == SampleType.Unknown && s.Sample.HasSpesificBlank);
                }
                return false;
            }
        }

        public SampleViewModel SampleValues
        {
            get
            {
                return _sampleValues;
            }
        }

        /// <summary>
        /// Negated form of CanSetToAll, for binding.
        /// </summary>
        public bool IsSetToAllInvalid
        {
            get
            {
                return !CanSetToAll(null);
            }
        }

        public bool IsApplyChangesInvalid
        {
            get
            {
                return !CanApplyChanges;
            }
        }

        /// <summary>
        /// Recomputed from the edited samples' errors after loading, SetToAll and every
        /// ErrorsChanged.
        /// </summary>
        public bool CanApplyChanges
        {
            get
            {
                return _canApplyChanges;
            }
            set
            {
                if (Equals(_canApplyChanges, value))
                {
                    return;
                }
                _canApplyChanges = value;
                OnPropertyChanged("CanApplyChanges");
            }
        }

        public void SetSamples(IList<WellViewModel> selectedWells)
        {
            // Old view models are detached first so that replaced instances stop calling back into
            // this object.
            if (Samples.Count > 0)
            {
                foreach (var s in Samples)
                {
                    DetachSampleListeners(s);
                }
            }

            if (selectedWells != null && selectedWells.Any())
            {
                // Skips empty wells and specific-blank samples. Distinct collapses a sample shared
                // by several wells. For example, three wells holding A, A and B give two view
                // models.
                var sampleList = selectedWells.Where(wm => wm.Sample != null && !wm.Sample.IsSpecificBlank)
                    .Select(vm => vm.Sample).Distinct().ToList();
                _originalSamples = new ObservableCollection<Sample>(sampleList);
                // Each view model wraps a clone, so the originals stay unchanged for
                // DiscardChanges.
                var sampleVMList = _originalSamples.Select(s => new SampleViewModel(
                    (Sample)s.Clone(), this, _layoutManager, ViewId, false));
                _samples = new ObservableCollection<SampleViewModel>(sampleVMList);

                foreach (var s in _samples)
                {
                    AttachSampleListeners(s);
                }
            }
            else
            {
                // Null or empty selection leaves both collections empty.
                _originalSamples = new ObservableCollection<Sample>();
                _samples = new ObservableCollection<SampleViewModel>();
            }
            // The name lookups are rebuilt after the collection is replaced, because they are
            // keyed on the new view models.
            SetSampleNameDictionaries();
            // Apply is enabled only when no edited sample has errors; with no samples it is
            // enabled.
            CanApplyChanges = !Samples.Any(s => s.HasErrors);
            OnPropertyChanged(() => IsApplyChangesInvalid);
            OnPropertyChanged(() => Samples);
            OnPropertyChanged(() => SampleTypesForAll);
            OnPropertyChanged(() => ConcentrationEditable);
            OnPropertyChanged(() => UnitEditable);
            OnPropertyChanged(() => DilutionEditable);
        }

        /// <summary>
        /// Passes a rename to every other edited sample, skipping the renamed one by Id. Each
        /// s.Sample is dereferenced here.
        /// </summary>
        internal void UpdateName(string earlierName, string newName, SampleViewModel editableSample)
        {
            if (editableSample == null)
            {
                throw new ArgumentNullException("editableSample");
            }
            foreach (var s in Samples)
            {
                if (Equals(s.Sample.Id, editableSample.Sample.Id))
                {
                    continue;
                }
                s.UpdateEditableSampleName(earlierName, newName, editableSample);
            }
        }

        protected void SetToAll(object param)
        {
            // Listeners are off while values are written, so each property set does not trigger
            // UpdateEditabilityAndSelections; it runs once at the end if a type was applied.
            foreach (var s in Samples)
            {
                DetachSampleListeners(s);
                // A sample with a specific blank keeps its type when the template type is
                // Background.
                if (SampleTypeSelected && (!s.Sample.HasSpesificBlank || SampleValues.SampleType != SampleType.Background))
                {
                    s.SampleType = SampleValues.SampleType;
                }
                // Checks the sample's type after any type write, so the new type decides. For
                // example, template Standard with concentration 10: an Unknown sample first
                // becomes Standard, then gets 10.
                if (ConcentrationSelected && s.SampleType == SampleType.Standard)
                {
                    s.Concentration = SampleValues.Concentration;
                }
                if (UnitSelected && s.SampleType == SampleType.Standard)
                {
                    s.Unit = SampleValues.Unit;
                }
                if (DilutionSelected && s.SampleType == SampleType.Unknown)
                {
                    s.Dilution = SampleValues.Dilution;
                }
                // Runs for every sample, regardless of type.
                if (SampleGroupsSelected)
                {
                    // Every sample gets its own copy of the SampleValues group collection, so later
                    // changes to the template's collection do not reach them.
                    s.Sample.SampleGroups = new ObservableCollection<ISampleGroup>(SampleValues.Sample.SampleGroups);
                }
                AttachSampleListeners(s);
            }
            CanApplyChanges = !Samples.Any(s => s.HasErrors);
            OnPropertyChanged(() => IsApplyChangesInvalid);
            if (SampleTypeSelected)
            {
                UpdateEditabilityAndSelections();
            }
        }

        protected void ApplyChanges(object param)
        {
            // Does nothing when there are no edited samples.
            if (Samples.Count > 0)
            {
                // Hands the edited clones themselves to the plate layout, not copies of them.
                var smplList = Samples.Select(vm => vm.Sample).ToList();
                _plateLayout.UpdateSamples(smplList);
                // Clearing each flag also resets the matching template field; ResetSampleValues
                // then clears whatever the setters left.
                ConcentrationSelected = false;
                SampleGroupsSelected = false;
                SampleTypeSelected = false;
                UnitSelected = false;
                DilutionSelected = false;
                ResetSampleValues();
                OnPropertyChanged(() => ConcentrationEditable);
                OnPropertyChanged(() => SampleTypesForAll);
                OnPropertyChanged(() => UnitEditable);
                OnPropertyChanged(() => DilutionEditable);
                _setToAllCommand.RaiseCanExecuteChanged();
            }
        }

        protected void DiscardChanges(object param)
        {
            if (Samples.Count > 0)
            {
                foreach (var s in Samples)
                {
                    DetachSampleListeners(s);
                }
                // The edited collection is emptied first, so if there are no originals it stays
                // empty.
                _samples = new ObservableCollection<SampleViewModel>();
            }
            if (_originalSamples.Count > 0)
            {
                // Fresh clones of the originals replace the edited view models, discarding all
                // unapplied edits.
                var sampleVmList = _originalSamples
                    .Select(s => new SampleViewModel((Sample)s.Clone(), this, _layoutManager, ViewId, false)).ToList();
                _samples = new ObservableCollection<SampleViewModel>(sampleVmList);
                foreach (var s in Samples)
                {
                    AttachSampleListeners(s);
                }
            }
            // Flags and template are reset even when there were no samples.
            SampleTypeSelected = false;
            SampleGroupsSelected = false;
            ConcentrationSelected = false;
            UnitSelected = false;
            DilutionSelected = false;
            ResetSampleValues();
            OnPropertyChanged(() => Samples);
            OnPropertyChanged(() => SampleTypesForAll);
            OnPropertyChanged(() => ConcentrationEditable);
            OnPropertyChanged(() => UnitEditable);
            OnPropertyChanged(() => DilutionEditable);
            _setToAllCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Needs a template without errors and at least one ticked field.
        /// </summary>
        protected bool CanSetToAll(object param)
        {
            return !SampleValues.HasErrors && (SampleTypeSelected || SampleGroupsSelected ||
                   ConcentrationSelected || UnitSelected || DilutionSelected);
        }

        protected override void Dispose(bool disposing)
        {
            // The _disposed guard keeps handlers from being removed twice; base.Dispose is called
            // in every case.
            if (!_disposed)
            {
                if (disposing)
                {
                    SampleValues.PropertyChanged -= SampleValues_PropertyChanged;
                    SampleValues.ErrorsChanged -= SampleValues_ErrorsChanged;
                    SampleGroups.PropertyChanged -= SampleGroups_PropertyChanged;
                    foreach (var s in Samples)
                    {
                        DetachSampleListeners(s);
                    }
                }
            }
            base.Dispose(disposing);
        }

        protected void SetSampleNameDictionaries()
        {
            // ToDictionary throws if two edited samples share an Id.
            var editSampleDix = Samples.Select(s => s.Sample).ToDictionary(s => s.Id);
            // Domain samples from the layout manager, excluding the ones being edited (matched by
            // Id), grouped by name; the edited copies are represented by their view models
            // instead.
            var domainSampleByName =
                _layoutManager.Samples.Where(s => !editSampleDix.ContainsKey(s.Id))
                    .GroupBy(s => s.Name).ToDictionary(g => g.Key, g => (IList<DomainSample>)g.ToList());
            var editSampleVMByName = Samples.GroupBy(s => s.Name)
                .ToDictionary(g => g.Key, g => (IList<SampleViewModel>)g.ToList());

            // Each edited sample receives both lookups, so a name can be checked against the other
            // edited samples and against the rest of the layout.
            foreach (var s in Samples)
            {
                s.UpdateEditableNameDictionary(editSampleVMByName);
                s.UpdateDomainNameDictionary(domainSampleByName);
            }
            // The template gets empty lookups, so its name is never checked against any other
            // sample.
            SampleValues.UpdateEditableNameDictionary(new Dictionary<string, IList<SampleViewModel>>());
            SampleValues.UpdateDomainNameDictionary(new Dictionary<string, IList<DomainSample>>());
        }

        private void ResetSampleValues()
        {
            // Same defaults as the constructor's template sample.
            SampleValues.SampleType = SampleType.Unknown;
            SampleValues.Concentration = decimal.Zero;
            SampleValues.Unit = string.Empty;
            SampleValues.Dilution = decimal.One;

            // The template's group list is cleared and refilled in place, not replaced.
            SampleValues.Sample.SampleGroups.Clear();
            var samplegroups = new List<object>();
            if (SampleGroups.SampleGroups.Any())
            {
                SampleValues.Sample.SampleGroups.Add(SampleGroups.SampleGroups.First());
                samplegroups.Add(SampleGroups.SampleGroups.First());
            }
            SampleValues.SampleGroupObjectList = samplegroups;
        }

        private void DetachSampleListeners(SampleViewModel sampleViewModel)
        {
            sampleViewModel.PropertyChanged -= SampleViewModel_PropertyChanged;
            sampleViewModel.ErrorsChanged -= SampleViewModel_ErrorsChanged;
        }

        private void AttachSampleListeners(SampleViewModel sampleViewModel)
        {
            sampleViewModel.PropertyChanged += SampleViewModel_PropertyChanged;
            sampleViewModel.ErrorsChanged += SampleViewModel_ErrorsChanged;
        }

        /// <summary>
        /// Reacts only to changes of the SampleGroups list itself. The template's groups are
        /// replaced with the first group, or with empty collections when no group is left.
        /// </summary>
        private void SampleGroups_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == PropertyHelper.GetPropertyName(() => SampleGroups.SampleGroups))
            {
                _sampleGroupsList = SampleGroups.SampleGroups.Cast<ISampleGroup>().ToList();
                if (SampleGroups.SampleGroups.Any())
                {
                    SampleValues.Sample.SampleGroups = new ObservableCollection<ISampleGroup> { SampleGroups.SampleGroups.First() };
                    SampleValues.SampleGroupObjectList = new List<object> { SampleGroups.SampleGroups.First() };
                }
                else
                {
                    SampleValues.Sample.SampleGroups = new ObservableCollection<ISampleGroup>();
                    SampleValues.SampleGroupObjectList = new List<object>();
                }
            }
        }

        private void SampleValues_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // A template type change alters editability, so the selections are rechecked.
            if (args.PropertyName == PropertyHelper.GetPropertyName(() => SampleValues.SampleType))
            {
                UpdateEditabilityAndSelections();
            }
        }

        /// <summary>
        /// Template errors gate SetToAll, so the command is refreshed.
        /// </summary>
        private void SampleValues_ErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            _setToAllCommand.RaiseCanExecuteChanged();
            OnPropertyChanged(() => IsSetToAllInvalid);
        }

        private void SampleViewModel_ErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            // Any edited sample gaining or losing errors recomputes whether Apply is allowed.
            CanApplyChanges = !Samples.Any(s => s.HasErrors);
            OnPropertyChanged(() => IsApplyChangesInvalid);
        }

        private void SampleViewModel_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Compared against the name "SampleType". With no type ticked, editability depends on
            // the edited samples' types, so a change here can flip it.
            if (args.PropertyName == PropertyHelper.GetPropertyName(() => SampleValues.SampleType))
            {
                UpdateEditabilityAndSelections();
            }
        }

        private void UpdateEditabilityAndSelections()
        {
            // Unticks fields that became non-editable; those setters also reset the template
            // values.
            if (!UnitEditable)
            {
                UnitSelected = false;
            }
            if (!ConcentrationEditable)
            {
                ConcentrationSelected = false;
            }
            if (!DilutionEditable)
            {
                DilutionSelected = false;
            }
            // Raised unconditionally so the bound controls reread the flags.
            OnPropertyChanged(() => ConcentrationEditable);
            OnPropertyChanged(() => UnitEditable);
            OnPropertyChanged(() => DilutionEditable);
        }

        private void UpdateSampleValues()
        {
            // For each template type, a value is reset unless its field is both editable and
            // selected. Background keeps none of the three by default.
            if (SampleValues.SampleType == SampleType.Background)
            {
                if (!DilutionEditable || !DilutionSelected)
                {
                    SampleValues.Dilution = decimal.One;
                }
                if (!ConcentrationEditable || !ConcentrationSelected)
                {
                    SampleValues.Concentration = decimal.Zero;
                }
                if (!UnitEditable || !UnitSelected)
                {
                    SampleValues.Unit = string.Empty;
                }
            }
            // Example: type Unknown with dilution ticked and editable keeps its dilution, while
            // concentration goes to 0 and unit to empty.
            if (SampleValues.SampleType == SampleType.Unknown)
            {
                if (!ConcentrationEditable || !ConcentrationSelected)
                {
                    SampleValues.Concentration = decimal.Zero;
                }
                if (!UnitEditable || !UnitSelected)
                {
                    SampleValues.Unit = string.Empty;
                }
                if (!DilutionEditable || !DilutionSelected)
                {
                    SampleValues.Dilution = decimal.One;
                }
            }
            // Standard keeps concentration and unit; only dilution can be reset.
            if (SampleValues.SampleType == SampleType.Standard)
            {
                if (!DilutionEditable || !DilutionSelected)
                {
                    SampleValues.Dilution = decimal.One;
                }
            }
            // Target is handled like Background: all three fields fall back unless both editable
            // and selected.
            if (SampleValues.SampleType == SampleType.Target)
            {
                if (!DilutionEditable || !DilutionSelected)
                {
                    SampleValues.Dilution = decimal.One;
                }
                if (!ConcentrationEditable || !ConcentrationSelected)
                {
                    SampleValues.Concentration = decimal.Zero;
                }
                if (!UnitEditable || !UnitSelected)
                {
                    SampleValues.Unit = string.Empty;
                }
            }
        }
    }
}
