namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;

    using Microsoft.Practices.Prism.Events;

    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.App.WpfUI.Common.Behaviours.Parameters;
    using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
    using Brimerel.MIP.UI.SessionModule.Events;
    using Brimerel.MIP.UI.SessionModule.Layout;

    /// <summary>
    ///     Base View Model for well selectors.
    /// </summary>
    public abstract class SessionWellSelectorViewModelBase :
        Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection.GridSelectorViewModel
    {
        #region Constants

        /// <summary>
        ///     The default identifier.
        /// </summary>
        protected readonly Guid _defaultIdentifier;

        #endregion

        #region Fields

        /// <summary>
        ///     The key press command.
        /// </summary>
        protected readonly ICommand _keyPressCommand;

        /// <summary>
        ///     the list of wells
        /// </summary>
        protected ObservableCollection<WellViewModel> _wellsList;

        /// <summary>
        ///     The _items.
        /// </summary>
        protected ObservableCollection<ISelectableItem> _items;

        /// <summary>
        ///     The wells.
        /// </summary>
        protected Well[,] _wells;

        /// <summary>
        ///     The item array.
        /// </summary>
        protected ISelectableItem[,] _itemArray;

        /// <summary>
        ///     The selected wells.
        /// </summary>
        protected SortedRangeHandlingObservableCollection<WellViewModel, int> _selectedWells;

        /// <summary>
        ///     The ctrl pressed.
        /// </summary>
        protected bool _ctrlPressed = false;

        /// <summary>
        ///   The event aggregator.
        /// </summary>
        private IEventAggregator _eventAggregator;

        /// <summary>
        ///     A value indicating whether or not there is something in the selection.
        /// </summary>
        private bool _selectionHasContent;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionWellSelectorViewModelBase" /> class.
        /// </summary>
        /// <param name="viewId">
        /// The view id.
        /// </param>
        /// <param name="eventAggregator">
        ///     The event Aggregator.
        /// </param>
        /// <param name="useHeaders">
        /// The use headers.
        /// </param>
        protected SessionWellSelectorViewModelBase(Guid viewId, IEventAggregator eventAggregator, bool useHeaders = true)
            : base(viewId, useHeaders)
        {
            _eventAggregator = eventAggregator;
            this._wellsList = new SortedRangeHandlingObservableCollection<WellViewModel, int>(
                w => w != null ? w.Index : -1);
            this._selectedWells = new SortedRangeHandlingObservableCollection<WellViewModel, int>(
                w => w != null ? w.Index : -1);
            this._items = new SortedRangeHandlingObservableCollection<ISelectableItem, int>(
                w => w != null ? w.Index : -1);

            this._keyPressCommand = new RelayCommand(this.KeyPress);
        }

        #endregion

        #region Public Events

        /// <summary>
        ///     Raised when the content of the selector changes, i.e. a well change the type.
        /// </summary>
        public event EventHandler ContentUpdated;

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the wells.
        /// </summary>
        public IList<WellViewModel> Wells
        {
            get
            {
                return this._wellsList;
            }
        }

        /// <summary>
        /// Gets the items.
        /// </summary>
        public override IList<ISelectableItem> Items
        {
            get
            {
                return this._items;
            }
        }

        /// <summary>
        ///     Gets the selected wells.
        /// </summary>
        public ObservableCollection<WellViewModel> SelectedWells
        {
            get
            {
                return this._selectedWells;
            }
        }

        /// <summary>
        ///     Gets the key press command.
        /// </summary>
        public ICommand KeyPressCommand
        {
            get
            {
                return this._keyPressCommand;
            }
        }

        /// <summary>
        ///     Gets the item array.
        /// </summary>
        public override ISelectableItem[,] ItemArray
        {
            get
            {
                return this._itemArray;
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether or not there is something in the selection.
        /// </summary>
        public bool SelectionHasContent
        {
            get
            {
                return this._selectionHasContent;
            }

            set
            {
                if (Equals(value, this._selectionHasContent))
                {
                    return;
                }

                this._selectionHasContent = value;
                this.OnPropertyChanged("SelectionHasContent");
            }
        }

        /// <summary>
        ///     Gets the <see cref="WellViewModel" /> with the specified index.
        /// </summary>
        /// <param name="index">
        ///     The index.
        /// </param>
        public WellViewModel this[int index]
        {
            get
            {
                return this.Wells[index];
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     The update wells.
        /// </summary>
        /// <param name="changedWellIds">
        ///     The changed well ids.
        /// </param>
        internal virtual void UpdateWells(IList<Guid> changedWellIds)
        {
            if (changedWellIds == null)
            {
                throw new ArgumentNullException("changedWellIds");
            }

            // Lookup of the plate's current wells by id, built from the non-null cells of _wells.
            // Building the dictionary throws if two cells share an id.
            var viewWells = this._wells.Cast<Well>().Where(w => w != null).ToDictionary(w => w.Id, w => w);
            // Only view models with data are indexed, so ids of changed wells that have no view
            // model with data are silently skipped.
            var wellDix = this.Wells.Where(w => w.HasData).ToDictionary(w => w.Well.Id, w => w);
            var changedWells = changedWellIds.Select(
                id =>
                    {
                        if (!wellDix.ContainsKey(id))
                        {
                            return null;
                        }

                        return wellDix[id];
                    }).Where(w => w != null);

            bool changed = false;
            foreach (var vWell in changedWells)
            {
                if (vWell.Well == null)
                {
                    continue;
                }

                Guid wellId = vWell.Well.Id;
                if (!viewWells.ContainsKey(wellId))
                {
                    // A changed well that has a view model but no matching cell in _wells means
                    // the view and the plate array are out of step. This is treated as a hard
                    // error rather than skipped.
                    throw new InvalidOperationException(string.Format("No well for id {0}.", wellId));
                }

                var well = viewWells[wellId];
                vWell.UpdateWell(well);
                changed = true;
            }

            // Notification, selection state and header refresh run only when at least one well was
            // actually updated. An empty or unmatched id list leaves everything untouched.
            if (changed)
            {
                // Publishing happens before SelectionHasContent and the headers are refreshed, so
                // handlers of ContentUpdated and PlateLayoutContentChanged may still see the old
                // selection flag and header items.
                this.NotifyContentUpdated(_eventAggregator);

                this.SelectionHasContent = this.SelectedWells.Any(w => w.HasSample);
                if (this.UseHeaders)
                {
                    foreach (var header in this.ColumnHeaderSelector.Headers)
                    {
                        // Headers rebuild their items after the wells change, so header content
                        // follows the new well content.
                        header.SetOrUpdateHeaderItems();
                    }

                    foreach (var header in this.RowHeaderSelector.Headers)
                    {
                        header.SetOrUpdateHeaderItems();
                    }
                }
            }
        }

        /// <summary>
        ///     Updates the changed wells.
        /// </summary>
        /// <param name="plate">
        ///     The plate.
        /// </param>
        internal void UpdateChangedWells(Plate plate)
        {
            if (plate == null)
            {
                throw new ArgumentNullException("plate");
            }

            // Throws if the plate holds two wells with the same id.
            var viewWells = plate.Wells.Where(w => w != null).ToDictionary(w => w.Id, w => w);

            var updatedWells = new List<WellViewModel>();
            foreach (var well in this.Wells)
            {
                if (well.Well == null)
                {
                    continue;
                }

                // Every view model that wraps a well must find that id on the plate. If it does
                // not, the dictionary lookup throws KeyNotFoundException.
                var plateWell = viewWells[well.Well.Id];

                // The view model and the plate disagree on whether a sample is present, meaning a
                // sample was added or removed. Both directions cause an update.
                if ((well.HasSample && (plateWell.Replicate == null || plateWell.Replicate.Sample == null))
                    || (!well.HasSample && plateWell.Replicate != null && plateWell.Replicate.Sample != null))
                {
                    // The wells are created through a mapping creation
                    // that yield the only special case wells null AND sample == null
                    // any other case is an indication of a change in the sample
                    // therefore only a sample change leads to an update of the well...
                    // any other change is assumed to be happening through a direct call of the UpdateWell
                    well.UpdateWell(plateWell);
                    updatedWells.Add(well);
                }
                else
                {
                    // no updates when neither the sample nor the well is changed.
                    if (!well.HasSample)
                    {
                        // Neither side has a sample, so there is nothing to compare.
                        continue;
                    }

                    if (plateWell.Replicate == null)
                    {
                        throw new InvalidOperationException("Replicate shouldn't be null when sample exists.");
                    }

                    SessionModule.Layout.Model.Sample fromViewModel = well.Sample;
                    Sample fromPlateWellOriginal = plateWell.Replicate.Sample;
                    // Both sides have a sample. Updates happen only when the sample values differ
                    // under SampleValueComparer, not merely when the references differ.
                    var sampleComparer = new SessionModule.Layout.Model.Sample.SampleValueComparer();

                    if (!sampleComparer.Equals(fromViewModel, fromPlateWellOriginal))
                    {
                        well.UpdateWell(plateWell);
                        updatedWells.Add(well);
                    }
                }
            }

            // This flag is recomputed even when no well changed, and OnWellsUpdated is called even
            // when the list is empty.
            this.SelectionHasContent = this.SelectedWells.Any(w => w.HasSample);
            this.OnWellsUpdated(updatedWells);
        }

        /// <summary>
        /// Notifies the content was updated.
        /// </summary>
        /// <param name="eventAggregator">An event aggregator for our next use.</param>
        protected void NotifyContentUpdated(IEventAggregator eventAggregator)
        {
            // The order of notification is: the subclass hook first, then the aggregator event,
            // then the local ContentUpdated event.
            this.OnContentUpdated();

            if (eventAggregator != null)
            {
                // When the aggregator is null, publishing is skipped and only the local
                // notification is raised.
                eventAggregator.GetEvent<PlateLayoutContentChanged>().Publish(
                    new SampleGroupsChangedEventParameter(this.ViewId, null));
            }

            if (this.ContentUpdated != null)
            {
                this.ContentUpdated(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     The on content updated perhaps change colors etc.
        /// </summary>
        protected virtual void OnContentUpdated()
        {
        }

        /// <summary>
        ///     The on wells updated just after the sample for one ore moere wells have been updated.
        /// </summary>
        /// <param name="updatedWells">
        ///     The updated wells.
        /// </param>
        /// <remarks>
        ///     New version of OnContentUpdated
        /// </remarks>
        protected virtual void OnWellsUpdated(IEnumerable<WellViewModel> updatedWells)
        {
        }

        /// <summary>
        /// notify of selection
        /// </summary>
        /// <param name="selection">selection</param>
        protected override void OnNotifySelectionChange(IList<ISelectableItem> selection)
        {
            // Notify viewmodels of selection change
            this.SelectionHasContent = this.SelectedWells.Any(w => w.HasSample);
        }

        /// <summary>
        ///     Update the bindings in the <see cref="SelectedWells" /> to match the current <see cref="Items" />.
        /// </summary>
        /// <param name="selection">
        ///     The selection.
        /// </param>
        protected override void OnSelectionChanged(IList<ISelectableItem> selection)
        {
            // the selection is null only on init
            if (this.SelectedItems != null)
            {
                // Invalid selection blocks are pruned before SelectedWells is synced, so the sync
                // only sees the surviving selected items.
                this.RemoveUnwantedSelectionBlocks();

                // The cast relies on _selectedWells being a range-handling collection. The
                // constructor creates it as a SortedRangeHandlingObservableCollection.
                var col = this.SelectedWells as RangeHandlingObservableCollection<WellViewModel>;

                // Wells that are no longer selected are removed in one range operation instead of
                // one notification per item.
                var xxx = this.SelectedWells.Except(this.SelectedItems).Cast<WellViewModel>().ToList();
                if (xxx.Any())
                {
                    col.RemoveRange(xxx);
                }

                // Keyed by well Index, so a duplicate Index already present in SelectedWells makes
                // ToDictionary throw.
                var sw = this.SelectedWells.ToDictionary(p => p.Index);
                var toAdd = new List<WellViewModel>();
                foreach (var selectableItems in this.SelectedItems)
                {
                    var well = selectableItems as WellViewModel;
                    // Selected items that are not wells, such as headers, are ignored. Wells
                    // already present are not added twice.
                    if (well != null && !sw.ContainsKey(well.Index))
                    {
                        toAdd.Add(well);
                    }
                }

                if (toAdd.Any())
                {
                    col.AddRange(toAdd);
                }
            }
            else
            {
                // A null SelectedItems is treated as an empty selection.
                this.SelectedWells.Clear();
            }
        }

        /// <summary>
        ///     The key press.
        /// </summary>
        /// <param name="param">
        ///     The param.
        /// </param>
        protected virtual void KeyPress(object param)
        {
            var keyPressChanged = param as KeyPressParameter;
            if (keyPressChanged == null)
            {
                return;
            }

            // Only Ctrl keys are tracked. The flag follows the key's down or up state, so a
            // release lost outside the view leaves it set.
            if (keyPressChanged.Key == Key.RightCtrl || keyPressChanged.Key == Key.LeftCtrl)
            {
                this._ctrlPressed = keyPressChanged.IsDown;
            }
        }

        /// <summary>
        ///     Creates comon wells.
        /// </summary>
        protected virtual void CreateWellWrappers()
        {
            // _wells is indexed [column, row]. For example, 12 columns by 8 rows needs
            // GetLength(0) == 12 and GetLength(1) == 8. _itemArray is assumed to be allocated with
            // the same shape.
            if (this._wells == null || this._wells.GetLength(0) != this.Columns || this._wells.GetLength(1) != this.Rows)
            {
                throw new InvalidOperationException("Invalid wells array.");
            }

            // Per child view model
            // Create full plate of well wrappers, put them in row/col order
            var wDix =
                ModelMapper.MapToIEnumerable<Well, SessionModule.Layout.Model.Well>(this._wells.Cast<Well>().Where(w => w != null))
                    .ToDictionary(w => w.Id, w => w);

            // Index runs in row-major order: index = row * Columns + col. For example, with 12
            // columns, row 1, column 2 gives index 14.
            int index = 0;

            foreach (int row in Enumerable.Range(0, this.Rows))
            {
                foreach (int col in Enumerable.Range(0, this.Columns))
                {
                    Well well = this._wells[col, row];

                    SessionModule.Layout.Model.Well well2 = null;
                    if (well != null)
                    {
                        well2 = wDix[well.Id];
                    }

                    WellViewModel wWrap;
                    if (well != null)
                    {
                        wWrap = this.CreateWellViewModel(index, well2);
                    }
                    else
                    {
                        // Empty cells still get a placeholder view model, so the lists always hold
                        // Rows * Columns entries.
                        wWrap = this.CreateWellViewModel(index, col, row);
                    }

                    this._itemArray[col, row] = wWrap;
                    // The same wrapper is added to the grid array, the well list and the item
                    // list. This method appends without clearing, so calling it twice duplicates
                    // entries.
                    this._wellsList.Add(wWrap);
                    this._items.Add(wWrap);

                    index++;
                }
            }

            // Refresh the headers once the items hold the correct wells.
            // Helps setting the headers per well content.
            if (this.UseHeaders)
            {
                foreach (var header in this.ColumnHeaderSelector.Headers)
                {
                    header.SetOrUpdateHeaderItems();
                }

                foreach (var header in this.RowHeaderSelector.Headers)
                {
                    header.SetOrUpdateHeaderItems();
                }
            }
        }

        /// <summary>
        ///     Creates a View Model for the well with the specified index.
        /// </summary>
        /// <param name="index">
        ///     The index of the well.
        /// </param>
        /// <param name="well">
        /// A Well to use in the creation of the new View Model.
        /// </param>
        /// <returns>
        ///     A new instance of <see cref="WellViewModel" />.
        /// </returns>
        protected abstract WellViewModel CreateWellViewModel(int index, SessionModule.Layout.Model.Well well);

        /// <summary>
        ///     Creates a View Model for the unmeasured well with the specified index.
        /// </summary>
        /// <param name="index">
        ///     The index of the well.
        /// </param>
        /// <param name="column">
        /// The column.
        /// </param>
        /// <param name="row">
        /// The row.
        /// </param>
        /// <returns>
        ///     A new instance of <see cref="WellViewModel" />.
        /// </returns>
        protected abstract WellViewModel CreateWellViewModel(int index, int column, int row);

        /// <summary>
        ///     Gets the wells.
        /// </summary>
        /// <param name="wells">
        ///     The wells.
        /// </param>
        /// <returns>
        ///     The Type.
        /// </returns>
        protected virtual IList<WellViewModel> GetWells(IList<WellViewModel> wells)
        {
            return wells;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // wells are not part of the items finalization so we must do it manually here
                    if (Wells != null)
                    {
                        // Wells and Items share the same wrapper instances. Because of that,
                        // base.Dispose might dispose them a second time.
                        foreach (var well in Wells)
                        {
                            well.Dispose();
                        }
                    }
                }
            }

            base.Dispose(disposing);
        }
    }
}
