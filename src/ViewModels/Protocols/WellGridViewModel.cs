/*
 * Manages point selection on a square grid of well points, where the number of points across the
 * well diameter can change. Selection lives in the base class's SelectedItems collection and is
 * mirrored into SelectedPoints by OnSelectionChanged, which also sets each point's IsSelected
 * flag. The commands created in the constructor run methods that add visible, not-yet-selected
 * points, either every point, the centre row or column, or the outline of the visible shape.
 * UpdateSelection instead replaces the whole selection from a boolean grid. Every change is
 * wrapped in StartSelecting/EndSelecting and finished by UpdateCustomSelection, which refreshes
 * the base selection state, IsAllSelected and the change notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    /// <summary>
    ///     View model for a well grid where points on diameter is variable.
    /// </summary>
    public class WellGridViewModel : WellGridViewModelBase, IWellGridViewModel
    {

        #region fields

        /// <summary>
        /// Built as a RangeHandlingObservableCollection in the constructor; OnSelectionChanged
        /// casts SelectedPoints back to that concrete type, so the field must keep it.
        /// </summary>
        private readonly IList<IPointViewModel> _selectedPoints;
        private ICommand _selectAllCommand;
        private ICommand _deselectAllCommand;
        private ICommand _selectHorizontalLineCommand;
        private ICommand _selectVerticalLineCommand;
        private ICommand _selectCircleCommand;

        #endregion

        #region constructors

        /// <summary>
        /// Defaults to 7 points across the diameter; BindCommands runs here, so every command
        /// property is non-null once construction ends.
        /// </summary>
        public WellGridViewModel(Guid viewId, int wellDiameterPointCount = 7)
            : base(viewId, true, wellDiameterPointCount)
        {
            _selectedPoints = new RangeHandlingObservableCollection<IPointViewModel>();
            BindCommands();
        }

        #endregion

        #region properties

        /// <summary>
        ///     Invoked when SelectAllCommand invoked.
        /// </summary>
        public ICommand SelectAllCommand { get { return _selectAllCommand; } }

        /// <summary>
        ///     Invoked when DeselectAllCommand invoked.
        /// </summary>
        public ICommand DeselectAllCommand { get { return _deselectAllCommand; } }

        /// <summary>
        ///     Invoked when SelectHorizontalLineCommand invoked.
        /// </summary>
        public ICommand SelectHorizontalLineCommand { get { return _selectHorizontalLineCommand; } }

        /// <summary>
        ///     Invoked when SelectVerticalLineCommand invoked.
        /// </summary>
        public ICommand SelectVerticalLineCommand { get { return _selectVerticalLineCommand; } }

        /// <summary>
        ///     Invoked when SelectCircleCommand invoked.
        /// </summary>
        public ICommand SelectCircleCommand { get { return _selectCircleCommand; } }

        /// <summary>
        ///     Gets selected values.
        /// </summary>
        public IList<IPointViewModel> SelectedPoints
        {
            get { return _selectedPoints; }
        }

        #endregion

        #region public methods

        /// <summary>
        ///     Update well diameter point count and invoke diameter change if diameter is changed.
        /// </summary>
        /// <param name="diameterPointCount">Diameter point count of a well.</param>
        /// <param name="selectAll">Indicates if all point is selected after update.</param>
        /// <returns>False, if diameter is not changed, otherwise true.</returns>
        public override bool UpdateDiameterPointCount(int diameterPointCount, bool selectAll = false)
        {
            // The base call is made without selectAll; the selection is reset only when the base
            // reports that the diameter really changed.
            var diameterChange = base.UpdateDiameterPointCount(diameterPointCount);

            if (diameterChange)
            {
                if (!selectAll)
                {
                    // An all-false grid of the current Columns by Rows clears the selection when
                    // it matches WellGrid.GridDimension; otherwise UpdateSelection falls back to
                    // selecting only the centre point.
                    UpdateSelection(new bool[Columns, Rows]);
                }
                else
                {
                    var allSelection = CommonHelpers.CreateAllPointsInsideWellSelected(diameterPointCount);
                    UpdateSelection(allSelection);
                }
            }
            // UpdateSelection's result is ignored; the return value reflects only whether the
            // diameter changed.
            return diameterChange;
        }

        /// <summary>
        ///     Updates selection.
        /// </summary>
        /// <param name="selection">Selection array.</param>
        /// <returns>Returns true if selection matches the grid dimension, otherwise false.</returns>
        public bool Update(bool[,] selection)
        {
            // Null is rejected here as well, so a caller of Update gets the exception before any
            // selection work starts.
            if (selection == null)
            {
                throw new ArgumentNullException("selection");
            }
            return UpdateSelection(selection);
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Brings SelectedPoints in line with the new selection: points no longer selected are
        /// unflagged and removed in one range, then newly selected points are flagged and appended
        /// in one range.
        /// </summary>
        protected override void OnSelectionChanged(IList<ISelectableItem> selection)
        {
            if (selection != null)
            {
                var points = (RangeHandlingObservableCollection<IPointViewModel>) SelectedPoints;
                // Except uses the items' default equality and also drops duplicates, so each stale
                // point is unflagged and removed once.
                var removePoints = SelectedPoints.Except(selection).Select(p => (IPointViewModel) p).ToList();
                if (removePoints.Any())
                {
                    foreach (var removePoint in removePoints)
                    {
                        removePoint.IsSelected = false;
                    }
                    points.RemoveRange(removePoints);
                }

                // Keyed by Index; ToDictionary throws ArgumentException if two remaining selected
                // points share an Index.
                var pointByIndex = SelectedPoints.ToDictionary(p => p.Index);
                var newPoints = new List<IPointViewModel>();
                // Each item must be an IPointViewModel; a different type throws
                // InvalidCastException after earlier items in the loop have already been flagged
                // IsSelected.
                foreach (var p in selection)
                {
                    var point = p as IPointViewModel;
                    if (point != null)
                    {
                        point.IsSelected = true;
                        if (!pointByIndex.ContainsKey(point.Index))
                        {
                            newPoints.Add(point);
                        }
                    }
                    else throw new InvalidCastException("Couldn't convert to IPointViewModel.");
                }

                if (newPoints.Any())
                {
                    points.AddRange(newPoints);
                }
            }
            else
            {
                // With a null selection only the list is emptied; the points' IsSelected flags are
                // left as they are.
                SelectedPoints.Clear();
            }
        }

        /// <summary>
        /// The empty override means this class adds no work when the base class notifies a
        /// selection change.
        /// </summary>
        protected override void OnNotifySelectionChange(IList<ISelectableItem> selection)
        {
        }

        /// <summary>
        /// Returns true and selects exactly the visible points whose cells are true when the grid
        /// is square and of size WellGrid.GridDimension; for any other square size it selects only
        /// the centre point and returns false.
        /// </summary>
        protected bool UpdateSelection(bool[,] selection)
        {
            if (selection == null)
            {
                throw new ArgumentNullException("selection");
            }

            if (selection.GetLength(0) != selection.GetLength(1))
            {
                throw new ArgumentException("Both dimensions must have same length.", "selection");
            }

            var columns = selection.GetLength(0);
            var rows = selection.GetLength(1);

            if (columns == WellGrid.GridDimension && rows == WellGrid.GridDimension)
            {
                try
                {
                    StartSelecting();
                    SelectedItems.Clear();
                    // SelectedItems must really be a RangeHandlingObservableCollection, or this
                    // cast throws InvalidCastException.
                    var points = (RangeHandlingObservableCollection<ISelectableItem>) SelectedItems;
                    var newSelectedPoints = new List<ISelectableItem>();
                    foreach (var point in Points)
                    {
                        // The array is indexed [column, row]; a true cell over an invisible point
                        // is ignored.
                        if (selection[point.Column, point.Row] && point.IsVisible)
                        {
                            newSelectedPoints.Add(point);
                        }
                    }

                    points.AddRange(newSelectedPoints);
                    UpdateCustomSelection();
                }
                finally
                {
                    EndSelecting();
                }
                return true;
            }

            try
            {
                StartSelecting();
                SelectedItems.Clear();
                // Uses the view's Rows, not the passed array's size. For Rows = 7: (6/2 + 1) - 1 =
                // 3, the middle of 0..6. For Rows = 8: (3 + 1) - 1 = 3. For Rows = 1: 0.
                var midPoint = (Rows > 1 ? (Rows - 1)/2 + 1 : 1) - 1;
                SelectedItems.Add(_pointArray[midPoint, midPoint]);
                UpdateCustomSelection();
            }
            finally
            {
                // EndSelecting sits in finally so the selecting bracket is always closed, even if
                // a step throws.
                EndSelecting();
            }
            return false;
        }

        /// <summary>
        ///     Select all points.
        /// </summary>
        /// <param name="param">Parameter.</param>
        protected void SelectAll(object param = null)
        {
            if (SelectedItems != null)
            {
                // Cells that are null in the array built from SelectedItems count as unselected;
                // ItemArray holds the full grid of points to pick from.
                var itemArray = CreateItemArray(SelectedItems);
                var unselectedItems = new List<ISelectableItem>();
                foreach (var row in Enumerable.Range(0, Rows))
                {
                    foreach (var column in Enumerable.Range(0, Columns))
                    {
                        if (itemArray[column, row] == null)
                        {
                            var point = ItemArray[column, row] as IPointViewModel;
                            if (point != null && point.IsVisible)
                            {
                                // Only visible, unselected points are collected, so AddRange never
                                // adds a point twice.
                                unselectedItems.Add(point);
                            }
                        }
                    }
                }

                var points = (IRangeHandlingObservableCollection<ISelectableItem>) SelectedItems;
                try
                {
                    StartSelecting();
                    points.AddRange(unselectedItems);
                    // Runs even when nothing new was collected, so the selection state and
                    // notification are refreshed regardless.
                    UpdateCustomSelection();
                }
                finally
                {
                    EndSelecting();
                }
            }
        }

        /// <summary>
        ///     Deselect all points.
        /// </summary>
        /// <param name="param">Parameter.</param>
        protected void DeselectAll(object param = null)
        {
            // Clearing is left entirely to the base class.
            ClearSelectionBase();
        }

        /// <summary>
        ///     Select horizontal line containing the center point.
        /// </summary>
        /// <param name="param">Parameter.</param>
        protected void SelectHorizontalLine(object param = null)
        {
            if (SelectedItems != null)
            {
                // The centre row is defined only for an odd row count; an even count throws before
                // the selection is touched.
                if (Rows%2 == 0)
                    throw new InvalidOperationException("Row count is not odd.");

                // For Rows = 7: (6/2) + 1 = 4, so midPointLine is 3, the fourth of seven rows.
                var midPoint = Rows > 1 ? (Rows - 1)/2 + 1 : 1;
                var itemArray = CreateItemArray(SelectedItems);
                var unselectedItems = new List<ISelectableItem>();
                var midPointLine = midPoint - 1;
                foreach (var column in Enumerable.Range(0, Columns))
                {
                    if (itemArray[column, midPointLine] == null)
                    {
                        var point = ItemArray[column, midPointLine] as IPointViewModel;
                        if (point != null && point.IsVisible)
                        {
                            unselectedItems.Add(point);
                        }
                    }
                }

                var points = (IRangeHandlingObservableCollection<ISelectableItem>) SelectedItems;
                try
                {
                    StartSelecting();
                    // Points are added to the current selection; nothing selected earlier is
                    // removed.
                    points.AddRange(unselectedItems);
                    UpdateCustomSelection();
                }
                finally
                {
                    EndSelecting();
                }
            }
        }

        /// <summary>
        ///     Select vertical line containing the center point.
        /// </summary>
        /// <param name="param">Parameter.</param>
        protected void SelectVerticalLine(object param = null)
        {
            if (SelectedItems != null)
            {
                var itemArray = CreateItemArray(SelectedItems);
                var unselectedItems = new List<ISelectableItem>();
                // There is no parity check here. For Columns = 8: (7/2) + 1 = 4, so column 3 is
                // used, the left of the two middle columns.
                var midPoint = Columns > 1 ? (Columns - 1)/2 + 1 : 1;
                var midPointLine = midPoint - 1;
                foreach (var row in Enumerable.Range(0, Rows))
                {
                    if (itemArray[midPointLine, row] == null)
                    {
                        var point = ItemArray[midPointLine, row] as IPointViewModel;
                        if (point != null && point.IsVisible)
                        {
                            unselectedItems.Add(point);
                        }
                    }
                }

                var points = (IRangeHandlingObservableCollection<ISelectableItem>)SelectedItems;
                try
                {
                    StartSelecting();
                    points.AddRange(unselectedItems);
                    UpdateCustomSelection();
                }
                finally
                {
                    EndSelecting();
                }
            }
        }

        /// <summary>
        ///     Select the outer circle of visible points.
        /// </summary>
        /// <param name="param">Parameter.</param>
        protected void SelectCircle(object param = null)
        {
            if (SelectedItems != null)
            {
                var points = (IRangeHandlingObservableCollection<ISelectableItem>)SelectedItems;
                var unselectedItems = new List<ISelectableItem>();
                var itemArray = CreateItemArray(SelectedItems);

                // Each row is scanned left to right. In the first and last rows every visible
                // point is taken. In the other rows the outline is formed from the leftmost
                // visible point, the rightmost one, and any visible point whose neighbour above or
                // below is invisible.
                foreach (int row in Enumerable.Range(0, Rows))
                {
                    bool allLeftSelected = false;
                    IPointViewModel lastAvailablePoint = null;
                    foreach (int column in Enumerable.Range(0, Columns))
                    {
                        var selectedPoint = itemArray[column, row];
                        IPointViewModel topPoint = null;
                        IPointViewModel bottomPoint = null;

                        // Row bounds are tested against ItemArray's first dimension, which is the
                        // column dimension; this matches only because the grid is square.
                        if (row != ItemArray.GetLowerBound(0))
                        {
                            topPoint = ItemArray[column, row - 1] as IPointViewModel;
                        }

                        if (row != ItemArray.GetUpperBound(0))
                        {
                            bottomPoint = ItemArray[column, row + 1] as IPointViewModel;
                        }

                        var currentItem = ItemArray[column, row] as IPointViewModel;

                        if (currentItem != null)
                        {
                            if (row == 0 || row == Rows - 1)
                            {
                                // If it's upper or lower point 
                                if (currentItem.IsVisible)
                                {
                                    // lastAvailablePoint records that the visible run has started,
                                    // so the first invisible point after it ends the row.
                                    lastAvailablePoint = currentItem;
                                    // Already selected points are skipped but still count as the
                                    // last visible point seen.
                                    if (selectedPoint != null) continue;
                                    unselectedItems.Add(currentItem);
                                    // Writing the chosen point into itemArray marks it as selected
                                    // for later checks in this pass.
                                    itemArray[column, row] = currentItem;
                                    continue;
                                }
                                
                                if (lastAvailablePoint != null)
                                {
                                    break;
                                }
                                continue;
                            }

                            // If current point is right next to invisible point.
                            if (currentItem.IsVisible && (topPoint != null && !topPoint.IsVisible || bottomPoint != null && !bottomPoint.IsVisible))
                            {
                                // Setting allLeftSelected means a later visible point is not
                                // treated as the leftmost one.
                                allLeftSelected = true;
                                lastAvailablePoint = currentItem;
                                if (selectedPoint != null) continue;
                                unselectedItems.Add(currentItem);
                                itemArray[column, row] = currentItem;
                                continue;
                            }

                            // Example for an interior row with visibility 0 1 1 1 1 1 0 and
                            // visible neighbours above and below: column 1 is added here, columns
                            // 2 to 5 only update lastAvailablePoint, and at column 6 the final
                            // branch adds column 5 and ends the row.
                            if (!allLeftSelected && currentItem.IsVisible)
                            {
                                allLeftSelected = true;
                                if (selectedPoint == null)
                                {
                                    unselectedItems.Add(currentItem);
                                    itemArray[column, row] = currentItem;
                                }
                            }

                            // Last visible point found in the row.
                            else if (currentItem.IsVisible && currentItem.Column < ItemArray.GetUpperBound(0))
                            {
                                lastAvailablePoint = currentItem;
                            }
                            else if (currentItem.IsVisible && currentItem.Column == ItemArray.GetUpperBound(0))
                            {
                                if (selectedPoint == null)
                                {
                                    unselectedItems.Add(currentItem);
                                    itemArray[column, row] = currentItem;
                                }
                            }
                            else if (lastAvailablePoint != null)
                            {
                                // Checks whether the remembered right-edge point is already
                                // selected, including points chosen earlier in this pass.
                                selectedPoint = itemArray[lastAvailablePoint.Column, lastAvailablePoint.Row];
                                if (selectedPoint == null)
                                {
                                    unselectedItems.Add(lastAvailablePoint);
                                    itemArray[column, row] = lastAvailablePoint;
                                    break;
                                }
                            }
                        }
                    }
                }

                try
                {
                    StartSelecting();
                    // All outline points are added in one range, inside the selecting bracket.
                    points.AddRange(unselectedItems);
                    UpdateCustomSelection();
                }
                finally
                {
                    EndSelecting();
                }
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// The order matters: selection blocks are cleared and recounted before the base selection
        /// and IsSelected flags are refreshed, and the change is announced last, after
        /// IsAllSelected is recomputed.
        /// </summary>
        private void UpdateCustomSelection()
        {
            RemoveSelectionBlocksFromItems();
            UpdateSelectionBlockCount();
            UpdateSelection();
            UpdateIsSelectedValues();
            // IsAllSelected is true only when every item, visible or not, is in SelectedItems,
            // compared by count.
            SetAndNotifyPropertyValue(ref _isAllSelected, Items.Count == SelectedItems.Count,
                () => IsAllSelected);
            NotifySelectionChanged();
        }

        private void BindCommands()
        {
            // Each command wraps a method taking an optional object parameter; no can-execute
            // condition is given.
            _selectAllCommand = new RelayCommand(SelectAll);
            _deselectAllCommand = new RelayCommand(DeselectAll);
            _selectHorizontalLineCommand = new RelayCommand(SelectHorizontalLine);
            _selectVerticalLineCommand = new RelayCommand(SelectVerticalLine);
            _selectCircleCommand = new RelayCommand(SelectCircle);
        }

        #endregion
    }
}
