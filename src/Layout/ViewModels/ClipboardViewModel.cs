/*
 * Keeps the clipboard for a plate layout editor: copy records the samples of the selected wells,
 * cut deletes their replicates through the layout manager and records them, and paste places the
 * recorded samples into empty selected wells of a plate or into selected cuvettes. Each cut and
 * paste pushes one undo package holding a layout state change plus a refresh of the changed well
 * view models, and any undo empties the clipboard. NotifyChange re-evaluates all four commands and
 * raises the derived properties after each clipboard change. Cut and copy are also re-evaluated
 * when the selection or the layout lock changes. Dispose detaches the event handlers added by the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm.Native;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.Validations;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.UI.SessionModule.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    /// <summary>
    /// Wraps two lists of clipboard items, one for copied and one for cut entries, and exposes
    /// commands that bind to a selector, plate or cuvettes view model passed as the command
    /// parameter.
    /// </summary>
    public class ClipboardViewModel : PlateLayoutViewModelBase
    {
        /// <summary>
        /// Ranks sample types when clipboard items share a name: Array.IndexOf gives Blank 0,
        /// Standard 1, Control 2 and Unknown 3, and any type not listed gets -1 and so sorts before
        /// Blank.
        /// </summary>
        private static readonly SampleType[] SampleTypeOrder = { SampleType.Blank, SampleType.Standard, SampleType.Control, SampleType.Unknown };

        /// <summary>
        /// The layout view model supplies plates, cuvettes, the grid mode and the lock flag; the
        /// layout manager holds the layout data that cut and paste change.
        /// </summary>
        private readonly PlateLayoutViewModel _plateLayout;
        private readonly UiUndoManager _undoManager;
        private readonly ILayoutManager _layoutManager;

        private readonly RelayCommand _cutCommand;
        private readonly RelayCommand _copyCommand;
        private readonly RelayCommand _pasteCommand;
        private readonly RelayCommand _cancelCommand;

        /// <summary>
        /// Copy empties the cut list and Cut empties the copied list, so after either one only one
        /// list holds items; every member that reads them checks the copied list first.
        /// </summary>
        private ObservableCollection<ClipboardItemViewModel> _cutItems;
        private ObservableCollection<ClipboardItemViewModel> _copiedItems;

        #region Constructor

        /// <summary>
        /// Throws ArgumentNullException for a null undo manager, layout manager or plate layout,
        /// and subscribes to events that Dispose later removes.
        /// </summary>
        public ClipboardViewModel(ILayoutManager layoutManager, UiUndoManager undoManager, Guid viewId, PlateLayoutViewModel plateLayout) : base(viewId)
        {
            if (undoManager == null)
            {
                throw new ArgumentNullException("undoManager");
            }

            if (layoutManager == null)
            {
                throw new ArgumentNullException("layoutManager");
            }

            if (plateLayout == null)
            {
                throw new ArgumentNullException("plateLayout");
            }

            _undoManager = undoManager;
            _layoutManager = layoutManager;
            _plateLayout = plateLayout;

            _cutItems = new ObservableCollection<ClipboardItemViewModel>();
            _copiedItems = new ObservableCollection<ClipboardItemViewModel>();

            _cutCommand = new RelayCommand(Cut, CanCut);
            _copyCommand = new RelayCommand(Copy, CanCopy);
            _pasteCommand = new RelayCommand(Paste, CanPaste);
            // Cancel shares the paste condition, so it is enabled only while the clipboard has
            // content and the layout is not locked.
            _cancelCommand = new RelayCommand(Cancel, CanPaste);

            // Any undo empties the clipboard through Clear.
            _undoManager.UndoExecuted += UndoManager_UndoOrRedoExecuted;
            _plateLayout.PropertyChanged += PlateLayout_PropertyChanged;
        }

        #endregion

        #region Properties

        public IList<ClipboardItemViewModel> CopiedItems
        {
            get
            {
                return _copiedItems;
            }
        }

        public IList<ClipboardItemViewModel> CutItems
        {
            get
            {
                return _cutItems;
            }
        }

        public ICommand CopyCommand
        {
            get
            {
                return _copyCommand;
            }
        }

        public ICommand CutCommand
        {
            get
            {
                return _cutCommand;
            }
        }

        public ICommand PasteCommand
        {
            get
            {
                return _pasteCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand;
            }
        }

        /// <summary>
        /// True while either list holds an item; cut and copy are enabled only when this is false,
        /// paste and cancel only when it is true.
        /// </summary>
        public bool HasContent
        {
            get
            {
                return CopiedItems.Count > 0 || CutItems.Count > 0;
            }
        }

        public bool IsCopiedVisible
        {
            get
            {
                return CopiedItems.Count > 0;
            }
        }

        public bool IsCutVisible
        {
            get
            {
                return CutItems.Count > 0;
            }
        }

        /// <summary>
        /// Returns a new list on each read, taken from the copied items if any exist, else from the
        /// cut items, else empty.
        /// </summary>
        public IList<Layout.Model.Sample> Samples
        {
            get
            {
                if (CopiedItems.Count > 0)
                {
                    return CopiedItems.Select(w => w.Sample).ToList();
                }
                else if (CutItems.Count > 0)
                {
                    return CutItems.Select(w => w.Sample).ToList();
                }
                else
                {
                    return new List<Layout.Model.Sample>();
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Passes a copy of each list because RemoveItems refuses to remove a list from itself.
        /// </summary>
        internal void Clear()
        {
            if (CopiedItems.Any())
            {
                RemoveItems(_copiedItems, new List<ClipboardItemViewModel>(CopiedItems));
            }

            if (CutItems.Any())
            {
                RemoveItems(_cutItems, new List<ClipboardItemViewModel>(CutItems));
            }

            NotifyChange();
        }

        /// <summary>
        /// Throws ArgumentNullException for null wells, then drops the clipboard entries that match
        /// the given wells from whichever list has items.
        /// </summary>
        internal void RemoveWells(IEnumerable<WellViewModel> wells)
        {
            if (wells == null)
            {
                throw new ArgumentNullException("wells");
            }

            // Materializes the sequence once, since it is enumerated for each list.
            var removeWells = wells as IList<WellViewModel> ?? wells.ToList();

            if (CopiedItems.Any())
            {
                // New items are built from the wells, so a stored item is removed only if the item
                // type's equality matches it to the newly built one.
                RemoveItems(_copiedItems, removeWells.Select(ClipboardItemViewModel.CreateCopyItem).ToList());
            }

            if (CutItems.Any())
            {
                RemoveItems(_cutItems, removeWells.Select(ClipboardItemViewModel.CreateCutItem).ToList());
            }

            NotifyChange();
        }

        /// <summary>
        /// Cut and copy depend on the current selection, so their enabled state is re-evaluated
        /// here.
        /// </summary>
        internal void NotifySelectionChange()
        {
            _cutCommand.RaiseCanExecuteChanged();
            _copyCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Mirrors the well selection onto the clipboard items so the first N items are highlighted
        /// for N selected wells; throws ArgumentNullException for a null selector and does nothing
        /// while the clipboard is empty.
        /// </summary>
        internal void UpdateSelection(PlateLayoutWellSelectorViewModelBase selector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }

            if (CopiedItems.Count == 0 && CutItems.Count == 0)
            {
                return;
            }

            // Copied items take precedence over cut items, the same choice used by Samples and
            // paste.
            IList<ClipboardItemViewModel> items = CopiedItems.Any() ? CopiedItems : CutItems;

            // A fresh selection starts with no clipboard item highlighted.
            if (selector.SelectionMode == SelectionMode.Selecting)
            {
                // Reset selection
                items.ForEach(i => i.IsSelected = false);
            }
            else
            {
                // select or deselect only last ClipboardItemViewModel
                if (items.Count > selector.SelectedItems.Count)
                {
                    // Clears highlighting from the last selected position onward; with 5 items and
                    // 2 selected items, items 1 to 4 are cleared and item 0 keeps its flag.
                    for (int i = selector.SelectedItems.Count > 0 ? selector.SelectedItems.Count - 1 : 0; i < items.Count; i++)
                    {
                        items[i].IsSelected = false;
                    }
                }

                // Highlights the first min(item count, selected well count) items; with 5 items
                // and 2 selected wells, items 0 and 1 are set.
                var position = items.Count > selector.SelectedWells.Count ? selector.SelectedWells.Count : items.Count;
                for (int i = 0; i < position; i++)
                {
                    items[i].IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Returns the light colour of the clipboard item at a position, preferring copied items;
        /// throws for a negative index and returns Transparent when nothing is stored at it, for
        /// example index 3 with 2 copied items and no cut items.
        /// </summary>
        internal Color GetItemsLightColor(int index)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            if (CopiedItems.Count == 0 && CutItems.Count == 0)
            {
                return Color.Transparent;
            }

            if (CopiedItems.Count > 0 && CopiedItems.Count > index)
            {
                return CopiedItems[index].LightSampleColor;
            }

            if (CutItems.Count > 0 && CutItems.Count > index)
            {
                return CutItems[index].LightSampleColor;
            }

            return Color.Transparent;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Replaces the copied list with the samples of the selected wells; the parameter must be a
        /// well selector, otherwise ArgumentNullException or ArgumentException is thrown.
        /// </summary>
        protected void Copy(object param)
        {
            if (param == null)
            {
                throw new ArgumentNullException("param");
            }

            var selector = param as PlateLayoutWellSelectorViewModelBase;

            if (selector == null)
            {
                throw new ArgumentException("Parameter type is not valid.", "param");
            }

            // A selection without any sample empties the clipboard instead of copying.
            if (selector.SelectedWells.All(w => w.HasSample == false))
            {
                if (CopiedItems.Any())
                {
                    RemoveItems(_copiedItems, CopiedItems.ToList());
                }

                if (CutItems.Any())
                {
                    RemoveCutItems(CutItems);
                }

                return;
            }
            
            // When every sample in the selection is a specific blank, the user is told it cannot
            // be copied and the clipboard is emptied.
            if (selector.SelectedWells.All(w => w.HasSample == false || w.Sample.IsSpecificBlank))
            {
                ValidationHelper.ShowMessageBox(SessionModule.Resources.SessionModule.CopySpesificBlankMessage, SessionModule.Resources.SessionModule.Copy, MessageBoxButton.OK, MessageBoxImage.Asterisk);

                if (CopiedItems.Any())
                {
                    RemoveItems(_copiedItems, CopiedItems.ToList());
                }

                if (CutItems.Any())
                {
                    RemoveCutItems(CutItems);
                }

                return;
            }

            var selectedWells = selector.SelectedWells;
            // Existing cut entries are dropped because a copy replaces the clipboard content.
            if (CutItems.Any())
            {
                RemoveCutItems(CutItems);
            }

            var newCopyItems = new List<ClipboardItemViewModel>();
            if (selectedWells.Any())
            {
                // Wells are visited row by row and column by column within a row, which fixes the
                // order of items that share a name and type, since the later sorts are stable.
                var orderedSelection = selectedWells.OrderBy(w => w.Row).ThenBy(w => w.Column);
                foreach (var well in orderedSelection)
                {
                    // Empty wells and specific blanks are left out of the copied items.
                    if (well.Sample != null && !well.Sample.IsSpecificBlank)
                    {
                        var item = ClipboardItemViewModel.CreateCopyItem(well);
                        newCopyItems.Add(item);
                    }
                }
            }

            // Sorts by name, then by the type rank; two items both named S1, one Unknown and one
            // Blank, end up Blank first because 0 sorts before 3.
            _copiedItems = newCopyItems.OrderBy(i => i.Name).ThenBy(i => Array.IndexOf(SampleTypeOrder, i.SampleType)).ToObservable();

            // The list field holds a new collection instance, so bindings are told CopiedItems
            // itself changed before the dependent properties are raised.
            OnPropertyChanged(() => CopiedItems);
            NotifyChange();
        }

        /// <summary>
        /// Deletes the replicates of the selected samples from the layout and keeps them as cut
        /// items for a later paste; the parameter must be a well selector, otherwise an exception
        /// is thrown.
        /// </summary>
        protected void Cut(object param)
        {
            if (param == null)
            {
                throw new ArgumentNullException("param");
            }

            var selector = param as PlateLayoutWellSelectorViewModelBase;
            if (selector == null)
            {
                throw new ArgumentException("Parameter type is not valid.", "param");
            }

            var selectedWells = selector.SelectedWells;

            // Remove clipboard
            if (CopiedItems.Any())
            {
                RemoveItems(_copiedItems, new List<ClipboardItemViewModel>(CopiedItems));
            }

            var cutItems = new List<ClipboardItemViewModel>();

            if (selectedWells.Any())
            {
                // The state before any deletion is captured so the undo action can restore it.
                var oldState = _layoutManager.GetState();
                var orderedSelection = selectedWells.OrderBy(w => w.Row).ThenBy(w => w.Column);
               
                // Remove wells
                var plateIds = new List<Guid>();
                // Ids of every well emptied so far; a selected well already emptied as part of an
                // earlier replicate group is skipped, and the list also drives the view refresh.
                var changedWellIdList = new List<Guid>();
                // With the grid shown the selection is plate wells, otherwise cuvettes; the flag
                // is captured once for the deletion loop and the undo lambdas.
                bool updatePlates = _plateLayout.ShowGrid;
                foreach (var well in orderedSelection)
                {
                    if (well.Well != null && well.Sample != null && !changedWellIdList.Contains(well.Well.Id))
                    {
                        var plateId = _layoutManager.GetPlateByWellId(well.Well.Id).Id;
                        // Without the grid the default coordinate is used for both ends of the
                        // deleted range.
                        var wellCoordinate = _plateLayout.ShowGrid ? well.GetCoordinates() : new WellCoordinate();
                        // Each returned coordinate names one deleted replicate, which may be on
                        // another plate than the selected well.
                        var coordinates = _layoutManager.DeleteReplicates(plateId, wellCoordinate, wellCoordinate);

                        if (coordinates != null)
                        {
                            coordinates.ForEach(c =>
                            {
                                var coordinate = new WellCoordinate
                                {
                                    X = c.X,
                                    Y = c.Y
                                };
                                // Looks up the well at each deleted position so its id is recorded
                                // and later refreshed.
                                var currentWell = _layoutManager.GetWell(c.PlateId, coordinate);
                                changedWellIdList.Add(currentWell.Id);
                                if (!plateIds.Contains(c.PlateId))
                                {
                                    plateIds.Add(c.PlateId);
                                }
                                if (updatePlates)
                                {
                                    // A deleted plate replicate without a plate view model throws
                                    // InvalidOperationException; the cuvette branch does the same
                                    // for a missing cuvette.
                                    var plate = _plateLayout.GetPlate(c.PlateId);
                                    if (plate == null)
                                    {
                                        throw new InvalidOperationException("Plate view model is missing.");
                                    }
                                    var item = ClipboardItemViewModel.CreateCutItem(plate.GetWell(coordinate));
                                    cutItems.Add(item);
                                }
                                else
                                {
                                    var cuvette = _plateLayout.Cuvettes.GetCuvette(c.PlateId);
                                    if (cuvette == null)
                                    {
                                        throw new InvalidOperationException("Cuvette view model is missing.");
                                    }
                                    var item = ClipboardItemViewModel.CreateCutItem(cuvette);
                                    cutItems.Add(item);
                                }
                            });
                        }
                    }
                }

                //UNDO
                var newState = _layoutManager.GetState();
                // The package holds the layout state change and a refresh of the affected wells,
                // so one undo restores the data and redraws the wells.
                var undoActionPackage = new UndoRedoActionPackage();
                var undoAction = _undoManager.CreateStateChangeAction(newState, oldState, _layoutManager);
                undoActionPackage.AddAction(undoAction);

                // Execute and UnExecute both refresh the same wells, because the layout data
                // itself is restored by the state change action and the view only needs reloading.
                var undoRedo = new UndoRedoAction
                {
                    Execute = () => 
                    {
                        if (updatePlates)
                        {
                            plateIds.ForEach(i => 
                            {
                                _plateLayout.UpdateWells(i, changedWellIdList);
                            });
                        }
                        else
                        {
                            _plateLayout.Cuvettes.UpdateWells(changedWellIdList);
                        }
                    },
                    UnExecute = () => 
                    {
                        if (updatePlates)
                        {
                            plateIds.ForEach(i => 
                            {
                                _plateLayout.UpdateWells(i, changedWellIdList);
                            });
                        }
                        else
                        {
                            _plateLayout.Cuvettes.UpdateWells(changedWellIdList);
                        }
                    }
                };

                // Runs the refresh once now so the emptied wells are redrawn before the package is
                // stored.
                undoRedo.Execute();
                undoActionPackage.AddAction(undoRedo);
                _undoManager.AddUndo(undoActionPackage);
            }

            // The cut list is replaced by a new collection, sorted by name and type rank as in
            // Copy; with nothing selected it ends up empty.
            _cutItems = cutItems.OrderBy(i => i.Name).ThenBy(i => Array.IndexOf(SampleTypeOrder, i.SampleType)).ToObservable();
            
            OnPropertyChanged(() => CutItems);
            NotifyChange();
        }

        /// <summary>
        /// A cuvettes parameter pastes into cuvettes; anything else is treated as a plate, and a
        /// non-plate value becomes null, which PasteToPlate ignores.
        /// </summary>
        protected void Paste(object param)
        {
            var cuvettes = param as CuvettesViewModel;
            if (cuvettes != null)
            {
                PasteToCuvettes(cuvettes);
            }
            else
            {
                var plate = param as PlateViewModel;
                PasteToPlate(plate);
            }
        }

        /// <summary>
        /// Scans the ordered selection from index for the first well without a sample, moving index
        /// forward by reference; with wells [filled, empty, empty] and index 0 it returns the
        /// second well and leaves index at 1.
        /// </summary>
        protected WellViewModel GetNextEmptyWell(List<WellViewModel> selectedWells, ref int index)
        {
            if (selectedWells == null)
            {
                throw new ArgumentNullException("selectedWells");
            }

            // A negative start index throws ArgumentOutOfRangeException; an empty list or an index
            // past the end returns null.
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            if (selectedWells.Count == 0)
            {
                return null;
            }

            if (index >= selectedWells.Count)
            {
                return null;
            }

            WellViewModel well = selectedWells[index];
            // When the scan runs off the end, index equals the list count and well still holds the
            // last filled well.
            while (well.Sample != null)
            {
                index++;
                if (selectedWells.Count <= index)
                {
                    break;
                }

                well = selectedWells[index];
            }

            // Rejects that last filled well, so running off the end returns null.
            if (well != null && well.Sample == null)
            {
                return well;
            }

            return null;
        }

        /// <summary>
        /// Paste needs stored content and an unlocked layout; the parameter is not inspected.
        /// </summary>
        protected bool CanPaste(object param)
        {
            return (HasContent && !_plateLayout.IsLocked);
        }

        /// <summary>
        /// A null parameter enables cut only while the clipboard is empty; any other non-selector
        /// parameter throws ArgumentException.
        /// </summary>
        protected bool CanCut(object param)
        {
            if (param == null)
            {
                return !HasContent;
            }
            
            var selector = param as PlateLayoutWellSelectorViewModelBase;

            if (selector == null)
            {
                throw new ArgumentException("Parameter type is not valid.", "param");
            }

            // Otherwise cut needs an empty clipboard, at least one selected well with a sample,
            // and an unlocked layout.
            if (!HasContent && selector.SelectedWells.Any(w => w.HasSample))
            {
                return (!_plateLayout.IsLocked);
            }

            return false;
        }

        /// <summary>
        /// Follows the same parameter rules as CanCut, but counts only selected wells whose sample
        /// is not a specific blank.
        /// </summary>
        protected bool CanCopy(object param)
        {
            if (param == null)
            {
                return !HasContent;
            }
            
            var selector = param as PlateLayoutWellSelectorViewModelBase;

            if (selector == null)
            {
                throw new ArgumentException("Parameter type is not valid.", "param");
            }

            return !HasContent && selector.SelectedWells.Any(w => w.HasSample && !w.Sample.IsSpecificBlank && (!_plateLayout.IsLocked));
        }

        /// <summary>
        /// Empties the clipboard; removing cut entries only drops them from the list, and the
        /// replicates deleted by Cut stay deleted in the layout.
        /// </summary>
        protected void Cancel(object param)
        {
            if (CopiedItems.Count == 0 && CutItems.Count == 0)
            {
                return;
            }

            if (CopiedItems.Count > 0)
            {
                RemoveItems(_copiedItems, new List<ClipboardItemViewModel>(CopiedItems));
            }

            if (CutItems.Count > 0)
            {
                RemoveCutItems(CutItems);
            }

            NotifyChange();
        }

        /// <summary>
        /// Removes each listed item from the target list if present; a null target throws, and a
        /// null or empty removal list does nothing.
        /// </summary>
        protected void RemoveItems(IList<ClipboardItemViewModel> from, IList<ClipboardItemViewModel> itemsToRemove)
        {
            if (from == null)
            {
                throw new ArgumentNullException("from");
            }

            // Passing the same list twice would remove from the collection being enumerated, so it
            // is rejected; callers pass a copy instead.
            if (ReferenceEquals(from, itemsToRemove))
            {
                throw new ArgumentException("Two arrays cannot be same instance.", "wellsToRemove");
            }

            if (itemsToRemove == null || itemsToRemove.Count == 0)
            {
                return;
            }

            foreach (var item in itemsToRemove)
            {
                if (from.Contains(item))
                {
                    from.Remove(item);
                }
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Detaches from the undo manager and the layout view model so those event sources no
        /// longer refer to this instance; the base disposal always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    if (_undoManager != null)
                    {
                        _undoManager.UndoExecuted -= UndoManager_UndoOrRedoExecuted;
                    }

                    if (_plateLayout != null)
                    {
                        _plateLayout.PropertyChanged -= PlateLayout_PropertyChanged;
                    }
                }
            }
            
            base.Dispose(disposing);
        }

        #endregion
        
        #region Private methods

        /// <summary>
        /// Copies the given list first so it may be the cut list itself.
        /// </summary>
        private void RemoveCutItems(IList<ClipboardItemViewModel> cutItems)
        {
            RemoveItems(_cutItems, new List<ClipboardItemViewModel>(cutItems));
        }

        /// <summary>
        /// Places clipboard items one by one into the empty wells of the plate's selection, in the
        /// plate's selection direction order; does nothing without a plate, selected wells or
        /// clipboard content.
        /// </summary>
        private void PasteToPlate(PlateViewModel plate)
        {
            if (plate == null || plate.SelectedWells.Count == 0)
            {
                return;
            }

            if (CopiedItems.Count == 0 && CutItems.Count == 0)
            {
                return;
            }

            IEnumerable<ClipboardItemViewModel> clipboardItems = CopiedItems.Count > 0 ? CopiedItems : CutItems;
            
            // The selection is ordered from the starting direction the user chose, so the first
            // clipboard item lands in the well the selection started from.
            var orderedSelection = PlateLayoutWellSelectorViewModelBase.GetOrderedSelectionByStartingDirection(plate.SelectedWells.ToList<ISelectableItem>(), plate.SelectionDirection, plate.StartingSelectionDirection).Cast<WellViewModel>().ToList();
            // The state before pasting is captured for the undo action.
            var oldState = _layoutManager.GetState();
            
            var removedItems = new List<ClipboardItemViewModel>();
            // The mode is fixed before the loop; copied entries win when both lists hold items.
            var isCopy = (CopiedItems.Count > 0);

            int index = 0;
            var undoActionPackage = new UndoRedoActionPackage();
            var changedWellList = new List<WellViewModel>();
            // Plates whose wells need a refresh; a specific blank pasted from a cut can add the
            // plates of its parent sample.
            var changePlateIdList = new List<Guid> {plate.Plate.Id};
            foreach (var item in clipboardItems)
            {
                // Stops once the selection is used up, so with 3 items and 2 empty wells the third
                // item stays on the clipboard and paste remains enabled.
                if (orderedSelection.Count <= index)
                {
                    break;
                }

                var sample = item.Sample;
                // Items without a sample, and copied specific blanks, are dropped from the
                // clipboard without taking a well.
                if (sample == null || (isCopy && sample.IsSpecificBlank))
                {
                    removedItems.Add(item);
                    continue;
                }

                var currentWell = GetNextEmptyWell(orderedSelection, ref index);

                // Moves past the well just taken so the next item searches the following wells.
                index++;

                // With no empty well left the item stays on the clipboard, and the index is
                // already past the end, so the next pass ends the loop.
                if (currentWell == null || currentWell.Sample != null)
                {
                    continue;
                }

                var layoutSample = ModelMapper.Map<Layout.Model.Sample, Platform.Domain.Sample>(sample);
                var coordinates = currentWell.GetCoordinates();
                changedWellList.Add(currentWell);
                if (isCopy)
                {
                    // A copy adds a replicate of the existing sample at the target well.
                    _layoutManager.AddReplicates(layoutSample.Id, plate.Plate.Id, coordinates, coordinates);
                }
                else
                {
                    // For a cut item, the layout is asked whether a sample with this id still
                    // exists.
                    var s = _layoutManager.GetSample(layoutSample.Id);
                    if (s == null && !layoutSample.IsSpecificBlank)
                    {
                        // The cut deleted the sample, so it is recreated with its stored fields
                        // and its original id.
                        _layoutManager.AddSample(plate.Plate.Id, coordinates, layoutSample.Groups, layoutSample.SampleType, layoutSample.Name, layoutSample.Concentration, layoutSample.Dilution, layoutSample.Unit, layoutSample.Id);
                    }
                    else
                    {
                        if (layoutSample.IsSpecificBlank && s != null)
                        {
                            // A specific blank whose id already exists in the layout cannot be
                            // pasted again and throws.
                            throw new InvalidOperationException("Sample can contain only one spesific blank.");
                        }
                        else if (layoutSample.IsSpecificBlank)
                        {
                            // A cut specific blank is re-attached to its parent sample, and all
                            // wells of that parent and their plates are marked for refresh.
                            var blanket = _layoutManager.GetSample(item.SpesificBlankSampleId);
                            if (blanket != null)
                            {
                                _layoutManager.AddSpecificBlank(blanket.Id, plate.Plate.Id, coordinates, layoutSample.Id);
                                _plateLayout.GetWells(blanket.Id).ForEach(w => 
                                {
                                    if (!changedWellList.Contains(w))
                                    {
                                        changedWellList.Add(w);
                                    }
                                    if (w.Well != null)
                                    {
                                        var pId = _layoutManager.GetPlateIdByWellId(w.Well.Id);
                                        if (!changePlateIdList.Contains(pId))
                                        {
                                            changePlateIdList.Add(pId);
                                        }
                                    }
                                });
                            }
                            else
                            {
                                // The parent sample no longer exists, so the user is warned; the
                                // item is still dropped from the clipboard below.
                                ValidationHelper.ShowMessageBox(string.Format(SessionModule.Resources.SessionModule.ClipboardSampleForSpesificBlankMissing, item.Name), SessionModule.Resources.SessionModule.Clipboard, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                        }
                        else
                        {
                            // The sample still exists, so a replicate is added and the layout
                            // manager's cache is updated for the target well.
                            _layoutManager.AddReplicates(layoutSample.Id, plate.Plate.Id, coordinates, coordinates);
                            _layoutManager.UpdateCacheAfterPaste(layoutSample, currentWell.Well.Id);
                        }
                    }
                }

                // Every item that reached a well is removed from the clipboard after the loop.
                removedItems.Add(item);
            }

            // The change between the captured and current state forms the undo action, paired with
            // a refresh of every changed well on every affected plate.
            var state = _layoutManager.GetState();
            var undoAction = _undoManager.CreateStateChangeAction(state, oldState, _layoutManager);
            undoActionPackage.AddAction(undoAction);

            var changedWellIds = changedWellList.Where(w => w.Well != null).Select(w => w.Well.Id).ToList();
            var undoRedo = new UndoRedoAction
            {
                Execute = () =>
                {
                    changePlateIdList.ForEach(pId => _plateLayout.UpdateWells(pId, changedWellIds));
                },
                UnExecute = () =>
                {
                    changePlateIdList.ForEach(pId => _plateLayout.UpdateWells(pId, changedWellIds));
                }
            };
            // Runs the refresh once now so pasted wells are redrawn before the package is stored.
            undoRedo.Execute();
            undoActionPackage.AddAction(undoRedo);
            _undoManager.AddUndo(undoActionPackage);

            // Remove pasted items
            if (removedItems.Count > 0)
            {
                // Only entries that were placed or skipped as unusable leave the list they came
                // from.
                if (isCopy)
                {
                    RemoveItems(_copiedItems, removedItems);
                }
                else
                {
                    RemoveItems(_cutItems, removedItems);
                }
            }

            // The plate's selection is cleared quietly, and NotifyChange then refreshes the
            // commands and clipboard properties.
            plate.ClearSelectionWithoutNotifying();

            NotifyChange();
        }

        /// <summary>
        /// Pastes into the selected cuvettes following the same rules as a plate paste, except that
        /// cut specific blanks are not accepted; does nothing without cuvettes, selected wells or
        /// clipboard content.
        /// </summary>
        private void PasteToCuvettes(CuvettesViewModel cuvettes)
        {
            if (cuvettes == null || cuvettes.SelectedWells.Count == 0)
            {
                return;
            }

            if (CopiedItems.Count == 0 && CutItems.Count == 0)
            {
                return;
            }

            var clipboardItems = CopiedItems.Count > 0 ? CopiedItems : CutItems;
            // Targets are the selected cuvettes, ordered from the starting selection direction.
            var orderedSelection = PlateLayoutWellSelectorViewModelBase.GetOrderedSelectionByStartingDirection(cuvettes.SelectedCuvettes.ToList<ISelectableItem>(), cuvettes.SelectionDirection, cuvettes.StartingSelectionDirection).Cast<WellViewModel>().ToList();
            var oldState = _layoutManager.GetState();

            var removedItems = new List<ClipboardItemViewModel>();
            bool isCopy = (CopiedItems.Count > 0);

            int index = 0;
            var undoActionPackage = new UndoRedoActionPackage();
            var changedWellList = new List<WellViewModel>();
            foreach (var item in clipboardItems)
            {
                  if (orderedSelection.Count <= index)
                {
                    break;
                }

                var sample = item.Sample;
                if (sample == null || (isCopy && sample.IsSpecificBlank))
                {
                    removedItems.Add(item);
                    continue;
                }

                var currentWell = GetNextEmptyWell(orderedSelection, ref index);

                index++;

                if (currentWell == null || currentWell.Sample != null)
                {
                    continue;
                }

                var layoutSample = ModelMapper.Map<Layout.Model.Sample, Platform.Domain.Sample>(sample);
                // Each cuvette well is addressed at coordinate 0,0 of the plate that owns it.
                var coordinates = new WellCoordinate
                {
                    X = 0,
                    Y = 0
                };

                // The owning plate is looked up from the target well's id.
                var plateId = _layoutManager.GetPlateIdByWellId(currentWell.Well.Id);
                changedWellList.Add(currentWell);
                if (isCopy)
                {
                    _layoutManager.AddReplicates(layoutSample.Id, plateId, coordinates, coordinates);
                }
                else if (_layoutManager.GetSample(layoutSample.Id) != null || layoutSample.IsSpecificBlank)
                {
                    // A cut specific blank throws InvalidOperationException, whether or not its id
                    // is still known.
                    if (layoutSample.IsSpecificBlank)
                    {
                        throw new InvalidOperationException("Cuvette cannot contain specific blank.");
                    }
                    
                    _layoutManager.AddReplicates(layoutSample.Id, plateId, coordinates, coordinates);
                }
                else
                {
                    // A cut sample that no longer exists is recreated with its original id.
                    _layoutManager.AddSample(plateId, coordinates, layoutSample.Groups, layoutSample.SampleType, layoutSample.Name, layoutSample.Concentration, layoutSample.Dilution, layoutSample.Unit, layoutSample.Id);
                }

                removedItems.Add(item);
            }

            var state = _layoutManager.GetState();
            var undoAction = _undoManager.CreateStateChangeAction(state, oldState, _layoutManager);
            undoActionPackage.AddAction(undoAction);

            // Only the cuvettes view model is refreshed, on undo and redo alike, since the state
            // change action restores the data.
            var changedWellIdList = changedWellList.Where(w => w.Well != null).Select(w => w.Well.Id).ToList();
            var undoRedo = new UndoRedoAction
            {
                Execute = () => cuvettes.UpdateWells(changedWellIdList),
                UnExecute = () => cuvettes.UpdateWells(changedWellIdList)
            };
            undoRedo.Execute();
            undoActionPackage.AddAction(undoRedo);
            _undoManager.AddUndo(undoActionPackage);

            if (removedItems.Count > 0)
            {
                if (isCopy)
                {
                    RemoveItems(_copiedItems, removedItems);
                }
                else
                {
                    RemoveItems(_cutItems, removedItems);
                }
            }

            // Selection is cleared quietly before the commands and properties are refreshed.
            cuvettes.ClearSelectionWithoutNotifying();

            NotifyChange();
        }
        
        /// <summary>
        /// Re-evaluates all four commands and raises the properties derived from the two lists;
        /// every member that changes the lists calls this last.
        /// </summary>
        private void NotifyChange()
        {
            _pasteCommand.RaiseCanExecuteChanged();
            _cancelCommand.RaiseCanExecuteChanged();
            _copyCommand.RaiseCanExecuteChanged();
            _cutCommand.RaiseCanExecuteChanged();

            OnPropertyChanged(() => Samples);

            OnPropertyChanged(() => HasContent);
            OnPropertyChanged(() => IsCopiedVisible);
            OnPropertyChanged(() => IsCutVisible);
        }

        #endregion
      
        #region EventHandlers

        /// <summary>
        /// Empties the clipboard whenever the undo manager raises UndoExecuted.
        /// </summary>
        private void UndoManager_UndoOrRedoExecuted(object sender, EventArgs e)
        {
            Clear();
        }

        /// <summary>
        /// Cut and copy depend on the lock flag, so they are re-evaluated only when IsLocked
        /// changes.
        /// </summary>
        private void PlateLayout_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsLocked")
            {
                _cutCommand.RaiseCanExecuteChanged();
                _copyCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion    
    }
}
