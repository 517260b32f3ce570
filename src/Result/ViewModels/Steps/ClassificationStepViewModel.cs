/*
 * Backs a classification result step: it keeps a list of cutoff-limit view models that mirror the
 * model's CutOffLimits, the sample groups of the session's plate layout with the subset chosen for
 * the calculation, and the single wavelength or wavelength pair chosen from the parent result
 * item. The lifecycle overrides (OnModelSet, OnModelChanged, ActivateViewModel, OnSessionSet)
 * rebuild the limit view models and sample groups, and AddResultData stores the parent item,
 * repairs a wavelength selection that is no longer measured and copies the limit values from the
 * calculation. Edits that change the outcome call RequestRecalculation, with no delay or with
 * RecalculationDelay for category names. The _session and _parentItem fields are shared by most
 * members; until they are set, the wavelength lists and sample groups are empty.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;

    using DevExpress.Mvvm.Native;


    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;
    using Brimerel.MIP.UI.App.WpfUI.Common;
    using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
    using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Classification;

    /// <summary>
    /// This class implements the classification step view model.
    /// </summary>
    public class ClassificationStepViewModel : ResultStepViewModel<ClassificationStep>
    {
        /// <summary>The session </summary>
        protected Session _session;

        /// <summary>
        /// The recalculation delay in milliseconds
        /// </summary>
        private const int RecalculationDelay = 500;

        /// <summary>
        /// Parent plate item
        /// </summary>
        ResultItem _parentItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClassificationStepViewModel"/> class.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="plateTemplate">The plate template.</param>
        /// <param name="viewId">The view identifier.</param>
        /// <param name="resultDisableAction">The result disable action.</param>
        /// <param name="updateSessionXmlDataAction">The update session XML data action.</param>
        /// <param name="authorization">The authorization.</param>
        /// <param name="setSessionDirty">The set session dirty action</param>
        public ClassificationStepViewModel(
            ResultStep step, 
            PlateTemplate plateTemplate, 
            Guid viewId, 
            Action<List<Guid>, bool> resultDisableAction,
            Action<bool> updateSessionXmlDataAction, 
            IAuthorization authorization, 
            Action setSessionDirty)
            : base(
                  step, 
                  plateTemplate, 
                  viewId, 
                  resultDisableAction,
                  updateSessionXmlDataAction, 
                  authorization,
                  setSessionDirty)
        {
            // The can-execute checks read CutoffLimits.Count, but the bound controls only re-query
            // them when RaiseCanExecuteChanged is called, which SetCutoffLimits, AddLimit and
            // RemoveLimit do after changing the list.
            this.AddLimitCommand = new RelayCommand(this.AddLimit, this.CanAddLimit);
            this.RemoveLimitCommand = new RelayCommand(this.RemoveLimit, this.CanRemoveLimit);

            // Starting with an empty collection gives the SampleGroups getter and
            // SampleGroupSelectionVisible a list to work on before any session is set.
            SampleGroups = new ObservableCollection<SampleGroup>();
            // Starts empty and is later replaced as a whole by UpdateCutoffLimitValues rather than
            // edited in place.
            CutoffLimitValues = new Dictionary<CutoffLimit, double>();

            // The view-model property and the model property differ only in casing (CutoffLimits
            // and CutOffLimits), so the validation manager is told that the two names belong
            // together.
            this.ValidationManager.PropertyMapper.AddPropertyMapping("CutoffLimits", "CutOffLimits");
        }
    
        /// <summary>
        /// Gets a value indicating whether the sample selection is visible.
        /// </summary>
        public bool SampleGroupSelectionVisible
        {
            get
            {
                // With zero or one group there is nothing to choose between, so the selector is
                // shown only for two or more.
                return SampleGroups.Count() > 1;
            }
        }

        /// <summary>
        /// Gets or sets the sample groups.
        /// </summary>
        public IEnumerable<SampleGroup> SampleGroups
        {
            get
            {
                // Sorted by Name on every read, so bindings see alphabetical order whatever order
                // the plate layout stored.
                return Get<IEnumerable<SampleGroup>>().OrderBy(x => x.Name);
            }

            private set
            {
                this.Set(value);
            }
        }
        
        /// <summary>
        /// Gets or sets the command to add a limit.
        /// </summary>
        public RelayCommand AddLimitCommand
        {
            get
            {
                return this.Get<RelayCommand>();
            }

            private set
            {
                this.Set(value);
            }
        }

        /// <summary>
        /// Gets or sets the command to remove a limit.
        /// </summary>
        public RelayCommand RemoveLimitCommand
        {
            get
            {
                return this.Get<RelayCommand>();
            }

            private set
            {
                this.Set(value);
            }
        }

        /// <summary>
        /// Gets the wavelength pairs.
        /// </summary>
        public IList<WavelengthPair> WavelengthPairs
        {
            get
            {
                // Returns a new empty list when there is no parent item or no pair information, so
                // bindings never receive null.
                if (_parentItem == null 
                    || _parentItem.WavelengthInfo == null 
                    || _parentItem.WavelengthInfo.WavelengthPairs == null)
                {
                    return new List<WavelengthPair>();
                }

                // Sorted by emission wavelength, which also makes the first entry the default that
                // AddResultData picks.
                return _parentItem.WavelengthInfo.WavelengthPairs.OrderBy(p => p.Em).ToList();
            }
        }

        /// <summary>
        /// Gets or sets the wavelength pair.
        /// </summary>
        public WavelengthPair SelectedWavelengthPair
        {
            get
            {
                if (this.Model == null)
                {
                    return null;
                }

                // The selected pair is not stored; it is found by matching the model's emission
                // and excitation values against the pair list, so it is null when the model's
                // values are null or match no pair, and SingleOrDefault throws if two pairs share
                // the same values.
                return this.WavelengthPairs.SingleOrDefault(
                    p => p.Em == this.Model.EmissionWavelength &&
                         p.Ex == this.Model.ExcitationWavelength);
            }

            set
            {
                // Recalculation is requested only when the model's wavelengths actually change;
                // for example, with the model at Em 520 and Ex 485, choosing the pair (520, 485)
                // writes the same values and requests nothing, but the change notification is
                // still raised.
                bool requestRecalculation = false;

                if (this.Model != null)
                {
                    if (value != null)
                    {
                        if (this.Model.EmissionWavelength != value.Em ||
                            this.Model.ExcitationWavelength != value.Ex)
                        {
                            requestRecalculation = true;
                        }

                        this.Model.EmissionWavelength = value.Em;
                        this.Model.ExcitationWavelength = value.Ex;
                    }
                    else
                    {
                        // A null pair clears both wavelengths, and a recalculation is requested
                        // only if at least one of them was set before.
                        if (this.Model.EmissionWavelength != null ||
                            this.Model.ExcitationWavelength != null)
                        {
                            requestRecalculation = true;
                        }

                        this.Model.EmissionWavelength = null;
                        this.Model.ExcitationWavelength = null;
                    }
                }

                if (requestRecalculation)
                {
                    this.RequestRecalculation(0);
                }

                // Raised even when Model is null or nothing changed, so the view always re-reads
                // the derived selection.
                OnPropertyChanged("SelectedWavelengthPair");
            }
        }

        /// <summary>
        /// Gets the single wavelengths.
        /// </summary>
        public IList<int> Wavelengths
        {
            get
            {
                if (_parentItem == null 
                    || _parentItem.WavelengthInfo == null
                    || _parentItem.WavelengthInfo.Wavelengths == null)
                {
                    return new List<int>();
                }

                // Sorted ascending, so the first entry is the lowest wavelength, which
                // AddResultData uses as the fallback.
                return _parentItem.WavelengthInfo.Wavelengths.OrderBy(w => w).ToList();
            }   
        }

        /// <summary>
        /// Gets or sets the selected single wavelength.
        /// </summary>
        public int? SelectedWavelength
        {
            get
            {
                if (this.Model != null
                    && _parentItem != null 
                    && _parentItem.WavelengthInfo != null)
                {
                    // Which model field holds the single wavelength depends on
                    // MultiWavelengthType; for any other type, or with no model or parent item,
                    // the getter returns null.
                    if (_parentItem.WavelengthInfo.MultiWavelengthType == Brimerel.MIP.Reader.Domain.WavelengthType.Emission)
                    {
                        return this.Model.EmissionWavelength;
                    }
                    else if (_parentItem.WavelengthInfo.MultiWavelengthType == Brimerel.MIP.Reader.Domain.WavelengthType.Excitation)
                    {
                        return this.Model.ExcitationWavelength;
                    }
                }

                return null;
            }

            set
            {
                bool requestRecalculation = false;

                if (this.Model != null)
                {
                    if (_parentItem != null 
                        && _parentItem.WavelengthInfo != null 
                        && _parentItem.WavelengthInfo.MultiWavelengthType == Brimerel.MIP.Reader.Domain.WavelengthType.Emission)
                    {
                        // In emission mode the value goes to the emission field and excitation is
                        // cleared, but only a change of emission sets the flag; for example, with
                        // Em 520 and Ex 485, setting 520 clears Ex without requesting a
                        // recalculation.
                        requestRecalculation = this.Model.EmissionWavelength != value;

                        this.Model.EmissionWavelength = value;
                        this.Model.ExcitationWavelength = null;
                    }
                    else if (_parentItem != null 
                             && _parentItem.WavelengthInfo != null 
                             && _parentItem.WavelengthInfo.MultiWavelengthType == Brimerel.MIP.Reader.Domain.WavelengthType.Excitation)
                    {
                        requestRecalculation = this.Model.ExcitationWavelength != value;

                        this.Model.EmissionWavelength = null;
                        this.Model.ExcitationWavelength = value;
                    }
                    else
                    {
                        // With no usable wavelength type, both fields are cleared and a
                        // recalculation is requested if either of them was set.
                        requestRecalculation = this.Model.EmissionWavelength != null ||
                                               this.Model.ExcitationWavelength != null;

                        this.Model.EmissionWavelength = null;
                        this.Model.ExcitationWavelength = null;
                    }
                }

                if (requestRecalculation)
                {
                    this.RequestRecalculation(0);
                }

                OnPropertyChanged("SelectedWavelength");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the measurement supports selection between multiple wavelength pairs.
        /// </summary>
        public bool HasMultiPairWavelengths
        {
            get
            {
                // Pairs and single wavelengths exclude each other through HasWavelengthPairs, and
                // both flags are false when the measurement is not multi-wavelength.
                return _parentItem != null 
                    && _parentItem.WavelengthInfo != null
                    && _parentItem.WavelengthInfo.IsMultiWavelength 
                    && _parentItem.WavelengthInfo.HasWavelengthPairs;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the measurement has selectable single wavelengths.
        /// </summary>
        public bool HasMultiWavelengths
        {
            get 
            {
                return _parentItem != null
                     && _parentItem.WavelengthInfo != null
                     && _parentItem.WavelengthInfo.IsMultiWavelength
                     && !_parentItem.WavelengthInfo.HasWavelengthPairs;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the measurement has selectable wavelengths.
        /// </summary>
        public bool HasSelectableWavelengths
        {
            get
            {
                return this.HasMultiPairWavelengths || this.HasMultiWavelengths;
            }
        }

        /// <summary>
        /// Gets or sets the emission wavelength.
        /// </summary>
        public int? EmissionWavelength
        {
            get
            {
                // Unlike SelectedWavelength and SelectedWavelengthPair, these accessors read and
                // write the model directly and never request a recalculation.
                return Model.EmissionWavelength;
            }

            set
            {
                Model.EmissionWavelength = value;
                OnPropertyChanged("EmissionWavelength");
            }
        }

        /// <summary>
        /// Gets or sets the excitation wavelength.
        /// </summary>
        public int? ExcitationWavelength
        {
            get
            {
                return Model.ExcitationWavelength;
            }

            set
            {
                Model.ExcitationWavelength = value;
                OnPropertyChanged("ExcitationWavelength");
            }
        }

        /// <summary>
        /// Gets the number of categories.
        /// </summary>
        public int NumberOfCategories
        {
            get
            {
                // Equals the number of limit view models; for example, the two default limits give
                // two categories.
                return CutoffLimits.Count;
            }
        }

        /// <summary>
        /// Gets or sets the visible selected sample groups.
        /// </summary>
        public List<object> SelectedSampleGroups
        {
            get
            {
                // A new sorted list is built on every read, so editing the returned list does not
                // change the model; to change the selection, assign a new list.
                if (Model != null && Model.SampleGroups != null)
                {
                    return Model.SampleGroups.OrderBy(x => x.Name).ToList<object>();
                }

                return new List<object>();
            }

            set
            {
                var previousList = new List<SampleGroup>();

                if (Model != null)
                {
                    // The previous selection is kept so that it can be compared with the new one
                    // further down.
                    previousList = Model.SampleGroups ?? new List<SampleGroup>();

                    if (value == null)
                    {
                        // A null assignment becomes an empty selection rather than a null list.
                        Model.SampleGroups = new List<SampleGroup>();
                    }
                    else
                    {
                        // Each item is cast to SampleGroup, so a list holding any other type
                        // throws InvalidCastException.
                        Model.SampleGroups = new List<SampleGroup>(
                            value.Cast<SampleGroup>());
                    }
                }

                // Every limit view model updates its calculator for the new selection; this runs
                // even when Model is null.
                this.CutoffLimits.ForEach(l => { l.UpdateCalculator(); });
                OnPropertyChanged("SelectedSampleGroups");

                if (Model != null)
                {
                    // A recalculation is requested only when the set of distinct groups differs:
                    // old {A,B} and new {B,A} give counts 2 and 2 and an intersection of 2, so
                    // nothing happens, while new {A,C} gives an intersection of 1 and triggers a
                    // recalculation.
                    if (previousList.Distinct().Count() != Model.SampleGroups.Distinct().Count() ||
                        previousList.Distinct().Intersect(Model.SampleGroups.Distinct()).Count() != Model.SampleGroups.Distinct().Count())
                    {
                        this.RequestRecalculation(0);
                    }
                }
            }
        }

        /// <summary>Gets or sets the cutoff limits.</summary>
        /// <value>The cutoff limits.</value>
        public IList<CutoffLimitViewModel> CutoffLimits
        {
            get
            {
                return this.Get<IList<CutoffLimitViewModel>>();
            }

            private set
            {
                // Both reads return the same stored list; its handlers are removed before the new
                // list is stored, and the new items are subscribed afterwards.
                IList<CutoffLimitViewModel> oldList = this.CutoffLimits;
                var listToRemove = this.Get<IList<CutoffLimitViewModel>>();

                if (listToRemove != null)
                {
                    listToRemove.ForEach(
                           l => l.PropertyChanged -= this.CutoffLimitVm_PropertyChanged);
                }

                this.Set(value);

                if (value != null)
                {
                    value.ForEach(
                        l => l.PropertyChanged += this.CutoffLimitVm_PropertyChanged);
                }

                // NumberOfCategories depends on this list, so it is raised each time the list is
                // replaced.
                this.OnPropertyChanged(() => NumberOfCategories);

                if (oldList != null)
                {
                    // Every view model of the old list is unsubscribed and disposed, so a new list
                    // must hold fresh instances; SetCutoffLimits creates them anew on each call.
                    foreach (var limitVm in oldList)
                    {
                        limitVm.PropertyChanged -= CutoffLimitVm_PropertyChanged;
                        limitVm.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the dictionary of values for each cutoff limit.
        /// </summary>
        public IDictionary<CutoffLimit, double> CutoffLimitValues { get; private set; }

        /// <summary>
        /// Adds a result item associated with the view model.
        /// </summary>
        /// <param name="resultItem">The result item.</param>
        public override void AddResultItem(ResultItem resultItem)
        {
            // The wavelength lists and flags read _parentItem, so they are raised here to make
            // bindings re-read them after a new result item arrives.
            base.AddResultItem(resultItem);

            // Forcing the wavelengths update
            OnPropertyChanged(() => WavelengthPairs);
            OnPropertyChanged(() => Wavelengths);
            OnPropertyChanged(() => HasMultiPairWavelengths);
            OnPropertyChanged(() => HasMultiWavelengths);
            OnPropertyChanged(() => HasSelectableWavelengths);
        }

        /// <summary>Called when the model is changed.</summary>
        public override void OnModelChanged()
        {
            // Limits are rebuilt before sample groups because SetSampleGroups can assign
            // SelectedSampleGroups, whose setter calls UpdateCalculator on the current limit view
            // models, so those must already belong to the new model.
            base.OnModelChanged();
            this.SetCutoffLimits();
            this.SetSampleGroups();
            OnPropertyChanged(()=>EmissionWavelength);
            OnPropertyChanged(()=>ExcitationWavelength);
        }

        /// <summary>
        /// Activates the view model.
        /// </summary>
        public override void ActivateViewModel()
        {
            // Same rebuild order as on a model change, for the same reason.
            base.ActivateViewModel();
            SetCutoffLimits();
            SetSampleGroups();
        }

        /// <summary>
        /// Adds a  calculation for the step.
        /// </summary>
        /// <param name="resultData">The result data</param>
        /// <param name="session">The session</param>
        public override void AddResultData(ResultData resultData, Session session)
        {
            base.AddResultData(resultData, session);

            // Must be set before the checks below, because every wavelength property reads
            // _parentItem.
            _parentItem = resultData.Calculation.ParentItem;

            // Update selected wavelength
            if (HasMultiWavelengths && Model != null && !IsSelectedWavelengthAvailable())
            {
                // A stored single wavelength that is not among the measured ones is replaced by
                // the lowest one; for example, with Wavelengths {450, 520} and emission at 600,
                // the setter writes 450 and requests a recalculation.
                SelectedWavelength = Wavelengths.FirstOrDefault();
            }
            else if (HasMultiWavelengths)
            {
                OnPropertyChanged(() => this.SelectedWavelength);
            }

            // Update selected wavelength pair
            if (HasMultiPairWavelengths && Model != null
                && (Model.EmissionWavelength == null 
                    || Model.ExcitationWavelength == null 
                    || !WavelengthPairs.Any(p => p.Em == Model.EmissionWavelength.Value
                                              && p.Ex == Model.ExcitationWavelength.Value)))
            {
                // A missing or unmatched pair falls back to the pair with the lowest emission, and
                // the setter requests a recalculation if this changes the model.
                SelectedWavelengthPair = WavelengthPairs.FirstOrDefault();
            }
            else if (HasMultiPairWavelengths)
            {
                OnPropertyChanged(() => this.SelectedWavelengthPair);
            }

            // The calculation is cast with as, so a calculation that does not implement
            // IClassificationCalculation reaches UpdateCutoffLimitValues as null.
            UpdateCutoffLimitValues(resultData.Calculation as IClassificationCalculation);

            OnPropertyChanged(() => Wavelengths);
            OnPropertyChanged(() => WavelengthPairs);
            OnPropertyChanged(() => HasMultiWavelengths);
            OnPropertyChanged(() => HasMultiPairWavelengths);
            OnPropertyChanged(() => HasSelectableWavelengths);
        }

        /// <summary>
        /// Called when [session set].
        /// </summary>
        /// <param name="session">The session.</param>
        protected override void OnSessionSet(Session session)
        {
            base.OnSessionSet(session);
            // A null session is ignored, so _session keeps the last non-null session.
            if (session == null)
            {
                return;
            }

            _session = session;

            this.SetSampleGroups();
            // The limit view models receive the session too, since they were built with the plate
            // layout taken from the earlier session.
            this.CutoffLimits.ForEach(l => l.OnSessionSet(session));
        }

        /// <summary>
        /// Called when [model set].
        /// </summary>
        protected override void OnModelSet()
        {
            // Follows the same order as OnModelChanged: limits first, then sample groups, then the
            // wavelength notifications.
            base.OnModelSet();
            this.SetCutoffLimits();
            this.SetSampleGroups();
            OnPropertyChanged(() => EmissionWavelength);
            OnPropertyChanged(() => ExcitationWavelength);
        }

        /// <summary>
        /// Called when [sample groups changed].
        /// </summary>
        /// <param name="plateLayout">The plate layout.</param>
        protected override void OnSampleGroupsChanged(PlateLayout plateLayout)
        {
            base.OnSampleGroupsChanged(plateLayout);

            // Removed groups must be computed before SampleGroups is replaced, by comparing the
            // old list with the new layout using default equality.
            var removedGroups = SampleGroups.Except(plateLayout.SampleGroups).ToList();

            SampleGroups = plateLayout.SampleGroups.ToObservable();

            if (removedGroups.Any())
            {
                var newSelectedGroups = SelectedSampleGroups.Cast<SampleGroup>().ToList();

                foreach (var sampleGroup in removedGroups)
                {
                    if (newSelectedGroups.Contains(sampleGroup))
                    {
                        newSelectedGroups.Remove(sampleGroup);
                    }
                }

                // Assigning through the setter prunes the selection; a recalculation follows only
                // if a removed group was actually selected, because otherwise the distinct sets
                // are equal.
                SelectedSampleGroups = newSelectedGroups.ToList<object>();
            }
        }

        /// <summary>
        /// Sets the cutoff limits.
        /// </summary>
        protected void SetCutoffLimits()
        {
            // A fresh ObservableCollection is built on each call, so the Insert and Remove calls
            // in AddLimit and RemoveLimit notify the view.
            var list = new ObservableCollection<CutoffLimitViewModel>();

            bool limitsAdded = false;

            if (this.Model != null && this.ResultRules != null)
            {
                var layout = _session != null ? _session.PlateLayout : null;

                // A model without limits is seeded with two limits, OrderNum 1 and 0, colored from
                // ClassificationDefaultColors[1] and [0], which is the two-category minimum; as in
                // AddLimit, the color index equals OrderNum.
                if (Model.CutOffLimits == null || !Model.CutOffLimits.Any())
                {
                    Model.CutOffLimits = new List<CutoffLimit>
                        {
                               new CutoffLimit
                                   {
                                       Id = Guid.NewGuid(),
                                       Color = this.ResultRules.ClassificationDefaultColors[1],
                                       OrderNum = 1,
                                   },
                               new CutoffLimit
                                   {
                                       Id = Guid.NewGuid(),
                                       Color = this.ResultRules.ClassificationDefaultColors[0],
                                       OrderNum = 0,
                                   }
                           };

                    limitsAdded = true;
                }

                // View models are created in descending OrderNum so that the top limit comes
                // first, matching AddLimit inserting at index 0; limitIndex is the position in the
                // model list, which can differ from the display order, for example model [1, 0, 2]
                // shows as 2, 1, 0 with indices 2, 0, 1.
                var topOrderNum = Model.CutOffLimits.Max(l => l.OrderNum);
                foreach (var limit in Model.CutOffLimits.OrderByDescending(l => l.OrderNum))
                {
                    var limitIndex = Model.CutOffLimits.IndexOf(limit);
                    var limitVm = new CutoffLimitViewModel(this, limit, limitIndex, layout, this.ViewId);

                    if (limit.OrderNum == topOrderNum)
                    {
                        limitVm.IsTop = true;
                    }

                    limitVm.OnSessionSet(_session);
                    list.Add(limitVm);
                }
            }
            
            // Assigning through the setter moves the event subscriptions to the new list and
            // disposes the old view models.
            this.CutoffLimits = list;

            // A recalculation is requested only when default limits were seeded, since only then
            // was the model changed here.
            if (limitsAdded)
            {
                RequestRecalculation(0);
            }

            if (this.AddLimitCommand != null)
            {
                this.AddLimitCommand.RaiseCanExecuteChanged();
            }

            if (this.RemoveLimitCommand != null)
            {
                this.RemoveLimitCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>Adds the limit.</summary>
        /// <param name="param">The parameter.</param>
        protected void AddLimit(object param)
        {
            // Repeats the upper bound of CanAddLimit, so a direct call cannot go past five limits.
            if (this.CutoffLimits.Count < 5)
            {
                var layout = _session != null ? _session.PlateLayout : null;

                // Exactly one view model is expected to be the top; Single throws if there are
                // none or several.
                var oldTop = this.CutoffLimits.Single(l => l.IsTop);
                oldTop.IsTop = false;

                // The new limit sits one above the old top, and its color comes from the matching
                // default color index; for example, a top of OrderNum 2 gives OrderNum 3 and
                // ClassificationDefaultColors[3].
                var orderNum = oldTop.OrderNum + 1;
                var color = this.ResultRules.ClassificationDefaultColors[orderNum];

                var newLimit = new CutoffLimit
                    {
                        Id = Guid.NewGuid(),
                        Color = color,
                        OrderNum = orderNum,
                    };

                // Read before Add, so it equals the new limit's index in the model list after Add.
                var listIndex = Model.CutOffLimits.Count;
                Model.CutOffLimits.Add(newLimit);
                var newLimitVm = new CutoffLimitViewModel(this, newLimit, listIndex, layout, this.ViewId);
                // Inserting into the list bypasses the CutoffLimits setter, so the handler is
                // attached here by hand.
                newLimitVm.PropertyChanged += CutoffLimitVm_PropertyChanged;
                newLimitVm.IsTop = true;
                newLimitVm.OnSessionSet(_session);
                // Inserting at the front keeps the display in descending OrderNum, with the new
                // top first.
                this.CutoffLimits.Insert(0, newLimitVm);

                RequestRecalculation(0);

                if (this.AddLimitCommand != null)
                {
                    this.AddLimitCommand.RaiseCanExecuteChanged();
                }

                if (this.RemoveLimitCommand != null)
                {
                    this.RemoveLimitCommand.RaiseCanExecuteChanged();
                }

                // Raised by hand because the list was changed in place rather than through the
                // setter.
                this.OnPropertyChanged(() => NumberOfCategories);
            }
        }

        /// <summary>Removes the limit.</summary>
        /// <param name="param">The parameter.</param>
        protected void RemoveLimit(object param)
        {
            // Two limits are the minimum, matching CanRemoveLimit.
            if (this.CutoffLimits.Count > 2)
            {
                // Only the top limit can be removed: it is detached from the model and the view
                // list, and the limit with the next-highest OrderNum becomes top; for example,
                // OrderNums 3, 2, 1, 0 leave 2 as the new top.
                var topLimitViewModel = this.CutoffLimits.Single(l => l.IsTop);
                topLimitViewModel.PropertyChanged -= CutoffLimitVm_PropertyChanged;
                Model.CutOffLimits.Remove(topLimitViewModel.CutoffLimit);
                CutoffLimits.Remove(topLimitViewModel);
                this.CutoffLimits.OrderByDescending(l => l.OrderNum).First().IsTop = true;
                RequestRecalculation(0);

                if (this.AddLimitCommand != null)
                {
                    this.AddLimitCommand.RaiseCanExecuteChanged();
                }

                if (this.RemoveLimitCommand != null)
                {
                    this.RemoveLimitCommand.RaiseCanExecuteChanged();
                }

                this.OnPropertyChanged(() => NumberOfCategories);
                // Removing from the model list shifts the positions of the later elements, so
                // every ListIndex is recomputed; for example, removing model index 1 of four turns
                // indices 2 and 3 into 1 and 2.
                UpdateCutoffLimitIndices();
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The limit view models are unsubscribed and disposed only when _disposed is false,
            // while base.Dispose is called every time.
            if (!this._disposed)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposing)
                {
                    if (this.CutoffLimits != null)
                    {
                        foreach (var limitViewModel in this.CutoffLimits)
                        {
                            limitViewModel.PropertyChanged -= CutoffLimitVm_PropertyChanged;
                            limitViewModel.Dispose();
                        }
                    }
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Updates the all the index references for the cutoff limits
        /// </summary>
        private void UpdateCutoffLimitIndices()
        {
            // Reallocate indices after a cutofflimit removal
            foreach (CutoffLimitViewModel limitvm in this.CutoffLimits)
            {
                // IndexOf uses equality against ModelOrDummy's list and returns -1 for a limit
                // that is not in it.
                limitvm.ListIndex = ModelOrDummy.CutOffLimits.IndexOf(limitvm.CutoffLimit);
            }
        }

        /// <summary>
        /// Event handler to decide whether a recalculation is necessary when a cuoff limit property is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CutoffLimitVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Formula and Color changes request an immediate recalculation, CategoryName changes
            // request one with RecalculationDelay, and every other property is ignored.
            if (e.PropertyName == "Formula" 
                || e.PropertyName == "Color")
            {
                RequestRecalculation(0);
            }
            else if (e.PropertyName == "CategoryName")
            {
                RequestRecalculation(RecalculationDelay);
            }   
        }

        /// <summary>If we can add a limit.</summary>
        /// <param name="param">The parameter .</param>
        /// <returns>True if we can add, false if not.</returns>
        private bool CanAddLimit(object param)
        {
            // Together with CanRemoveLimit this keeps the count between two and five, the same
            // bounds that AddLimit and RemoveLimit check.
            return this.CutoffLimits.Count < 5;
        }

        /// <summary>If we can remove a limit.</summary>
        /// <param name="param">The parameter.</param>
        /// <returns>True if we can remove, false if not.</returns>
        private bool CanRemoveLimit(object param)
        {
            return this.CutoffLimits.Count > 2;
        }

        /// <summary>
        /// Determines whether the selected single wavelength is among the measured wavelengths.
        /// </summary>
        /// <returns>True if the selection can be kept, false if not.</returns>
        private bool IsSelectedWavelengthAvailable()
        {
            // Only the clause for the active type matters: it requires the model's wavelength for
            // that type to be set and measured, and any other type makes both clauses true; for
            // example, Emission with Em 520 and Wavelengths {450, 520} is true. It is only called
            // once HasMultiWavelengths has confirmed that _parentItem and WavelengthInfo exist.
            return (_parentItem.WavelengthInfo.MultiWavelengthType != Brimerel.MIP.Reader.Domain.WavelengthType.Emission 
                    || (Model.EmissionWavelength != null 
                        && Wavelengths.Contains(Model.EmissionWavelength.Value)))
                && (_parentItem.WavelengthInfo.MultiWavelengthType != Brimerel.MIP.Reader.Domain.WavelengthType.Excitation 
                    || (Model.ExcitationWavelength != null 
                        && Wavelengths.Contains(Model.ExcitationWavelength.Value)));
        }

        /// <summary>
        /// Sets the sample groups for the ui
        /// </summary>
        private void SetSampleGroups()
        {
            if (this._session != null)
            {
                SampleGroups = _session.PlateLayout.SampleGroups.ToObservable();

                // An empty selection defaults to all groups, which can trigger a recalculation
                // through the setter, while an existing selection is kept and only re-announced.
                if (this.SelectedSampleGroups.Count == 0)
                {
                    SelectedSampleGroups = SampleGroups.ToList<object>();
                }
                else
                {
                    OnPropertyChanged(() => SelectedSampleGroups);
                }
            }
            else
            {
                // Without a session, both the available groups and the selection become empty.
                SampleGroups = new ObservableCollection<SampleGroup>();
                SelectedSampleGroups = SampleGroups.ToList<object>();
            }

            this.OnPropertyChanged(() => SampleGroupSelectionVisible);
        }

        /// <summary>
        /// Copies the limit values of the calculation and notifies the limit view models.
        /// </summary>
        /// <param name="calculation">The calculation</param>
        private void UpdateCutoffLimitValues(IClassificationCalculation calculation)
        {
            // The values are copied into a separate dictionary, and each limit view model is then
            // told to re-read its value.
            CutoffLimitValues = calculation.CutoffLimitValues.ToDictionary(
                x => x.Key,
                y => y.Value);

            CutoffLimits.ForEach(x => x.OnValueChanged());
        }
    }
}
