/*
 * Exposes the settings of a SpectralReductionStep as bindable properties: calculation type,
 * wavelength range, threshold, window and reference replicate. Each setter writes to ModelOrDummy,
 * raises change notification and calls RequestRecalculation. Wavelength bounds come from the
 * parent result item's WavelengthInfo. They are refreshed when result data is added, when a
 * wavelength changes and when the parent raises ResultItemUpdated; that subscription moves with
 * the parent through AboutToChangeParent and ParentChanged. Reference choices are built from the
 * session plate layout that AddResultData stores, so reference updates do nothing before that
 * call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    using SessionModule = Brimerel.MIP.UI.SessionModule.Resources.SessionModule;

    /// <summary>
    ///     ViewModel class for results calculation step data
    /// </summary>
    public class SpectralReductionViewModel : ResultStepViewModel<SpectralReductionStep>
    {
        /// <summary>
        /// Null until AddResultData runs, and UpdateReferences returns early while it is null.
        /// </summary>
        private PlateLayout _plateLayout;

        /// <summary>
        /// The property mappings pair each view-model property with the step field name it edits,
        /// so validation results can be matched between the two names.
        /// </summary>
        public SpectralReductionViewModel(ResultStep step, PlateTemplate plateTemplate, Guid viewId, Action<List<Guid>, bool> resultDisableAction, Action<bool> updateSessionXmlDataAction, IAuthorization authorization, Action setSessionDirty)
            : base(step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty)
        {
            Replicates = new ObservableCollection<Tuple<Replicate, string>>();
            // Rebuilds the choice list without forcing a selection, so a reference that is no
            // longer listed stays in the model.
            RefreshReferencesCommand = new RelayCommand(o => UpdateReferences(false));

            ValidationManager.PropertyMapper.AddPropertyMapping("Reference", nameof(Reference));
            ValidationManager.PropertyMapper.AddPropertyMapping("WavelengthStart", "StartWavelength");
            ValidationManager.PropertyMapper.AddPropertyMapping("WavelengthEnd", "EndWavelength");
            ValidationManager.PropertyMapper.AddPropertyMapping("Threshold", nameof(Threshold));
            ValidationManager.PropertyMapper.AddPropertyMapping("WindowSelection", "Window");

            // Both handlers keep the ResultItemUpdated subscription on the current parent only.
            AboutToChangeParent += OnAboutToChangeParent;
            ParentChanged += OnParentChanged;
        }

        public RelayCommand RefreshReferencesCommand { get; private set; }

        public CalculationType SelectedCalculationType
        {
            get
            {
                return ModelOrDummy.CalculationType;
            }
            set
            {
                // The early return stops a binding that writes the same value from resetting
                // defaults and requesting a recalculation.
                if (value == ModelOrDummy.CalculationType)
                {
                    return;
                }

                // The model is updated first because OnCalculationTypeChanged and the label
                // properties read the type back from it.
                ModelOrDummy.CalculationType = value;
                OnCalculationTypeChanged();
                OnPropertyChanged(nameof(SelectedCalculationType));
                RequestRecalculation();
            }
        }

        public int WavelengthStart
        {
            get
            {
                // A wavelength the model has not set shows as 0.
                return ModelOrDummy.StartWavelength ?? 0;
            }

            set
            {
                // There is no equality check, so every write recomputes the bounds and requests a
                // recalculation.
                ModelOrDummy.StartWavelength = value;
                OnPropertyChanged(nameof(WavelengthStart));

                // The allowed ranges depend on the current start and end, so they are recomputed
                // after each change.
                UpdateWavelengthMinMax();

                RequestRecalculation();
            }
        }

        public int WavelengthEnd
        {
            get
            {
                return ModelOrDummy.EndWavelength ?? 0;
            }

            set
            {
                ModelOrDummy.EndWavelength = value;
                OnPropertyChanged(nameof(WavelengthEnd));

                UpdateWavelengthMinMax();

                RequestRecalculation();
            }
        }

        public double Threshold
        {
            get
            {
                return ModelOrDummy.Threshold ?? 0.0d;
            }

            set
            {
                ModelOrDummy.Threshold = value;
                OnPropertyChanged(nameof(Threshold));

                RequestRecalculation();
            }
        }

        public int WindowSelection
        {
            get
            {
                return ModelOrDummy.Window ?? 0;
            }

            set
            {
                ModelOrDummy.Window = value;
                OnPropertyChanged(nameof(WindowSelection));

                RequestRecalculation();
            }
        }

        // represents a reference to a sample definition
        public Tuple<Replicate, string> Reference
        {
            get
            {
                // Resolves the model's replicate by Id and returns the tuple held in Replicates,
                // so a selection control can match it. It yields null if that replicate is not in
                // the current list.
                return ModelOrDummy.Reference == null ? null : Replicates.FirstOrDefault(x => x.Item1.Id == ModelOrDummy.Reference.Id);
            }

            set
            {
                var newValue = value?.Item1;
                // Setting null clears the model reference, and an unchanged replicate causes no
                // notification or recalculation.
                if (ModelOrDummy.Reference == newValue)
                {
                    return;
                }

                ModelOrDummy.Reference = newValue;
                OnPropertyChanged(nameof(Reference));
                RequestRecalculation();
            }
        }

        public ObservableCollection<Tuple<Replicate, string>> Replicates { get; private set; }

        /// <summary>
        /// Only RATIOvsWAVELENGTH uses the start wavelength alone.
        /// </summary>
        public bool IsEndWavelengthSelectable => SelectedCalculationType != CalculationType.RATIOvsWAVELENGTH;

        public bool IsThresholdSelectable => SelectedCalculationType == CalculationType.PEAKSEARCH || SelectedCalculationType == CalculationType.MINMAX || SelectedCalculationType == CalculationType.MAXMIN;

        public string StartWavelengthLabel
        {
            get
            {
                if (SelectedCalculationType == CalculationType.RATIOvsTIME)
                {
                    return SessionModule.Wavelength1_dd;
                }
                if (SelectedCalculationType == CalculationType.RATIOvsWAVELENGTH)
                {
                    return SessionModule.WavelengthLabel;
                }
                return SessionModule.WavelengthStart_dd;
            }
        }

        public string EndWavelengthLabel => SelectedCalculationType == CalculationType.RATIOvsTIME ? SessionModule.Wavelength2_dd : SessionModule.WaveLengthEnd_dd;

        public int StartWavelengthMin
        {
            get { return Get<int>(); }
            set { Set(value); }
        }

        public int StartWavelengthMax
        {
            get { return Get<int>(); }
            set { Set(value); }
        }

        public int EndWavelengthMin
        {
            get { return Get<int>(); }
            set { Set(value); }
        }

        public int EndWavelengthMax
        {
            get { return Get<int>(); }
            set { Set(value); }
        }

        public override void AddResultData(ResultData resultData, Session session)
        {
            base.AddResultData(resultData, session);

            UpdateWavelengthMinMax(); 

            _plateLayout = session.PlateLayout;
            UpdateReferences(false);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            DetachParentEvents();
            AboutToChangeParent -= OnAboutToChangeParent;
            ParentChanged -= OnParentChanged;
        }

        private void OnCalculationTypeChanged()
        {
            // Defaults are applied only where the model value is still null. RATIOvsTIME needs a
            // reference, so it rebuilds the list and selects the first replicate if the current
            // one is missing.
            if (SelectedCalculationType == CalculationType.PEAKSEARCH)
            {
                InitPeakSearch();
            }
            else if (SelectedCalculationType == CalculationType.MINMAX || SelectedCalculationType == CalculationType.MAXMIN)
            {
                InitThreshold();
            }
            else if (SelectedCalculationType == CalculationType.RATIOvsTIME)
            {
                UpdateReferences(true);
            }

            // These properties are computed from the calculation type and would otherwise show
            // stale values.
            OnPropertyChanged(() => IsEndWavelengthSelectable);
            OnPropertyChanged(() => IsThresholdSelectable);
            OnPropertyChanged(() => StartWavelengthLabel);
            OnPropertyChanged(() => EndWavelengthLabel);
        }

        private void InitPeakSearch()
        {
            if (!ModelOrDummy.Window.HasValue)
            {
                // Setting through the property also requests a recalculation.
                WindowSelection = 1;
            }

            InitThreshold();
        }

        private void InitThreshold()
        {
            if (!ModelOrDummy.Threshold.HasValue)
            {
                Threshold = 0.0d;
            }
        }

        private void UpdateWavelengthMinMax()
        {
            // Without a parent of this type or without wavelength info, the previous bounds stay
            // as they are.
            if (!(Parent is IResultEntityViewModel resultEntityVM))
            {
                return;
            }

            var waveLengthInfo = resultEntityVM.ResultItem?.WavelengthInfo;
            if (waveLengthInfo == null)
            {
                return;
            }

            var spectralStartEndMinMaxRanges = waveLengthInfo.GetSpectralStartEndMinMaxRanges(ModelOrDummy.CalculationType, ModelOrDummy.StartWavelength, ModelOrDummy.EndWavelength);
            // The tuple holds the start min and max, followed by the end min and max.
            StartWavelengthMin = spectralStartEndMinMaxRanges.Item1;
            StartWavelengthMax = spectralStartEndMinMaxRanges.Item2;
            EndWavelengthMin = spectralStartEndMinMaxRanges.Item3;
            EndWavelengthMax = spectralStartEndMinMaxRanges.Item4;

            InitSelectedWavelengths();
        }

        /// <summary>
        /// Nested setter calls end because each setter leaves its value non-null. For example, with
        /// only the end null, WavelengthEnd = EndWavelengthMax calls UpdateWavelengthMinMax again,
        /// and both values are then set, so nothing more is assigned.
        /// </summary>
        private void InitSelectedWavelengths()
        {
            if (!ModelOrDummy.StartWavelength.HasValue)
            {
                WavelengthStart = StartWavelengthMin;
            }

            if (!ModelOrDummy.EndWavelength.HasValue)
            {
                WavelengthEnd = EndWavelengthMax;
            }
        }

        private void UpdateReferences(bool initSelectedSample)
        {
            if (_plateLayout == null)
            {
                return;
            }

            // use all wells that have a sample defined - on all plates
            var wellsWithDefinedSamples = _plateLayout.GetAllWells().Where(x => x.GetFirstSample() != null);

            // collect all actually available replicates (on all plates)
            var newReferences = new List<Tuple<Replicate, string>>();
            foreach (var sample in _plateLayout.GetAllSamples(true))
            {
                // use all wells assigned to current sample - including replicates
                var allWellsAssignedToCurrentSample = wellsWithDefinedSamples.Where(x => x.GetFirstSample() == sample);
                newReferences.AddRange(GetReplicates(sample, allWellsAssignedToCurrentSample));
            }

            // A new collection replaces the old one, sorted by display text, so the property
            // notification is required for bindings to pick it up.
            Replicates = new ObservableCollection<Tuple<Replicate, string>>(newReferences.OrderBy(x => x.Item2));
            OnPropertyChanged(() => Replicates);

            if (initSelectedSample)
            {
                InitializeSampleIfInvalid();
            }
        }

        private IEnumerable<Tuple<Replicate, string>> GetReplicates(Sample sample, IEnumerable<Well> wells)
        {
            var replicates = new List<Tuple<Replicate, string>>();
            // Each Count() call enumerates the deferred well query again.
            if (wells.Count() == 0)
            {
                return replicates;
            }

            // A single well is listed under the sample name alone. Several wells each get the
            // sample name plus their address, computed with the default template's WellCountY, so
            // the entries stay distinct.
            if (wells.Count() == 1)
            {
                replicates.Add(new Tuple<Replicate, string>(wells.First().Replicate, sample.Name));
            }
            else
            {
                var multipleWithReplicate = wells.Select(x => new Tuple<Replicate, string>(x.Replicate, $"{sample.Name} {x.WellLocationY.GetWellAddress(_plateLayout.DefaultPlateTemplate.WellCountY, x.WellLocationX)}"));
                replicates.AddRange(multipleWithReplicate);
            }

            return replicates;
        }

        private void InitializeSampleIfInvalid()
        {
            if (Replicates.Count == 0)
            {
                return;
            }

            // The current reference is kept only if the model has one and it is found in the
            // rebuilt list.
            if (ModelOrDummy.Reference != null && Reference != null)
            {
                return;
            }

            // initialize to first available value
            Reference = Replicates.FirstOrDefault();
        }

        #region Parent result item handling

        private void OnAboutToChangeParent(object sender, EventArgs e)
        {
            // Runs while Parent still points to the old parent, so its subscription can be
            // removed.
            DetachParentEvents();
        }

        private void OnParentChanged(object sender, EventArgs e)
        {
            // ParentChanged event is sent after Parent has been updated
            if (!(sender is IResultEntityViewModel resultEntity))
            {
                return;
            }

            // subscribe to result item updated event
            resultEntity.ResultItemUpdated += OnParentResultItemUpdated;
        }

        private void DetachParentEvents()
        {
            // DetachParent is called before Parent has been changed
            if (!(Parent is IResultEntityViewModel resultEntity))
            {
                return;
            }

            // unsubscribe from result item updated event
            resultEntity.ResultItemUpdated -= OnParentResultItemUpdated;
        }

        private void OnParentResultItemUpdated(object sender, EventArgs e)
        {
            // An updated result item can carry different wavelength info, so the bounds are
            // recomputed.
            UpdateWavelengthMinMax();
        }

        #endregion
    }
}
