/*
 * Lets a basic calculation step pick one of its two inputs, A or B as fixed at construction, by
 * choosing an earlier result step and one of that step's wavelength pairs, and writes both choices
 * into the step model. Candidate steps come from walking up to the results root and filtering its
 * children; the wavelength list is then rebuilt from the chosen step's result item. Changing the
 * step or the wavelength raises DataSourceChanged, and three flags keep a step change to one event
 * and let Clear raise exactly one. Validation errors on the model's wavelength properties are
 * shown under "Wavelength".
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
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.Validations;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.BasicCalculation
{
    public class DataSourceViewModel : EntityControlViewModel<BasicCalculationStepViewModel, BasicCalculationStep>
    {
        /// <summary>
        /// Model property names for this source's emission and excitation wavelengths, used as keys
        /// into the entity's validation errors.
        /// </summary>
        private readonly string _emissionProperty;
        private readonly string _excitationProperty;

        /// <summary>
         /// Is necessary to avoid recursion in case the DataSourceChanged is triggered from step setter
         /// and it also calls the wavelength setter.
         /// </summary>
        private bool _notifyDone = false;

        /// <summary>
        /// This flag is used during step combobox change, because handling data source change indirectly changes wavelength
        /// but it should not trigger notification until the step change is finished on UI.
        /// </summary>
        private bool _waveLenthChangeFromStepChange = false;

        /// <summary>
        /// It is too bad hack to avoid that PlateRowViewModel.OnDataSourceChanged
        /// affects the model while we are clearing the data.
        /// </summary>
        private bool _clearing = false;

        /// <summary>
        /// Decides whether every getter and setter here reads and writes the model's A or B
        /// properties.
        /// </summary>
        private DataSourceType _type;

        public DataSourceViewModel(BasicCalculationStepViewModel stepViewModel, DataSourceType type, Guid viewId) : base(stepViewModel, viewId)
        {
            _emissionProperty = type == DataSourceType.DataSourceA ? PropertyHelper.GetPropertyName(() => ModelOrDummy.EmissionWavelengthA) : PropertyHelper.GetPropertyName(() => ModelOrDummy.EmissionWavelengthB);
            _excitationProperty = type == DataSourceType.DataSourceA ? PropertyHelper.GetPropertyName(() => ModelOrDummy.ExcitationWavelengthA) : PropertyHelper.GetPropertyName(() => ModelOrDummy.ExcitationWavelengthB);

            _type = type;
            Steps = new ObservableCollection<IResultEntityViewModel>();
            Wavelengths = new ObservableCollection<UIWavelengthPair>();
            RefreshStepsCommand = new RelayCommand((o) => UpdateSteps());
            RefreshWavelengthsCommand = new RelayCommand((o) => UpdateWavelengths());
            string propName = _type == DataSourceType.DataSourceA ? "DataSourceA" : "DataSourceB";
            // Maps the view property "Step" to the model property name for this source in the
            // validation mapper.
            ValidationManager.PropertyMapper.AddPropertyMapping("Step", propName);
            // "Wavelength" has no single model property, so its errors come from a handler that
            // combines emission and excitation errors.
            ValidationManager.HandlerEngine.AddValidationHandler("Wavelength", WavelengthValidationHandler);
            EntityViewModel.ValidationErrorsSet += EntityViewModel_ValidationErrorsSet;
            // Runs last, because the lists and commands it uses are created above.
            Update();
        }

        #region Type definitions

        /// <summary>
        /// This event is fired when the user selects a different data source (step or wavelength) to use.
        /// </summary>
        /// <remarks>It is also fired when any of the referenced steps should change.</remarks>
        public event EventHandler DataSourceChanged;

        #endregion

        public RelayCommand RefreshStepsCommand { get; private set; }

        public RelayCommand RefreshWavelengthsCommand { get; private set; }

        public ObservableCollection<IResultEntityViewModel> Steps { get; private set; }

        public IResultEntityViewModel Step
        {
            // Resolves the stored source by Id against the current Steps list, so it is null when
            // no source is set or the stored step is not among the eligible ones.
            get
            {
                var dataSource = _type == DataSourceType.DataSourceA ? ModelOrDummy.DataSourceA : ModelOrDummy.DataSourceB;

                return Steps.FirstOrDefault(x => dataSource != null && x.Id == dataSource.Id);
            }
            set
            {
                // A null value clears the source in the model.
                var vm = value != null ? value.GetModel<Step>() : null;

                if (_type == DataSourceType.DataSourceA)
                {
                    ModelOrDummy.DataSourceA = vm;
                }
                else
                {
                    ModelOrDummy.DataSourceB = vm;
                }

                // Tells the Wavelength setter that it runs inside a step change, so it notifies at
                // most once and records that in _notifyDone.
                _waveLenthChangeFromStepChange = true;
                this.UpdateWavelengths();
                _waveLenthChangeFromStepChange = false;
                OnPropertyChanged();

                // During Clear no event is raised here; Clear raises a single one itself.
                if (_clearing)
                    return;

                // If the wavelength change already raised the event, the flag is consumed instead
                // of raising it again; if the wavelength did not change, the event is raised here.
                if (!_notifyDone)
                    this.NotifyDataSourceChanged();
                else
                    _notifyDone = false;
            }
        }

        public ObservableCollection<UIWavelengthPair> Wavelengths { get; private set; }

        public bool IsWavelengthSelectable
        {
            // With exactly one pair there is nothing to choose, and UpdateWavelengths selects it
            // automatically.
            get { return this.Wavelengths.Count > 1; }
        } 

        public UIWavelengthPair Wavelength
        {
            // Null when the stored emission/excitation pair is not in the current list, for
            // example after the source step changed.
            get
            {
                var emission = _type == DataSourceType.DataSourceA ? ModelOrDummy.EmissionWavelengthA : ModelOrDummy.EmissionWavelengthB;
                var excitation = _type == DataSourceType.DataSourceA ? ModelOrDummy.ExcitationWavelengthA : ModelOrDummy.ExcitationWavelengthB;

                return Wavelengths.FirstOrDefault(x => x.EmissionWavelength == emission && x.ExcitationWavelength == excitation);
            }
            set
            {
                // A null value stores 0 for both wavelengths.
                var emission = value != null ? value.EmissionWavelength : 0;
                var excitation = value != null ? value.ExcitationWavelength : 0;

                var emissionResult = emission != 0 ? emission : 0; // If the wavelength are unknown we store a 0
                var excitationResult = excitation != 0 ? excitation : 0;

                if (_type == DataSourceType.DataSourceA)
                {
                    // Returns early when the pair is unchanged, raising neither PropertyChanged
                    // nor the event; the Step setter then raises the event itself.
                    if ((ModelOrDummy.EmissionWavelengthA == emissionResult) && (ModelOrDummy.ExcitationWavelengthA == excitationResult)) return;
                    ModelOrDummy.EmissionWavelengthA = emissionResult;
                    ModelOrDummy.ExcitationWavelengthA = excitationResult;
                }
                else
                {
                    if ((ModelOrDummy.EmissionWavelengthB == emissionResult) && (ModelOrDummy.ExcitationWavelengthB == excitationResult)) return;
                    ModelOrDummy.EmissionWavelengthB = emissionResult;
                    ModelOrDummy.ExcitationWavelengthB = excitationResult;
                }

                OnPropertyChanged();

                if (_clearing)
                    return;

                // Inside a step change only the first notification goes out, and _notifyDone tells
                // the Step setter to skip its own.
                if (_waveLenthChangeFromStepChange)
                {
                    if (!_notifyDone)
                    {
                        NotifyDataSourceChanged();
                        _notifyDone = true;
                    }
                    
                    return;
                }
                
                NotifyDataSourceChanged();
            }
        }

        /// <summary>
        /// Steps are refreshed first because the wavelength list is read from Step, which is
        /// resolved against Steps.
        /// </summary>
        public void Update()
        {
            UpdateSteps();
            UpdateWavelengths();
        }

        /// <summary>
        /// Both setters are silenced by _clearing, and the single event is raised afterwards.
        /// Setting Step to null empties Wavelengths, so Wavelength = null then stores 0/0.
        /// </summary>
        public void Clear()
        {
            _clearing = true;
            Step = null;
            Wavelength = null;
            NotifyDataSourceChanged();
            _clearing = false;
        }

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Detaches the handler added in the constructor.
                    EntityViewModel.ValidationErrorsSet -= EntityViewModel_ValidationErrorsSet;
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Private

        /// <summary>
        /// Walks the Parent chain upward; returns null when no ResultsRootViewModel ancestor
        /// exists.
        /// </summary>
        private ResultsRootViewModel GetRootViewModel()
        {
            IBaseTreeViewModel parent = EntityViewModel.Parent;

            while (!(parent is ResultsRootViewModel) && parent != null)
            {
                parent = parent.Parent;
            }

            return parent as ResultsRootViewModel;
        }

        private bool IsSupportedStepViewModel(IBaseTreeViewModel vm)
        {
            var svm = vm as IResultEntityViewModel;
            
            if (svm == null) return false;
            if (svm.Id == ModelOrDummy.Id) return false;

            return true;
        }

        /// <summary>
        /// Replaces Steps with a new collection rather than editing it, then raises change for Step
        /// too, because the selection is looked up in the new list.
        /// </summary>
        private void UpdateSteps()
        {
            List<IResultEntityViewModel> siblings = GetSiblingsOnTop();

            // Cast throws if a flattened item is not an IResultEntityViewModel.
            var list = siblings.Flatten().Cast<IResultEntityViewModel>().Where(x => CanBeUsedAsSource(x));

            Steps = new ObservableCollection<IResultEntityViewModel>(list);
            OnPropertyChanged(() => Steps);
            OnPropertyChanged(() => Step);
        }

        /// <summary>
        /// Rejects result items that are both kinetic and spectral, view models without a Step
        /// model, and the listed step types, which include other basic calculations.
        /// </summary>
        private bool CanBeUsedAsSource(IResultEntityViewModel vm)
        {
            if (vm.ResultItem != null)
            {
                if (vm.ResultItem.IsKinetic && vm.ResultItem.IsSpectral)
                    return false;
            }

            var step = vm.GetModel<Step>();
            if (step == null)
                return false;

            var type = step.Type;
            switch (type)
            {
                case StepType.SpectrumScan:
                case StepType.WavelengthEmission:
                case StepType.PaddingKinetic:
                case StepType.PaddingMultiLabel:
                case StepType.FlashingLight:
                case StepType.BasicCalculation:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Takes the root's children that are protocol steps or come earlier in order; for a step
        /// with OrderNumber 5, steps 1 to 4 qualify, plus any protocol step whatever its number.
        /// Returns an empty list when the model or the root is missing.
        /// </summary>
        private List<IResultEntityViewModel> GetSiblingsOnTop()
        {
            ResultsRootViewModel root = GetRootViewModel();

            BasicCalculationStep basicCalculationStep = ModelOrDummy;

            if ((basicCalculationStep == null) || (root == null)) return new List<IResultEntityViewModel>();

            int maxStepNumber = basicCalculationStep.OrderNumber;

            var list = root.Children.Select(x => x as IResultEntityViewModel)
                                    .Where(x => 
                                        {
                                            Step step = x.GetModel<Step>();
                                            return step != null && ( step.IsProtocolStep() || step.OrderNumber < maxStepNumber);
                                        })
                                    .ToList();

            return list;
        }

        /// <summary>
        /// With pairs [(e1,x1),(e2,x2)] and a stored pair not in the list, the first pair is
        /// selected; a single pair is always selected; an empty list leaves the stored values
        /// untouched.
        /// </summary>
        private void UpdateWavelengths()
        {
            this.UpdateAvailableWavelengths();

            if (Wavelengths.Count == 0) return;

            if ((this.Wavelength == null) || (this.Wavelengths.Count == 1))
                this.Wavelength = this.Wavelengths[0];
        }

        private void UpdateAvailableWavelengths()
        {
            // Null propagation yields an empty list when no step is chosen or it has no result
            // item or wavelength info.
            ResultItem resultItem = this.Step?.ResultItem;
            WavelengthInfo info = resultItem?.WavelengthInfo;

            List<UIWavelengthPair> wavelengths = (info != null) ? info.ToWavelengthPairList().Select(x => new UIWavelengthPair(x)).ToList() : new List<UIWavelengthPair>();

            this.Wavelengths = new ObservableCollection<UIWavelengthPair>(wavelengths);

            OnPropertyChanged(() => Wavelengths);
            OnPropertyChanged(() => Wavelength);
            OnPropertyChanged(() => IsWavelengthSelectable);
        }

        /// <summary>
        /// Emission errors take precedence; excitation errors are checked only when emission has
        /// none. Returns the single most severe error, or null when neither has any.
        /// </summary>
        private List<ValidationError> WavelengthValidationHandler()
        {
            List<ValidationError> errors;
            if (EntityViewModel.ValidationErrors.TryGetValue(_emissionProperty, out errors) ||
                (EntityViewModel.ValidationErrors.TryGetValue(_excitationProperty, out errors)))
                return errors.TakeSingleMostSevere();

            return null;
        }

        /// <summary>
        /// Centralized point from where the DataSourceChanged event is raised.
        /// </summary>
        private void NotifyDataSourceChanged()
        {
            // With no subscribers nothing is raised.
            if (DataSourceChanged != null)
                DataSourceChanged(this, EventArgs.Empty);
        }

        #region Event Subscribers

        /// <summary>
        /// Re-runs the handlers whenever the entity's errors are replaced, so the combined
        /// Wavelength errors stay current.
        /// </summary>
        private void EntityViewModel_ValidationErrorsSet(object sender, ValidationErrorsSetEventArgs e)
        {
            ValidationManager.HandlerEngine.RunValidationHandlers();
        }

        #endregion
        #endregion
    }
}
