namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Linq.Expressions;
    using Microsoft.Practices.Prism.Events;
    using Platform.Common;
    using Platform.Domain;
    using Brimerel.MIP.UI.SessionModule.ViewModels;
    using Events;
    using Resources;
    using UI.App.WpfUI.Common;
    using UI.App.WpfUI.Common.ViewModels.Selection;

    /// <summary>
    /// Plate view model class for <see cref="PlateView"/>.
    /// </summary>
    public class PlateViewModel : PlateLayoutWellSelectorViewModelBase, IEquatable<PlateViewModel>, IPlateViewModel, INotifyDataErrorInfo
    {
        /// <summary>
        /// Plate name maximum length.
        /// </summary>
        public const int PlateNameMaxLength = 100;

        private Model.Plate _model;
        private bool _itemsHaveContent;
        private IEventAggregator _eventAggregator;
        private Guid _viewId;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlateViewModel" /> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="layoutManager">The layout manager.</param>
        /// <param name="model">The model.</param>
        /// <param name="sampleGroups">The sample groups.</param>
        /// <param name="clipboard">The clipboard.</param>
        /// <param name="undoManager">The undo manager.</param>
        /// <param name="pipetContent">Content of the pipet.</param>
        /// <param name="plateLayout">The plate layout.</param>
        /// <param name="viewId">The view id.</param>
        /// <exception cref="System.ArgumentNullException">
        /// model
        /// or
        /// layoutManager
        /// or
        /// clipboard
        /// or
        /// sampleGroups
        /// or
        /// undoManager
        /// or
        /// pipetContent
        /// </exception>
        public PlateViewModel(IEventAggregator eventAggregator, ILayoutManager layoutManager, Model.Plate model, SampleGroupsViewModel sampleGroups, ClipboardViewModel clipboard, UiUndoManager undoManager, PipetContentViewModel pipetContent, PlateLayoutViewModel plateLayout, Guid viewId)
            : base(eventAggregator, layoutManager, sampleGroups, clipboard, undoManager, pipetContent, plateLayout, viewId, true)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            if (layoutManager == null)
            {
                throw new ArgumentNullException("layoutManager");
            }

            if (clipboard == null)
            {
                throw new ArgumentNullException("clipboard");
            }

            if (sampleGroups == null)
            {
                throw new ArgumentNullException("sampleGroups");
            }

            if (undoManager == null)
            {
                throw new ArgumentNullException("undoManager");
            }

            if (pipetContent == null)
            {
                throw new ArgumentNullException("pipetContent");
            }

            _eventAggregator = eventAggregator;
            _model = model;
            _viewId = viewId;
            // The wells are loaded before the item array and headers are sized, since
            // CreateWellWrappers depends on both.
            _wells = _layoutManager.GetWells(model.Id);
            // The item array is sized [WellCountX, WellCountY], that is [columns, rows], from the
            // current template rather than from the plate model.
            _itemArray = new ISelectableItem[layoutManager.CurrentTemplate.WellCountX, layoutManager.CurrentTemplate.WellCountY];
            SetOrUpdateHeaders(layoutManager.CurrentTemplate.WellCountX, layoutManager.CurrentTemplate.WellCountY);

            this.CreateWellWrappers();
            this.RegisterListeners();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlateViewModel" /> class.
        /// </summary>
        /// <param name="viewId">The view id.</param>
        /// <param name="plate">The plate.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        protected PlateViewModel(Guid viewId, Model.Plate plate, IEventAggregator eventAggregator)
            : base(viewId, eventAggregator, true)
        {
            if (plate == null)
            {
                throw new ArgumentNullException("plate");
            }

            // This path leaves out the well, header and wrapper setup, so a subclass using it must
            // build these itself.
            _model = plate;
            this._eventAggregator = eventAggregator;
            this.RegisterListeners();
        }

        /// <summary>
        /// Occurs when the validation errors have changed for a property or for the entire entity.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Gets or sets the plate model.
        /// </summary>
        public Model.Plate Plate
        {
            get
            {
                return _model;
            }

            protected set
            {
                _model = value;
                this.OnPropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// Gets the plate id.
        /// </summary>
        public Guid PlateId
        {
            get
            {
                return this.Plate.Id;
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.Plate.Name;
            }

            set
            {
                // Writes the new name to the model before validating, because GetErrorsList reads
                // this.Name; an invalid name stays on the model and is shown with its errors, but
                // nothing is published or recorded for undo.
                this.Plate.Name = value;

                if (!HasErrors)
                {
                    _eventAggregator.GetEvent<PlateLayoutContentChanged>().Publish(new SampleGroupsChangedEventParameter(_viewId, null));

                    // The layout state is captured before and after SetPlateName so that one undo
                    // step restores the whole layout to the old name and redo reapplies the new
                    // one.
                    var oldState = _layoutManager.GetState();
                    _layoutManager.SetPlateName(this.Plate.Id, this.Plate.Name);
                    var newState = _layoutManager.GetState();

                    var userAction = new UndoRedoActionPackage();
                    var undo = _undoManager.CreateStateChangeAction(newState, oldState, _layoutManager);
                    userAction.AddAction(undo);

                    // UpdatePlate serves as both Execute and UnExecute: after undo or redo has
                    // swapped the layout state, re-reading the plate from the layout manager
                    // brings the view model back in line either way.
                    var updateAction = new UndoRedoAction
                    {
                        Execute = this.UpdatePlate,
                        UnExecute = this.UpdatePlate
                    };

                    // Runs once now so that _model is replaced by a fresh copy mapped from the
                    // layout manager's plate, which already carries the new name.
                    updateAction.Execute();
                    userAction.AddAction(updateAction);

                    ((UndoManager)_undoManager).AddUndo(userAction);
                }

                // Raised whether or not the name is valid, so the binding and the error display
                // both refresh.
                this.OnPropertyChanged("Name");
                this.NotifyErrorChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether items have content.
        /// </summary>
        public bool ItemsHaveContent
        {
            get
            {
                return _itemsHaveContent;
            }

            private set
            {
                if (Equals(_itemsHaveContent, value))
                {
                    return;
                }

                _itemsHaveContent = value;
                this.OnPropertyChanged("ItemsHaveContent");
            }
        }

        /// <summary>
        /// Gets a value indicating whether to show "Select All (Add to pipette list)" menu item.
        /// </summary>
        public bool ShowSelectAllPipette
        {
            get
            {
                bool itemsHaveContent = this.ItemsHaveContent;
                bool isCtrlPressed = this.IsCtrlPressed;

                // True only when some well with data has no sample. Without Ctrl it depends on
                // nothing else; with Ctrl it also needs an empty selection, so a Ctrl-click cannot
                // add a select-all to an existing selection.
                return
                    (!itemsHaveContent && isCtrlPressed && !this.SelectedWells.Any()) ||
                    (!itemsHaveContent && !isCtrlPressed);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has errors.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return this.GetErrorsList(null).Any();
            }
        }

        /// <summary>
        /// Factory method for creating a new plate view model based on type.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="type">The template type.</param>
        /// <param name="layoutManager">The layout manager.</param>
        /// <param name="model">The model.</param>
        /// <param name="sampleGroups">The sample groups.</param>
        /// <param name="clipboard">The clipboard.</param>
        /// <param name="undoManager">The undo manager.</param>
        /// <param name="pipetContent">Content of the pipet.</param>
        /// <param name="plateLayout">The plate layout.</param>
        /// <param name="viewId">The view id.</param>
        /// <returns>
        /// A new instance of <see cref="PlateViewModel"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// layoutManager
        /// or
        /// model
        /// or
        /// sampleGroups
        /// or
        /// clipboard
        /// or
        /// undoManager
        /// or
        /// pipetContent
        /// or
        /// plateLayout
        /// </exception>
        /// <exception cref="ArgumentException">View id is missing.;viewId</exception>
        /// <exception cref="InvalidOperationException">Not supported plate template type for plate view model.</exception>
        public static PlateViewModel Create(IEventAggregator eventAggregator, PlateTemplateType type, ILayoutManager layoutManager, Model.Plate model, SampleGroupsViewModel sampleGroups, ClipboardViewModel clipboard, UiUndoManager undoManager, PipetContentViewModel pipetContent, PlateLayoutViewModel plateLayout, Guid viewId)
        {
            if (layoutManager == null)
            {
                throw new ArgumentNullException("layoutManager");
            }

            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            if (sampleGroups == null)
            {
                throw new ArgumentNullException("sampleGroups");
            }

            if (clipboard == null)
            {
                throw new ArgumentNullException("clipboard");
            }

            if (undoManager == null)
            {
                throw new ArgumentNullException("undoManager");
            }

            if (pipetContent == null)
            {
                throw new ArgumentNullException("pipetContent");
            }

            if (plateLayout == null)
            {
                throw new ArgumentNullException("plateLayout");
            }

            if (viewId == Guid.Empty)
            {
                throw new ArgumentException("View id is missing.", "viewId");
            }

            // Only Well and Microdrop1 templates have a view model; any other type throws rather
            // than falling back to a default.
            if (type == PlateTemplateType.Well)
            {
                return new PlateViewModel(eventAggregator, layoutManager, model, sampleGroups, clipboard, undoManager, pipetContent, plateLayout, viewId);
            }

            if (type == PlateTemplateType.Microdrop1)
            {
                return new MicroDropPlateViewModel(eventAggregator, layoutManager, model, sampleGroups, clipboard, undoManager, pipetContent, plateLayout, viewId);
            }

            throw new InvalidOperationException("Not supported plate template type for plate view model.");
        }

        /// <summary>
        /// Gets the validation errors for a specified property or for the entire entity.
        /// </summary>
        /// <param name="propertyName">Name of the property to retrieve validation errors for; or <see langword="null" /> or <see cref="F:System.String.Empty" />, to retrieve entity-level errors.</param>
        /// <returns>
        /// The validation errors for the property or entity.
        /// </returns>
        public IEnumerable GetErrors(string propertyName)
        {
            return this.GetErrorsList(propertyName);
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        public bool Equals(PlateViewModel other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Equality goes by plate id only, so two view models over the same plate compare equal
            // even with different names or views.
            return other.Plate.Id == Plate.Id;
        }

        /// <summary>
        /// Creates the header.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="index">The index.</param>
        /// <param name="container">The container.</param>
        /// <returns>
        /// A new instance of <see cref="HeaderViewModel" />.
        /// </returns>
        public override HeaderViewModel CreateHeader(HeaderType type, int index, HeaderSelectorViewModel container)
        {
            return new PlateHeaderViewModel(type, index, container, this);
        }

        /// <summary>
        /// Called when [header selection starting].
        /// </summary>
        /// <param name="startHeader">The start header.</param>
        /// <param name="isCtrlPressed">if set to <c>true</c> [is control pressed].</param>
        public override void OnHeaderSelectionStarting(IHeaderViewModel startHeader, bool isCtrlPressed)
        {
            // Ignored while a header-driven selection is already in progress, which stops
            // re-entrant calls from resetting the selection mode.
            if (_isSelectingFromHeader)
            {
                return;
            }

            base.OnHeaderSelectionStarting(startHeader, isCtrlPressed);

            var startHeaderWells = this.GetHeaderItems(startHeader).Cast<WellViewModel>();
            // Pipetting is chosen when the clicked header covers at least one empty well and the
            // click starts a new selection, either without Ctrl or with Ctrl while no headers or
            // wells are selected. Otherwise, such as a Ctrl-click that extends a selection or a
            // header whose wells all hold samples, the click selects.
            if ((!isCtrlPressed || (this.ColumnHeaderSelector.SelectedHeaders.Count == 0 && this.RowHeaderSelector.SelectedHeaders.Count == 0 && this.SelectedWells.Count == 0)) &&
                startHeaderWells.Any(i => i.Sample == null))
            {
                this.SelectionMode = SelectionMode.Pipetting;
            }
            else
            {
                this.SelectionMode = SelectionMode.Selecting;
            }
        }

        /// <summary>
        /// Sets the values for headers that are located between start and end headers.
        /// </summary>
        /// <param name="headers">The headers.</param>
        /// <param name="headerType">Type of the header.</param>
        public override void OnHeaderSelectionEnding(IList<IHeaderViewModel> headers, HeaderType headerType)
        {
            if (_isSelectingFromHeader)
            {
                return;
            }

            this.OnSelectionEnding(null);
        }

        internal override void UpdateWells(IList<WellViewModel> changedWells)
        {
            // Only wells that hold data are passed on by id; wells without data are dropped before
            // the id-based overload runs.
            var wellIds = changedWells.Where(w => w.HasData).Select(w => w.Well.Id).ToList();
            _wells = _layoutManager.GetWells(Plate.Id);
            base.UpdateWells(wellIds);

            this.ItemsHaveContent = this.DoEveryItemHaveContent();
        }

        internal override void UpdateWells(IList<Guid> changedWellIds)
        {
            // The well array is re-read before the base update so that the wrappers are refreshed
            // from the layout manager's current wells, not from a stale copy.
            _wells = _layoutManager.GetWells(Plate.Id);
            base.UpdateWells(changedWellIds);

            this.ItemsHaveContent = this.DoEveryItemHaveContent();
        }

        /// <summary>
        /// Updates the plate.
        /// </summary>
        internal void UpdatePlate()
        {
            var plate = _layoutManager.GetPlate(this.Plate.Id);
            if (plate == null)
            {
                // A plate removed from the layout manager cannot be re-read, so an undo or redo
                // that runs after removal throws here.
                throw new InvalidOperationException("Plate is missing.");
            }

            // The model is replaced with a new mapped instance instead of being changed in place,
            // so anything holding the old Plate reference will not see later updates.
            _model = ModelMapper.Map<Platform.Domain.Plate, Model.Plate>(plate);
            this.OnPropertyChanged(() => Plate);
            this.OnPropertyChanged(() => Name);
        }

        /// <summary>
        /// Gets the well at specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <returns>Well at specified location or null if not found.</returns>
        /// <exception cref="System.ArgumentNullException">location</exception>
        /// <exception cref="System.ArgumentException">Location cannot be located from the current plate.;location</exception>
        internal WellViewModel GetWell(WellCoordinate location)
        {
            if (location == null)
            {
                throw new ArgumentNullException("location");
            }

            // Only the upper bounds are checked here; X indexes columns and Y indexes rows, so on
            // a grid with 12 columns, X = 12 is rejected.
            if (location.X >= this.Columns || location.Y >= this.Rows)
            {
                throw new ArgumentException("Location cannot be located from the current plate.", "location");
            }

            return this.GetItem(location.X, location.Y) as WellViewModel;
        }

        internal override void RefreshSampleUpdates(IList<Guid> wellIds)
        {
            if (wellIds == null)
            {
                throw new ArgumentNullException("wellIds");
            }

            _wells = _layoutManager.GetWells(Plate.Id);

            // ToDictionary throws on duplicate ids, so every id in wellIds must be unique. The
            // dictionary gives constant-time lookups while filtering the wells.
            Dictionary<Guid, Guid> wellDix = wellIds.ToDictionary(id => id);

            var wellViewModels = Wells.Where(w => w.HasData && wellDix.ContainsKey(w.Well.Id));
            bool hasSample = false;

            foreach (var selectedWell in wellViewModels)
            {
                // Only wells that already have a sample are refreshed here; a matching well with
                // no sample is skipped and does not set hasSample.
                if (selectedWell.Sample != null)
                {
                    // _wells is indexed [column, row], the same order as the item array built in
                    // the constructor.
                    selectedWell.UpdateWell(_wells[selectedWell.Column, selectedWell.Row]);
                    hasSample = true;
                }
            }

            // Content notification, selection state and header contents are recomputed only when
            // at least one sample well changed, while ItemsHaveContent below is always recomputed.
            if (hasSample)
            {
                NotifyContentUpdated(_eventAggregator);
                this.SelectionHasContent = this.SelectedWells.Any(w => w.HasSample);

                if (UseHeaders)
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

            this.ItemsHaveContent = this.DoEveryItemHaveContent();
        }

        /// <summary>
        /// Creates the well wrappers.
        /// </summary>
        protected sealed override void CreateWellWrappers()
        {
            base.CreateWellWrappers();

            this.ItemsHaveContent = this.DoEveryItemHaveContent();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Guards against unhooking the listeners twice; the base Dispose still runs every
            // time.
            if (!this._disposed)
            {
                if (disposing)
                {
                    this.UnregisterListeners();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Adds the content of the pipet.
        /// </summary>
        protected override void AddPipetContent()
        {
            this.PipetContent.AddPipetContent(this);
        }

        private void RegisterListeners()
        {
            this.PropertyChanged += PlateViewModel_PropertyChanged;
            SelectedWells.CollectionChanged += SelectedWells_CollectionChanged;
        }

        private void UnregisterListeners()
        {
            this.PropertyChanged -= PlateViewModel_PropertyChanged;
            SelectedWells.CollectionChanged -= SelectedWells_CollectionChanged;
        }

        private bool DoEveryItemHaveContent()
        {
            if (this.Wells != null)
            {
                // True when every well that holds data also has a sample; wells without data are
                // ignored. A plate whose wells all lack data gives true, and a null Wells gives
                // false.
                return this.Wells.All(i => !i.HasData || i.HasSample);
            }

            return false;
        }

        private void PlateViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // ShowSelectAllPipette is computed, so it is re-raised whenever any input it may
            // depend on changes. The ItemsHaveContent entry depends on the setter raising its
            // change event only when the value really changes, which keeps this from looping.
            if (e.PropertyName == "ItemsHaveContent" || e.PropertyName == "LeftMouseButtonDown" || e.PropertyName == "IsCtrlPressed" || e.PropertyName == "NonAdjacentSelection" || e.PropertyName == "SelectionMode" || e.PropertyName == "SelectedWells")
            {
                this.OnPropertyChanged(() => this.ShowSelectAllPipette);
            }
        }

        private void SelectedWells_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnPropertyChanged(() => this.ShowSelectAllPipette);
        }

        private IList<string> GetErrorsList(string propertyName)
        {
            var errors = new List<string>();
            // A null or empty property name asks for entity-level errors, which here are the Name
            // errors, so HasErrors reflects name validation alone.
            if (string.IsNullOrEmpty(propertyName) || propertyName == PropertyHelper.GetPropertyName(() => this.Name))
            {
                // Whitespace-only names count as empty. The checks below are skipped only for null
                // or empty names, so a whitespace name can also be flagged as too long or as a
                // duplicate.
                if (string.IsNullOrWhiteSpace(this.Name))
                {
                    errors.Add(SessionModule.PlateNameEmptyValidationMessage);
                }

                // The limit is 100 characters, so a name of 101 characters fails.
                if (!string.IsNullOrEmpty(this.Name) && this.Name.Length > PlateNameMaxLength)
                {
                    errors.Add(string.Format(SessionModule.PlateNameTooLongValidationMessage, Environment.NewLine));
                }

                // A name is a duplicate only if another plate with a different id has the same
                // name, matched by case-sensitive string equality; the plate's own entry is never
                // counted.
                if (!string.IsNullOrEmpty(this.Name) && _layoutManager.Plates.Any(p => Equals(p.Name, this.Name) && !Equals(p.Id, this.Plate.Id)))
                {
                    errors.Add(string.Format(SessionModule.PlateNameExistsValidationMessage, Environment.NewLine));
                }
            }

            return errors;
        }

        private void NotifyErrorChanged([System.Runtime.CompilerServices.CallerMemberName] string viewModelPropertyName = null)
        {
            if (ErrorsChanged != null)
            {
                ErrorsChanged(this, new DataErrorsChangedEventArgs(viewModelPropertyName));
            }
        }
    }
}
