using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Domain.General;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;


namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
  /// <summary>
  /// Base for a square well grid selector: one point view model per well point, laid out so that
  /// Columns and Rows both equal the grid dimension.
  /// </summary>
  public abstract class WellGridViewModelBase : GridSelectorViewModel
  {
    /// <summary>
    /// The well grid model.
    /// </summary>
    protected WellGrid _wellGrid;

    /// <summary>
    /// The well point array.
    /// </summary>
    protected WellPoint[,] _wellPointArray;

    /// <summary>
    /// The point view models.
    /// </summary>
    protected IList<IPointViewModel> _points;

    /// <summary>
    /// Gets or sets the items in a two-dimensional array.
    /// </summary>
    protected ISelectableItem[,] _pointArray;

    /// <summary>
    /// Holds latest PlateTemplate
    /// </summary>
    protected PlateTemplate _plateTemplate;

    /// <summary>
    /// Initializes a new instance of the <see cref="WellGridViewModelBase"/> class.
    /// </summary>
    /// <param name="viewId">The view id.</param>
    /// <param name="createPoints">Whether to create the points of the selector. (default = true)</param>
    /// <param name="wellDiameterPointCount">Initial well diameter point count. Default value is 7.</param>
    protected WellGridViewModelBase(Guid viewId, bool createPoints=true, int wellDiameterPointCount=7) : base(viewId, false)
    {
      // The grid model is built before any points, because Columns and Rows read its dimension and
      // CreatePoints sizes its arrays from them.
      _wellGrid = new WellGrid(wellDiameterPointCount);
      _wellPointArray = _wellGrid.GetPoints();

      if (createPoints)
      {
        CreatePoints();
      }
      
      SetOrUpdateHeaders(wellDiameterPointCount, wellDiameterPointCount);
      // Subscribes weakly, so the grid model does not keep this view model alive through its
      // PropertyChanged event.
      SetPropertyChangeHandling();
    }

    #region Public Properties

    /// <summary>
    /// Gets the row headers.
    /// </summary>
    public IList<IHeaderViewModel> RowHeaders => RowHeaderSelector.Headers;

    /// <summary>
    /// Gets the column headers.
    /// </summary>
    public IList<IHeaderViewModel> ColumnHeaders => ColumnHeaderSelector.Headers;

    /// <summary>
    /// Gets the well grid model.
    /// </summary>
    public WellGrid WellGrid
    {
      get { return _wellGrid; }
    }

    /// <summary>
    /// Gets the number of columns in the selector.
    /// </summary>
    public override int Columns
    {
      get { return WellGrid.GridDimension; }
    }

    /// <summary>
    /// Gets the number of rows in the selector.
    /// </summary>
    public override int Rows
    {
      get { return WellGrid.GridDimension; }
    }

    /// <summary>
    /// Gets the points grid view models.
    /// </summary>
    public IList<IPointViewModel> Points
    {
      get { return _points; }
    }


    /// <summary>
    /// Gets a list of all the items in the selector.
    /// </summary>
    public override IList<ISelectableItem> Items
    {
      get { return Points.ToList<ISelectableItem>(); }
    }

    /// <summary>
    /// Gets the organization of the selector items in a two-dimensional array.
    /// </summary>
    public override ISelectableItem[,] ItemArray
    {
      get { return _pointArray; }
    }

    #endregion //Public Properties

    #region Protected Methods
    /// <summary>
    /// Updates the diameter point count. Return true if DiameterPointcount was Modified.
    /// </summary>
    /// <param name="diameterPointCount">The diameter point count.</param>
    /// <param name="selectAll">if set to <c>true</c> select all.</param>
    public virtual bool UpdateDiameterPointCount(int diameterPointCount, bool selectAll = false)
    {
      // An unchanged dimension returns false and keeps the existing point view models and their
      // selection. The selectAll parameter is not read here.
      if (WellGrid.GridDimension == diameterPointCount )  
        return false;
 
      WellGrid.UpdateSize(diameterPointCount);
      _wellPointArray = WellGrid.GetPoints();

      // Headers are rebuilt before the points, so both match the new dimension when Points is
      // raised.
      SetOrUpdateHeaders(diameterPointCount, diameterPointCount);

      CreatePoints();
      OnPropertyChanged(() => Points);

      return true;
    }


    /// <summary>
    /// Creates the points.
    /// </summary>
    protected void CreatePoints()
    {
      var tempPoints  = new List<IPointViewModel>();
      // The array is indexed [x, y], column first, which matches how _wellPointArray is read
      // below.
      var tempPointArray = new ISelectableItem[Columns, Rows];

      var index = 0;
      if (WellGrid != null)
      {
        var columns = _wellPointArray.GetLength(0);
        var rows = _wellPointArray.GetLength(1);
        // The point array from the grid must be exactly dimension by dimension, or the loops below
        // would read out of range.
        if ((WellGrid.GridDimension != columns) || (WellGrid.GridDimension != rows))
        {
          throw new InvalidOperationException(
            "Well point array contains invalid amount of rows or columns.");
        }

        // Row-major order: a 3x3 grid gives index 0..2 on the first row, so the point at x=1, y=2
        // gets index 7.
        for (int y = 0; y < WellGrid.GridDimension; y++)
        {
          for (int x = 0; x < WellGrid.GridDimension; x++)
          {
            var point = CreatePoint(this, _wellPointArray[x, y], index, ViewId);
            tempPoints.Add((IPointViewModel)point);
            tempPointArray[x, y] = point;
            index++;
          }
        }
      }

      // Both collections are swapped only after they are fully built, so a failing CreatePoint
      // leaves the old points in place.
      _points = tempPoints;
      _pointArray = tempPointArray;
    }

    /// <summary>
    /// Creates the point.
    /// </summary>
    /// <param name="container">The container.</param>
    /// <param name="point">The point.</param>
    /// <param name="index">The index.</param>
    /// <param name="viewId">The view id.</param>
    /// <returns></returns>
    protected virtual PointViewModel CreatePoint(ISelectableGrid container, WellPoint point, int index, Guid viewId)
    {
      // Passes this and the ViewId property, not the container and viewId arguments.
      return new PointViewModel(this, point, index, ViewId);
    }


    protected override bool CanSelect(ISelectableItem item)
    {
      // Only visible points can be selected. The cast throws if an item is not a PointViewModel.
      return ((PointViewModel)item).IsVisible;
    }

    protected override bool CanSelectBlock(Rectangle block)
    {
      var items = GetItems(block);
      // A block is only selectable when every point inside it is visible, in addition to the base
      // rule.
      return base.CanSelectBlock(block) && items.Cast<PointViewModel>().All(i => i.IsVisible);
    }
    #endregion
    #region Private Methods
    private void SetPropertyChangeHandling()
    {
      if (WellGrid != null)
        WeakEventManager<WellGrid, PropertyChangedEventArgs>.AddHandler(WellGrid, "PropertyChanged", OnWellGridPropertyChanged);
    }

    /// <summary>
    /// Called when [well grid property changed].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
    /// <exception cref="System.ArgumentNullException">if e is null.</exception>
    private void OnWellGridPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e == null) throw new ArgumentNullException("e");

      if (e.PropertyName == "GridDimension")
      {
        if (_wellGrid != null)
        {
          // A GridDimension change raised by the model itself rebuilds points and headers, the
          // same as UpdateDiameterPointCount does.
          _wellPointArray = _wellGrid.GetPoints();
          
          SetOrUpdateHeaders(WellGrid.GridDimension, WellGrid.GridDimension);
        }
        else
        {
          // With no grid, an empty array gives an empty point list instead of failing in
          // CreatePoints.
          _wellPointArray = new WellPoint[0, 0];
        }
        
        CreatePoints();
        OnPropertyChanged(() => Points);
      }
      
      if (e.PropertyName == "Columns")
      {
        OnPropertyChanged(() => Columns);
      }
      
      if (e.PropertyName == "Rows")
      {
        OnPropertyChanged(() => Rows);
      }
    }
    #endregion
  }
}
