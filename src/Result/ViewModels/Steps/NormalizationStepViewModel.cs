/*
 * Lets a user configure a normalization result step by choosing sample groups and then either the
 * maximum value or a B0 sample, plus a ratio flag. Each choice is written straight into the step
 * model (ModelOrDummy), and most setters then call RequestRecalculation. The plate layout arrives
 * through AddResultData, and the call that first stores it initializes groups and samples. Until
 * then SelectedSampleGroups reads null and ignores writes. Changing the groups refilters Samples
 * through UpdateB0Samples, and OnSampleGroupsChanged drops selected groups that are no longer in
 * the layout.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using MIP.Platform.Common;
    using MIP.Platform.Domain;
    using MIP.Reader.Domain;
    using MIP.UI.App.WpfUI.Common;
    using MIP.UI.App.WpfUI.Common.Commands;

    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Interfaces;

    public class NormalizationStepViewModel : ResultStepViewModel<NormalizationStep>, ISampleGroupSelection
    {
        /// <summary>
        /// Plate layout taken from the session in AddResultData; while it is null, SampleGroups and
        /// the sample list are empty.
        /// </summary>
        private PlateLayout _plateLayout;
        /// <summary>
        /// Set once by InitializeSamplesAndSampleGroups; until then SelectedSampleGroups neither
        /// reads nor overwrites the model's groups from early bindings.
        /// </summary>
        private bool _sampleGroupsInitialized;

        public NormalizationStepViewModel(ResultStep step, PlateTemplate plateTemplate, Guid viewId, Action<List<Guid>, bool> resultDisableAction, Action<bool> updateSessionXmlDataAction, IAuthorization authorization, Action setSessionDirty)
            : base(step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty)
        {
            // Raising change for SampleGroups makes bindings re-read the getter, which builds a
            // fresh sorted collection from the current layout.
            this.RefreshSampleGroupsCommand = new RelayCommand((o) => { this.OnPropertyChanged(() => this.SampleGroups); }, null);
            // Rebuilds Samples for the current groups without choosing a default B0.
            this.RefreshSamplesCommand = new RelayCommand((o) => { this.UpdateB0Samples(false, true); }, null);
            this.Samples = new ObservableCollection<Sample>();
            // Maps view property names to model property names so that validation errors on the
            // model's SampleGroups and B0 show on the bound view properties.
            this.ValidationManager.PropertyMapper.AddPropertyMapping(PropertyHelper.GetPropertyName(() => this.SelectedSampleGroups), PropertyHelper.GetPropertyName(() => this.ModelOrDummy.SampleGroups));
            this.ValidationManager.PropertyMapper.AddPropertyMapping(PropertyHelper.GetPropertyName(() => this.SelectedSample), PropertyHelper.GetPropertyName(() => this.ModelOrDummy.B0));
        }

        public RelayCommand RefreshSampleGroupsCommand { get; private set; }

        public RelayCommand RefreshSamplesCommand { get; private set; }

        public bool IsRatioSelected
        {
            get
            {
                // A null IsRatio reads as false.
                if (this.ModelOrDummy.IsRatio.HasValue)
                {
                    return this.ModelOrDummy.IsRatio.Value;
                }

                return false;
            }

            set
            {
                // The comparison is against the nullable value, so with IsRatio null, setting
                // false is not equal; false is then stored and a recalculation is requested.
                if (value == this.ModelOrDummy.IsRatio)
                {
                    return;
                }

                this.ModelOrDummy.IsRatio = value;
                this.OnPropertyChanged("IsRatioSelected");
                this.RequestRecalculation();
            }
        }

        public ObservableCollection<SampleGroup> SampleGroups
        {
            get { return new ObservableCollection<SampleGroup>((this._plateLayout != null ? this._plateLayout.SampleGroups : new List<SampleGroup>()).OrderBy(x => x.Name)); }
        }

        public List<object> SelectedSampleGroups
        {
            get
            {
                if (!this._sampleGroupsInitialized)
                {
                    return null;
                }

                // Returns the layout's instances, matched to the model's groups by Id, so list
                // controls bound to SampleGroups see the same objects as selected.
                return this.SampleGroups.Where(x => this.ModelOrDummy.SampleGroups.Any(y => y.Id == x.Id)).Cast<object>().ToList();
            }

            set
            {
                if (!this._sampleGroupsInitialized)
                {
                    return;
                }

                // Comparing sorted Id lists skips recalculation when the same groups are
                // reassigned in another order, e.g. old {A,B} and new {B,A} compare equal.
                var oldSampleGroups = this.ModelOrDummy.SampleGroups.Select(s => s.Id).OrderBy(x => x).ToList();
                // Keeps only groups present in the current layout; each item of value is cast to
                // SampleGroup, so other item types throw.
                this.ModelOrDummy.SampleGroups = this.SampleGroups.Where(x => value.Any(y => ((SampleGroup)y).Id == x.Id)).ToList();
                var newSampleGroups = this.ModelOrDummy.SampleGroups.Select(s => s.Id).OrderBy(x => x).ToList();
                // Refilters Samples for the new groups but leaves B0 as it is.
                this.UpdateB0Samples(true, false);

                this.OnPropertyChanged("SelectedSampleGroups");
                this.OnPropertyChanged(() => this.Samples);

                if (!oldSampleGroups.SequenceEqual(newSampleGroups))
                {
                    this.RequestRecalculation();
                }
            }
        }

        public bool UseMaximumValue
        {
            get
            {
                return this.ModelOrDummy.UseMaxValue ?? false;
            }

            set
            {
                if (this.ModelOrDummy.UseMaxValue == value)
                {
                    return;
                }

                this.ModelOrDummy.UseMaxValue = value;

                // Turning the maximum off rebuilds Samples and picks a default B0 if none is
                // valid; turning it on clears B0.
                if (value == false)
                {
                    this.UpdateB0Samples(true, true);
                }
                else
                {
                    this.SelectedSample = null;
                    this.OnPropertyChanged(() => this.SelectedSample);
                }

                this.OnPropertyChanged("UseMaximumValue");
                this.OnPropertyChanged(() => this.IsSampleSelectionVisible);
                this.OnPropertyChanged(() => this.Samples);
                this.RequestRecalculation();
            }
        }

        public bool IsSampleSelectionVisible
        {
            get { return this.UseMaximumValue == false; }
        }

        public ObservableCollection<Sample> Samples { get; private set; }

        public Sample SelectedSample
        {
            get
            {
                // B0 is a replicate, and its sample is matched by Id against the current Samples,
                // so a B0 whose sample was filtered out reads as null.
                var selectedSample = this.ModelOrDummy.B0?.Sample;

                if (selectedSample == null)
                {
                    return null;
                }

                return this.Samples.FirstOrDefault(x => selectedSample.Id == x.Id);
            }

            set
            {
                Replicate selectedSample = null;

                if (value != null)
                {
                    // Without a result plate layout, the setter returns without changing B0 or
                    // raising notifications.
                    if (this.ResultLayout.PlateLayout == null)
                    {
                        return;
                    }

                    var sampleId = value.Id;
                    // Stores the replicate of the first well that contains the sample; if no well
                    // matches, B0 becomes null.
                    selectedSample = this.ResultLayout.PlateLayout.GetAllWells().Where(w => w.GetAllSamples().Any(s => s.Id == sampleId)).Select(w => w.Replicate).FirstOrDefault();
                }

                this.ModelOrDummy.B0 = selectedSample;
                this.OnPropertyChanged("SelectedSample");
                this.RequestRecalculation();
            }
        }

        public override void AddResultData(ResultData resultData, Session session)
        {
            base.AddResultData(resultData, session);

            // Initialization runs only while the stored layout was still null, so later result
            // data replaces the layout without resetting the user's selections.
            var isPlateLayoutEmpty = this._plateLayout == null;
            this._plateLayout = session.PlateLayout;

            if (isPlateLayoutEmpty)
            {
                this.InitializeSamplesAndSampleGroups();
            }
        }

        protected override void OnSampleGroupsChanged(PlateLayout plateLayout)
        {
            base.OnSampleGroupsChanged(plateLayout);

            // Finds groups in the current list that are missing from the new layout, compared by
            // SampleGroup equality.
            var deletedSampleGroups = this.SampleGroups.Except(plateLayout.SampleGroups).ToList();
            if (deletedSampleGroups.Any())
            {
                var currentSampleGroups = this.SelectedSampleGroups.Cast<SampleGroup>().ToList();
                foreach (var deletedSampleGroup in deletedSampleGroups)
                {
                    if (currentSampleGroups.Contains(deletedSampleGroup))
                    {
                        currentSampleGroups.Remove(deletedSampleGroup);
                    }
                }

                // Assigning through the setter updates the model, refilters samples and
                // recalculates if the set of Ids changed.
                this.SelectedSampleGroups = currentSampleGroups.ToList<object>();
            }
        }

        private void InitializeSamplesAndSampleGroups()
        {
            // Must be set first, because InitializeSampleGroup reads and writes
            // SelectedSampleGroups, which are inert while this flag is false.
            this._sampleGroupsInitialized = true;

            this.InitializeSampleGroup();
            this.UpdateB0Samples(false, false);
        }

        private void InitializeSampleGroup()
        {
            if (this.SampleGroups.Count == 0)
            {
                return;
            }

            // Groups already stored in the model are kept and only the bindings are refreshed;
            // otherwise the first group by name becomes the default selection.
            if (this.SelectedSampleGroups.Count > 0)
            {
                this.OnPropertyChanged(() => this.SelectedSampleGroups);
                this.OnPropertyChanged(() => this.SampleGroups);
                this.OnPropertyChanged(() => this.Samples);
            }
            else
            {
                var sampleGroup = this.SampleGroups.First();
                this.SelectedSampleGroups = new List<object>() { sampleGroup };
                this.OnPropertyChanged(() => this.SampleGroups);
            }
        }

        private void UpdateB0Samples(bool initSelectedSample, bool b0Selected)
        {
            var samples = this._plateLayout != null ? this._plateLayout.GetAllSamples(true) : new List<Sample>();
            var sampleGroups = this.ModelOrDummy.SampleGroups != null ? this.ModelOrDummy.SampleGroups : new List<SampleGroup>();
            // A sample qualifies only if it belongs to every selected group. For example, with
            // groups A and B selected, a sample in A alone is excluded. With no group selected,
            // the list is empty.
            var sampleGroupFilteredSamples = sampleGroups.Count() > 0 ?
                samples.Where(s => sampleGroups.All(sg => s.Groups.Exists(ssg => ssg.Id == sg.Id)))
                    .OrderBy(x => x.Name)
                    .ToList() :
                new List<Sample>();

            // Replaces the collection instance rather than editing it, so the change notification
            // below is what updates bindings.
            this.Samples = new ObservableCollection<Sample>(sampleGroupFilteredSamples);

            this.OnPropertyChanged(() => this.Samples);

            if (b0Selected)
            {
                this.SetDefaultSelectedSample();
            }
        }

        private void SetDefaultSelectedSample()
        {
            // An existing B0 is kept only while its sample is still in Samples; otherwise the
            // first listed sample becomes B0.
            if (this.Samples.Count == 0 || (this.ModelOrDummy.B0 != null && this.SelectedSample != null))
            {
                return;
            }

            this.SelectedSample = this.Samples.FirstOrDefault();
        }
    }
}
