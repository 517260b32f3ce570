/*
 * Edits one formula variable of a custom formula step, letting the user pick a source step, a
 * result field, a wavelength pair and a sample mode: all samples, one sample's average, or a
 * single replicate well. Reset installs a fresh variable and plate layout. Each assignment to
 * Variable runs Update, which rebuilds the option lists in order: steps, fields, wavelengths,
 * samples, replicates. Each Selected property reads its choice back from the variable by matching
 * ids, writes straight into the variable, and raises change notifications. While no variable is
 * set, edits go to a throwaway object and are lost.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Controls
{
	public class VariableEditingViewModel : ViewModelBase
	{
		private CustomFormulaStepViewModel _stepViewModel;
		/// <summary>
		/// Source of the samples and wells on offer; it is replaced only through Reset.
		/// </summary>
		private PlateLayout _plateLayout;

		#region Constructor

		public VariableEditingViewModel(CustomFormulaStepViewModel stepViewModel, Guid viewId) : base(viewId)
		{
			_stepViewModel = stepViewModel;
			Steps = new ObservableCollection<IResultEntityViewModel>();
			Fields = new ObservableCollection<ResultField>();
			Wavelengths = new ObservableCollection<UIWavelengthPair>();
			Samples = new ObservableCollection<Sample>();
			Wells = new ObservableCollection<Well>();
		}

		#endregion // Constructor

		#region Properties

		public FormulaVariable Variable
		{
			get { return Get<FormulaVariable>(); }
			// Assigning the variable always triggers a full Update, so every option list follows
			// the new variable.
			private set // set only directly or via Reset()
			{
				Set(value);
				Update();
			}
		}

		public string Name
		{
			get { return VariableOrDummy.Name; }
			set
			{
				VariableOrDummy.Name = value;
				OnPropertyChanged();
			}
		}

		public string NameRegexString
		{
			// Regex pattern for names valid in a custom formula step, exposed as a string for
			// binding.
			get { return VariableOrDummy.GetNameRegex(StepType.CustomFormula).ToString(); }
		}

		public ObservableCollection<IResultEntityViewModel> Steps { get; private set; }

		public IResultEntityViewModel SelectedStep
		{
			// Matches by Id, so this is null when no data source step is set or that step is not
			// in Steps.
			get { return Steps.FirstOrDefault(x => VariableOrDummy.DataSourceStep != null && x.Id == VariableOrDummy.DataSourceStep.Id); }
			set
			{
				// Fields and wavelengths depend on the step, so changing it rebuilds both and may
				// reset the stored field and wavelength.
				VariableOrDummy.DataSourceStep = value?.GetModel<Step>();
				UpdateFields();
				UpdateWavelengths();

				OnPropertyChanged();
			}
		}

		public ObservableCollection<ResultField> Fields { get; private set; } // for the combobox

		public ResultField SelectedField
		{
			get { return Fields.FirstOrDefault(x => x == VariableOrDummy.Field); }
			set
			{
				VariableOrDummy.Field = value;

				OnPropertyChanged();
			}
		}

		public bool IsFieldSelectable
		{
			get
			{
				// Unknown is not counted as a real choice; for example, Fields {Unknown, A} gives
				// 1, so the field is not selectable.
				int resultFieldOptions = Fields.Where(f => f != ResultField.Unknown).Count();
				return resultFieldOptions > 1;
			}
		}

		public ObservableCollection<UIWavelengthPair> Wavelengths { get; private set; }

		public UIWavelengthPair SelectedWavelength
		{
			get
			{
				return Wavelengths.FirstOrDefault(x => x != null && x.IsEqual(VariableOrDummy.ExcitationWavelength, VariableOrDummy.EmissionWavelength));
			}
			set
			{
				// Zero stands for "no wavelength" and is stored as null; for example, a pair with
				// excitation 485 and emission 0 stores Excitation 485 and Emission null.
				var wavelength = value?.EmissionWavelength ?? 0;
				var excitation = value?.ExcitationWavelength ?? 0;
				VariableOrDummy.EmissionWavelength = wavelength == 0 ? (int?)null : wavelength;
				VariableOrDummy.ExcitationWavelength = excitation == 0 ? (int?)null : excitation;
				OnPropertyChanged();
			}
		}

		public bool IsWavelengthSelectable
		{
			get { return Wavelengths != null &&  Wavelengths.Count > 1; }
		}

		public ObservableCollection<Sample> Samples { get; private set; }

		public Sample SelectedSample
		{
			get
			{
				return Samples.FirstOrDefault(x => x != null && VariableOrDummy.Sample != null && x.Id == VariableOrDummy.Sample.Id);
			}
			set
			{
				VariableOrDummy.Sample = value;
				OnSampleModeChanged();
			}
		}

		public bool AreAllSamplesSelected
		{
			get  // true if neither replicate nor sample average set
			{
				// The three sample modes are derived from which of Sample and Replicate are set,
				// not stored separately.
				return SelectedSample == null && SelectedWell == null;
			}
			set
			{
				// Only true switches the mode; false is ignored because choosing another mode sets
				// that mode true.
				if (!value)
				{
					return;
				}

				VariableOrDummy.Sample = null;
				VariableOrDummy.Replicate = null;

				OnSampleModeChanged();
			}
		}

		public bool IsSampleAverageSelected
		{
			get  // true if a sample is selected, but no replicate
			{
				return SelectedSample != null && SelectedWell == null;
			}
			set
			{
				if(!value)
				{
					return;
				}

				// Picks the first sample in name order; if Samples is empty the sample stays null
				// and the mode reads as all samples.
				VariableOrDummy.Sample = Samples.FirstOrDefault();
				VariableOrDummy.Replicate = null;

				OnSampleModeChanged();
			}
		}

		public bool IsSampleAverageSelectable
		{
			get
			{
				return Samples.Count > 1;
			}
		}

		public ObservableCollection<Well> Wells { get; private set; }

		public Well SelectedWell
		{
			get
			{
				return Wells.FirstOrDefault(x => x != null && x.Replicate != null && VariableOrDummy.Replicate != null && x.Replicate.Id == VariableOrDummy.Replicate.Id);
			}
			set
			{
				// The replicate is written first, then the well's first sample goes through the
				// SelectedSample setter, so the variable holds both.
				VariableOrDummy.Replicate = value?.Replicate;
				SelectedSample = value?.GetFirstSample();
				OnPropertyChanged();
				OnSampleModeChanged();
			}
		}

		public bool IsReplicateSelected
		{
			get  // true if sample (and replicate) set
			{
				return SelectedSample != null && SelectedWell != null;
			}
			set
			{
				if(!value)
				{
					return;
				}

				// If Wells is empty this sets null, which clears both replicate and sample and
				// falls back to all samples.
				SelectedWell = Wells.FirstOrDefault();
			}
		}

		public bool IsReplicateSelectable
		{
			get { return Wells != null && Wells.Count > 1; }
		}

		public bool IsValid
		{
			// Only the name and the source step are checked; field, wavelength and sample may be
			// unset.
			get { return IsValidName && SelectedStep != null; }
		}

		private bool IsValidName
		{
			get { return !string.IsNullOrEmpty(Name); }
		}

		#endregion // Properties

		#region Helpers

		private ResultsRootViewModel ResultRoot
		{
			get
			{
				// Walks up the Parent chain until a ResultsRootViewModel is found; yields null if
				// none is an ancestor.
				IBaseTreeViewModel parent = _stepViewModel.Parent;
				while ((parent as ResultsRootViewModel) == null &&
					parent != null)
				{
					parent = parent.Parent;
				}

				return parent as ResultsRootViewModel;
			}
		}

		// use this for any changes 
		private FormulaVariable VariableOrDummy
		{
			get
			{
				if (Variable == null) // "fresh" id for every call, so just dummy object that gets ignored
				{
					return new FormulaVariable();
				}

				return Variable;
			}
		}

		#endregion // Helpers

		#region Functionality

		public void Reset(PlateLayout plateLayout)
		{
			// The Variable setter runs Update with the previous layout; Update(plateLayout) then
			// runs again with the new one.
			Variable = new FormulaVariable();
			Update(plateLayout);
		}

		private void Update(PlateLayout plateLayout)
		{
			_plateLayout = plateLayout;
			Update();
		}

		private void Update()
		{
			// The order matters: fields and wavelengths read SelectedStep, which reads Steps, and
			// wells are filtered by Samples.
			OnPropertyChanged(() => Name);
			UpdateSteps();
			UpdateFields();
			UpdateWavelengths();
			UpdateSamples();
			UpdateReplicates();
		}

		private void UpdateSteps()
		{
			var allCurrentResults = GetSiblingsOnTop().Flatten().OfType<IResultEntityViewModel>().Where(x => CanProvideVariables(x));
			Steps = new ObservableCollection<IResultEntityViewModel>(allCurrentResults.ToList());

			// A data source step no longer offered is cleared rather than kept silently.
			if (!Steps.Contains(SelectedStep))
			{
				VariableOrDummy.DataSourceStep = null;
			}

			OnPropertyChanged(() => Steps);
			OnPropertyChanged(() => SelectedStep);
		}

		private IEnumerable<IResultEntityViewModel> GetSiblingsOnTop()
		{
			// Order number of the step being edited; 0 when it has no Step model.
			int orderNumber = _stepViewModel.GetModel<Step>()?.OrderNumber ?? 0;
			return ResultRoot.Children.OfType<IResultEntityViewModel>().Where(x => CanSiblingBeSelected(x, orderNumber));
		}

		private bool CanSiblingBeSelected(IResultEntityViewModel vm, int currentOrderNumber)
		{
			var step = vm.GetModel<Step>();
			// Protocol steps are always offered; other steps only if they come earlier, e.g. with
			// current order 5, step 3 qualifies but 5 and 7 do not.
			return step != null && (step.IsProtocolStep() || GetOrderNumber(vm) < currentOrderNumber);
		}

		private int GetOrderNumber(IResultEntityViewModel vm)
		{
			return vm.GetModel<Step>()?.OrderNumber ?? 0;
		}

		private void UpdateFields()
		{
			// With no selected step the list is empty, and the field falls back to the list's
			// first entry or the default value.
			var resultFields = SelectedStep?.GetModel<Step>()?.ResultFields ?? new List<ResultField>();

			Fields = new ObservableCollection<ResultField>(resultFields);

			if (!resultFields.Contains(VariableOrDummy.Field))
			{
				VariableOrDummy.Field = resultFields.FirstOrDefault();
			}

			OnPropertyChanged(() => Fields);
			OnPropertyChanged(() => SelectedField);
			OnPropertyChanged(() => IsFieldSelectable);
		}

		private void UpdateWavelengths()
		{
			List<UIWavelengthPair> wavelengths = SelectedStep?.ResultItem?.WavelengthInfo?.ToWavelengthPairList().Select(x => new UIWavelengthPair(x)).ToList() ?? new List<UIWavelengthPair>();
			Wavelengths = new ObservableCollection<UIWavelengthPair>(wavelengths);

			// Resets when the stored pair matches no option or when more than one pair is offered;
			// e.g. stored 450/none with options {485/520} becomes excitation 485, emission 520.
			if (((VariableOrDummy.EmissionWavelength != null || VariableOrDummy.ExcitationWavelength != null) && SelectedWavelength == null) || wavelengths.Count > 1)
			{
				var defaultWavelength = wavelengths.FirstOrDefault();
				var emission = defaultWavelength?.EmissionWavelength ?? 0;
				var excitation = defaultWavelength?.ExcitationWavelength ?? 0;
				VariableOrDummy.EmissionWavelength = emission == 0 ? (int?)null : emission;
				VariableOrDummy.ExcitationWavelength = excitation == 0 ? (int?)null : excitation;
			}

			OnPropertyChanged(() => Wavelengths);
			OnPropertyChanged(() => SelectedWavelength);
			OnPropertyChanged(() => IsWavelengthSelectable);
		}

		private void UpdateSamples()
		{
			// Only samples belonging to one of this step's sample groups, matched by group Id, are
			// offered.
			var sampleGroups = _stepViewModel.GetModel<CustomFormulaStep>()?.SampleGroups ?? new List<SampleGroup>();
			List<Sample> samples = new List<Sample>();
			if (_plateLayout != null)
			{
				samples = _plateLayout.GetAllSamples(removeInternalReplicate:true).Where(sample => 
				sample.Groups.Any(g => sampleGroups.Any(sg => sg.Id == g.Id))).ToList();
			}

			// A selected sample that is no longer offered is cleared through the setter before the
			// list is replaced.
			if (VariableOrDummy.Sample != null && !samples.Any(x => x != null && x.Id == VariableOrDummy.Sample.Id))
			{
				SelectedSample = null;
			}

			Samples = new ObservableCollection<Sample>(samples.OrderBy(x => x.Name));

			OnPropertyChanged(() => Samples);
			OnPropertyChanged(() => SelectedSample);
			OnPropertyChanged(() => IsSampleAverageSelected);
			OnPropertyChanged(() => IsSampleAverageSelectable);
			OnPropertyChanged(() => AreAllSamplesSelected);
		}

		private void UpdateReplicates()
		{
			var wells = GetAvailableWells();
			// Clearing the well also clears the sample, because the SelectedWell setter sets both.
			if (VariableOrDummy.Replicate != null && !wells.Any(x => x != null && x.Replicate != null && x.Replicate.Id == VariableOrDummy.Replicate.Id))
			{
				SelectedWell = null;
			}

			Wells = new ObservableCollection<Well>(wells.OrderBy(x => x.GetFirstSample().Name));

			OnPropertyChanged(() => Wells);
			OnPropertyChanged(() => SelectedWell);
			OnPropertyChanged(() => IsReplicateSelected);
			OnPropertyChanged(() => IsReplicateSelectable);
			OnPropertyChanged(() => AreAllSamplesSelected);
		}

		private IEnumerable<Well> GetAvailableWells()
		{
			// Wells are kept only if their first sample is in Samples, so UpdateSamples must run
			// before this.
			IEnumerable<Well> wells = _plateLayout != null ? _plateLayout.GetAllWells().Where(x => x.GetFirstSample() != null && Samples.Any(y => y.Id == x.GetFirstSample().Id)) : new List<Well>();

			Dictionary<string, Well> compoundWells = new Dictionary<string, Well>();
			foreach (Well well in wells)
			{
				// Key is sample name, row and column; a second well with the same key sets the
				// entry to null, and later duplicates keep it null, so every duplicated key is
				// dropped.
				string key = String.Format("{0}{1}{2}", well.GetFirstSample().Name, well.WellLocationY, well.WellLocationX);
				Well value = compoundWells.ContainsKey(key) ? null : well;
				compoundWells[key] = value;
			}
			// Sorted by key here, but UpdateReplicates re-sorts by sample name.
			return compoundWells.Where(x => x.Value != null).OrderBy(x => x.Key).Select(x => x.Value);
		}

		private bool CanProvideVariables(IBaseTreeViewModel vm)
		{
			var model = vm as IResultEntityViewModel;
			// A step can never feed a variable to itself.
			if (model == null || model.Id == _stepViewModel.Id)
			{
				return false;
			}

			var currentItem = model.ResultItem;
			var isMultipoint = currentItem?.IsMultipoint ?? false;
			var isKineticSpectral = (currentItem?.IsKinetic ?? false) && (currentItem?.IsSpectral ?? false);
			if (isMultipoint || isKineticSpectral)
			{
				return false; // multipoint and kinetic/spectral currently not supported for data access
			}

			var currentStep = model.GetModel<Step>();
			if (currentStep == null)
			{
				return false;
			}

			var stepType = currentStep.Type;
			// These step types produce no values usable as formula inputs and are excluded.
			if (stepType == StepType.QualityControl || stepType == StepType.Classification || stepType == StepType.Report || stepType == StepType.Export || stepType == StepType.CutOff || stepType == StepType.Comparison)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Notifies every property derived from Sample and Replicate, since one change can flip
		/// several mode flags.
		/// </summary>
		private void OnSampleModeChanged()
		{
			OnPropertyChanged(() => SelectedWell);
			OnPropertyChanged(() => SelectedSample);

			OnPropertyChanged(() => IsReplicateSelected);
			OnPropertyChanged(() => IsReplicateSelectable);
			OnPropertyChanged(() => IsSampleAverageSelectable);
			OnPropertyChanged(() => IsSampleAverageSelected);
			OnPropertyChanged(() => AreAllSamplesSelected);
		}

		#endregion  // Functionality
	}
}
