namespace Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using Brimerel.MIP.Platform.Domain;

    /// <summary>
    /// A grid of items that can be looked up by position.
    /// </summary>
    public interface ISelectable : INotifyPropertyChanged
    {
        /// <summary>Gets the number of columns.</summary>
        int Columns { get; }

        /// <summary>Gets the number of rows.</summary>
        int Rows { get; }

        /// <summary>Gets the item at a position, or null outside the grid.</summary>
        ISelectableItem GetItem(int column, int row);
    }

    /// <summary>
    /// A selectable grid with headers.
    /// </summary>
    public interface ISelectableGrid : ISelectable
    {
        /// <summary>Gets the grid's identity.</summary>
        Guid Identifier { get; }

        /// <summary>Gets the selected items.</summary>
        IList<ISelectableItem> SelectedItems { get; }

        /// <summary>Gets the items by [column, row].</summary>
        ISelectableItem[,] ItemArray { get; }

        /// <summary>Gets the direction of the last selected block.</summary>
        SelectionDirection SelectionDirection { get; }

        /// <summary>Gets the items of a row or column header.</summary>
        IEnumerable<ISelectableItem> GetHeaderItems(IHeaderViewModel header);
    }

    /// <summary>
    /// Marks the view models of plate layouts and their parts.
    /// </summary>
    public interface IViewModel
    {
    }

    /// <summary>
    /// An item of a selectable grid.
    /// </summary>
    public interface ISelectableItem : INotifyPropertyChanged
    {
        /// <summary>Gets the zero-based row.</summary>
        int Row { get; }

        /// <summary>Gets the zero-based column.</summary>
        int Column { get; }

        /// <summary>Gets the index in the grid.</summary>
        int Index { get; }

        /// <summary>Gets the coordinate text, e.g. "A1".</summary>
        string Coordinates { get; }

        /// <summary>Gets whether the item holds data.</summary>
        bool HasData { get; }

        /// <summary>Gets or sets whether the item is selected.</summary>
        bool IsSelected { get; set; }

        /// <summary>Gets or sets the selection block the item belongs to.</summary>
        Rectangle SelectionBlock { get; set; }

        /// <summary>Gets the grid holding the item.</summary>
        ISelectableGrid Container { get; }

        /// <summary>Gets the well coordinate of the item.</summary>
        WellCoordinate GetCoordinates();

        /// <summary>Whether the item lies inside the block.</summary>
        bool IsInsideSelectionBlock(Rectangle block);

        /// <summary>Tells the item that a neighbour's selection changed.</summary>
        void NotifyNearestChange();
    }

    /// <summary>
    /// A row or column header.
    /// </summary>
    public interface IHeaderViewModel
    {
        /// <summary>Gets whether the header is a row or a column header.</summary>
        HeaderType Type { get; }

        /// <summary>Gets the row or column index.</summary>
        int Index { get; }

        /// <summary>Gets or sets whether all items under the header are selected.</summary>
        bool IsSelected { get; set; }

        /// <summary>Reads the header's items again.</summary>
        void SetOrUpdateHeaderItems();
    }

    /// <summary>
    /// Whether a header heads a row or a column.
    /// </summary>
    public enum HeaderType
    {
        /// <summary>A row header.</summary>
        Row,

        /// <summary>A column header.</summary>
        Column
    }

    /// <summary>
    /// The direction a selection was dragged in, from its start item.
    /// </summary>
    [Flags]
    public enum SelectionDirection
    {
        /// <summary>No direction.</summary>
        None = 0,

        /// <summary>Up and to the left.</summary>
        TopLeft = 1,

        /// <summary>Up and to the right.</summary>
        TopRight = 2,

        /// <summary>Down and to the left.</summary>
        BottomLeft = 4,

        /// <summary>Down and to the right.</summary>
        BottomRight = 8,

        /// <summary>A column, top to bottom.</summary>
        LeftTopVertical = 16,

        /// <summary>A row, left to right.</summary>
        RightBottomHorizontal = 32
    }

    /// <summary>
    /// Names the grid whose selection changed.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        /// <summary>Gets or sets the grid's identity.</summary>
        public Guid SelectorIdentifier { get; set; }
    }

    /// <summary>
    /// A grid's selection state, for listeners in the same view.
    /// </summary>
    public class SelectionInformation : EventArgs
    {
        /// <summary>Gets or sets the grid.</summary>
        public ISelectable Selector { get; set; }

        /// <summary>Gets or sets the view id.</summary>
        public Guid ViewId { get; set; }
    }
}
