/*
 * Wraps a layout sample model for editing, forwarding property reads and writes to it and
 * reporting validation errors through INotifyDataErrorInfo. A setter writes to the model,
 * SamplePropertyChanged relays the model's change notifications as view-model notifications, and
 * the view model's own PropertyChanged handler turns every notification into ErrorsChanged so
 * bound views call GetErrors again. Name uniqueness is checked against two per-instance lookups,
 * copied from dictionaries passed to UpdateEditableNameDictionary and UpdateDomainNameDictionary
 * with this sample's own entry taken out, and against the layout manager's samples. Renames are
 * passed to the sample definition's UpdateName, and Dispose detaches both handlers.
 */
namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;

    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.App.WpfUI.Common;
    using Brimerel.MIP.UI.App.WpfUI.Common.Extensions;
    using Brimerel.MIP.UI.SessionModule.Layout.Model;
    using Sample = Brimerel.MIP.UI.SessionModule.Layout.Model.Sample;
    using DomainSample = Brimerel.MIP.Platform.Domain.Sample;
    using Brimerel.MIP.UI.SessionModule.Layout.Utilities;
    using Brimerel.MIP.UI.SessionModule.Resources;

    /// <summary>
    /// The sample view model.
    /// </summary>
    public class SampleViewModel : PlateLayoutViewModelBase, INotifyDataErrorInfo
    {
        /// <summary>
        /// The sample name maximum length.
        /// </summary>
        internal const int SampleNameMaxLength = 100;

        /// <summary>
        /// The sample.
        /// </summary>
        private readonly Sample _sample;

        /// <summary>
        /// The sample definition.
        /// </summary>
        private readonly SampleDefinitionViewModel _sampleDefinition;

        /// <summary>
        /// The layout manager.
        /// </summary>
        private readonly ILayoutManager _layoutManager;

        /// <summary>
        /// The other edit names dix.
        /// </summary>
        private IDictionary<string, IList<SampleViewModel>> _otherEditNamesLookup;

        /// <summary>
        /// The other names dix.
        /// </summary>
        private IDictionary<string, IList<DomainSample>> _otherNamesDix;

        /// <summary>
        /// Set only by the constructor. When true, SetSampleType changes only the type and leaves
        /// the other values alone, the name rules are skipped, and concentration and dilution are
        /// validated whatever the sample type is.
        /// </summary>
        private bool _isSetToAll;

        /// <summary>
        /// Initializes a new instance of the <see cref="SampleViewModel"/> class.
        /// </summary>
        /// <param name="sample">
        /// The sample.
        /// </param>
        /// <param name="sampleDefinition">
        /// The sample definition.
        /// </param>
        /// <param name="layoutManager">
        /// The layout manager.
        /// </param>
        /// <param name="viewId">
        /// The view id.
        /// </param>
        public SampleViewModel(Sample sample, SampleDefinitionViewModel sampleDefinition, ILayoutManager layoutManager, Guid viewId, bool isSetToAll = false)
            : base(viewId)
        {
            if (sample == null)
            {
                throw new ArgumentNullException(nameof(sample));
            }

            if (sampleDefinition == null)
            {
                throw new ArgumentNullException(nameof(sampleDefinition));
            }

            if (layoutManager == null)
            {
                throw new ArgumentNullException(nameof(layoutManager));
            }

            this._isSetToAll = isSetToAll;

            this._layoutManager = layoutManager;
            this._sampleDefinition = sampleDefinition;
            this._sample = sample;
            // A null group collection is replaced with an empty one, so later reads of Count, Any
            // and ToList work on it; an empty collection is then reported as InvalidSampleGroups
            // by GetErrorsList.
            if (sample.SampleGroups == null)
            {
                _sample.SampleGroups = new System.Collections.ObjectModel.ObservableCollection<ISampleGroup>();
            }

            // Both lookups start empty, so no duplicate names are reported until the
            // Update...Dictionary methods supply data.
            this._otherEditNamesLookup = new Dictionary<string, IList<SampleViewModel>>();
            this._otherNamesDix = new Dictionary<string, IList<DomainSample>>();

            // The first handler relays model changes as view-model notifications, and the second
            // turns every view-model notification, relayed ones included, into ErrorsChanged for
            // the same property name; Dispose removes both.
            this._sample.PropertyChanged += this.SamplePropertyChanged;
            this.PropertyChanged += this.OnPropertyChanged;
        }

        /// <summary>
        /// Event raised when a property has an error.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Gets the sample.
        /// </summary>
        public Sample Sample
        {
            get
            {
                return this._sample;
            }
        }

        /// <summary>
        /// The name.
        /// </summary>
        public string Name
        {
            get
            {
                return this._sample.Name;
            }

            set
            {
                // The comparison uses the raw value, before null is mapped to an empty string
                // below.
                if (Equals(this._sample.Name, value))
                {
                    return;
                }

                // The old name is kept so the definition can move this view model from its old
                // name key to the new one.
                var earlierName = this._sample.Name;
                var newName = value ?? string.Empty;
                // If the model raises PropertyChanged for Name, SamplePropertyChanged notifies
                // Name as well, so listeners can see this property reported more than once.
                this._sample.Name = newName;
                this._sampleDefinition.UpdateName(earlierName, newName, this);
                this.OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gets or sets the type of the sample.
        /// </summary>
        public SampleType SampleType
        {
            get
            {
                return this._sample.SampleType;
            }

            set
            {
                // Goes through SetSampleType, which may also reset concentration, dilution and
                // unit.
                this.SetSampleType(value);
            }
        }

        /// <summary>
        /// The concentration.
        /// </summary>
        public decimal Concentration
        {
            get
            {
                return this._sample.Concentration;
            }

            set
            {
                // Equals on decimals compares values, so 1.0 and 1.00 count as equal, and the new
                // value, along with its trailing-zero scale, is not written.
                if (Equals(this._sample.Concentration, value))
                {
                    return;
                }

                this._sample.Concentration = value;
                this.OnPropertyChanged("Concentration");
            }
        }

        /// <summary>
        /// The dilution.
        /// </summary>
        public decimal Dilution
        {
            get
            {
                return this._sample.Dilution;
            }

            set
            {
                if (Equals(this._sample.Dilution, value))
                {
                    return;
                }

                this._sample.Dilution = value;
                this.OnPropertyChanged("Dilution");
            }
        }

        /// <summary>
        /// The unit.
        /// </summary>
        public string Unit
        {
            get
            {
                return this._sample.Unit;
            }

            set
            {
                if (Equals(this._sample.Unit, value))
                {
                    return;
                }

                this._sample.Unit = value;
                this.OnPropertyChanged("Unit");
            }
        }

        /// <summary>
        /// Gets the sample types.
        /// </summary>
        public IList<SampleType> SampleTypes
        {
            get
            {
                if (this._sample == null)
                {
                    return new List<SampleType>();
                }

                // A sample that has a specific blank may not itself be a blank sample, as
                // GetErrorsList also checks, so BlankSample is taken out of the offered types.
                if (this._sample.SpecificBlank != null)
                {
                    IList<SampleType> res = this._sampleDefinition.SampleTypes.Where(t => t != SampleType.BlankSample).ToList();
                    return res;
                }
                else
                {
                    return this._sampleDefinition.SampleTypes;
                }
            }
        }

        /// <summary>
        /// Exposes the groups as plain objects for binding; the setter replaces the model's
        /// collection only when the set of group Ids changes.
        /// </summary>
        public List<object> SampleGroupObjectList
        {
            get
            {
                return this._sample.SampleGroups.ToList<object>();
            }

            set
            {
                // Only create new observable collection when setting empty list or new items are not included
                if (this._sample.SampleGroups.Any() || (value != null && value.Any()))
                {
                    // A null value with existing groups skips the comparison and falls through to
                    // an empty collection.
                    if (value != null)
                    {
                        // ToDictionary throws ArgumentException if two groups in value share an
                        // Id, and Cast throws InvalidCastException if an item is not an
                        // ISampleGroup.
                        Dictionary<Guid, ISampleGroup> valueDix = value.Cast<ISampleGroup>().ToDictionary(g => g.Id);

                        // Example: current groups {A, B} and value {B, A} give equal counts and
                        // every Id is found, so nothing is replaced and no change is raised; value
                        // {A} replaces the collection.
                        if (this._sample.SampleGroups.Count == value.Count && this._sample.SampleGroups.All(g => valueDix.ContainsKey(g.Id)))
                        {
                            return;
                        }
                    }

                    // Every replacement is a new ObservableCollection assigned to the model; if
                    // the model notifies SampleGroups, SamplePropertyChanged raises
                    // SampleGroupObjectList and its errors are checked again.
                    this._sample.SampleGroups = value != null
                      ? value.Cast<ISampleGroup>()
                          .ToObservable()
                      : new System.Collections.ObjectModel.ObservableCollection<ISampleGroup>();
                }
                else
                {
                    // Reached when the current groups are empty and value is null or empty, so
                    // there is nothing to change.
                    return;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether concentration editable.
        /// </summary>
        public bool ConcentrationEditable
        {
            get
            {
                // Only a concentration calibrator edits concentration; SamplePropertyChanged
                // notifies this flag whenever the type changes.
                return this._sample.SampleType == SampleType.ConcentrationCalibrator;
            }
        }

        /// <summary>
        /// Gets a value indicating whether dilution editable.
        /// </summary>
        public bool DilutionEditable
        {
            get
            {
                // Only the Sample type edits dilution, which matches the type check in the
                // dilution rules of GetErrorsList.
                return this._sample.SampleType == SampleType.Sample;
            }
        }

        /// <summary>
        /// Gets a value indicating whether has errors.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                // Runs every rule block on each read, because a null property name selects all of
                // them.
                return this.GetErrorsList(null).Any();
            }
        }

        /// <summary>
        /// The get errors.
        /// </summary>
        /// <param name="propertyName">
        /// The property name.
        /// </param>
        /// <returns>
        /// The <see cref="ICollection"/>.
        /// </returns>
        public IEnumerable GetErrors(string propertyName)
        {
            return this.GetErrorsList(propertyName);
        }

        /// <summary>
        /// The update editable name dictionary.
        /// </summary>
        /// <param name="allEditNamesDix">
        /// The all edit names dix.
        /// </param>
        internal void UpdateEditableNameDictionary(IDictionary<string, IList<SampleViewModel>> allEditNamesDix)
        {
            if (allEditNamesDix == null)
            {
                throw new ArgumentNullException(nameof(allEditNamesDix));
            }

            // Each list is copied with ToList, so taking this sample out below changes neither the
            // caller's dictionary nor the lists that other view models hold.
            this._otherEditNamesLookup = allEditNamesDix.ToDictionary(p => p.Key, p => (IList<SampleViewModel>)p.Value.ToList());
            // A null name is looked up under the empty key, the same key the Name setter stores
            // for null.
            var name = this.Sample.Name ?? string.Empty;
            if (this._otherEditNamesLookup.ContainsKey(name))
            {
                IList<SampleViewModel> samples = this._otherEditNamesLookup[name];
                // SingleOrDefault throws InvalidOperationException if more than one entry in the
                // list has this sample's Id.
                if (samples.SingleOrDefault(s => s.Sample.Id == this.Sample.Id) != null)
                {
                    samples.Remove(this);
                    // Keys left with no samples are removed, so a ContainsKey hit in GetErrorsList
                    // means that some other sample holds the name.
                    if (samples.Count == 0)
                    {
                        this._otherEditNamesLookup.Remove(name);
                    }
                }
            }
        }

        /// <summary>
        /// The update domain name dictionary.
        /// </summary>
        /// <param name="allNamesDix">
        /// The all names dix.
        /// </param>
        internal void UpdateDomainNameDictionary(IDictionary<string, IList<DomainSample>> allNamesDix)
        {
            if (allNamesDix == null)
            {
                throw new ArgumentNullException(nameof(allNamesDix));
            }

            // Uses the same copy-then-exclude steps as UpdateEditableNameDictionary, here for
            // domain samples matched by Id.
            this._otherNamesDix = allNamesDix.ToDictionary(p => p.Key, p => (IList<DomainSample>)p.Value.ToList());

            var name = this.Sample.Name ?? string.Empty;
            if (this._otherNamesDix.ContainsKey(name))
            {
                IList<DomainSample> samples = this._otherNamesDix[name];
                DomainSample sample = samples.SingleOrDefault(s => s.Id == this.Sample.Id);
                if (sample != null)
                {
                    samples.Remove(sample);
                    if (samples.Count == 0)
                    {
                        this._otherNamesDix.Remove(name);
                    }
                }
            }
        }

        /// <summary>
        /// The update editable sample name.
        /// </summary>
        /// <param name="earlierName">
        /// The earlier name.
        /// </param>
        /// <param name="newName">
        /// The new name.
        /// </param>
        /// <param name="editableSample">
        /// The sample view model.
        /// </param>
        internal void UpdateEditableSampleName(string earlierName, string newName, SampleViewModel editableSample)
        {
            if (editableSample == null)
            {
                throw new ArgumentNullException(nameof(editableSample));
            }

            // A view model keeps itself out of its own lookup, so its own rename cannot be
            // recorded here.
            if (editableSample.Sample.Id == this.Sample.Id)
            {
                throw new ArgumentException("Cannot update name dictionary to same sample.", nameof(editableSample));
            }

            IList<SampleViewModel> samples;
            // The indexer throws KeyNotFoundException when earlierName has no key; the null check
            // below covers a key that is present with a null list.
            samples = this._otherEditNamesLookup[earlierName];
            if (samples == null)
            {
                throw new InvalidOperationException("Earlier name is not in name dictionary.");
            }

            // Example: the lookup holds {"A": [v2]} and v2 is renamed from A to B, so key "A" is
            // dropped and "B": [v2] is added.
            samples.Remove(editableSample);

            if (samples.Count == 0)
            {
                this._otherEditNamesLookup.Remove(earlierName);
            }

            if (!this._otherEditNamesLookup.ContainsKey(newName))
            {
                this._otherEditNamesLookup.Add(newName, new List<SampleViewModel> { editableSample });
            }
            else
            {
                this._otherEditNamesLookup[newName].Add(editableSample);
            }
        }

        /// <summary>
        /// The set sample type.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        protected void SetSampleType(SampleType value)
        {
            // An unchanged type returns early, so the current values are not reset.
            if (Equals(this._sample.SampleType, value))
            {
                return;
            }

            // The type is written first; if the model notifies it, SamplePropertyChanged refreshes
            // SampleType, ConcentrationEditable and DilutionEditable.
            this._sample.SampleType = value;

            // Bulk mode keeps the existing concentration, dilution and unit.
            if (_isSetToAll)
            {
                return;
            }
            // Each assignment goes through the property setters, which skip unchanged values and
            // otherwise notify. BlankSample and BlankCalibrator clear all three values, Sample
            // clears concentration and unit and sets dilution to 1, and ConcentrationCalibrator
            // zeroes only the dilution and keeps concentration and unit.
            if (value == SampleType.BlankSample)
            {
                this.Dilution = 0;
                this.Concentration = 0;
                this.Unit = string.Empty;
            }

            if (value == SampleType.Sample)
            {
                this.Concentration = 0;
                this.Unit = string.Empty;
                this.Dilution = 1;
            }

            if (value == SampleType.ConcentrationCalibrator)
            {
                this.Dilution = 0;
            }

            if (value == SampleType.BlankCalibrator)
            {
                this.Dilution = 0;
                this.Concentration = 0;
                this.Unit = string.Empty;
            }
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Detaching from the model matters because the model holds a reference back to this
            // view model through its event.
            if (disposing)
            {
                if (this._sample != null)
                {
                    this._sample.PropertyChanged -= this.SamplePropertyChanged;
                }

                this.PropertyChanged -= this.OnPropertyChanged;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The on property changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="args">
        /// The args.
        /// </param>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Makes bindings read GetErrors again for the changed property, which also covers
            // SampleType changes that affect the specific-blank rules.
            this.NotifyErrorChanged(args.PropertyName);
        }

        /// <summary>
        /// The sample property changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="args">
        /// The args.
        /// </param>
        private void SamplePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Property names are taken from expressions and compared with the model's names; a
            // type change also refreshes the two editability flags, since both depend on it.
            if (args.PropertyName == PropertyHelper.GetPropertyName(() => this._sample.SampleType))
            {
                this.OnPropertyChanged(() => this.SampleType);
                this.OnPropertyChanged(() => this.ConcentrationEditable);
                this.OnPropertyChanged(() => this.DilutionEditable);
            }

            if (args.PropertyName == PropertyHelper.GetPropertyName(() => this._sample.Concentration))
            {
                this.OnPropertyChanged(() => this.Concentration);
            }

            if (args.PropertyName == PropertyHelper.GetPropertyName(() => this._sample.Unit))
            {
                this.OnPropertyChanged(() => this.Unit);
            }

            if (args.PropertyName == PropertyHelper.GetPropertyName(() => this._sample.Name))
            {
                this.OnPropertyChanged(() => this.Name);
            }

            if (args.PropertyName == PropertyHelper.GetPropertyName(() => this._sample.SampleGroups))
            {
                this.OnPropertyChanged(() => this.SampleGroupObjectList);
            }
        }

        /// <summary>
        /// The get errors list.
        /// </summary>
        /// <param name="propertyName">
        /// The property name.
        /// </param>
        /// <returns>
        /// The <see cref="IList"/>.
        /// </returns>
        private IList<string> GetErrorsList(string propertyName)
        {
            var errors = new List<string>();
            // The current culture formats the minimum values shown in the concentration and
            // dilution messages.
            var nfInfo = Thread.CurrentThread.CurrentCulture.NumberFormat;
            if (string.IsNullOrEmpty(propertyName) || PropertyHelper.GetPropertyName(() => this.Name) == propertyName)
            {
                // In bulk mode no name rule runs, so an empty or duplicate name gives no error.
                if (!_isSetToAll)
                {
                    if (string.IsNullOrEmpty(this.Name))
                    {
                        errors.Add(SessionModule.NameEmptyError);
                    }

                    var sampleNameValidator = new SampleNameValidator();
                    char characterNameMatched;
                    if (Name != null && !sampleNameValidator.ValidateSampleNameCharacters(Name, out characterNameMatched))
                    {
                        errors.Add(Resources.SessionModule.SampleNameNotAllowedCharactersValidationMessage);
                    }

                    if (Name != null && Name.Length > SampleNameMaxLength)
                    {
                        errors.Add(SessionModule.NameTooLongError);
                    }

                    // A sample and its specific blank may share a name. Example: this sample has
                    // Id X and specific blank Y, both named "S1"; an entry with Id Y is ignored,
                    // while one with Id Z named "S1" is an error.
                    var currentId = this.Sample.Id;
                    var name = this.Name ?? string.Empty;
                    var hasSpecificBlank = this.Sample.SpecificBlank != null;
                    var specificBlankId = this.Sample.SpecificBlank != null ? this.Sample.SpecificBlank.Id : Guid.Empty;

                    var otherDef = this._otherNamesDix.ContainsKey(name) ? this._otherNamesDix[name] : null;
                    var otherEdit = this._otherEditNamesLookup.ContainsKey(name) ? this._otherEditNamesLookup[name] : null;

                    // The domain lookup and the editable lookup each add their own message, so one
                    // name clash can be listed twice.
                    if (otherDef != null && otherDef.Any(s => s.Id != currentId && (!hasSpecificBlank || s.Id != specificBlankId) && s.Name == name))
                    {
                        errors.Add(string.Format(SessionModule.SampleNameAlreadyExists, Name));
                    }

                    if (otherEdit != null && otherEdit.Any(s => s.Sample.Id != currentId && (!hasSpecificBlank || s.Sample.Id != specificBlankId) && s.Name == name))
                    {
                        errors.Add(string.Format(SessionModule.SampleNameAlreadyExists, Name));
                    }

                    // This check compares against every sample of the layout manager except this
                    // one, does not exempt the specific blank, and adds the cross-rename text to
                    // the message.
                    var s1 = this._layoutManager.Samples.Where(x => x.Name == this.Sample.Name && x.Id != this.Sample.Id).FirstOrDefault();
                    if (s1 != null)
                    {
                        string error = string.Format(SessionModule.SampleNameAlreadyExists, Name) + " " + SessionModule.SampleNameCrossRenameAlreadyExists;
                        errors.Add(error);
                    }
                }
            }

            if (string.IsNullOrEmpty(propertyName) || PropertyHelper.GetPropertyName(() => Unit) == propertyName)
            {
                // Unit text longer than 20 characters is an error; a null unit is allowed.
                if (Unit != null && Unit.Length > 20)
                {
                    errors.Add(SessionModule.UnitTooLongError);
                }
            }

            if (string.IsNullOrEmpty(propertyName) || PropertyHelper.GetPropertyName(() => this.Concentration) == propertyName)
            {
                // Concentration is checked only for concentration calibrators or in bulk mode; for
                // other types any value passes.
                if (SampleType == SampleType.ConcentrationCalibrator || _isSetToAll)
                {
                    decimal minValue = 0;
                    if (Concentration < minValue)
                    {
                        errors.Add(string.Format(nfInfo, SessionModule.ConcentrationMinValue, minValue));
                    }

                    // Digit counts come from extension methods; the fractional-digit check runs
                    // only when the total passes.
                    int numberOfFractionalDigits = Concentration.GetNumberOfFractionalDigits();
                    int numberOfIntegralDigits = Concentration.GetNumberOfIntegralDigits();
                    int totalDigits = numberOfFractionalDigits + numberOfIntegralDigits;

                    // A negative value gets only the minimum-value error, and its digits are not
                    // checked.
                    if (Concentration >= minValue)
                    {
                        if (totalDigits > 28)
                        {
                            errors.Add(SessionModule.ConcentrationLengthError);
                        }
                        else if (numberOfFractionalDigits > 28)
                        {
                            errors.Add(string.Format(Resources.SessionModule.MaxFractionalDigitsError, 28));
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(propertyName) || PropertyHelper.GetPropertyName(() => this.Dilution) == propertyName)
            {
                // SetSampleType sets dilution to 1 when the type becomes Sample, so a freshly
                // switched sample passes this rule.
                if (SampleType == SampleType.Sample || _isSetToAll)
                {
                    // Low word 1 with scale 28 is 1 × 10^-28, the smallest positive decimal, so
                    // zero and negative dilutions fail. With the "E" format it prints as
                    // 1.000000E-028 under the current culture.
                    var minValue = new decimal(1, 0, 0, false, 28);
                    if (Dilution < minValue)
                    {
                        errors.Add(string.Format(nfInfo, SessionModule.DilutionMinValue, minValue.ToString("E")));
                    }

                    int numberOfFractionalDigits = Dilution.GetNumberOfFractionalDigits();
                    int numberOfIntegralDigits = Dilution.GetNumberOfIntegralDigits();
                    int totalDigits = numberOfFractionalDigits + numberOfIntegralDigits;

                    if (Dilution >= minValue)
                    {
                        if (totalDigits > 28)
                        {
                            errors.Add(SessionModule.DilutionLengthError);
                        }
                        else if (numberOfFractionalDigits > 28)
                        {
                            errors.Add(string.Format(Resources.SessionModule.MaxFractionalDigitsError, 28));
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(propertyName) || PropertyHelper.GetPropertyName(() => this.SampleGroupObjectList) == propertyName)
            {
                // At least one sample group is required; this is the error an empty or null
                // assignment to SampleGroupObjectList produces.
                if (_sample.SampleGroups.Count == 0)
                {
                    errors.Add(SessionModule.InvalidSampleGroups);
                }
            }

            if (string.IsNullOrEmpty(propertyName) || PropertyHelper.GetPropertyName(() => this.SampleType) == propertyName)
            {
                // A specific blank must have the BlankSample type, and a sample that has a
                // specific blank must not, which is why SampleTypes hides BlankSample in that
                // case.
                if (Sample.IsSpecificBlank && SampleType != SampleType.BlankSample)
                {
                    errors.Add(SessionModule.InvalidSpecificBlankSampleType);
                }

                if (Sample.SpecificBlank != null && SampleType == SampleType.BlankSample)
                {
                    errors.Add(SessionModule.InvalidSampleTypeWithSpecificBlank);
                }
            }
            return errors;
        }

        /// <summary>
        /// The notify error changed.
        /// </summary>
        /// <param name="viewModelPropertyName">
        /// The view model property name.
        /// </param>
        private void NotifyErrorChanged(string viewModelPropertyName)
        {
            // With no subscribers the notification is dropped; each call creates new event args
            // for the given property name.
            if (this.ErrorsChanged != null)
            {
                this.ErrorsChanged(this, new DataErrorsChangedEventArgs(viewModelPropertyName));
            }
        }
    }
}
