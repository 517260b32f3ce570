/*
 * A plate-layout grid well that works out its own selection outline, pipette cursor and preview
 * tint for the block of wells being selected. Each side of the outline is shown when this well is
 * in the current selection block and the neighbouring well on that side, taken from the
 * container's item array, is not. Corner positions come from PipetContentViewModel's static
 * helpers, using the container's selection direction and this well's specific-blank flag. Handlers
 * added at construction turn container mouse, keyboard and selection changes, and this well's own
 * HasSample change, into ShowPipette notifications; Dispose removes them.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Input;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.ViewModels;

#endregion

namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels {
    [Serializable]
    public class PlateLayoutWellViewModel : WellViewModel {
        #region Constructors

        /// <summary>
        /// Every constructor starts with transparent clipboard and preview colours and the
        /// specific-blank flag off, then calls RegisterListeners last because that method reads
        /// Container, after the base constructor has run.
        /// </summary>
        public PlateLayoutWellViewModel(ISelectable container, Model.Well well, int index, Guid viewId)
            : base(container, well, index, viewId) {
            _clipboardItemColor = Color.Transparent;
            _previewColor = Color.Transparent;
            _useSpesificBlank = false;
            RegisterListeners();
        }

        /// <summary>
        /// Same setup as the first overload, with the grid row and column passed in explicitly.
        /// </summary>
        public PlateLayoutWellViewModel(ISelectable container, Model.Well well, int index, int row, int column, Guid viewId)
            : base(container, well, index, row, column, viewId) {
            _clipboardItemColor = Color.Transparent;
            _previewColor = Color.Transparent;
            _useSpesificBlank = false;
            RegisterListeners();
        }

        /// <summary>
        /// Takes a grid container and position but no well model; the setup after the base call is
        /// the same as in the other overloads.
        /// </summary>
        public PlateLayoutWellViewModel(
            ISelectableGrid container,
            int row,
            int column,
            int index,
            Guid viewId
            )
            : base(
                  container,
                  row,
                  column,
                  index,
                  viewId) {
            _clipboardItemColor = Color.Transparent;
            _previewColor = Color.Transparent;
            _useSpesificBlank = false;
            RegisterListeners();
        }

        #endregion

        #region Public

        /// <summary>
        /// Both commands forward to the container, so the cast throws InvalidCastException when the
        /// container is not a PlateLayoutWellSelectorViewModelBase.
        /// </summary>
        public ICommand ClearSelectionCommand {
            get { return ((PlateLayoutWellSelectorViewModelBase)Container).ClearSelectionCommand; }
        }

        public ICommand EditSamplesCommand {
            get { return ((PlateLayoutWellSelectorViewModelBase)Container).EditSamplesCommand; }
        }

        public virtual bool UseSpesificBlank {
            get { return _useSpesificBlank; }
        }

        /// <summary>
        /// The pipette only shows in Normal selection mode.
        /// </summary>
        public bool ShowPipette {
            get {
                var container = ((PlateLayoutWellSelectorViewModelBase)Container);
                if (container.SelectionMode != SelectionMode.Normal) {
                    return false;
                }
                // Tracing the nested tests shows the result is true in four cases: idle over an
                // empty well with data; Ctrl held over an empty well with data while nothing is
                // selected; a left-button selection in progress without Ctrl; and a Ctrl selection
                // in progress that is adjacent. Example: Ctrl held, mouse up, well already has a
                // sample: the first two tests pass, the third returns false because
                // LeftMouseButtonSelecting is false.
                if (container.LeftMouseButtonDown
                    || container.IsCtrlPressed || HasSample || !HasData) {
                    if (container.LeftMouseButtonDown
                        || !container.IsCtrlPressed || HasSample || !HasData
                        || Container.SelectedItems.Any()) {
                        if (!container.LeftMouseButtonSelecting
                            || container.IsCtrlPressed) {
                            return container.LeftMouseButtonSelecting
                                   && container.IsCtrlPressed && !container.NonAdjacentSelection;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// The four border properties are recomputed from the selection block on every read;
        /// nothing is cached.
        /// </summary>
        public override bool RightBorderVisible {
            get { return GetRightBorderSelectionVisiblity(); }
        }

        public override bool LeftBorderVisible {
            get { return GetLeftBorderSelectionVisiblity(); }
        }

        public override bool TopBorderVisible {
            get { return GetTopBorderSelectionVisiblity(); }
        }

        public override bool BottomBorderVisible {
            get { return GetBottomBorderSelectionVisiblity(); }
        }

        /// <summary>
        /// True for a MicroDropPlateViewModel container or any type derived from it.
        /// </summary>
        public override bool IsMicroDropWell {
            get { return Container is MicroDropPlateViewModel; }
        }

        /// <summary>
        /// Setting the same colour again raises no PropertyChanged, so bindings only refresh on a
        /// real change.
        /// </summary>
        public Color ClipboardItemColor {
            get { return _clipboardItemColor; }
            set {
                if (_clipboardItemColor == value) {
                    return;
                }
                _clipboardItemColor = value;
                OnPropertyChanged("ClipboardItemColor");
            }
        }

        public Color PreviewColor {
            get { return _previewColor; }
            set {
                if (_previewColor == value) {
                    return;
                }
                _previewColor = value;
                OnPropertyChanged("PreviewColor");
            }
        }

        /// <summary>
        /// Uses the current SelectionBlock, where X and Y are column and row. Rectangle.Contains
        /// excludes the right and bottom edges. Example: X=2, Y=1, Width=3, Height=2 covers columns
        /// 2 to 4 and rows 1 to 2, so the well at column 5 returns false.
        /// </summary>
        public bool IsInsideSelectionBlock() {
            if (!Equals(Rectangle.Empty, SelectionBlock)) {
                //When the selection is a 1x1 block always visible
                if (SelectionBlock.IsPoint() && SelectionBlock.Contains(Column, Row)) {
                    return true;
                }
                if (!SelectionBlock.Contains(Column, Row)) {
                    return false;
                }
                // Inside the rectangle but outside the corner range, a well still counts when it
                // is the specific blank location, or when no specific blank is used and the method
                // falls through to the final return.
                WellCoordinate topLeftCorner = PipetContentViewModel.GetTopLeftCorner(SelectionBlock, Container.SelectionDirection, UseSpesificBlank);
                WellCoordinate bottomRightCorner = PipetContentViewModel.GetBottomRightCorner(SelectionBlock, Container.SelectionDirection, UseSpesificBlank);
                if (topLeftCorner.X <= Column && topLeftCorner.Y <= Row && bottomRightCorner.X >= Column && bottomRightCorner.Y >= Row) {
                    return true;
                }
                if (UseSpesificBlank) {
                    WellCoordinate point = PipetContentViewModel.GetSpesificBlankLocation(SelectionBlock, Container.SelectionDirection, UseSpesificBlank);
                    return point.X == Column && point.Y == Row;
                }
            }
            // Also reached when SelectionBlock is empty, so with no selection every well reports
            // itself as inside.
            return true;
        }

        /// <summary>
        /// Same test as the parameterless overload, except that an empty block and a well outside
        /// the block both give false here. The border getters use this form to ask neighbours about
        /// this well's block.
        /// </summary>
        public override bool IsInsideSelectionBlock(Rectangle block) {
            if (Equals(Rectangle.Empty, block)) {
                return false;
            }
            //When the selection is a 1x1 block always visible
            if (block.IsPoint() && block.Contains(Column, Row)) {
                return true;
            }
            if (block.Contains(Column, Row)) {
                WellCoordinate topLeftCorner = PipetContentViewModel.GetTopLeftCorner(block, Container.SelectionDirection, UseSpesificBlank);
                WellCoordinate bottomRightCorner = PipetContentViewModel.GetBottomRightCorner(block, Container.SelectionDirection, UseSpesificBlank);
                if (topLeftCorner.X <= Column && topLeftCorner.Y <= Row && bottomRightCorner.X >= Column && bottomRightCorner.Y >= Row) {
                    return true;
                }
                if (UseSpesificBlank) {
                    WellCoordinate point = PipetContentViewModel.GetSpesificBlankLocation(block, Container.SelectionDirection, UseSpesificBlank);
                    return point.X == Column && point.Y == Row;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Raises change notifications for the four replicate border properties only; the selection
        /// border properties are not notified here.
        /// </summary>
        public override void NotifyNearestChange() {
            OnPropertyChanged(() => RightReplicateBorderVisible);
            OnPropertyChanged(() => LeftReplicateBorderVisible);
            OnPropertyChanged(() => TopReplicateBorderVisible);
            OnPropertyChanged(() => BottomReplicateBorderVisible);
        }

        /// <summary>
        /// Rejects null with an exception, while UpdateSpesificBlankValue would simply ignore it.
        /// </summary>
        internal void UpdateReplicateInformation(ReplicatesViewModel parameter) {
            if (parameter == null) {
                throw new ArgumentNullException("parameter");
            }
            UpdateSpesificBlankValue(parameter);
        }

        #endregion

        #region Internal

        /// <summary>
        /// Goes through the PreviewColor setter, so a notification is raised only when the computed
        /// colour differs.
        /// </summary>
        internal void UpdatePreviewColor() {
            PreviewColor = GetPreviewColor();
        }

        #endregion

        #region Protected

        /// <summary>
        /// Throws InvalidOperationException when the container is not a plate layout selector.
        /// </summary>
        protected internal Color GetPreviewColor() {
            PlateLayoutWellSelectorViewModelBase selector = Container as PlateLayoutWellSelectorViewModelBase;
            if (selector == null) {
                throw new InvalidOperationException("Well selector is missing.");
            }
            // Any well is transparent unless the selector is pipette-selecting and this well has
            // no sample.
            if (!(selector.IsPipetteSelecting && !HasSample)) {
                return Color.Transparent;
            }
            var pipetContentViewModel = selector.PipetContent;
            var type = pipetContentViewModel.SampleType;
            // For a single-well block the start and end are both the block origin, so only that
            // well is tinted. Larger blocks take their corners from the direction-aware helpers.
            var isSingleWell = SelectionBlock.IsPoint();
            var selectionStart = isSingleWell
                ? new WellCoordinate(
                    SelectionBlock.X,
                    SelectionBlock.Y)
                : PipetContentViewModel.GetTopLeftCorner(SelectionBlock, selector.SelectionDirection, UseSpesificBlank);
            var selectionEnd = isSingleWell
                ? new WellCoordinate(
                    SelectionBlock.X,
                    SelectionBlock.Y)
                : PipetContentViewModel.GetBottomRightCorner(SelectionBlock, selector.SelectionDirection, UseSpesificBlank);
            // Outside the corner range, the well at the specific blank location gets the light
            // Blank colour. This happens only for multi-well blocks whose pipette replicates use a
            // specific blank. The location call passes this well's own flag.
            if (selectionStart.X > Column || selectionStart.Y > Row || selectionEnd.X < Column || selectionEnd.Y < Row) {
                if (pipetContentViewModel.Replicates.UseSpesificBlank && !isSingleWell) {
                    WellCoordinate point = PipetContentViewModel.GetSpesificBlankLocation(SelectionBlock, selector.SelectionDirection, UseSpesificBlank);
                    if (point.X == Column && point.Y == Row) {
                        return Helpers.GetLightSampleColor(SampleType.Blank, ThemeObject.DefaultInstance.Theme);
                    }
                }
                return Color.Transparent;
            }
            // Inside the range the well takes the light colour of the pipette content's sample
            // type under the default theme.
            return Helpers.GetLightSampleColor(type, ThemeObject.DefaultInstance.Theme);
        }

        /// <summary>
        /// In the last column, Column + 1 reaches Columns, so there is no right neighbour. The line
        /// shows only when the block's exclusive Right equals Column + 1. Example: 12 columns, well
        /// at column 11, block X=8 Width=4 gives Right=12, so it is visible.
        /// </summary>
        protected bool GetRightBorderSelectionVisiblity() {
            if (!IsInsideSelectionBlock()) {
                return false;
            }
            if (!Equals(Rectangle.Empty, SelectionBlock)) {
                if (Container.Columns <= (Column + 1)) {
                    // if well is the last and selection block area ends at last well, edge line visible
                    if (SelectionBlock.Right == (Column + 1)) {
                        return true;
                    }
                    return false;
                }
                // ItemArray is indexed [column, row]. The neighbour is asked with this well's
                // block, so the edge appears exactly where the block stops covering wells.
                var wellWithoutCorrectSelection = Container.ItemArray[Column + 1, Row];
                if (!wellWithoutCorrectSelection.IsInsideSelectionBlock(SelectionBlock)) {
                    //line visible if selection areas dont overlap
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Mirror of the right border. At column 0 the line shows when the block's Left is 0, since
        /// Left is inclusive and needs no +1.
        /// </summary>
        protected bool GetLeftBorderSelectionVisiblity() {
            if (!IsInsideSelectionBlock()) {
                return false;
            }
            if (!Equals(Rectangle.Empty, SelectionBlock)) {
                if (0 > (Column - 1)) {
                    // if this is the first column and selection block area starts at first column, edge line visible
                    if (SelectionBlock.Left == Column) {
                        return true;
                    }
                    return false;
                }
                var wellWithoutCorrectSelection = Container.ItemArray[Column - 1, Row];
                if (!wellWithoutCorrectSelection.IsInsideSelectionBlock(SelectionBlock)) {
                    //line visible if selection areas dont overlap
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Top edge check: at row 0 it depends on the block's Top; otherwise it asks the well one
        /// row up.
        /// </summary>
        protected bool GetTopBorderSelectionVisiblity() {
            if (!IsInsideSelectionBlock()) {
                return false;
            }
            if (!Equals(Rectangle.Empty, SelectionBlock)) {
                if (0 > (Row - 1)) {
                    // if this is the first row and selection block area starts at first row, edge line visible
                    if (SelectionBlock.Top == Row) {
                        return true;
                    }
                    return false;
                }
                var wellWithoutCorrectSelection = Container.ItemArray[Column, Row - 1];
                if (!wellWithoutCorrectSelection.IsInsideSelectionBlock(SelectionBlock)) {
                    //line visible if selection areas dont overlap
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// At the last row the block's exclusive Bottom must equal Row + 1. Otherwise it asks the
        /// well one row down.
        /// </summary>
        protected bool GetBottomBorderSelectionVisiblity() {
            if (!IsInsideSelectionBlock()) {
                return false;
            }
            if (!Equals(Rectangle.Empty, SelectionBlock)) {
                if (Container.Rows <= (Row + 1)) {
                    // if well is the last and selection block area ends at last row, edge line visible
                    if (SelectionBlock.Bottom == (Row + 1)) {
                        return true;
                    }
                    return false;
                }
                var wellWithoutCorrectSelection = Container.ItemArray[Column, Row + 1];
                if (!wellWithoutCorrectSelection.IsInsideSelectionBlock(SelectionBlock)) {
                    //line visible if selection areas dont overlap
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Detaches the handlers RegisterListeners attached, so the container's events stop
        /// referencing this well. base.Dispose is called in every case.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (!_disposed) {
                if (disposing) {
                    PropertyChanged -= WellViewModel_PropertyChanged;
                    PlateLayoutWellSelectorViewModelBase base1 = Container as PlateLayoutWellSelectorViewModelBase;
                    if (base1 != null) {
                        base1.PropertyChanged -= WellSelector_PropertyChanged;
                        base1.SelectionChanged -= WellSelector_SelectionChanged;
                    }
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Private

        /// <summary>
        /// Subscribes to container events only when the container is a plate layout selector; any
        /// other container leaves only this well's own PropertyChanged hooked.
        /// </summary>
        private void RegisterListeners() {
            PropertyChanged += WellViewModel_PropertyChanged;
            PlateLayoutWellSelectorViewModelBase container =
                Container as PlateLayoutWellSelectorViewModelBase;
            if (container != null) {
                container.PropertyChanged += WellSelector_PropertyChanged;
                container.SelectionChanged += WellSelector_SelectionChanged;
            }
        }

        private void WellSelector_SelectionChanged(
            object sender,
            SelectionChangedEventArgs e
            ) {
            // Selection events whose SelectorIdentifier differs from this container's Identifier
            // are ignored.
            if (e.SelectorIdentifier == Container.Identifier) {
                OnPropertyChanged(() => ShowPipette);
            }
        }

        /// <summary>
        /// Listens to this well's own notifications because ShowPipette depends on HasSample.
        /// </summary>
        void WellViewModel_PropertyChanged(
            object sender,
            PropertyChangedEventArgs e
            ) {
            if (e.PropertyName == "HasSample") {
                OnPropertyChanged(() => ShowPipette);
            }
        }

        private void WellSelector_PropertyChanged(
            object sender,
            PropertyChangedEventArgs e
            ) {
            // These names are the container properties ShowPipette reads; the strings must match
            // the property names exactly or the pipette stops refreshing.
            switch (e.PropertyName) {
                case "LeftMouseButtonDown":
                case "LeftMouseButtonSelecting":
                case "NonAdjacentSelection":
                case "SelectionMode":
                case "IsCtrlPressed":
                    OnPropertyChanged(() => ShowPipette);
                    break;
            }
        }

        /// <summary>
        /// A null argument is ignored. A notification is raised even when the flag keeps its value.
        /// </summary>
        private void UpdateSpesificBlankValue(ReplicatesViewModel replicates) {
            if (replicates == null) {
                return;
            }
            _useSpesificBlank = replicates.UseSpesificBlank;
            OnPropertyChanged(() => UseSpesificBlank);
        }

        #endregion

        /// <summary>
        /// Backs UseSpesificBlank. It is false from construction and changed only by
        /// UpdateSpesificBlankValue.
        /// </summary>
        private bool _useSpesificBlank;
        private Color _clipboardItemColor;
        private Color _previewColor;
    }
}
