using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm.Native;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using ISessionFacade = Brimerel.MIP.Platform.Domain.ISessionFacade;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.Layout;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls.AreaDefinition;
using Plate = Brimerel.MIP.Platform.Domain.Plate;
using LayoutPlate = Brimerel.MIP.UI.SessionModule.Layout.Model.Plate;
using Well = Brimerel.MIP.UI.SessionModule.Layout.Model.Well;
using PlateLayout = Brimerel.MIP.Platform.Domain.PlateLayout;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    public class AreaDefinitionViewModel : ProtocolStepViewModel<AreaDefinitionStep>
    {
        #region Fields

        /// <summary>Selected wells.</summary>
        protected ObservableCollection<Well> _selectedWells;

        /// <summary>Layout manager.</summary>
        protected ILayoutManager _layoutManager;

        /// <summary>Plates already set.</summary>
        protected bool _platesSet;

        /// <summary>Plates.</summary>
        private SortedRangeHandlingObservableCollection<AreaDefinitionPlateViewModel, int> _plates;

        /// <summary>Selected plate.</summary>
        private AreaDefinitionPlateViewModel _selectedPlate;

        /// <summary>Flag to signal selection of the plate is changing.</summary>
        private bool _plateSelectionChanging;

        /// <summary>Flag to signal the model is changing.</summary>
        private bool _modelChanging;

        /// <summary>Plate template, used for plate updating.</summary>
        private PlateTemplate _plateTemplate;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="AreaDefinitionViewModel"/> class.
        /// </summary>
        public AreaDefinitionViewModel()
            : base(null, Guid.Empty)
        {
            _plates = new SortedRangeHandlingObservableCollection<AreaDefinitionPlateViewModel, int>(p => p.PlateNumber);
            _selectedWells = new ObservableCollection<Well>();
            _selectedPlate = null;

            _layoutManager = null;
            _platesSet = false;
            _plateSelectionChanging = false;
            _modelChanging = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AreaDefinitionViewModel"/> class.
        /// </summary>
        /// <param name="step">Protocol step associated with this view model.</param>
        /// <param name="viewId">Unique identifier for the view.</param>
        public AreaDefinitionViewModel(ProtocolStep step, Guid viewId)
            : base(step, viewId)
        {
            ModelMapper.CreatePlateLayoutMappings();

            _plates = new SortedRangeHandlingObservableCollection<AreaDefinitionPlateViewModel, int>(p => p.PlateNumber);

            _selectedWells = new ObservableCollection<Well>();
            _selectedPlate = null;

            _layoutManager = null;
            _platesSet = false;
            _plateSelectionChanging = false;
            _modelChanging = false;

            // Maps validation errors on the model's WellLocations to SelectedWells, so they are
            // shown on the well selection.
            ValidationManager.PropertyMapper.AddPropertyMapping(
                PropertyHelper.GetPropertyName<IList<Well>>(() => SelectedWells),
                PropertyHelper.GetPropertyName<List<WellLocation>>(() => ModelOrDummy.WellLocations));
        }

        #region Properties

        /// <summary>
        /// Gets the flag indicating whether the area definitions can be defined.
        /// </summary>
        public bool CanDefineArea
        {
            get
            {
                // Area definition needs a layout manager with a current template. Columns
                // templates do not allow a custom area.
                if (_layoutManager != null && _layoutManager.CurrentTemplate != null)
                {
                    return _layoutManager.CurrentTemplate.Type != PlateTemplateType.Columns;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the plate collection.
        /// </summary>
        public IList<AreaDefinitionPlateViewModel> Plates => _plates;

        /// <summary>
        /// Selected plate.
        /// </summary>
        public AreaDefinitionPlateViewModel SelectedPlate
        {
            get
            {
                return _selectedPlate;
            }

            set
            {
                if (Equals(_selectedPlate, value))
                {
                    return;
                }

                if (_selectedPlate != null)
                {
                    // Deselects all wells on the plate being left, so only one plate at a time
                    // carries a selection.
                    _selectedPlate.IsAllSelected = false;
                }

                _selectedPlate = value;

                // Re-sends the new plate's existing selection through the handler, so
                // Model.WellLocations and SelectedWells follow the plate that is now selected. A
                // plate with no selected wells leaves the model as it is.
                if (value != null && value.SelectedWells.Any())
                {
                    Plate_SelectionChanged(value, new SelectionChangedEventArgs { SelectorIdentifier = value.Identifier });
                }

                OnPropertyChanged(nameof(SelectedPlate));
            }
        }

        /// <summary>
        /// Gets the selected wells.
        /// </summary>
        /// <value>The selected wells.</value>
        public IList<Well> SelectedWells => _selectedWells;

        /// <summary>
        /// Gets the number of selected wells.
        /// </summary>
        /// <value>The number of selected wells.</value>
        public int SelectionCount => _selectedWells.Count;

        #endregion

        #region Public methods

        /// <summary>
        /// Initializes the view model with the specified session.
        /// </summary>
        /// <param name="session">Measurement session.</param>
        /// <param name="sessionFacade">Session facade.</param>
        public void SetSession(Session session, ISessionFacade sessionFacade)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            if (sessionFacade == null)
            {
                throw new ArgumentNullException(nameof(sessionFacade));
            }

            if (_layoutManager == null)
            {
                _layoutManager = sessionFacade.GetLayoutManager();
            }

            _layoutManager.EditLayout(session);
            _plateTemplate = _layoutManager.CurrentTemplate;
            SetOrUpdatePlates();

            OnPropertyChanged(() => CanDefineArea);
        }

        /// <Inheritdoc cref="IProtocolStepViewModel" />
        public override void OnModelChanged()
        {
            base.OnModelChanged();

            // Until SetPlates has run there are no plate view models to update, so layout and
            // model notifications before SetSession are ignored.
            if (!_platesSet)
            {
                return;
            }

            // If model is changing, don't update, as it will wipe out the selection.
            if (_modelChanging)
            {
                return;
            }

            // Plates are rebuilt only while the step is active. An inactive step only resyncs its
            // selection, and ActivateViewModel rebuilds the plates when it becomes active again.
            if (IsActive)
            {
                UpdatePlates();
                UpdateSelections();
            }
            else
            {
                UpdateSelections();
            }
        }

        /// <Inheritdoc cref="ViewModelBase" />
        public override void ActivateViewModel()
        {
            base.ActivateViewModel();

            if (!_platesSet)
            {
                return;
            }

            if (_layoutManager != null)
            {
                UpdatePlates();
                UpdateSelections();
            }
        }

        /// <Inheritdoc cref="ProtocolStepViewModel" />
        public override bool CanSelectAll()
        {
            return true;
        }

        /// <Inheritdoc cref="ILayoutControl" />
        protected override void OnPlatesChanged(PlateLayout plateLayout)
        {
            base.OnPlatesChanged(plateLayout);

            if (!_platesSet)
            {
                return;
            }

            if (plateLayout == null)
            {
                throw new ArgumentNullException(nameof(plateLayout));
            }

            if (IsActive)
            {
                UpdatePlates();
            }

            // Clears the area when the selected plate has left the layout, even when the step is
            // inactive and the plates were not rebuilt.
            if (SelectedPlate != null && plateLayout.Plates.All(p => p.Id != SelectedPlate.PlateId))
            {
                ClearSelection();
            }
        }

        protected override void OnPlateTemplateUpdated(PlateTemplate newPlateTemplate, bool platesChanged)
        {
            base.OnPlateTemplateUpdated(newPlateTemplate, platesChanged);

            if (!_platesSet)
            {
                return;
            }

            if (newPlateTemplate == null)
            {
                throw new ArgumentNullException(nameof(newPlateTemplate));
            }

            // If we are in active state, then we must clear the well selections, since the well count could
            // have changed, in which case the selections would be incorrect.
            if (platesChanged && !Equals(_plateTemplate, newPlateTemplate))
            {
                ClearSelection();
                if (IsActive)
                {
                    UpdatePlates();
                }
                OnPropertyChanged(() => CanDefineArea);
                _plateTemplate = newPlateTemplate;
            }

            // Raised on every template update, including those that leave the plates unchanged.
            OnPropertyChanged(() => CanDefineArea);
        }

        /// <Inheritdoc cref="ViewModelBase" />
        protected override void OnSelectAll()
        {
            base.OnSelectAll();
            if (!_platesSet)
            {
                return;
            }

            // The layout manager is set by SetSession. _platesSet is also true only after
            // SetSession, so this call is never reached with a null manager.
            var session = _layoutManager.GetSession();
            if (SelectedPlate != null && !session.IsLocked && !session.IsExecutingOrExecuted)
            {
                SelectedPlate.IsAllSelected = true;
            }
        }

        /// <Inheritdoc cref="ThemeableViewModelBase" />
        protected override void OnThemeChanged(string theme)
        {
            base.OnThemeChanged(theme);

            // Well sample colors depend on the theme, so every well in every plate is told to
            // refresh its color.
            Plates.SelectMany(p => p.Wells).ForEach(w => w.NotifySampleColor());
        }

        /// <Inheritdoc cref="ViewModelBase" />
        protected override void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                if (disposing)
                {
                    // Handlers are detached before each plate is disposed, so a plate never calls
                    // back into this view model after disposal.
                    foreach (var plate in Plates)
                    {
                        plate.SelectionChanged -= Plate_SelectionChanged;
                        plate.Dispose();
                    }
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Private methods

        // The AreaDefinitionViewModel is used for area definition in Custom area layout mode in each test mode.
        // UI State and handling must be common for the 3 test modes, so the well selections are based on plate selection.
        // The selected wells is an observable collection that is set in the EditView, for rubber band selection.
        // It is initialized to an empty collection when plates are set, since it must never be null.
        // When the selected plate's selection changes, update the selected wells with the selected wells of the selected plate.
        // This is important, so the properties SelectedWells and SelectionCount are notified properly.
        private void Plate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_plateSelectionChanging)
            {
                return;
            }

            if (SelectedPlate == null || SelectedPlate.SelectedWells.Count == 0)
            {
                // Set an empty collection of model.
                Model.WellLocations = new List<WellLocation>();
                _selectedWells = new ObservableCollection<Well>();
                OnPropertyChanged(() => SelectedWells);
                OnPropertyChanged(() => SelectionCount);

                // OnModelChanged returns early while _modelChanging is set, so the cleared model
                // is not pushed back into the plates and the selection the view just made stays as
                // it is. The finally resets the flag even if a handler throws, otherwise every
                // later model change would be ignored.
                try
                {
                    // Mark the model as changing so that the view is not updated with an empty selection. The selection was caused by the view and 
                    // there is no need to resubmit it.
                    _modelChanging = true;
                    OnModelChanged();
                }
                finally
                {
                    _modelChanging = false;
                }

                return;   // don't notify with empty set
            }

            // Only wells with data are kept. For example, selecting 6 wells of which 2 are empty
            // stores 4 well locations, and SelectionCount reports 4.
            var wells = SelectedPlate.SelectedWells.Where(w => w.HasData).Select(w => w.Well).ToObservable();

            if (Model != null)
            {
                var plate = _layoutManager.GetPlate(SelectedPlate.PlateId);
                Model.WellLocations = wells.Select(w => new WellLocation
                {
                    Id = Guid.NewGuid(),
                    Coordinate = new WellCoordinate(w.WellLocationX, w.WellLocationY),
                    Plate = plate,
                }).ToList();

                // Same guard as the empty case: without _modelChanging the OnModelChanged call
                // would run UpdateSelections and write the stored selection back onto the plate
                // the user is editing.
                try
                {
                    // Mark the model as changing so that the view is not updated. The selection was caused by the view and 
                    // there is no need to resubmit it.
                    _modelChanging = true;
                    OnModelChanged();
                }
                finally
                {
                    _modelChanging = false;
                }
            }

            // The field is replaced, not cleared in place, so the SelectedWells notification hands
            // the view a new collection for rubber band selection.
            _selectedWells = wells;
            OnPropertyChanged(() => SelectedWells);
            OnPropertyChanged(() => SelectionCount);
        }

        // Set plates if they are not set, otherwise update existing plates.
        private void SetOrUpdatePlates()
        {
            if (!_platesSet)
            {
                SetPlates();
            }
            else
            {
                UpdatePlates();
                UpdateSelections();
            }
        }

        // Set the plates from the layout manager.
        // Sets the selected plate to the plate in the area definition, if it exists, otherwise to the first in the collection.
        private void SetPlates()
        {
            // When the layout manager is set, CurrentTemplate is dereferenced without a null
            // check, so it must already be set. Columns templates, or a layout with no plates, end
            // up in the empty branch below.
            if (_layoutManager != null && _layoutManager.CurrentTemplate.Type != PlateTemplateType.Columns
                && _layoutManager.Plates.Any())
            {
                // The layout manager's session is re-applied before its plates are read.
                _layoutManager.SetSession(_layoutManager.GetSession());

                if (Plates != null && Plates.Any())
                {
                    Plates.ForEach(p =>
                    {
                        p.SelectionChanged -= Plate_SelectionChanged;
                        p.Dispose();
                    });
                }

                var plates = ModelMapper.MapToIEnumerable<Plate, LayoutPlate>(_layoutManager.Plates);
                List<AreaDefinitionPlateViewModel> platesVms = new List<AreaDefinitionPlateViewModel>();

                foreach (var plate in plates)
                {
                    var plateVm = new AreaDefinitionPlateViewModel(ViewId, _layoutManager, plate, null, true);
                    plateVm.SelectionChanged += Plate_SelectionChanged;
                    platesVms.Add(plateVm);
                }

                // The collection is replaced, not filled in place, and the change is announced
                // through the Plates notification at the end of the method.
                _plates = new SortedRangeHandlingObservableCollection<AreaDefinitionPlateViewModel, int>(p => p.PlateNumber, platesVms);

                // Select first plate in area.
                if (Model != null && Model.WellLocations.Any())
                {
                    var id = Model.WellLocations.First().Plate.Id;

                    // SingleOrDefault throws if two plate view models share a plate id. Plate ids
                    // are expected to be unique in the layout.
                    var plateVm = _plates.SingleOrDefault(p => p.PlateId == id);
                    if (plateVm != null)
                    {
                        _selectedPlate = plateVm;
                    }
                    else
                    {
                        _selectedPlate = _plates.First();
                    }
                }
                else
                {
                    _selectedPlate = _plates.First();
                }

                // The flag must be set before UpdateSelections, because model notifications raised
                // from there are ignored while it is false.
                _platesSet = true;
                UpdateSelections();
            }
            else
            {
                _selectedPlate = null;
                _plates = new SortedRangeHandlingObservableCollection<AreaDefinitionPlateViewModel, int>(p => p.PlateNumber);
                _platesSet = true;
                UpdateSelections();
            }

            OnPropertyChanged(() => Plates);
            OnPropertyChanged(() => SelectedPlate);
        }

        // Update existing plates. Update available plates.
        // Remove plates that are not in the plate layout and add the new ones.
        // If the number of plates is not supported, remove the selection from all.
        private void UpdatePlates()
        {
            if (_layoutManager != null && _layoutManager.CurrentTemplate.Type != PlateTemplateType.Columns
                && _layoutManager.Plates.Any())
            {
                _layoutManager.SetSession(_layoutManager.GetSession());

                // ToDictionary throws on duplicate ids, so both the layout and the view models
                // must hold each plate only once.
                var domPlateDix = _layoutManager.Plates.ToDictionary(p => p.Id);
                var existingPlateDix = Plates.ToDictionary(p => p.PlateId);

                // Existing view models are reconciled first: still-present plates are refreshed in
                // place and missing ones are removed. Layout plates without a view model are added
                // afterwards.
                existingPlateDix.Values.ForEach(e =>
                {
                    if (domPlateDix.ContainsKey(e.PlateId))
                    {
                        UpdatePlate(e, domPlateDix[e.PlateId]);
                    }
                    else
                    {
                        RemovePlate(e);
                    }
                });

                domPlateDix.Values.ForEach(p => { if (!existingPlateDix.ContainsKey(p.Id)) AddPlate(p); });

                if (Plates.Count > 0)
                {
                    // Select the first plate if none is selected or the selected one is no longer in the layout.
                    if (SelectedPlate == null || domPlateDix.Keys.All(k => SelectedPlate.PlateId != k))
                    {
                        // Uses the property setter, so the previous plate is deselected and the
                        // new plate's own selection is sent to the model.
                        SelectedPlate = Plates.First();
                    }
                }

                // Set to null if there are no plates in the layout.
                if (Plates.Count == 0)
                {
                    SelectedPlate = null;
                }
            }
            else
            {
                // The setter runs before _plates is replaced, so the old selected plate is still
                // deselected. With no plate selected, ClearSelection then empties SelectedWells
                // and the model.
                SelectedPlate = null;
                _plates = new SortedRangeHandlingObservableCollection<AreaDefinitionPlateViewModel, int>(p => p.PlateNumber);
                OnPropertyChanged(() => Plates);
                ClearSelection();
            }
        }

        // After the plates in the collection are updated (added or removed as needed), update the selections based on the area wells in the protocol command.
        // Need to set both the selected plate and selected wells.
        private void UpdateSelections()
        {
            // Re-entry guard. Setting SelectedPlate and calling SetSelection below raise
            // Plate_SelectionChanged, which returns while this flag is set. Without it the handler
            // would rebuild Model.WellLocations with new Guids while they are being read.
            if (_plateSelectionChanging)
            {
                return;
            }

            try
            {
                _plateSelectionChanging = true;

                if (Model != null && Model.WellLocations.Any())
                {
                    var id = Model.WellLocations.First().Plate.Id;

                    var plateVm = Plates.SingleOrDefault(p => p.PlateId == id);
                    if (plateVm != null)
                    {
                        SelectedPlate = plateVm;

                        // Select the wells in the area.
                        // Select plate in plate selector.
                        bool[,] selections = new bool[_layoutManager.CurrentTemplate.WellCountX, _layoutManager.CurrentTemplate.WellCountY];

                        // Only the first location's plate is restored. Locations on any other
                        // plate are left out of the selection.
                        Model.WellLocations
                            .Where(l => l.Plate.Id == id)
                            .ForEach(l => selections[l.Coordinate.X, l.Coordinate.Y] = true);

                        // The array is indexed as [X, Y] and read as [Column, Row], so well
                        // location X must match the column and Y the row.
                        var wellsVms = plateVm.Wells.Where(w => selections[w.Column, w.Row]).ToList<ISelectableItem>();
                        plateVm.SetSelection(wellsVms);

                        _selectedWells = plateVm.SelectedWells.Where(w => w.HasData).Select(w => w.Well).ToObservable();
                    }
                    else
                    {
                        // The stored area points at a plate that is no longer in the collection,
                        // so the area is emptied and the change is reported with _modelChanging
                        // set, so the empty model does not trigger a further refresh.
                        Model.WellLocations = new List<WellLocation>();

                        try
                        {
                            _modelChanging = true;
                            OnModelChanged();
                        }
                        finally
                        {
                            _modelChanging = false;
                        }

                        // Plate not found. Could have been removed.
                        if (Plates.Any())
                        {
                            SelectedPlate = Plates.First();
                        }
                        else
                        {
                            SelectedPlate = null;
                        }

                        // Now update the selected wells to reset the selected wells from the rubber band selection.
                        _selectedWells = new ObservableCollection<Well>();
                    }

                    OnPropertyChanged(() => SelectedWells);
                    OnPropertyChanged(() => SelectionCount);
                }
                else
                {
                    // Cleared in place on purpose. The collection bound by the view stays the same
                    // instance, so only the count needs a notification.
                    SelectedWells.Clear();
                    OnPropertyChanged(() => SelectionCount);

                    Plates.ForEach(p => { p.IsAllSelected = false; });
                }
            }
            finally
            {
                _plateSelectionChanging = false;
            }
        }

        // Add the specified plate the the plates collection.
        private void AddPlate(Plate plate)
        {
            var platesVm = ModelMapper.Map<Plate, LayoutPlate>(plate);
            var plateVm = new AreaDefinitionPlateViewModel(ViewId, _layoutManager, platesVm, null, true);
            plateVm.SelectionChanged += Plate_SelectionChanged;
            _plates.Add(plateVm);
        }

        // Remove the specified plate from the plates collection.
        // If it was selected, clear the selection.
        private void RemovePlate(AreaDefinitionPlateViewModel plateVm)
        {
            if (plateVm == null)
            {
                throw new ArgumentNullException(nameof(plateVm));
            }

            if (Plates.Contains(plateVm))
            {
                Plates.Remove(plateVm);
            }

            plateVm.SelectionChanged -= Plate_SelectionChanged;
            // The setter deselects the removed plate. ClearSelection then finds no selected plate
            // and clears SelectedWells and the model directly.
            if (SelectedPlate != null && SelectedPlate == plateVm)
            {
                SelectedPlate = null;
                ClearSelection();
            }

            // Disposed last, after the handler is detached and the selection cleared, so the
            // disposed plate raises nothing back into this view model.
            plateVm.Dispose();
        }

        // Update the specified plate from the plates collection from the domain model.
        private void UpdatePlate(AreaDefinitionPlateViewModel plateVm, Plate plate)
        {
            if (plateVm == null)
            {
                throw new ArgumentNullException(nameof(plateVm));
            }

            if (plate == null)
            {
                throw new ArgumentNullException(nameof(plate));
            }

            // Refuses to refresh a view model from a different plate, so its wells never mix data
            // from two plates.
            if (plateVm.PlateId != plate.Id)
            {
                throw new ArgumentException("Invalid plate id.", nameof(plate));
            }

            plateVm.UpdatePlate(plate);
            plateVm.UpdateChangedWells(plate);
        }

        // Clear the selection of the selected plate or the selected wells.
        // It only notifies the plate, since it is in charge of updating the well selections.
        // If the selected wells are not empty, clear them and notify, that is just a sanity check.
        // If the model has well locations, clear them as well and notify.
        private void ClearSelection()
        {
            // Deselecting the plate raises SelectionChanged. The handler then sees no selected
            // wells and clears SelectedWells and the model itself, so this method returns early.
            if (SelectedPlate != null && SelectedPlate.SelectedWells.Any())
            {
                SelectedPlate.IsAllSelected = false;
                return;
            }

            if (SelectedWells.Any())
            {
                _selectedWells = new ObservableCollection<Well>();
                OnPropertyChanged(() => SelectedWells);
                OnPropertyChanged(() => SelectionCount);
            }

            // Clearing is only reported when there was something stored, so repeated clears raise
            // no extra model change.
            if (Model != null && Model.WellLocations.Any())
            {
                Model.WellLocations = new List<WellLocation>();

                try
                {
                    _modelChanging = true;
                    OnModelChanged();
                }
                finally
                {
                    _modelChanging = false;
                }
            }
        }

        #endregion
    }
}
