using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;
using Brimerel.MIP.UI.SessionModule._Result.ViewModels.Steps.MergeData;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.MergeData
{
    /// <summary>
    /// The view model for the MergeData Sources
    /// </summary>
    public class DataSourceViewModel : EntityControlViewModel<MergeDataStepViewModel, MergeDataStep>
    {
        private List<Step> _includedSteps;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceViewModel"/> class.
        /// </summary>
        /// <param name="stepViewModel">The parent view model.</param>
        /// <param name="viewId">The view mode ID.</param>
        public DataSourceViewModel(MergeDataStepViewModel stepViewModel, Guid viewId)
            : base(stepViewModel, viewId)
        {
            this._includedSteps = this.ModelOrDummy.Steps;

            // This subscription is removed in Dispose. Validation handlers run again each time the
            // entity reports validation errors.
            EntityViewModel.ValidationErrorsSet += EntityViewModel_ValidationErrorsSet;
        }

        /// <summary>
        /// Event that signalize the datasource changed.
        /// </summary>
        public event EventHandler<List<Step>> DataSourceChanged;

        /// <summary>
        /// Gets the steps.
        /// </summary>
        public ObservableCollection<ResultItem> Steps { get; private set; }

        /// <summary>
        /// Gets or sets the steps included in the merge operation.
        /// </summary>
        /// <value>
        /// The included steps.
        /// </value>
        public List<Step> IncludedSteps
        {
            get
            {
                return this._includedSteps;
            }
            set
            {
                // A reference check comes first, so assigning the same list instance does nothing,
                // even if its contents were changed in place.
                if (this._includedSteps != value)
                {
                    var equalLists = this._includedSteps != null && value != null && this._includedSteps.Count() == value.Count();

                    if (equalLists)
                    {
                        foreach (var step in value)
                        {
                            var otherStep = this._includedSteps.FirstOrDefault(x => x.Id == step.Id);

                            if (otherStep == null)
                            {
                                equalLists = false;
                                break;
                            }
                        }
                    }

                    // The new list is stored even when it counts as equal, so the getter always
                    // returns the latest instance. Only the event depends on the comparison.
                    this._includedSteps = value;

                    // DataSourceChanged fires only when the set of step Ids changed, so setting
                    // the same steps again in a new list raises nothing.
                    if (!equalLists)
                    {
                        this.NotifyDataSourceChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether there is any available step.
        /// </summary>
        /// <value>
        ///   <c>true</c> if there is steps available; otherwise, <c>false</c>.
        /// </value>
        public bool AreStepsAvailable
        {
            get
            {
                return this.Steps != null && this.Steps.Any();
            }
        }

        /// <summary>
        /// Sets the IsChecked Value to false for the steps out of the available steps to merge.
        /// </summary>
        public void SetCheckedItems()
        {
            if (this.Steps != null)
            {
                foreach (var item in this.Steps)
                {
                    if (!item.IsMergeEnabled)
                    {
                        SetMergeCheckedValue(item, false);
                    }
                }
            }
        }
 
        /// <summary>
        /// Updates this viewmodel.
        /// </summary>
        public void Update()
        {
            if (this.Steps != null)
            {
                foreach (var item in this.Steps)
                {
                    item.MergeChanged -= this.ResultItem_MergeChanged;
                }
            }

            // Old items are unhooked first so that replaced items no longer call
            // SetIsMergeEnabledStatus.
            var siblingsOnTop =
                this.GetSiblingsOnTop();

            var allEntityVms =
                siblingsOnTop.Flatten();

            var resultEntityVms =
                allEntityVms.Cast<IResultEntityViewModel>();

            var possibleSteps =
                resultEntityVms.Where(x =>
                    this.CanBeUsedAsSource(x));

            var resultItems = new List<ResultItem>();

            foreach (var possibleVm in possibleSteps)
            {
                var item = new ResultItem(possibleVm);

                // Items are matched to the old list by view model reference, so a step's checked
                // state survives a rebuild.
                var oldItem = this.Steps != null ? this.Steps.FirstOrDefault(x => x.ResultStepVm == item.ResultStepVm) : null;

                if (oldItem != null)
                {
                    item.IsToBeMerged = oldItem.IsToBeMerged;
                }

                item.MergeChanged += this.ResultItem_MergeChanged;

                resultItems.Add(item);
            }

            this.Steps = new ObservableCollection<ResultItem>(resultItems);

            // Steps already in IncludedSteps are checked without raising MergeChanged. Enabled
            // states are then computed once for all items.
            foreach (var item in this.Steps)
            {
                if (this.IncludedSteps.Contains(item.ResultStepVm.GetModel<Step>()))
                {
                    this.SetMergeCheckedValue(item, true);
                }
            }

            // This must run after Steps is replaced, because it reads and writes the new items. It
            // also sets IncludedSteps again from the checked and enabled items.
            this.SetIsMergeEnabledStatus();

            this.OnPropertyChanged(() => this.Steps);
            this.OnPropertyChanged(() => this.AreStepsAvailable);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    this.EntityViewModel.ValidationErrorsSet -= this.EntityViewModel_ValidationErrorsSet;

                    if(this.Steps != null)
                    {
                        foreach (var item in this.Steps)
                        {
                            item.MergeChanged -= this.ResultItem_MergeChanged;
                        }
                    }
                }
            }

            base.Dispose(disposing);
        }

        private ResultsRootViewModel GetRootViewModel()
        {
            var current = this.EntityViewModel.Parent;

            // Walks up the parents until it finds the results root. Returns null if there is none,
            // and GetSiblingsOnTop then returns an empty list.
            while (!(current is ResultsRootViewModel) && current != null)
            {
                current = current.Parent;
            }

            return current as ResultsRootViewModel;
        }

        private void ResultItem_MergeChanged(object sender, EventArgs e)
        {
            this.SetIsMergeEnabledStatus();
        }

        private void SetIsMergeEnabledStatus()
        {
            List<ResultItem> checkedSteps = 
                this.Steps.Where(resultItem => resultItem.IsToBeMerged && resultItem.IsMergeEnabled).ToList();

            // The checked list comes from ToList and is never null, so only the empty case
            // matters. Enabled is required as well as checked, so a checked item that was disabled
            // earlier cannot be the starting point.
            if (checkedSteps == null || checkedSteps.Count() == 0)
            {       
                // if none of the items is valid to set as starting point (no item is checked, or all item are disabled)
                foreach (var resultItem in this.Steps)
                {
                    // With no reference item, an item is disabled only when it is a protocol step
                    // whose nearest area definition has no wells.
                    AreaDefinitionStep areaDefinitionStep1 = GetAreaDefinitionStep(resultItem);

                    // enable item if it is not a protocol step or it is a protocol step and it has an area with well(s) defined 
                    var enable = areaDefinitionStep1 == null || areaDefinitionStep1.WellLocations.Any();
                    resultItem.IsMergeEnabled = enable;
                    resultItem.DisabledToolTip = enable ? null : Resources.SessionModule.MergeDisabledToolTipInvalidAreaSelection;
                }
            }
            else
            {
                ResultItem startingPointItem = null;
                // The first checked and enabled item, in Steps order, is the reference. Unchecking
                // it makes the next checked one the reference, and every other item is compared
                // with that one again.
                startingPointItem = checkedSteps[0];
                AreaDefinitionStep areaDefinitionStep1 = GetAreaDefinitionStep(startingPointItem);

                foreach (ResultItem item2 in this.Steps)
                {
                    // The reference item keeps its current enabled state and tooltip. Every other
                    // item, checked or not, is compared with it.
                    if (startingPointItem != item2) // compare all disabled items to this selected item
                    {
                        // compare technology and wavelengths
                        var enable = startingPointItem.ResultStepVm.ResultItem.TechnologyType == item2.ResultStepVm.ResultItem.TechnologyType;
                        String toolTip = null;

                        // compare wavelengths
                        if (enable)
                        {
                            enable = startingPointItem.ResultStepVm.ResultItem.WavelengthInfo.Equals(item2.ResultStepVm.ResultItem.WavelengthInfo);

                            if (enable)
                            {
                                AreaDefinitionStep areaDefinitionStep2 = null;

                                areaDefinitionStep2 = GetAreaDefinitionStep(item2);

                                // enable item if it is not a protocol step or it is a protocol step and it has an area with well(s) defined 
                                enable = areaDefinitionStep2 == null || areaDefinitionStep2.WellLocations.Any();

                               if (enable)
                                {
                                    // This runs only after technology, wavelengths and the item's
                                    // own area have passed, so the tooltip names the first check
                                    // that failed.
                                    enable = CheckWellLocations(startingPointItem, areaDefinitionStep1, item2, areaDefinitionStep2);
                                    
                                    if (!enable)
                                    {
                                        toolTip = Resources.SessionModule.MergeDisabledToolTipIncompatibleWellLocations;                                      
                                    }
                                }
                                else
                                {
                                    toolTip = Resources.SessionModule.MergeDisabledToolTipInvalidAreaSelection;
                                }
                            }
                            else
                            {
                                toolTip = Resources.SessionModule.MergeDisabledToolTipIncompatibleWavelengths;
                            }
                        }
                        else
                        {
                            toolTip = Resources.SessionModule.MergeDisabledToolTipIncompatibleMeasurementTechnology;
                        }

                        item2.IsMergeEnabled = enable;
                        item2.DisabledToolTip = toolTip;
                    }
                }
            }

            // IncludedSteps is rebuilt from items that are both checked and enabled. Checked items
            // that were just disabled drop out, but their IsToBeMerged flag stays set.
            var checkedStepsFinal =  new List<Step>();

            // Saved sources whose nodes hold no data yet (while the results load, before later
            // nodes hold theirs) stay in the list.
            var waiting = this.GetSiblingsOnTop().Flatten().Cast<IResultEntityViewModel>().Where(x => x.ResultItem == null).ToList();
            checkedStepsFinal.AddRange(this.IncludedSteps.Where(step => waiting.Any(x => x.Id == step.Id)));

            foreach(var item in this.Steps)
            {
                if(item.IsToBeMerged && item.IsMergeEnabled)
                {
                    checkedStepsFinal.Add(item.ResultStepVm.GetModel<Step>());
                }
            }

            // The setter raises DataSourceChanged only when the set of Ids differs from the
            // previous one.
            this.IncludedSteps = checkedStepsFinal;
        }

        /// <summary>
        /// Returns null for non-protocol steps, which the callers treat as a selection over all
        /// plates.
        /// </summary>
        private AreaDefinitionStep GetAreaDefinitionStep(ResultItem item)
        {
            Step currentStep = item.ResultStepVm.GetModel<Step>();

            // if step is a protocol step, get the nearest ansector AreaDefinitionStep
            if (currentStep.IsProtocolStep())
            {
                AreaDefinitionStep areaDefinitionStep = ((ProtocolStep)currentStep).GetNearestAncestor<AreaDefinitionStep>();

                return areaDefinitionStep;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Method to compare, if the comparable items are having the same wellcoordinates
        /// </summary>
        /// <param name="item1">Reference item, to compare against</param>
        /// <param name="item1AreaStep">AreaDefinitionStep of item1</param>
        /// <param name="item2">Item to compare</param>
        /// <param name="item2AreaStep">AreaDefinitionStep of item2</param>
        private Boolean CheckWellLocations(ResultItem item1, AreaDefinitionStep item1AreaStep, ResultItem item2, AreaDefinitionStep item2AreaStep)
        {

            var session = item1.ResultStepVm.Session;

            var plateLayout = session.PlateLayout;
            
            // area definition step 1
            Guid plateIdWithAreaDefinitionStep1 = new Guid();
            Plate plate1WithAreaDefinition = null;
            List<Well> wellsWithAreaDefinitionStep1 = null;
            List<Well> usedWellsWithAreaDefinitionStep1 = null;

            // area definition step 2
            Guid plateIdWithAreaDefinitionStep2 = new Guid();
            Plate plate2WithAreaDefinition = null;
            List<Well> wellsWithAreaDefinitionStep2 = null;
            List<Well> usedWellsWithAreaDefinitionStep2 = null;

            if (item1AreaStep != null)
            {
                // Callers reach this only when the area has at least one well location, so
                // FirstOrDefault is not null here. Only the plate of the first location is used.
                plateIdWithAreaDefinitionStep1 = item1AreaStep.WellLocations.FirstOrDefault().Plate.Id;
                plate1WithAreaDefinition = plateLayout.Plates.FirstOrDefault(plate => plate.Id == plateIdWithAreaDefinitionStep1);

                // filter to get only used wells
                usedWellsWithAreaDefinitionStep1 = plate1WithAreaDefinition.Wells.Where(well => well.Replicate != null).ToList();

                // If no well on the plate has a replicate, every well on the plate counts as used.
                if (!usedWellsWithAreaDefinitionStep1.Any())
                {
                    usedWellsWithAreaDefinitionStep1 = plate1WithAreaDefinition.Wells;
                }
                
                wellsWithAreaDefinitionStep1 = GetSelectedWells(item1AreaStep, usedWellsWithAreaDefinitionStep1);
            }

            if (item2AreaStep != null)
            {
                plateIdWithAreaDefinitionStep2 = item2AreaStep.WellLocations.FirstOrDefault().Plate.Id;
                plate2WithAreaDefinition = plateLayout.Plates.FirstOrDefault(plate => plate.Id == plateIdWithAreaDefinitionStep2);

                // filter to get only used wells
                usedWellsWithAreaDefinitionStep2 = plate2WithAreaDefinition.Wells.Where(well => well.Replicate != null).ToList();

                if (!usedWellsWithAreaDefinitionStep2.Any())
                {
                    usedWellsWithAreaDefinitionStep2 = plate2WithAreaDefinition.Wells;
                }

                wellsWithAreaDefinitionStep2 = GetSelectedWells(item2AreaStep, usedWellsWithAreaDefinitionStep2);
            }

            if (item1AreaStep != null && item2AreaStep != null)
            {
                // compare well selection and plate from the area definition step to the well selection of the following area definition step
                if (wellsWithAreaDefinitionStep1.Count() == wellsWithAreaDefinitionStep2.Count() // same number of wells defined in the area definition step as well locations
                    && plate1WithAreaDefinition.Id == plate2WithAreaDefinition.Id) // same plate id in the area definition step
                {
                    foreach (var well1 in wellsWithAreaDefinitionStep1)
                    {
                        if (!wellsWithAreaDefinitionStep2.Any(well2 => well2.WellLocationX == well1.WellLocationX && well2.WellLocationY == well1.WellLocationY))
                        {
                            // wells taken do not match: merge not possible
                            return false;
                        }
                    }

                    // wells with the same coordinatates found in all cases
                    return true;
                }                   
            }
            else if (item1AreaStep != null)
            {
                // baseline is item 1, the following step selection will was made on all plates
                foreach (Plate plate in session.PlateLayout.Plates)
                {
                    if (plate.Id != plateIdWithAreaDefinitionStep1)
                    {
                        // there is an other plate with a used well
                        if ( plate.Wells.FirstOrDefault(x => x.Replicate != null) != null)
                        {
                            return false;
                        }
                    }
                }

                // there are no other plates used for the selection, make sure there is no other reagent in the selected area
                if (!usedWellsWithAreaDefinitionStep1.Except(wellsWithAreaDefinitionStep1).Any())
                {
                    return true;
                }
            }
            else if (item2AreaStep != null)
            {
                // baseline is item 2, the first step selection was made on all plates
                foreach (Plate plate in session.PlateLayout.Plates)
                {
                    if (plate.Id != plateIdWithAreaDefinitionStep2)
                    {
                        // there is an other plate with a used well
                        if (plate.Wells.FirstOrDefault(x => x.Replicate != null) != null)
                        {
                            return false;
                        }
                    }
                }

                // there are no usedWells selected outside the selection, return true
                if (!usedWellsWithAreaDefinitionStep2.Except(wellsWithAreaDefinitionStep2).Any())
                {
                    return true;
                }
            }
            else
            {
                // no area definition step selection for both
                return true;
            }

            return false;
        }

        private List<Well> GetSelectedWells(AreaDefinitionStep areaDefinitionStep, List<Well> usedWells)
        {
            // A well is added once for each area location that has the same coordinates, so
            // repeated locations add the same well more than once. Null or empty input gives an
            // empty list.
            List<Well> foundUsedWells = new List<Well>();

            // filter to get only the wells used in the area definition step
            if (areaDefinitionStep != null && usedWells != null && usedWells.Any())
            {
                foreach (WellLocation wellLocation in areaDefinitionStep.WellLocations)
                {
                    foreach (var well in usedWells)
                    {
                        if (wellLocation.Coordinate.X == well.WellLocationX && wellLocation.Coordinate.Y == well.WellLocationY)
                        {
                            foundUsedWells.Add(well);
                        }
                    }
                }

                return foundUsedWells;

            }

            return foundUsedWells;
        }

        private Boolean CanBeUsedAsSource(IResultEntityViewModel vm)
        {
            // Only results and not a spectral nor multipoint result.
            var canBeMerged = vm != null && vm.ResultItem != null && vm.ResultItem.ResultDataType == ResultDataType.Result;

            if (canBeMerged)
            {
                canBeMerged = !vm.ResultItem.IsMultipoint && !vm.ResultItem.IsSpectral;
            }

            return canBeMerged;
        }

        private List<IResultEntityViewModel> GetSiblingsOnTop()
        {
            var rootVm =
                GetRootViewModel();

            var model =
                ModelOrDummy;

            if (model == null || rootVm == null)
            {
                return new List<IResultEntityViewModel>();
            }

            var stepIndex =
                model.OrderNumber;

            // Protocol steps are included at any position. Other steps are included only if their
            // order number is lower than this merge step's. Children that are not result view
            // models become null here, and x.GetModel is then called on null.
            var siblingsOnTop =
                rootVm.Children.
                    Select(x => x as IResultEntityViewModel).
                    Where(x =>
                    {
                        var coreStep =
                            x.GetModel<Step>();

                        return
                            coreStep != null &&
                            (coreStep.IsProtocolStep() ||
                            coreStep.OrderNumber < stepIndex);
                    });

            return siblingsOnTop.ToList();
        }

        private void NotifyDataSourceChanged()
        {
            if (this.DataSourceChanged != null)
            {
                this.DataSourceChanged(this, this.IncludedSteps);
            }
        }

        void EntityViewModel_ValidationErrorsSet(object sender, ValidationErrorsSetEventArgs e)
        {
            this.ValidationManager.HandlerEngine.RunValidationHandlers();
        }

        /// <summary>
        /// Set the Checked value for SIO without the notification because its already done within the checked value binding.
        /// </summary>
        /// <param name="item">The SIO item.</param>
        /// <param name="value">The value</param>
        private void SetMergeCheckedValue(ResultItem item, Boolean value)
        {
            // The handler is detached while the value is set, so that SetIsMergeEnabledStatus does
            // not run once for each item.
            item.MergeChanged -= this.ResultItem_MergeChanged;
            item.IsToBeMerged = value;
            item.MergeChanged += this.ResultItem_MergeChanged;
        }
    }
}
