using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm.Native;
using Microsoft.Practices.Prism.Events;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.Validations;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using DomainSample = Brimerel.MIP.Platform.Domain.Sample;
using ModelWell = Brimerel.MIP.UI.SessionModule.Layout.Model.Well;
using ModelSample = Brimerel.MIP.UI.SessionModule.Layout.Model.Sample;

namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    /// <summary>
    /// Base class for plate layout well selector viewmodels of wells.
    /// </summary>
    public abstract class PlateLayoutWellSelectorViewModelBase : SessionWellSelectorViewModelBase
    {
        /// <summary>
        /// Command for clear button.
        /// </summary>
        protected readonly ICommand _clearSelectionCommand;
        /// <summary>
        /// Reference to the ui undo manager within plate layout.
        /// </summary>
        protected readonly UiUndoManager _undoManager;
        /// <summary>
        /// Reference to the pipet content.
        /// </summary>
        protected readonly PipetContentViewModel _pipetContent;
        /// <summary>
        /// Command for edit samples dialog (clicking on the blue pencil button above the selected samples).
        /// </summary>
        protected readonly ICommand _editSamplesCommand;

        /// <summary>
        /// Reference to the layout manager of domain.
        /// </summary>
        protected readonly ILayoutManager _layoutManager;

        /// <summary>
        /// Reference to the plate layout view model.
        /// </summary>
        private readonly PlateLayoutViewModel _plateLayout;
        /// <summary>
        /// Event aggregator instance used for publishing events.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Backing property for SelectionMode.
        /// </summary>
        private SelectionMode _selectionMode;
        /// <summary>
        /// Reference to the clipboard.
        /// </summary>
        protected ClipboardViewModel _clipboard;
        /// <summary>
        /// Reference to the sample definition.
        /// </summary>
        protected SampleDefinitionViewModel _sampleDefinition;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlateLayoutWellSelectorViewModelBase"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="layoutManager">The layout manager.</param>
        /// <param name="sampleGroups">The sample groups.</param>
        /// <param name="clipboard">The clipboard.</param>
        /// <param name="undoManager">The undo manager.</param>
        /// <param name="pipetContent">The pipet content.</param>
        /// <param name="plateLayout">The plate layout.</param>
        /// <param name="viewId">The view id.</param>
        /// <param name="useHeaders">Whether headers are used.</param>
        protected PlateLayoutWellSelectorViewModelBase(IEventAggregator eventAggregator, ILayoutManager layoutManager, SampleGroupsViewModel sampleGroups, ClipboardViewModel clipboard, UiUndoManager undoManager, PipetContentViewModel pipetContent, PlateLayoutViewModel plateLayout, Guid viewId, bool useHeaders = true)
            : this(viewId, eventAggregator, useHeaders)
        {
            if (layoutManager == null)
            {
                throw new ArgumentNullException(nameof(layoutManager));
            }

            if (clipboard == null)
            {
                throw new ArgumentNullException(nameof(clipboard));
            }

            if (sampleGroups == null)
            {
                throw new ArgumentNullException(nameof(sampleGroups));
            }

            if (undoManager == null)
            {
                throw new ArgumentNullException(nameof(undoManager));
            }

            if (pipetContent == null)
            {
                throw new ArgumentNullException(nameof(pipetContent));
            }

            if (plateLayout == null)
            {
                throw new ArgumentNullException(nameof(plateLayout));
            }

            _eventAggregator = eventAggregator;
            _clipboard = clipboard;
            _layoutManager = layoutManager;
            _undoManager = undoManager;
            _pipetContent = pipetContent;
            _plateLayout = plateLayout;
            _sampleDefinition = new SampleDefinitionViewModel(this, sampleGroups, _plateLayout, layoutManager, viewId);

            PropertyChanged += VmPropertyChanged;
            Clipboard.PropertyChanged += Clipboard_PropertyChanged;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlateLayoutWellSelectorViewModelBase"/> class.
        /// </summary>
        /// <param name="viewId">The view id.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="useHeaders">Whether headers are used.</param>
        protected PlateLayoutWellSelectorViewModelBase(Guid viewId, IEventAggregator eventAggregator, bool useHeaders)
            : base(viewId, eventAggregator, useHeaders)
        {
            _ctrlPressed = false;
            _clearSelectionCommand = new RelayCommand(ClearSelection, CanClearSamples);
            _editSamplesCommand = new RelayCommand(OpenSampleDefinitionDialog, CanEditSamples);
        }

        /// <summary>
        /// Gets or sets the content of the edit samples dialog. Controls the visibility of the Sample Definition dialog.
        /// </summary>
        public EditSamplesDialogViewModel EditSamplesDialogContent
        {
            get { return Get<EditSamplesDialogViewModel>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets the clipboard.
        /// </summary>
        public ClipboardViewModel Clipboard
        {
            get { return _clipboard; }
        }

        /// <summary>
        /// Gets the plate undo manager.
        /// </summary>
        public UndoManager UndoManager
        {
            get { return _undoManager; }
        }

        /// <summary>
        /// Gets the sample definition.
        /// </summary>
        public SampleDefinitionViewModel SampleDefinition
        {
            get { return _sampleDefinition; }
        }
        /// <summary>
        /// Gets the pipet content.
        /// </summary>
        public PipetContentViewModel PipetContent
        {
            get { return _pipetContent; }
        }

        /// <summary>
        /// Gets the command for the clear selection button capability.
        /// </summary>
        public ICommand ClearSelectionCommand
        {
            get { return _clearSelectionCommand; }
        }

        /// <summary>
        /// Gets the command for the samples definition dialog button capability.
        /// </summary>
        public ICommand EditSamplesCommand
        {
            get { return _editSamplesCommand; }
        }

        /// <summary>
        /// Gets the currently selected plate layout.
        /// </summary>
        public PlateLayoutViewModel PlateLayout
        {
            get { return _plateLayout; }
        }

        /// <summary>
        /// Gets or sets the horizontal size of the selection.
        /// </summary>
        public override int HorizontalSelectionSize
        {
            get
            {
                // Outside pipetting, or while pasting from the clipboard, the selection is one
                // well at a time; only plain pipetting uses the larger base size.
                if (SelectionMode != SelectionMode.Pipetting || Clipboard.HasContent)
                {
                    return 1;
                }

                return base.HorizontalSelectionSize;
            }
            set { base.HorizontalSelectionSize = value; }
        }

        /// <summary>
        /// Gets or sets the vertical size of the selection.
        /// </summary>
        public override int VerticalSelectionSize
        {
            get
            {
                if (SelectionMode != SelectionMode.Pipetting || Clipboard.HasContent)
                {
                    return 1;
                }

                return base.VerticalSelectionSize;
            }
            set { base.VerticalSelectionSize = value; }
        }

        /// <summary>
        /// Gets or sets the SelectionMode.
        /// </summary>
        public SelectionMode SelectionMode
        {
            get { return _selectionMode; }

            set
            {
                // check if the same item is selected twice
                if (Equals(_selectionMode, value))
                {
                    // yes => do nothing !
                    return;
                }
                // new item => store
                _selectionMode = value;

                // and notify property changes
                OnPropertyChanged("SelectionMode");
                OnPropertyChanged(() => IsPipetting);
                OnPropertyChanged(() => IsSelecting);
                OnPropertyChanged(() => HorizontalSelectionSize);
                OnPropertyChanged(() => VerticalSelectionSize);
                OnPropertyChanged(() => IsPipetteSelecting);
            }
        }
        /// <summary>
        /// Gets a value indicating whether the state is to add new samples.
        /// </summary>
        public bool IsPipetteSelecting
        {
            get { return LeftMouseButtonDown && IsPipetting; }
        }

        /// <summary>
        /// Gets a value indicating whether the state is to add new samples.
        /// </summary>
        public bool IsPipetting
        {
            get { return SelectionMode == SelectionMode.Pipetting; }
        }

        /// <summary>
        /// Gets a value indicating whether the state is to select existing samples.
        /// </summary>
        public bool IsSelecting
        {
            get { return SelectionMode == SelectionMode.Selecting; }
        }

        #region Internal Methods
        /// <summary>
        /// Refreshes the wells with the given ids after a sample update.
        /// </summary>
        /// <param name="wellIds">The well ids.</param>
        internal abstract void RefreshSampleUpdates(IList<Guid> wellIds);

        internal static IOrderedEnumerable<ISelectableItem> GetOrderedSelection(
            IEnumerable<ISelectableItem> selectedItems, SelectionDirection selectionDirection)
        {
            if (selectedItems == null)
            {
                throw new ArgumentNullException(nameof(selectedItems));
            }

            // Rows run ascending unless the direction has all TopLeft bits set without all
            // BottomRight bits; only then do rows run descending, so a drag upward lists the
            // bottom row first.
            var result = ((selectionDirection & SelectionDirection.BottomRight) ==
                          SelectionDirection.BottomRight ||
                          (selectionDirection & SelectionDirection.TopLeft) != SelectionDirection.TopLeft)
                ? selectedItems.OrderBy(w => w.Row)
                : selectedItems.OrderByDescending(w => w.Row);


            // Columns run ascending unless all BottomLeft bits are set without all TopRight bits.
            // The column key is only a tiebreak inside a row, because the row ordering is already
            // applied.
            result = ((selectionDirection & SelectionDirection.TopRight) ==
                      SelectionDirection.TopRight ||
                      (selectionDirection & SelectionDirection.BottomLeft) != SelectionDirection.BottomLeft)
                ? result.ThenBy(w => w.Column)
                : result.ThenByDescending(w => w.Column);
            return result;
        }

        /// <summary>
        /// Gets an enumerable collection of selected items ordered in the way as the last selection has been started.
        /// </summary>
        /// <param name="selectedItems">The selected items.</param>
        /// <param name="selectionDirection">The selection direction for proper sorting.</param>
        /// <param name="startingSelectionDirection">The starting selection direction indicating the start of the whole selection.</param>
        /// <returns>An enumerable collection of selected items.</returns>
        internal static IOrderedEnumerable<ISelectableItem> GetOrderedSelectionByStartingDirection(IList<ISelectableItem> selectedItems, SelectionDirection selectionDirection, SelectionDirection startingSelectionDirection)
        {
            if (selectedItems == null)
            {
                throw new ArgumentNullException(nameof(selectedItems));
            }

            // This row-then-column order is kept only when the starting direction matches none of
            // the four corners below, for example a combined or empty flag value.
            var result = selectedItems.OrderBy(w => w.Row).ThenBy(w => w.Column);
            // For the four known corners, the primary key becomes the column, so pipetting fills
            // column by column. The row direction comes from the corner where the selection
            // started, and the column direction comes from the current drag.
            if (startingSelectionDirection == SelectionDirection.BottomRight)
            {
                // Both operands test the same flag, so this reduces to one BottomLeft test; if it
                // holds, columns run right to left.
                result = ((selectionDirection & SelectionDirection.BottomLeft) == SelectionDirection.BottomLeft)
                && (selectionDirection & SelectionDirection.BottomLeft) == SelectionDirection.BottomLeft
                    ? selectedItems.OrderByDescending(w => w.Column).ThenBy(w => w.Row)
                    : selectedItems.OrderBy(w => w.Column).ThenBy(w => w.Row);
            }
            else if (startingSelectionDirection == SelectionDirection.TopLeft)
            {
                result = ((selectionDirection & SelectionDirection.BottomLeft) == SelectionDirection.BottomLeft)
                && (selectionDirection & SelectionDirection.BottomLeft) == SelectionDirection.BottomLeft
                    ? selectedItems.OrderByDescending(w => w.Column).ThenByDescending(w => w.Row)
                    : selectedItems.OrderBy(w => w.Column).ThenByDescending(w => w.Row);
            }
            else if (startingSelectionDirection == SelectionDirection.BottomLeft)
            {
                // From a BottomLeft start the primary key is the row again: rows descend when the
                // current drag includes TopLeft, and columns always descend.
                result = ((selectionDirection & SelectionDirection.TopLeft) ==
                          SelectionDirection.TopLeft)
                    ? selectedItems.OrderByDescending(w => w.Row).ThenByDescending(w => w.Column)
                    : selectedItems.OrderBy(w => w.Row).ThenByDescending(w => w.Column);
            }
            else if (startingSelectionDirection == SelectionDirection.TopRight)
            {
                // From a TopRight start rows descend when the drag includes TopLeft, and columns
                // always ascend.
                result = ((selectionDirection & SelectionDirection.TopLeft) ==
                          SelectionDirection.TopLeft)
                    ? selectedItems.OrderByDescending(w => w.Row).ThenBy(w => w.Column)
                    : selectedItems.OrderBy(w => w.Row).ThenBy(w => w.Column);
            }

            return result;
        }

        /// <summary>
        /// Clears the current SelectedWells.
        /// </summary>
        internal void ClearSelection()
        {
            try
            {
                StartSelecting();

                // clear the selected items.
                SelectedItems.Clear();

                RemoveSelectionBlocksFromItems();

                // update flags
                UpdateSelectionBlockCount();

                // update selection size and rectangle.
                UpdateSelection();

                // now there are no selected item left, specific rows and/or columns have been reset.
                UpdateIsSelectedValues();

                SetAndNotifyPropertyValue(ref _isAllSelected, false, () => IsAllSelected);

                NotifySelectionChanged();
            }
            finally
            {
                EndSelecting();
            }
        }

        internal void ClearSelectionWithoutNotifying()
        {
            try
            {
                StartSelecting();

                // clear the selected items.
                ClearSelectedItemsWithoutNotifying();

                RemoveSelectionBlocksFromItems();

                // update flags
                UpdateSelectionBlockCount();

                // now there are no selected item left, specific rows and/or columns have been reset.
                UpdateIsSelectedValues();

                if (UseHeaders)
                {
                    UpdateHeaderSelections();
                    SetAndNotifyPropertyValue(ref _isAllSelected, false, () => IsAllSelected);
                }

                NotifySelectionChanged();
            }
            finally
            {
                EndSelecting();
            }
        }

        /// <summary>
        /// Updates plate wells.
        /// </summary>
        /// <param name="changedWells">The changed well objects.</param>
        internal virtual void UpdateWells(IList<WellViewModel> changedWells)
        {
            var changedWellsIds = changedWells.Where(w => w.HasData).Select(w => w.Well.Id).ToList();

            UpdateWells(changedWellsIds);
        }

        /// <summary>
        /// Gets the selection rectangles.
        /// </summary>
        /// <returns>An array of rectangles.</returns>
        internal IList<Rectangle> GetSelectionRectangles()
        {
            var rectInfoSet = new Dictionary<string, Rectangle>();
            var orderedSelectedItems = GetOrderedSelectionByStartingDirection(SelectedWells.ToList<ISelectableItem>(), SelectionDirection, StartingSelectionDirection);
            var selectionRectangles = new List<Rectangle>();
            foreach (var selectableItem in orderedSelectedItems)
            {
                var rectaText = string.Join("-", new object[] { selectableItem.SelectionBlock.X, selectableItem.SelectionBlock.Y, selectableItem.SelectionBlock.Width, selectableItem.SelectionBlock.Height });
                if (!rectInfoSet.ContainsKey(rectaText))
                {
                    rectInfoSet.Add(rectaText, selectableItem.SelectionBlock);
                    selectionRectangles.Add(selectableItem.SelectionBlock);
                }
            }

            return selectionRectangles;

        }

        /// <summary>
        /// Updates the samples.
        /// </summary>
        /// <param name="samples">The samples.</param>
        /// <param name="handleUpdate">Gets a value indicating whether the update needs to in layout be handled.</param>
        /// <returns>list of changed well viewmodels.</returns>
        internal IList<WellViewModel> UpdateSamples(IList<ModelSample> samples, bool handleUpdate = true)
        {
            if (samples == null)
            {
                throw new ArgumentNullException(nameof(samples));
            }

            // An empty list returns early, so nothing is mapped and no undo entry is recorded.
            if (samples.Count == 0)
            {
                return new List<WellViewModel>();
            }

            // Only cuvettes may write the update into the layout and record undo; plate views must
            // pass handleUpdate false and only get the affected wells back.
            if (handleUpdate && !(this is CuvettesViewModel))
            {
                throw new ArgumentException("Only cuvettes should handle updates.", nameof(handleUpdate));
            }

            // A well is affected if it holds one of the samples or the specific blank of one of
            // them.
            var changedViewModels = Wells
                .Where(w => w.Sample != null && samples.Any(s => w.Sample.Id == s.Id || (s.SpecificBlank != null && w.Sample.Id == s.SpecificBlank.Id))).ToList();

            if (!handleUpdate)
            {
                return changedViewModels;
            }

            // The domain layout manager works on domain samples, so the UI model samples are
            // mapped before the update.
            var mappedSamples = ModelMapper.Map<ModelSample, DomainSample>(samples);

            // build RedoState 
            LayoutManagerState afterState = _layoutManager.GetState();

            _layoutManager.UpdateSamples(mappedSamples, false);

            LayoutManagerState beforeState = _layoutManager.GetState();
            var packageAction = new UndoRedoActionPackage();
            var stateAction = _undoManager.CreateStateChangeAction(beforeState, afterState, _layoutManager);
            packageAction.AddAction(stateAction);

            // Wells without data are left out of the refresh; the refresh list is captured once so
            // that undo and redo refresh the same wells.
            var updatedWellIds = changedViewModels.Where(w => w.HasData).Select(w => w.Well.Id).ToList();

            // Execute and UnExecute are identical: the domain state is restored by the state
            // action in the same package, so this action only refreshes the views from that state.
            var vmAction = new UndoRedoAction()
            {
                Execute = () => RefreshSampleUpdates(updatedWellIds),
                UnExecute = () => RefreshSampleUpdates(updatedWellIds)
            };

            // The refresh runs now for the forward change, because adding the package to the undo
            // manager does not perform it.
            vmAction.Execute();
            packageAction.AddAction(vmAction);
            _undoManager.AddUndo(packageAction);

            return changedViewModels;
        }

        /// <summary>
        /// Finds a sample id for the spesific blank with the given id.
        /// </summary>
        /// <param name="spesificBlankId">The id for spesific blank.</param>
        /// <returns>Id of the sample selected by the spesific blank, or empty guid.</returns>
        internal Guid FindSampleIdForSpesificBlank(Guid spesificBlankId)
        {
            ModelSample result;

            // Specific blanks exist only on the plate grid, so the search covers every well of
            // every plate; without the grid, asking is an error.
            if (_plateLayout.ShowGrid)
            {
                result = _plateLayout
                    .Plates
                    .SelectMany(p => p.Wells)
                    .Where(w => w.HasData && w.HasSample)
                    .Select(w => w.Sample)
                    .FirstOrDefault(s => s.SpecificBlank != null && s.SpecificBlank.Id == spesificBlankId);
            }
            else
            {
                throw new InvalidOperationException("Cuvettes cannot contain spesific blanks.");
            }

            // Guid.Empty is returned when no sample references this blank.
            return result?.Id ?? Guid.Empty;
        }

        /// <summary>
        /// Updates replicate information on wells.
        /// </summary>
        internal void UpdateReplicateInformation()
        {
            Wells.Cast<PlateLayoutWellViewModel>().ForEach(w => w.UpdateReplicateInformation(PipetContent.Replicates));
        }

        internal void SelectAllSamples()
        {
            var wells = Wells.Where(w => w.HasSample).ToList();

            // make sure we can select the target selection blocks
            SelectionMode = SelectionMode.Selecting;
            SetSelection(wells.ToList<ISelectableItem>());
            SelectionMode = SelectionMode.Pipetting;
        }
        #endregion

        /// <summary>
        /// Adds the pipet content to the current selection.
        /// </summary>
        protected abstract void AddPipetContent();

        /// <summary>
        /// Called when content is updated.
        /// </summary>
        protected override void OnContentUpdated()
        {
            base.OnContentUpdated();

            // notify pipet content
            PipetContent.NotifySamplesChanged();
        }

        /// <summary>
        /// Clears the selected wells.
        /// </summary>
        protected virtual void ClearSelectedItemsWithoutNotifying()
        {
            // clear the selected items.
            SelectedItems.Clear();

            SelectedWells.Clear();
        }

        /// <summary>
        /// Creates a well view model.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="column">The column.</param>
        /// <param name="row">The row.</param>
        /// <returns>A well view model.</returns>
        protected override WellViewModel CreateWellViewModel(int index, int column, int row)
        {
            return new PlateLayoutWellViewModel(this, row, column, index, ViewId);
        }

        /// <summary>
        /// Creates a well view model.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="well">The well.</param>
        /// <returns>A well view model.</returns>
        protected override WellViewModel CreateWellViewModel(int index, ModelWell well)
        {
            return new PlateLayoutWellViewModel(this, well, index, ViewId);
        }

        /// <summary>
        /// Determines whether a block can be selected.
        /// </summary>
        /// <param name="block">The block.</param>
        /// <returns>
        /// <c>true</c> if the specified block can be selected; otherwise, <c>false</c>.
        /// </returns>
        protected override bool CanSelectBlock(Rectangle block)
        {
            // An empty rectangle is never selectable.
            if (block != Rectangle.Empty)
            {
                // Width times height gives the number of cells the block should cover, for example
                // 2 x 3 = 6. In pipetting mode a block that reaches past the plate returns fewer
                // items and is refused.
                var itemsInBlock = block.Width * block.Height;

                var itemsInRect = GetItems(block);
                if (SelectionMode == SelectionMode.Pipetting)
                {
                    if (itemsInRect.Count != itemsInBlock)
                    {
                        return false;
                    }

                    // Pipetting needs every well in the block to exist and be empty; one occupied
                    // well rejects the whole block.
                    return itemsInRect.Select(i => i as WellViewModel).Where(i => i != null).All(w => w.HasData && !w.HasSample);
                }

                // Modes other than pipetting and selecting accept any block.
                return SelectionMode != SelectionMode.Selecting || base.CanSelectBlock(block);
            }

            return false;
        }

        /// <summary>
        /// Called on selection starting; decides whether samples are pipetted or selected.
        /// </summary>
        /// <param name="startItem">The start item.</param>
        /// <param name="ctrlPressed">Whether the control key is pressed.</param>
        protected override void OnSelectionStarting(ISelectableItem startItem, bool ctrlPressed)
        {
            var well = startItem as WellViewModel;
            if (well != null)
            {
                // Starting on an occupied well, or holding Ctrl while wells are already selected,
                // selects existing samples; otherwise the drag pipettes new ones.
                SelectionMode = (ctrlPressed && SelectedWells.Count > 0) || well.Sample != null
                    ? SelectionMode.Selecting
                    : SelectionMode.Pipetting;
                return;
            }

            SelectionMode = SelectionMode.Pipetting;
        }

        /// <summary>
        /// Called on select all cells starting.
        /// </summary>
        protected override void OnSelectAllStarting()
        {
            if (IsCtrlPressed && NonAdjacentSelection)
            {
                SelectionMode = SelectionMode.Selecting;
            }
            else if (Wells.All(w => !w.HasData || w.HasSample))
            {
                SelectionMode = SelectionMode.Selecting;
            }
            else
            {
                SelectionMode = SelectionMode.Pipetting;
            }
        }

        /// <summary>
        /// Gets the wells to use from the given wells.
        /// </summary>
        /// <param name="wells">The wells to select from.</param>
        /// <returns>A list of wells.</returns>
        protected override IList<WellViewModel> GetWells(IList<WellViewModel> wells)
        {
            return wells;
        }

        /// <summary>
        /// Called on select all cells ending.
        /// </summary>
        protected override void OnSelectAllEnding()
        {
            SelectionMode = SelectionMode.Pipetting;
        }

        /// <summary>
        /// Called on selection ending; switches back to pipetting.
        /// </summary>
        /// <param name="endItem">The end item.</param>
        protected override void OnSelectionEnding(ISelectableItem endItem)
        {
            SelectionMode = SelectionMode.Pipetting;
        }

        /// <summary>
        /// Clears the selected wells.
        /// </summary>
        /// <param name="param">The param.</param>
        protected void ClearSelection(object param)
        {
            // Nothing is cleared or recorded for undo unless at least one selected well has data.
            if (!SelectedWells.Any(w => w.HasData))
            {
                return;
            }

            var beforeState = _layoutManager.GetState();
            var changedWellsIds = new List<Guid>();
            var changedPlateIdDix = new Dictionary<Guid, object>();

            var wellCoordinatesToDelete = new List<WellCoordinateEx>();

            foreach (var selectedWell in SelectedWells)
            {
                var plateId = _layoutManager.GetPlateIdByWellId(selectedWell.Well.Id);
                wellCoordinatesToDelete.Add(new WellCoordinateEx(plateId, selectedWell.Well.WellLocationX, selectedWell.Well.WellLocationY));
            }

            // DeleteReplicates returns the coordinates it changed, which may include wells outside
            // the selection; each is resolved back to a well id, and its plate is recorded once.
            _layoutManager.DeleteReplicates(wellCoordinatesToDelete).ForEach(c =>
            {
                var well = _layoutManager.GetWell(c.PlateId, new WellCoordinate { X = c.X, Y = c.Y });

                if (!changedPlateIdDix.ContainsKey(c.PlateId))
                {
                    changedPlateIdDix.Add(c.PlateId, null);
                }

                changedWellsIds.Add(well.Id);
            });

            var wells = _plateLayout.GetWells(changedWellsIds);

            // The cleared wells are removed from the clipboard so that it no longer refers to
            // deleted samples.
            Clipboard.RemoveWells(wells);

            // build redo state and add actions
            var afterState = _layoutManager.GetState();
            // The after state is passed first and the before state second, the same argument order
            // as in UpdateSamples.
            var packageAction = _undoManager.CreateStateChangeAction(afterState, beforeState, _layoutManager);
            var actionPackage = new UndoRedoActionPackage();
            actionPackage.AddAction(packageAction);

            // The cuvette check is done once, before the action is built, because the undo
            // closures run later.
            var isCuvettes = this is CuvettesViewModel;

            var vmAction = new UndoRedoAction()
            {
                Execute = () =>
                {
                    if (isCuvettes)
                    {
                        _plateLayout.Cuvettes.UpdateWells(changedWellsIds);
                    }
                    else
                    {
                        // Each affected plate is refreshed with the full id list; ids of other
                        // plates are passed along too.
                        changedPlateIdDix.Keys.ForEach(i => _plateLayout.UpdateWells(i, changedWellsIds));
                    }
                },
                UnExecute = () =>
                {
                    if (isCuvettes)
                    {
                        _plateLayout.Cuvettes.UpdateWells(changedWellsIds);
                    }
                    else
                    {
                        changedPlateIdDix.Keys.ForEach(i => _plateLayout.UpdateWells(i, changedWellsIds));
                    }
                }
            };

            vmAction.Execute();
            actionPackage.AddAction(vmAction);
            _undoManager.AddUndo(actionPackage);

            // now we can clear
            ClearSelection();
        }

        #region OnSelectionChanged

        /// <summary>
        /// Called when selection is changed.
        /// </summary>
        /// <param name="selection">The selection.</param>
        protected override void OnSelectionChanged(IList<ISelectableItem> selection)
        {
            if (SelectedItems != null)
            {
                RemoveUnwantedSelectionBlocks();

                // Only add changes into the actual base collection (e.g. for auto-scrolling).
                var wellsCollection = (IRangeHandlingObservableCollection)SelectedWells;

                // Wells that left SelectedItems lose their clipboard and preview colours before
                // they are removed from the visible collection.
                var removedWells = SelectedWells.Except(SelectedItems).Cast<PlateLayoutWellViewModel>().ToList();

                if (removedWells.Any())
                {

                    removedWells.ForEach(w => 
                    {
                        w.ClipboardItemColor = Color.Transparent;
                        w.PreviewColor = Color.Transparent;
                        }
                    );
                    wellsCollection.RemoveRange(removedWells);
                }

                // find those that have to be added
                var wellsDict = SelectedWells.ToDictionary(p => p.Index);
                var toBeAdded = new List<WellViewModel>();
                // The position in drag order picks each well's clipboard colour, so the first well
                // of a drag gets colour 0, the second colour 1, and so on. The index also advances
                // for items that are not wells.
                var orderedSelection = GetOrderedSelectionByStartingDirection(SelectedItems.ToList(), SelectionDirection, StartingSelectionDirection);
                var index = 0;
                foreach (var item in orderedSelection)
                {
                    var well = item as PlateLayoutWellViewModel;
                    if (well != null)
                    {
                        var actIndex = index;
                        if (SelectionMode == SelectionMode.Pipetting)
                        {
                            var selectedColor = Clipboard.GetItemsLightColor(actIndex);

                            well.ClipboardItemColor = selectedColor;

                        }
                        else
                        {
                            well.ClipboardItemColor = Color.Transparent;
                        }

                        // logically not on the screen => add it
                        if (!wellsDict.ContainsKey(well.Index))
                        {
                            toBeAdded.Add(well);
                        }
                        well.UpdatePreviewColor();
                    }
                    index ++;
                }


                // add all object that have to be added
                if (toBeAdded.Any())
                {
                    wellsCollection.AddRange(toBeAdded);
                }
            }
            else
            {
                SelectedWells.Cast<PlateLayoutWellViewModel>().ForEach(w => 
                {
                    w.ClipboardItemColor = Color.Transparent;
                });
                SelectedWells.Clear();
            }

            Clipboard.UpdateSelection(this);
        }

        /// <summary>
        /// Called when notification for a selection change is about to be performed.
        /// </summary>
        /// <param name="selection">The selection.</param>
        protected override void OnNotifySelectionChange(IList<ISelectableItem> selection)
        {
            base.OnNotifySelectionChange(selection);

            Clipboard.NotifySelectionChange();

            // Nothing is placed unless pipetting into a non-empty selection.
            if (SelectionMode != SelectionMode.Pipetting || selection.Count == 0)
            {
                return;
            }

            if (!IsPipetteSelecting)
            {
                Wells.Cast<PlateLayoutWellViewModel>().ForEach(w => w.UpdatePreviewColor());
            }

            // Without clipboard content the pipet content is placed; otherwise the clipboard
            // content is pasted into the selection.
            if (!Clipboard.HasContent)
            {
                AddPipetContent();
            }
            else if (Clipboard.HasContent)
            {
                Clipboard.PasteCommand.Execute(this);
            }
        }
        #endregion

        /// <summary>
        /// Called on Dispose.
        /// </summary>
        /// <param name="disposing">Whether managed resources are released.</param>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    PropertyChanged -= VmPropertyChanged;
                    Clipboard.PropertyChanged -= Clipboard_PropertyChanged;

                    // The sample definition is created by this view model, so it is disposed here;
                    // both event handlers are unhooked first.
                    _sampleDefinition.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Called when a property on the clipboard was changed, used for updating the command CanExecutes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">PropertyChangedEventArgs.</param>
        protected void Clipboard_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Selection sizes depend on HasContent: pasting forces a 1x1 selection. Both commands
            // check HasContent in their CanExecute, so they must re-query it.
            if (args.PropertyName == Platform.Common.PropertyHelper.GetPropertyName(() => Clipboard.HasContent))
            {
                // enable selection of 2x2 area.
                OnPropertyChanged(() => VerticalSelectionSize);
                OnPropertyChanged(() => HorizontalSelectionSize);

                ((RelayCommand)EditSamplesCommand).RaiseCanExecuteChanged();
                ((RelayCommand)ClearSelectionCommand).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Called when a property is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">Property changed event arguments.</param>
        protected void VmPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // IsPipetteSelecting depends on LeftMouseButtonDown and has to be raised again when
            // that changes.
            if (args.PropertyName == Platform.Common.PropertyHelper.GetPropertyName(() => LeftMouseButtonDown))
            {
                OnPropertyChanged(() => IsPipetteSelecting);
            }

            if (args.PropertyName == Platform.Common.PropertyHelper.GetPropertyName(() => IsCtrlPressed))
            {
                OnPropertyChanged(() => IsPipetting);
                OnPropertyChanged(() => IsSelecting);
                OnPropertyChanged(() => IsPipetteSelecting);
            }
        }

        /// <summary>
        /// Opens the sample definition dialog.
        /// </summary>
        /// <param name="param">not used.</param>
        protected void OpenSampleDefinitionDialog(object param)
        {
            if (SelectedWells.Any(w => w.HasSample))
            {
                // A selection whose samples are all specific blanks cannot be edited, and the user
                // gets a message instead.
                if (SelectedWells.All(w => !w.HasSample || w.Sample.IsSpecificBlank)) 
                {
                    ValidationHelper.ShowMessageBox(SessionModule.Resources.SessionModule.EditSamplesSpesificBlankEditMessage, SessionModule.Resources.SessionModule.EditSamples, MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    return;
                }

                // The clipboard is cleared before editing starts, so no paste stays pending
                // against samples that are about to change.
                Clipboard.Clear();
                SampleDefinition.SetSamples(SelectedWells);

                EditSamplesDialogContent = new EditSamplesDialogViewModel(SampleDefinition,
                    vm => SampleDefinition.ApplyChangesCommand.Execute(null),
                    vm => SampleDefinition.DiscardChangesCommand.Execute(null));
                EditSamplesDialogContent.IsOpen = true;
            }
        }

        /// <summary>
        /// Determines whether the sample for the current selection can be cleared.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>
        ///   <c>true</c> if this instance can clear samples the specified parameter; otherwise, <c>false</c>.
        /// </returns>
        private bool CanClearSamples(object param)
        {
            // Clearing is disabled while the clipboard holds content.
            return (!Clipboard.HasContent && SelectedWells.Any(wm => wm.HasSample));
        }

        /// <summary>
        /// Determines whether this selection has samples to be edited.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns>
        ///   <c>true</c> if this instance can edit samples the specified parameter; otherwise, <c>false</c>.
        /// </returns>
        private bool CanEditSamples(object param)
        {
            // Editing needs at least one selected sample that is not a specific blank, and no
            // clipboard content.
            return (!Clipboard.HasContent) && SelectedWells.Any(wm => wm.HasSample && wm.Sample.IsSpecificBlank == false);
        }
    }
}
