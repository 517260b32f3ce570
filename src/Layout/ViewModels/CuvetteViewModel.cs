/*
 * Presents a single cuvette as a selectable well and keeps its plate model in step with the layout
 * manager. Name edits on the plate arrive through its PropertyChanged event. The handler validates
 * the new name, writes it through the layout manager and records an undo package built from the
 * layout states taken before and after the write. UpdatePlate swaps in a freshly mapped plate and
 * moves the event subscription to it. The _updatingPlate flag is shared by the handler,
 * UpdatePlate and validation, so that name changes the class makes itself are not handled a second
 * time.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Validations;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Plate = Brimerel.MIP.UI.SessionModule.Layout.Model.Plate;
using Well = Brimerel.MIP.UI.SessionModule.Layout.Model.Well;

namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    /// <summary>
    /// Selectable cuvette.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Cuvette {Index}")]
    public class CuvetteViewModel : PlateLayoutWellViewModel, IPlateViewModel
    {
        /// <summary>
        /// Replaced as a whole by UpdatePlate, so a caller holding an older reference no longer
        /// sees later changes.
        /// </summary>
        private Plate _plate;
        private ILayoutManager _layoutManager;
        private UiUndoManager _undoManager;

        /// <summary>
        /// True while the class changes plate state itself; Plate_PropertyChanged returns at once
        /// while it is set, so reverting a name does not run validation again or record another
        /// undo entry.
        /// </summary>
        private bool _updatingPlate;

        /// <summary>
        /// Initializes a new instance of the <see cref="CuvetteViewModel"/> class.
        /// </summary>
        /// <param name="layoutManager">The layout manager.</param>
        /// <param name="undoManager">The undo manager.</param>
        /// <param name="container">Container system.</param>
        /// <param name="index">Index of the cuvette.</param>
        /// <param name="viewId">Unique identifier associated to the view state.</param>
        /// <param name="plate">The corresponding plate.</param>
        /// <param name="well">The corresponding well.</param>
        public CuvetteViewModel(ILayoutManager layoutManager,
            UiUndoManager undoManager,
            ISelectable container,
            int index,
            Guid viewId,
            Plate plate,
            Well well)
            : base(container, well, index, 0, index, viewId)
        {
            if (plate == null)
            {
                throw new ArgumentNullException("plate");
            }

            // A cuvette is modelled as a plate with exactly one well; plates with zero or several
            // wells are rejected.
            if (plate.Wells.Count != 1)
            {
                throw new ArgumentException("Plate has invalid amount of wells.", "plate");
            }

            // The layout manager's current template decides the check, not the plate passed in.
            if (layoutManager.CurrentTemplate.Type != PlateTemplateType.Cuvette)
            {
                throw new ArgumentException("Plate is not cuvette.", "plate");
            }

            if (undoManager == null)
            {
                throw new ArgumentNullException("undoManager");
            }

            if (layoutManager == null)
            {
                throw new ArgumentNullException("layoutManager");
            }

            _layoutManager = layoutManager;
            _undoManager = undoManager;
            _plate = plate;
            _updatingPlate = false;
            // This subscription routes name edits into validation and undo; Dispose and
            // UpdatePlate remove it again.
            _plate.PropertyChanged += Plate_PropertyChanged;
        }

        /// <summary>
        /// Gets the corresponding plate.
        /// </summary>
        public Plate Plate
        {
            get { return _plate; }
        }

        /// <summary>
        /// Corresponding plate unique identifier.
        /// </summary>
        public Guid PlateId
        {
            // Reads through Plate, so after UpdatePlate it reports the id of the newly mapped
            // plate.
            get { return Plate.Id; }
        }

        /// <inheritdoc />
        public override bool UseSpesificBlank
        {
            // Cuvettes always report that no specific blank is used.
            get { return false; }
        }

        /// <inheritdoc />
        public override bool Equals(ISelectableItem other)
        {
            if (other == null)
            {
                return false;
            }

            // Optimization for a common success case.
            if (Object.ReferenceEquals(this, other))
            {
                return true;
            }

            CuvetteViewModel otherWell = other as CuvetteViewModel;

            // Equality rests on the well id alone, so two separate cuvette instances that wrap the
            // same well are equal, while any other ISelectableItem type is not.
            return otherWell != null && Well.Id == otherWell.Well.Id;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Uses the same well id as Equals, so equal items hash alike.
            return Well.Id.GetHashCode();
        }

        /// <summary>
        /// Updates the index and position.
        /// </summary>
        /// <param name="index">The new index.</param>
        internal void UpdateIndexAndPosition(int index)
        {
            // Mirrors the constructor's base call, with the second coordinate fixed at 0; for
            // example, index 3 gives position (3, 0) and index 3.
            UpdatePosition(index, 0);
            UpdateIndex(index);
        }

        /// <summary>
        /// Called when the nearest wells have been updated.
        /// </summary>
        internal void UpdateNearest()
        {
            NotifyNearestWells();
            NotifyNearestChange();
        }

        internal void UpdatePlate(Brimerel.MIP.Platform.Domain.Plate domPlate = null)
        {
            // Set before detaching so that change notifications raised during remapping are
            // ignored.
            _updatingPlate = true;
            if (_plate != null)
            {
                _plate.PropertyChanged -= Plate_PropertyChanged;
            }

            if (domPlate == null)
            {
                // With no domain plate given, the current one is fetched by the existing plate's
                // id.
                domPlate = _layoutManager.GetPlate(Plate.Id);
            }

            if (domPlate == null)
            {
                throw new InvalidOperationException("Plate is missing.");
            }

            // Maps a new view-level plate from the domain plate; the handler is attached to this
            // new instance instead of the old one.
            _plate = ModelMapper.Map<Brimerel.MIP.Platform.Domain.Plate, Plate>(domPlate);
            if (_plate != null)
            {
                _plate.PropertyChanged += Plate_PropertyChanged;
            }

            // Lets bindings switch to the new plate instance.
            OnPropertyChanged(() => Plate);
            _updatingPlate = false;
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Unsubscribes from whichever plate is current at disposal, which may be one
                    // created by UpdatePlate.
                    Plate.PropertyChanged -= Plate_PropertyChanged;
                }
            }

            base.Dispose(disposing);
        }

        private void Plate_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (_updatingPlate)
            {
                return;
            }

            // Only name changes are handled; other plate properties are ignored here.
            if (args.PropertyName == PropertyHelper.GetPropertyName(() => Plate.Name))
            {
                // Captured before the name is written, so the undo package holds the prior layout.
                LayoutManagerState state = _layoutManager.GetState();
                if (!ValidatePlateName())
                {
                    // Validation has already shown a message and restored the old name, so no
                    // state change or undo entry is recorded.
                    return;
                }

                if (!_layoutManager.SetPlateName(Plate.Id, Plate.Name))
                {
                    // Even when the manager refuses the name, the undo package below is still
                    // built and recorded.
                    ValidationHelper.ShowMessageBox(Resources.SessionModule.InvalidCuvetteNameValidationMessage, Resources.SessionModule.CuvetteName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }

                LayoutManagerState newState = _layoutManager.GetState();

                // Create an undo action.
                var undoAction = new UndoRedoActionPackage();

                // The new state is passed first and the earlier state second.
                UndoRedoAction changeStateAction = _undoManager.CreateStateChangeAction(newState, state, _layoutManager);
                undoAction.AddAction(changeStateAction);

                // Wells make changes to DOM directly without notifying the viewmodel.
                // Create an action to refresh the wells.
                UndoRedoAction refreshWells = new UndoRedoAction
                {
                    Execute = () => UpdatePlate(null),
                    UnExecute = () => UpdatePlate(null)
                };

                // Run at once so the view-level plate is remapped from the domain after the name
                // write; both directions remap because undoing or redoing the state change alters
                // the domain without telling this view model.
                refreshWells.Execute();
                undoAction.AddAction(refreshWells);

                // Add to undo list.
                ((UndoManager)_undoManager).AddUndo(undoAction);
            }
        }

        /// <summary>
        /// Each failing check shows a message, restores the name stored in the layout manager while
        /// the flag is set, and returns false; for example, a name of three spaces fails the first
        /// check.
        /// </summary>
        private bool ValidatePlateName()
        {
            if (string.IsNullOrWhiteSpace(Plate.Name))
            {
                // The layout manager still holds the last accepted name, because the edit has not
                // been written yet.
                string oldName = _layoutManager.GetPlate(Plate.Id).Name;
                ValidationHelper.ShowMessageBox(string.Format(Resources.SessionModule.CuvetteNameEmptyValidationMessage, Environment.NewLine), Resources.SessionModule.CuvetteName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                _updatingPlate = true;
                Plate.Name = oldName;
                _updatingPlate = false;
                return false;
            }

            // Max length 100 chars.
            if (Plate.Name.Length > 100)
            {
                // A 101-character name fails here, while exactly 100 characters passes.
                string oldName = _layoutManager.GetPlate(Plate.Id).Name;
                ValidationHelper.ShowMessageBox(string.Format(Resources.SessionModule.CuvetteNameTooLongValidationMessage, Environment.NewLine), Resources.SessionModule.CuvetteName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                _updatingPlate = true;
                Plate.Name = oldName;
                _updatingPlate = false;
                return false;
            }

            // Make sure that the new name isn't in use by other plates.
            if (_layoutManager.Plates.Any(p => Equals(p.Name, Plate.Name) && !Equals(p.Id, Plate.Id)))
            {
                // The plate's own id is excluded, so keeping its current name passes; names are
                // compared with exact string equality, so "A1" and "a1" count as different.
                string oldName = _layoutManager.GetPlate(Plate.Id).Name;
                ValidationHelper.ShowMessageBox(string.Format(Resources.SessionModule.CuvetteNameExistsValidationMessage, Environment.NewLine), Resources.SessionModule.CuvetteName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                _updatingPlate = true;
                Plate.Name = oldName;
                _updatingPlate = false;
                return false;
            }

            // Reached only when the name is non-blank, at most 100 characters and unused by other
            // plates.
            return true;
        }
    }
}
