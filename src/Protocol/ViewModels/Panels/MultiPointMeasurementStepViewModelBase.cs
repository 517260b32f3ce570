/*
 * Keeps a measurement step's multipoint and fluorospot-equivalent modes, and the well-point grid
 * shown for them, in step with the protocol rules and with user input. The two checkbox properties
 * both go through OnMultiPointStateChanged, which keeps the two modes from being on together and
 * drops a mode whose control the rules hide. It then either resets the step to single point and
 * discards the grid, or creates the grid and reloads it from the model. SetOrUpdateWellGrid runs
 * when the plate template, beam, bandwidth or optics change, and resizes the grid to the rules'
 * diameter point count. Point edits come back through SelectorStateChanged and are written to the
 * step only when they differ from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Panels
{
    public class MultiPointMeasurementStepViewModelBase<T> : MeasurementStepViewModel<T>, IMultiPointMeasurementStepViewModel where T : MeasurementStep
    {
        /// <summary>
        /// Last template given to SetupWellGrid or OnPlateTemplateUpdated.
        /// </summary>
        protected PlateTemplate _plateTemplate;
        /// <summary>
        /// Is false until SetOrUpdateWellGrid first gets past its null guard. While it is false,
        /// creating a new grid never overwrites the point selection already stored in the model.
        /// </summary>
        protected bool _wellGridInitialized;

        /// <summary>
        /// Backing field for WellGrid. Its setter also moves the SelectorStateChanged subscription
        /// from the old grid to the new one.
        /// </summary>
        private IWellGridViewModel _wellGrid;
        private bool _isMultipointSelectable;
        private bool _isFluoroSpotEquivalentMeasurementSelectable;

        /// <summary>
        /// Chains with a null step and an empty view id.
        /// </summary>
        public MultiPointMeasurementStepViewModelBase() : this(null, Guid.Empty)
        {
        }

        public MultiPointMeasurementStepViewModelBase(ProtocolStep step, Guid viewId) : base(step, viewId)
        {
            // Paired with the unsubscribe in Dispose.
            ProtocolRulesSet += OnProtocolRulesSet;
            // Registers the SelectedPoints property name against the model's WellPoints name in
            // the validation manager's property mapper.
            ValidationManager.PropertyMapper.AddPropertyMapping(PropertyHelper.GetPropertyName<IList<IPointViewModel>>(() => SelectedPoints),
            PropertyHelper.GetPropertyName<List<WellGridPoint>>(() => ModelOrDummy.WellPoints));
        }

        public IList<IPointViewModel> SelectedPoints
        {
            get
            {
                // Each call returns a new empty list while no grid exists, so callers never get
                // null, but anything added to it is lost.
                if (WellGrid == null)
                {
                    IList<IPointViewModel> dummy = new List<IPointViewModel>();
                    return dummy;
                }

                return WellGrid.SelectedPoints;
            }
        }

        public IWellGridViewModel WellGrid
        {
            get { return _wellGrid; }
            private set
            {
                // Detaching first means a grid that has been replaced can no longer push selection
                // changes into the step. Assigning null only detaches.
                if (_wellGrid != null)
                {
                    _wellGrid.SelectorStateChanged -= WellGrid_SelectorStateChanged;
                }
                _wellGrid = value;
                if (_wellGrid != null)
                {
                    _wellGrid.SelectorStateChanged += WellGrid_SelectorStateChanged;
                }
                OnPropertyChanged(() => WellGrid);
            }
        }

        public bool IsMultipointSelected
        {
            get { return MeasurementStep.IsMultipoint; }
            set
            {
                // The value is not stored here. OnMultiPointStateChanged decides, and it ignores a
                // check whose control the rules hide.
                OnMultiPointStateChanged(value, null);
            }
        }

        public bool IsMultipointMeasurementSelectable
        {
            get { return _isMultipointSelectable; }
            protected set
            {
                _isMultipointSelectable = value;
                OnPropertyChanged(() => IsMultipointMeasurementSelectable);
            }
        }

        public bool IsFluoroSpotEquivalentMeasurementSelected
        {
            // A null flag counts as not selected.
            get { return MeasurementStep.IsFluoroSpotEquivalentMeasurement.HasValue && MeasurementStep.IsFluoroSpotEquivalentMeasurement.Value; }
            set
            {
                OnMultiPointStateChanged(null, value);
            }
        }

        public bool IsFluoroSpotEquivalentMeasurementSelectable
        {
            get { return _isFluoroSpotEquivalentMeasurementSelectable; }
            protected set
            {
                _isFluoroSpotEquivalentMeasurementSelectable = value;
                OnPropertyChanged(() => IsFluoroSpotEquivalentMeasurementSelectable);
            }
        }

        public bool IsMultipointMeasurementBottomOnly
        {
            get { return MeasurementStep.Type == StepType.LuminescenceScanning; }
        }

        public override void OnModelChanged()
        {
            base.OnModelChanged();
            // UpdateVisibility also reruns OnMultiPointStateChanged(null, null), so every model
            // change resyncs the modes and the grid.
            UpdateVisibility();
        }

        public void SetupWellGrid(PlateTemplate plateTemplate)
        {
            // Passes false so that first setup keeps the selection already stored in the model.
            if (plateTemplate == null)
                throw new ArgumentNullException("plateTemplate");

            _plateTemplate = plateTemplate;

            SetOrUpdateWellGrid(false);
        }

        // Needs to be called anytime we change protocol rules.
        public void UpdateWellGridSelection()
        {
            // Loads the model's first point grid into the view grid. With no step, an all-false
            // array of the grid's Columns by Rows size clears every point.
            if (WellGrid != null)
            {
                if (MeasurementStep != null)
                {
                    var wellGrid = MeasurementStep.GetTwoDimensionalWellPointGrid(0);
                    WellGrid.Update(wellGrid);
                }
                else
                {
                    WellGrid.Update(new bool[WellGrid.Columns, WellGrid.Rows]);
                }
            } 
        }

        public override void NodeMoved()
        {
            // Visibility is refreshed before the base handling runs.
            UpdateVisibility();
            base.NodeMoved();
        }

        public void UpdateMultiPointSelectedBeam()
        {
           // The three Update methods below rebuild with the default clearSelection of true. After
           // the first pass, this resets the model's grid whenever a new WellGrid has to be
           // created.
           SetOrUpdateWellGrid();
        }

        public void UpdateSelectedBandwidth()
        {
           SetOrUpdateWellGrid();
        }

        public void UpdateSelectedOptics()
        {
           SetOrUpdateWellGrid();
        }

        protected override void Dispose(bool disposing)
        {
            // The unsubscribe happens only once and only on an explicit dispose. The base call
            // always runs.
            if (!_disposed)
            {
                if (disposing)
                {
                    ProtocolRulesSet -= OnProtocolRulesSet;
                }
            }
            base.Dispose(disposing);
        }

        protected override void OnPlateTemplateUpdated(PlateTemplate plateTemplate, bool platesChanged)
        {
            base.OnPlateTemplateUpdated(plateTemplate, platesChanged);
            // The template is stored before the rebuild so that SetOrUpdateWellGrid works against
            // the new plate.
            _plateTemplate = plateTemplate;
            SetOrUpdateWellGrid();
        }

        protected void SetOrUpdateWellGrid(bool clearSelection = true)
        {
            // Nothing is built until the rules, the model and the step are all available.
            if (ProtocolRules == null || Model == null || MeasurementStep == null)
                return;

            if (IsMultipointOrFluorospotEquivalent())
            {
                // Point count across one well, as the rules give it for this step.
                var gridSize = ProtocolRules.GetWellDiameterPointCount(MeasurementStep.Id);
                bool isEquiv = (MeasurementStep.IsFluoroSpotEquivalentMeasurement.HasValue && MeasurementStep.IsFluoroSpotEquivalentMeasurement.Value);

                if (WellGrid != null)
                {
                    // An existing grid is resized in place and keeps its instance and
                    // subscription.
                    WellGrid.UpdateDiameterPointCount(gridSize, isEquiv);
                }
                else
                {
                    InitializeWellGrid();

                    // A new grid replaces the model's selection with a full grid of gridSize
                    // points only on a later pass and only when clearSelection is set.
                    if (clearSelection && _wellGridInitialized)
                    {
                        Model.SetMultiPointMeasurementGrid(gridSize, isEquiv, false);
                    }
                }
            }
            else
            {
                // With no active mode, the step reverts to single point and the grid is dropped.
                MeasurementStep.SetSinglePointMeasurement();
                WellGrid = null;
            }

            _wellGridInitialized = true;
            UpdateVisibility();
        }

        protected bool IsMultipointOrFluorospotEquivalent()
        {
            // A mode counts only when its flag is set and the rules make its control visible. A
            // multipoint step whose control is hidden is treated as single point.
            if ((MeasurementStep.IsMultipoint && ProtocolRules.GetMultiPointControlVisibility(Model.Id)) ||
                    (MeasurementStep.IsFluoroSpotEquivalentMeasurement.HasValue && MeasurementStep.IsFluoroSpotEquivalentMeasurement.Value && ProtocolRules.GetFluoroSpotEquivalentMeasurementControlVisibility(Model.Id)))
                return true;

            return false;
        }

        /// <summary>
        /// isMultiPoint set means the multipoint checkbox changed, isFluorospotEquiv set means the
        /// other one did, and both null means a resync. clearSelection starts true, and each branch
        /// clears it only when a mode stays active.
        /// </summary>
        protected void OnMultiPointStateChanged(bool? isMultiPoint, bool? isFluorospotEquiv)
        {
            if (ProtocolRules == null || Model == null || MeasurementStep == null)
                return;

            bool multiPointChanged = false;
            bool fluorospotEquivChanged = false;
            bool isMultipoint = MeasurementStep.IsMultipoint;
            bool isFlourospotEquiv = (MeasurementStep.IsFluoroSpotEquivalentMeasurement.HasValue && MeasurementStep.IsFluoroSpotEquivalentMeasurement.Value);
            bool clearSelection = true;
            bool fluorospotEquivVisible = ProtocolRules.GetFluoroSpotEquivalentMeasurementControlVisibility(Model.Id);
            bool multipointVisible = ProtocolRules.GetMultiPointControlVisibility(Model.Id);

            // With neither control visible, clearSelection stays true, so the step drops to single
            // point. Notifications are raised for whichever flag was on.
            if (!multipointVisible && !fluorospotEquivVisible) // both multipoint and equivFluorospot are not visible
            {
                if (isMultipoint)
                {
                    multiPointChanged = true;
                }
                if (isFlourospotEquiv)
                {
                    fluorospotEquivChanged = true;
                }
            }
            else if (isMultiPoint.HasValue)  // if isMultiPoint has value -> multipoint control state has changed
            {
                var multiCkecked = isMultiPoint.Value;

                if (multiCkecked)
                {
                    // Checking the box keeps the grid even when the flag was already on.
                    clearSelection = false;
                    if (isMultipoint == false) // if multipoint control is NOT selected 
                    {
                        if (multipointVisible)
                        {
                            multiPointChanged = true;
                            MeasurementStep.IsMultipoint = multiCkecked;
                            if (isFlourospotEquiv) // if flourospotEquiv control IS checked
                            {
                                fluorospotEquivChanged = true;
                                // Multipoint and equivalent fluorospot can't both be on, so turn the latter off.
                                MeasurementStep.IsFluoroSpotEquivalentMeasurement = false;
                            }

                            // Clearing the grid makes the code after the branches build a fresh
                            // one at the new size and load the selection just written.
                            WellGrid = null;
                            // update beam and well grid layout accordingly

                            var gridSize = ProtocolRules.GetWellDiameterPointCount(MeasurementStep.Id);
                            MeasurementStep.SetMultiPointMeasurementGrid(gridSize, false, true);

                            // This leads back here through UpdateVisibility with (null, null).
                            // That branch never calls OnModelChanged, so the nesting stops after
                            // one level.
                            OnModelChanged();
                        }
                    }
                }
                else // multi point not selected
                {
                    if (isMultipoint)
                    {
                        // Unchecking leaves clearSelection true, so the step is reset to single
                        // point below.
                        multiPointChanged = true;
                        MeasurementStep.IsMultipoint = multiCkecked;
                    }
                }

            }
            else if (isFluorospotEquiv.HasValue) // if isFluorospotEquiv has value -> equivFluoroSpot control state has changed
            {
                var fluorospotEquivCkecked = isFluorospotEquiv.Value;
                if (fluorospotEquivCkecked)
                {
                    // Mirrors the multipoint branch, with the two modes' roles swapped.
                    clearSelection = false;
                    if (!isFlourospotEquiv)
                    {
                        if (fluorospotEquivVisible)
                        {
                            fluorospotEquivChanged = true;
                            MeasurementStep.IsFluoroSpotEquivalentMeasurement = fluorospotEquivCkecked;
                            if (isMultipoint) // -> multipoint control checked
                            {
                                multiPointChanged = true;
                                // The two modes are kept exclusive here as well.
                                MeasurementStep.IsMultipoint = false;
                            }

                            WellGrid = null;
                            //beam and well grid layout accordingly
                            var gridSize = ProtocolRules.GetWellDiameterPointCount(MeasurementStep.Id);
                            // Unlike the multipoint branch, the grid is written with the
                            // equivalent flag true and the last argument false.
                            MeasurementStep.SetMultiPointMeasurementGrid(gridSize,true,false);

                            OnModelChanged();
                        }
                    }
                }
                else
                {
                    if (isFlourospotEquiv)
                    {
                        fluorospotEquivChanged = true;
                        MeasurementStep.IsFluoroSpotEquivalentMeasurement = fluorospotEquivCkecked;
                    }
                }


            }
            else
            {
                // A resync raises both notifications so the checkboxes reread the model. The grid
                // survives only if an active mode's control is visible. For example, a multipoint
                // step whose multipoint control is hidden, with the equivalent flag off, is reset
                // to single point.
                multiPointChanged = true;
                fluorospotEquivChanged = true;

                if (isMultipoint && multipointVisible)
                {
                    clearSelection = false;
                }
                else if (isFlourospotEquiv && fluorospotEquivVisible)
                {
                    clearSelection = false;
                }

                // This is just used for updating the UI
            }

            if (clearSelection)
            {
                MeasurementStep.SetSinglePointMeasurement();
                WellGrid = null;
            }
            else
            {
                // The grid is created if needed and always reloaded from the model, so it shows
                // what was just written.
                if (WellGrid == null)
                {
                    InitializeWellGrid();
                }
                UpdateWellGridSelection();
            }

            if (multiPointChanged)
            {
                OnPropertyChanged(() => IsMultipointSelected);
            }

            if (fluorospotEquivChanged)
            {
                OnPropertyChanged(() => IsFluoroSpotEquivalentMeasurementSelected);
            }
        }

        protected void UpdateMultipointSelection(SelectionInformation selectionInfo)
        {
            // Events from another view are ignored.
            if (selectionInfo == null || !Equals(selectionInfo.ViewId, ViewId))
                return;

            // Only changes from this view model's own grid are applied.
            if ((MeasurementStep != null) && (WellGrid != null) && (WellGrid == selectionInfo.Selector))
            {
                // Indexed [column, row], the same shape as UpdateWellGridSelection uses. Hidden
                // points are always stored as false.
                bool[,] pointGrid = new bool[WellGrid.Columns, WellGrid.Rows];
                foreach (var wellViewModel in WellGrid.Points)
                {
                    if (wellViewModel.IsVisible)
                    {
                        pointGrid[wellViewModel.Column, wellViewModel.Row] = wellViewModel.IsSelected;
                    }
                    else
                    {
                        pointGrid[wellViewModel.Column, wellViewModel.Row] = false;
                    }
                }

                // if it's the same grid, return
                bool[,] original = MeasurementStep.GetTwoDimensionalWellPointGrid(0);
                // The dimensions are compared first because SequenceEqual on a flattened array
                // alone would match, for example, a 2×3 grid against a 3×2 grid. Enumerable.Cast
                // flattens both arrays in row-major order.
                if (Enumerable.Range(0, pointGrid.Rank).All(dimension => pointGrid.GetLength(dimension) == original.GetLength(dimension)) &&
                        Enumerable.Cast<bool>(pointGrid).SequenceEqual(Enumerable.Cast<bool>(original)))
                {
                    return;
                }

                //update it
                MeasurementStep.SetMultiPointMeasurementGrid(pointGrid);

                // Skipped when nothing differs, which avoids a model change and the resync that
                // would follow it.
                OnModelChanged();
            }
        }

        private void InitializeWellGrid()
        {
            if (ProtocolRules != null && MeasurementStep != null)
            {
                // The new grid is sized by the rules. Callers either load its selection through
                // UpdateWellGridSelection or rewrite the model's grid.
                var gridSize = ProtocolRules.GetWellDiameterPointCount(MeasurementStep.Id);
                WellGrid = new WellGridViewModel(ViewId, gridSize);

            }
        }

        private void OnProtocolRulesSet(object sender, EventArgs e)
        {
            // UpdateVisibility already runs OnMultiPointStateChanged(null, null), so new rules
            // resync the modes twice.
            UpdateVisibility();
            OnMultiPointStateChanged(null, null);
        }

        private void WellGrid_SelectorStateChanged(object sender, SelectionInformation e)
        {
            // The model is updated before SelectedPoints is announced, so listeners read the
            // stored selection.
            UpdateMultipointSelection(e);
            OnPropertyChanged(() => SelectedPoints);
        }

        private void UpdateVisibility()
        {
            // Without rules, the selectable flags keep their last values.
            if (ProtocolRules != null)
            {
                 IsMultipointMeasurementSelectable = ProtocolRules.GetMultiPointControlVisibility(Id);
                 IsFluoroSpotEquivalentMeasurementSelectable = ProtocolRules.GetFluoroSpotEquivalentMeasurementControlVisibility(Model.Id);
                 // A resync follows so that a mode whose control has just become hidden is dropped
                 // from the step.
                 OnMultiPointStateChanged(null, null);
            }
        }
    }
}
