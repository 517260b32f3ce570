/*
 * Shows the layout's cuvettes as a one-row grid, with one column per domain plate and exactly one
 * well in each plate. The constructor maps the layout manager's plates to model plates and orders
 * them by plate number. It builds one CuvetteViewModel per plate and fills the parallel _itemArray
 * and _wells arrays at the same index. AddCuvette and RemoveCuvette keep Cuvettes, Wells, Items,
 * Plates and the selections in step, then UpdateItemArrayAndCuvettes re-sorts and re-indexes
 * against the domain. The remove command deletes the plate in the layout manager first, then
 * records an undo package that pairs a domain state change with view-model resync actions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using DevExpress.Mvvm.Native;

using Microsoft.Practices.Prism.Events;

using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.App.WpfUI.Common.Validations;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.UI.SessionModule.ViewModels;

using SessionModuleResources = Brimerel.MIP.UI.SessionModule.Resources.SessionModule;

namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    public class CuvettesViewModel : PlateLayoutWellSelectorViewModelBase
    {
        #region Fields

        /// <summary>
        /// Holds the same collection that backs Cuvettes. Add and remove edit this list, Wells,
        /// Items and Plates one after another, so all of them keep the same order.
        /// </summary>
        private readonly IList<CuvetteViewModel> _cuvettes;
        private readonly RelayCommand _removeCommand;
        /// <summary>
        /// Sorted by the int key from SelectableItemViewModelBase.KeySelector. OnSelectionChanged
        /// replaces the whole instance rather than editing it.
        /// </summary>
        private SortedRangeHandlingObservableCollection<CuvetteViewModel, int> _selectedCuvettes;
        /// <summary>
        /// Edited in place by add and remove, but UpdateWells replaces it with a freshly mapped
        /// list.
        /// </summary>
        private IList<Model.Plate> _plates;
        /// <summary>
        /// Kept for the NotifyContentUpdated calls made after add, remove and well refreshes.
        /// </summary>
        private IEventAggregator _eventAggregator;

        #endregion Fields

        #region Constructor

        public CuvettesViewModel(IEventAggregator eventAggregator, Guid viewId, ILayoutManager layoutManager, SampleGroupsViewModel sampleGroups, ClipboardViewModel clipboard, UiUndoManager undoManager, 
            PipetContentViewModel pipetContent, PlateLayoutViewModel plateLayout)
            : base(eventAggregator, layoutManager, sampleGroups, clipboard, undoManager, pipetContent, plateLayout, viewId, false)
        {
            // The base constructor has already run with these arguments, so these checks only stop
            // this class's own setup.
            if (layoutManager == null)
            {
                throw new ArgumentNullException("layoutManager");
            }
            if (undoManager == null)
            {
                throw new ArgumentNullException("undoManager");
            }
            if (plateLayout == null)
            {
                throw new ArgumentNullException("plateLayout");
            }

            _eventAggregator = eventAggregator;

            //for cuvettes we load all cuvettes from domain side (including the dummies)
            var modelPlates = _layoutManager.Plates.MapToIEnumerable<Platform.Domain.Plate, SessionModule.Layout.Model.Plate>().ToList();
            _plates = modelPlates;

            var cuvettes = new ObservableCollection<CuvetteViewModel>();
            int cuvetteIndex = 0;
            // Both arrays are indexed as [cuvette index, 0], one slot per plate.
            _itemArray = new ISelectableItem[modelPlates.Count, 1];
            _wells = new Well[modelPlates.Count, 1];
            // Ordering by PlateNumber makes cuvetteIndex follow plate-number order, which
            // UpdateItemArrayAndCuvettes later restores.
            foreach (var cuvetteModelPlate in modelPlates.OrderBy(c => c.PlateNumber))
            {
                var cuvetteDomPlate = _layoutManager.GetPlate(cuvetteModelPlate.Id);
                // A cuvette plate must hold exactly one non-null well. Anything else throws and
                // aborts construction.
                if (cuvetteDomPlate == null || cuvetteDomPlate.Wells.Count != 1 || cuvetteDomPlate.Wells[0] == null)
                {
                    throw new InvalidOperationException("Invalid plate.");
                }
                // The view model gets the mapped model well, while _wells below holds the domain
                // well for the same slot.
                var cuvetteModelWell = cuvetteModelPlate.Wells[0];
                var cuvette = new CuvetteViewModel(layoutManager, undoManager, this, cuvetteIndex, viewId, cuvetteModelPlate, cuvetteModelWell);
                cuvettes.Add(cuvette);
                _itemArray[cuvetteIndex, 0] = cuvette;
                _wells[cuvetteIndex, 0] = cuvetteDomPlate.Wells[0];
                cuvetteIndex++;
            }

            _cuvettes = cuvettes;
            _items = cuvettes.ToObservable<ISelectableItem>();                   //all cuvettes
            _wellsList = cuvettes.ToObservable<WellViewModel>();               //all cuvettes
            // Selection starts empty and is rebuilt from SelectedWells on each selection change.
            _selectedCuvettes = new SortedRangeHandlingObservableCollection<CuvetteViewModel, int>(SelectableItemViewModelBase.KeySelector);

            // The command runs the object overload of RemoveCuvette, which asks for confirmation
            // and records undo. The CuvetteViewModel overload only updates the view.
            _removeCommand = new RelayCommand(RemoveCuvette);
        }

        #endregion Constructor

        #region Properties

        public override int Rows
        {
            get
            {
                return 1;
            }
        }

        public override int Columns
        {
            get
            {
                // Uses Plates.Count, which matches Cuvettes.Count as long as add and remove edit
                // both lists together.
                return Plates.Count;
            }
        }

        public override bool HeadersEnabled
        {
            get { return false; }
        }

        public IList<CuvetteViewModel> Cuvettes
        {
            get { return _cuvettes; }
        }

        /// <summary>
        /// Returns the current instance. Because OnSelectionChanged swaps the instance, bindings
        /// pick up the new one only through the property-changed notification.
        /// </summary>
        public IList<CuvetteViewModel> SelectedCuvettes
        {
            get { return _selectedCuvettes; }
        }

        public IList<Model.Plate> Plates
        {
            get { return _plates; }
        }

        #endregion Properties

        #region Commands

        public System.Windows.Input.ICommand RemoveCommand
        {
            get { return _removeCommand; }
        }

        #endregion Commands

        #region Internal methods

        /// <summary>
        /// Removes a cuvette from the view only and leaves the domain alone. UpdateRemovedCuvettes
        /// calls it once the layout manager no longer holds the plate. Single throws if Plates has
        /// no model plate with the cuvette's plate id.
        /// </summary>
        internal void RemoveCuvette(CuvetteViewModel cuvette)
        {
            if (cuvette == null)
            {
                return;
            }

            var plateId = cuvette.Plate.Id;
            var modelPlate = Plates.Single(p => p.Id == plateId);

            // Selections are cleared of the cuvette before it leaves the backing collections.
            if (SelectedCuvettes.Contains(cuvette))
            {
                SelectedCuvettes.Remove(cuvette);
            }

            Cuvettes.Remove(cuvette);

            if (SelectedWells.Contains(cuvette))
            {
                SelectedWells.Remove(cuvette);
            }

            Wells.Remove(cuvette);
            if (SelectedItems.Contains(cuvette))
            {
                SelectedItems.Remove(cuvette);
            }

            Items.Remove(cuvette);

            //Remove the cuvette from the list of plates
            Plates.Remove(modelPlate);

            // Re-sorts and re-indexes the remaining cuvettes against the domain, and the ones
            // whose column shifted recompute their neighbours.
            UpdateItemArrayAndCuvettes();

            // Removing the last cuvette moves no other, so the removed one tells its old neighbours.
            cuvette.UpdateNearest();

            // Shrinks the replicate template to the new cuvette count by one row.
            UpdatePipetContent();

            // Disposed only after UpdateNearest above has used it.
            cuvette.Dispose();

            NotifyContentUpdated(_eventAggregator);

            //Update SelectionHasContent flag
            SelectionHasContent = SelectedWells.Any(w => w.HasSample);
        }

        /// <summary>
        /// Adds a view model for a plate that already exists in the domain. For example, with three
        /// cuvettes, a plate numbered 1 is inserted at list index 1, and the former indexes 1 and 2
        /// shift to 2 and 3. PlateNumber serves as both the creation index and the insert position,
        /// so List.Insert throws ArgumentOutOfRangeException if it exceeds Cuvettes.Count.
        /// </summary>
        internal CuvetteViewModel AddCuvette(Guid plateId)
        {
            //Check that the plate does not already exist
            if (Cuvettes.All(c => c.Plate == null || c.Plate.Id != plateId))
            {
                // get cuvette information from domain 
                var domCuvettePlate = _layoutManager.GetPlate(plateId);
                var modelPlate = domCuvettePlate.Map<Platform.Domain.Plate, SessionModule.Layout.Model.Plate>();

                //cuvettes cannot be organized in groups so we will have only one well
                var modelWell = modelPlate.Wells[0];
                var position = domCuvettePlate.PlateNumber;

                //cuvette view model creation
                var cuvette = new CuvetteViewModel(_layoutManager, _undoManager, this, position, ViewId, modelPlate, modelWell);

                //Insert the cuvette at the right position in the vm cuvettes collection
                Cuvettes.Insert(position, cuvette);
                // Wells and Items get the same position so that all parallel lists stay aligned.
                Wells.Insert(position, cuvette);
                Items.Insert(position, cuvette);
                
                //Insert new plate
                Plates.Insert(position, modelPlate);

                // Brings every other cuvette's index and plate data in line with the domain after
                // the insert.
                UpdateItemArrayAndCuvettes();

                // The new cuvette keeps the index it was created with, so it tells its neighbours
                // itself.
                cuvette.UpdateNearest();

                // Grows the replicate template to the new cuvette count.
                UpdatePipetContent();

                NotifyContentUpdated(_eventAggregator);

                return cuvette;
            }
            // Returns null when a cuvette for the plate already exists, so repeated calls from
            // UpdateAddedCuvettes add nothing twice.
            return null;
        }

        #endregion Internal methods

        #region Base member implementations

        /// <summary>
        /// Remaps all plates from the domain and raises the Plates change. It rebuilds _wells in
        /// plate-number order, and for each plate whose single well id is in changedWellIds it
        /// pushes the domain well into the matching cuvette. _itemArray is not rebuilt here.
        /// </summary>
        internal override void UpdateWells(IList<Guid> changedWellIds)
        {
            var modelPlates = _layoutManager.Plates.MapToIEnumerable<Platform.Domain.Plate, SessionModule.Layout.Model.Plate>().ToList();
            _plates = modelPlates;
            OnPropertyChanged(() => Plates);

            var refreshGrid = false;
            var counter = 0;
            _wells = new Well[modelPlates.Count, 1];
            foreach (var modelPlate in modelPlates.OrderBy(p => p.PlateNumber))
            {
                //gather information from domain
                var domPlate = _layoutManager.GetPlate(modelPlate.Id);
                if (domPlate == null || domPlate.Wells.Count != 1 || domPlate.Wells[0] == null)
                {
                    throw new InvalidOperationException("Invalid plate.");
                }
                _wells[counter, 0] = domPlate.Wells[0];
                counter++;
                // Each plate's one well is checked against the list, and the matching cuvette is
                // then found by plate id. Single throws if no cuvette, or more than one, has that
                // plate.
                if(changedWellIds.Contains(domPlate.Wells[0].Id))
                {
                    var cuvette = Cuvettes.Single(w => w.Plate.Id == modelPlate.Id);
                    cuvette.UpdateWell(domPlate.Wells[0]);
                    refreshGrid = true;
                }
            }

            // Listeners and SelectionHasContent are refreshed only when at least one cuvette
            // actually changed.
            if (refreshGrid)
            {
                NotifyContentUpdated(_eventAggregator);

                //Update SelectionHasContent flag
                SelectionHasContent = SelectedWells.Any(w => w.HasSample);
            }
        }

        /// <summary>
        /// Collects each changed view model's well id and hands the ids to the Guid overload. A
        /// null list throws, and an empty one returns before any remapping.
        /// </summary>
        internal override void UpdateWells(IList<WellViewModel> changedWells)
        {
            if (changedWells == null)
            {
                throw new ArgumentNullException("changedWells");
            }

            if (!changedWells.Any())
            {
                return;
            }

            var domPlateIds = new List<Guid>(changedWells.Select(w => w.Well.Id));
            UpdateWells(domPlateIds);
        }

        /// <summary>
        /// Rejects Guid.Empty. It returns null when no cuvette has that plate id, and
        /// SingleOrDefault throws if more than one does.
        /// </summary>
        internal CuvetteViewModel GetCuvette(Guid cuvetteId)
        {
            if (cuvetteId == Guid.Empty)
            {
                throw new ArgumentException("Cuvette id cannot be empty.", "cuvetteId");
            }
            return Cuvettes.SingleOrDefault(c => c.Plate.Id == cuvetteId);
        }

        /// <summary>
        /// Rebuilds _wells with Plates.Count slots and fills them in wellIds order, one slot per id
        /// starting at 0. Only cuvettes that already hold a sample get the refreshed well.
        /// </summary>
        internal override void RefreshSampleUpdates(IList<Guid> wellIds)
        {
            _wells = new Well[Plates.Count, 1];
            var index = 0;
            var refreshGrid = false;
            foreach (var wellId in wellIds)
            {
                // The plate is looked up from the well id and must pass the same single-well check
                // as in the constructor.
                var domPlate = _layoutManager.GetPlateByWellId(wellId);
                if (domPlate == null || domPlate.Wells.Count != 1 || domPlate.Wells[0] == null)
                {
                    throw new InvalidOperationException("Invalid plate.");
                }
                var updatedWell = domPlate.Wells[0];
                _wells[index, 0] = updatedWell;
                var cuvette = Cuvettes.Single(c => c.Plate.Id == domPlate.Id);
                if(cuvette.Sample != null)
                {
                    cuvette.UpdateWell(updatedWell);
                    refreshGrid = true;
                }
                index++;
            }

            if (refreshGrid)
            {
                NotifyContentUpdated(_eventAggregator);

                //Update SelectionHasContent flag
                SelectionHasContent = SelectedWells.Any(w => w.HasSample);
            } 
        }

        /// <summary>
        /// The base call runs first so that SelectedWells is current before the sorted cuvette list
        /// is built from it. Cast throws InvalidCastException if a selected well is not a
        /// CuvetteViewModel.
        /// </summary>
        protected override void OnSelectionChanged(IList<ISelectableItem> selection)
        {
            base.OnSelectionChanged(selection);

            _selectedCuvettes = new SortedRangeHandlingObservableCollection<CuvetteViewModel, int>(SelectableItemViewModelBase.KeySelector, SelectedWells.Cast<CuvetteViewModel>());

            //Notify the change
            OnPropertyChanged(() => SelectedCuvettes);
        }

        /// <summary>
        /// Clears the cuvette selection together with the base selection, without raising
        /// notifications.
        /// </summary>
        protected override void ClearSelectedItemsWithoutNotifying()
        {
            base.ClearSelectedItemsWithoutNotifying();
            SelectedCuvettes.Clear();
        }

        /// <summary>
        /// Hands this view model to the pipette content, which uses it as the target layout.
        /// </summary>
        protected override void AddPipetContent()
        {
            PipetContent.AddPipetContent(this);
        }

        #endregion Base member implementations

        #region Command handlers

        /// <summary>
        /// Command handler for removing a cuvette, and any parameter that is not a cuvette is
        /// ignored. If the plate holds content, answering No cancels before anything changes. On
        /// success it records one undo package holding the domain state change, the view-model
        /// resync and a refresh per affected plate. On failure it shows an error and records
        /// nothing.
        /// </summary>
        protected void RemoveCuvette(object parameter)
        {
            var cuvette = parameter as CuvetteViewModel;
            if (cuvette != null)
            {
                var plateId = cuvette.Plate.Id;               
                //Show a message box to the user to confirm if plate is not empty
                if (!_layoutManager.GetPlate(plateId).IsEmpty())
                {
                    var result = ValidationHelper.ShowMessageBoxQuestion(SessionModuleResources.RemoveCuvetteWithSampleQuestion, SessionModuleResources.RemoveCuvette, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.No)
                        return;
                }

                // Captured before DeletePlate so the state-change action can restore it.
                var layoutOriginalState = _layoutManager.GetState();

                //Check if is the last cuvette, for undo
                var isLast = (_layoutManager.Plates.Count() == 1) && _layoutManager.Plates.First().Id == plateId;

                IEnumerable<WellCoordinateEx> plateChanges;
                // DeletePlate reports success and returns the well coordinates it changed on other
                // plates.
                var operationStatus = _layoutManager.DeletePlate(plateId, out plateChanges);

                if (operationStatus)
                {
                    var removeCuvettePackage = new UndoRedoActionPackage();

                    var layoutNewState = _layoutManager.GetState();

                    var changeStateAction = _undoManager.CreateStateChangeAction(layoutNewState, layoutOriginalState, _layoutManager);
                    removeCuvettePackage.AddAction(changeStateAction);

                    var removeCuvetteUndoRedoAction = new UndoRedoAction
                    {
                        Execute = () =>
                        {
                            // Execute drops the cuvette from the clipboard, then removes every
                            // cuvette whose plate the domain no longer has.
                            Clipboard.RemoveWells(new List<WellViewModel>() { cuvette });
                            UpdateRemovedCuvettes();
                            if(isLast)
                            {
                                UpdateAddedCuvettes();
                            }
                        },
                        UnExecute = () =>
                        {
                            // UnExecute adds cuvettes for every domain plate that has no view
                            // model yet.
                            UpdateAddedCuvettes();
                            if (isLast)
                            {
                                UpdateRemovedCuvettes();
                            }
                        }
                    };
                    // Run immediately because the domain delete has already happened.
                    removeCuvetteUndoRedoAction.Execute();
                    removeCuvettePackage.AddAction(removeCuvetteUndoRedoAction);

                    // Changed coordinates are grouped by plate and resolved to distinct well ids,
                    // skipping coordinates that no longer resolve to a well.
                    var plateChangesPerPlate = plateChanges.GroupBy(c => c.PlateId);
                    foreach (var plateChange in plateChangesPerPlate)
                    {
                        //domain isnt notified in the case of handlePlateContent, so add a handler for viewmodel updates
                        var wellIds = plateChange.Select(c => _layoutManager.GetWell(c.PlateId, new WellCoordinate(c.X, c.Y))).Where(w => w != null).Select(w => w.Id).Distinct().ToList();

                        // Execute and UnExecute make the same call, so the plate layout view
                        // refreshes those wells in either direction.
                        var action = new UndoRedoAction
                        {
                            Execute = () => PlateLayout.UpdateWells(plateChange.Key, wellIds),
                            UnExecute = () => PlateLayout.UpdateWells(plateChange.Key, wellIds),
                        };
                        action.Execute();
                        removeCuvettePackage.AddAction(action);
                    }

                    // The package is registered only after every action in it has run once.
                    _undoManager.AddUndo(removeCuvettePackage);
                }
                else
                {
                    ValidationHelper.ShowMessageBox(SessionModuleResources.RemoveCuvetteError, SessionModuleResources.RemoveCuvette, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }             
            }
        }

        #endregion Command handlers

        #region Utility methods

        /// <summary>
        /// Re-indexes the cuvettes from domain plate numbers. For example, with plate numbers 0, 1
        /// and 2, removing 1 and renumbering leaves the cuvette at old index 2 with index 1, so it
        /// is queued to update its neighbours. A plate missing from the domain leaves a null slot
        /// in _wells while its cuvette still takes a column. ToDictionary throws on duplicate plate
        /// ids.
        /// </summary>
        protected void UpdateItemArrayAndCuvettes()
        {
            _itemArray = new ISelectableItem[Cuvettes.Count, 1];
            _wells = new Well[Cuvettes.Count, 1];

            var layoutManagerPlateDix = _layoutManager.Plates.ToDictionary(p => p.Id);

            //update current Cuvettes and ModelPlates to reflect domain LayoutManagerState
            Cuvettes.Where(c => layoutManagerPlateDix.ContainsKey(c.Plate.Id)).ForEach(c => c.UpdatePlate(layoutManagerPlateDix[c.Plate.Id]));

            // Sorting happens after UpdatePlate so that the refreshed plate numbers decide the
            // order.
            var sortedCuvettes = Cuvettes.OrderBy(c => c.Plate.PlateNumber);
            var cuvettesWhichNeedToUpdateNeighbours = new List<CuvetteViewModel>();
            var index = 0;
            foreach (var cuvette in sortedCuvettes)
            {
                var oldIndex = cuvette.Index;
                cuvette.UpdateIndexAndPosition(index);

                _itemArray[index, 0] = cuvette;

                // Only cuvettes whose column moved recompute their neighbours here, after every
                // index is final; AddCuvette and RemoveCuvette have the added or removed one do so.
                if(index != oldIndex)
                {
                    cuvettesWhichNeedToUpdateNeighbours.Add(cuvette);
                }

                // Missing or malformed domain plates skip the well slot but still advance the
                // index, which keeps _itemArray and _wells aligned.
                var dCuvettesPlate = layoutManagerPlateDix.ContainsKey(cuvette.Plate.Id) ? layoutManagerPlateDix[cuvette.Plate.Id] : null;
                if (dCuvettesPlate == null || dCuvettesPlate.Wells.Count != 1 || dCuvettesPlate.Wells[0] == null)
                {
                    index++;
                    continue;
                }

                _wells[index, 0] = dCuvettesPlate.Wells[0];
                index++;
            }

            // Runs after the loop so that every neighbour's index is already final.
            cuvettesWhichNeedToUpdateNeighbours.ForEach(c => c.UpdateNearest());
            OnPropertyChanged(() => ItemArray);
        }

        /// <summary>
        /// Sized as cuvette count by one, which matches the single row of the grid.
        /// </summary>
        private void UpdatePipetContent()
        {
            PipetContent.Replicates.UpdateTemplateSize(Cuvettes.Count, 1);
        }

        /// <summary>
        /// Adds a cuvette for every domain plate that has no view model, in the layout manager's
        /// enumeration order, and each is inserted at its PlateNumber.
        /// </summary>
        private void UpdateAddedCuvettes()
        {
            foreach (var plate in _layoutManager.Plates)
            {
                if (Cuvettes.All(c => c.Plate.Id != plate.Id))
                {
                    AddCuvette(plate.Id);
                }              
            }
        }

        /// <summary>
        /// Removes view models whose plate is gone from the domain. The loop reads a separate
        /// dictionary, so removing from Cuvettes inside it does not disturb the enumeration, and
        /// two cuvettes with the same plate id would make ToDictionary throw.
        /// </summary>
        private void UpdateRemovedCuvettes()
        {
            var layoutManagerPlateDix = _layoutManager.Plates.ToDictionary(p => p.Id);
            var cuvetteDix = Cuvettes.ToDictionary(c => c.Plate.Id);
            foreach (var plateId in cuvetteDix.Keys)
            {
                if (!layoutManagerPlateDix.ContainsKey(plateId))
                {
                    RemoveCuvette(cuvetteDix[plateId]);
                }
            }
        }
        #endregion Utility methods
    }
}
