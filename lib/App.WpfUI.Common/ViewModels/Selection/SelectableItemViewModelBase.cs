namespace Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection
{
    using System;
    using System.Drawing;
    using Brimerel.MIP.Platform.Domain;

    /// <summary>
    /// An item at a row and column of a selectable grid.
    /// </summary>
    public abstract class SelectableItemViewModelBase : DisposableViewModelBase, ISelectableItem, IEquatable<ISelectableItem>
    {
        /// <summary>
        /// Orders items by their index.
        /// </summary>
        public static readonly Func<ISelectableItem, int> KeySelector = i => i != null ? i.Index : -1;

        /// <summary>
        /// Creates the item.
        /// </summary>
        protected SelectableItemViewModelBase(ISelectable container, int row, int column, int index, Guid viewId)
        {
            this.Container = container as ISelectableGrid;
            this.Row = row;
            this.Column = column;
            this.Index = index;
            this.ViewId = viewId;
        }

        /// <summary>Gets the grid holding the item.</summary>
        public ISelectableGrid Container { get; private set; }

        /// <summary>Gets the id of the view.</summary>
        public Guid ViewId { get; private set; }

        /// <summary>Gets the zero-based row.</summary>
        public int Row { get; private set; }

        /// <summary>Gets the zero-based column.</summary>
        public int Column { get; private set; }

        /// <summary>Gets the index in the grid.</summary>
        public int Index { get; private set; }

        /// <summary>Gets the coordinate text: row letter(s) and column number, e.g. "A1".</summary>
        public string Coordinates
        {
            get { return RowLetters(this.Row) + (this.Column + 1); }
        }

        /// <summary>Gets whether the item holds data.</summary>
        public virtual bool HasData
        {
            get { return true; }
        }

        /// <summary>Gets or sets whether the item is selected.</summary>
        public bool IsSelected
        {
            get { return this.Get<bool>(); }
            set { this.Set(value); }
        }

        /// <summary>Gets or sets the selection block the item belongs to.</summary>
        public Rectangle SelectionBlock
        {
            get
            {
                return this.Get<Rectangle>();
            }

            set
            {
                if (this.Set(value))
                {
                    this.NotifyNearestChange();
                }
            }
        }

        /// <summary>Gets whether the right border of the selection block runs along this item.</summary>
        public virtual bool RightBorderVisible
        {
            get { return this.IsSelected && this.Column == this.SelectionBlock.Right - 1; }
        }

        /// <summary>Gets whether the left border of the selection block runs along this item.</summary>
        public virtual bool LeftBorderVisible
        {
            get { return this.IsSelected && this.Column == this.SelectionBlock.Left; }
        }

        /// <summary>Gets whether the top border of the selection block runs along this item.</summary>
        public virtual bool TopBorderVisible
        {
            get { return this.IsSelected && this.Row == this.SelectionBlock.Top; }
        }

        /// <summary>Gets whether the bottom border of the selection block runs along this item.</summary>
        public virtual bool BottomBorderVisible
        {
            get { return this.IsSelected && this.Row == this.SelectionBlock.Bottom - 1; }
        }

        /// <summary>Gets the well coordinate (X column, Y row).</summary>
        public WellCoordinate GetCoordinates()
        {
            return new WellCoordinate(this.Column, this.Row);
        }

        /// <summary>Whether the item lies inside the block.</summary>
        public virtual bool IsInsideSelectionBlock(Rectangle block)
        {
            return block.Contains(this.Column, this.Row);
        }

        /// <summary>Tells the bindings that the borders may have changed.</summary>
        public virtual void NotifyNearestChange()
        {
            this.OnPropertyChanged("RightBorderVisible");
            this.OnPropertyChanged("LeftBorderVisible");
            this.OnPropertyChanged("TopBorderVisible");
            this.OnPropertyChanged("BottomBorderVisible");
        }

        /// <summary>Whether both items are the same position of the same grid.</summary>
        public virtual bool Equals(ISelectableItem other)
        {
            return other != null && ReferenceEquals(other.Container, this.Container) && other.Index == this.Index;
        }

        /// <summary>The letters of a zero-based row: A..Z, AA, AB, ...</summary>
        internal static string RowLetters(int row)
        {
            var letters = string.Empty;
            for (var r = row + 1; r > 0; r = (r - 1) / 26)
            {
                letters = (char)('A' + ((r - 1) % 26)) + letters;
            }

            return letters;
        }

        /// <summary>Moves the item to another index.</summary>
        protected void UpdateIndex(int index)
        {
            this.Index = index;
            this.OnPropertyChanged("Index");
        }

        /// <summary>Moves the item to another column and row.</summary>
        protected void UpdatePosition(int column, int row)
        {
            this.Row = row;
            this.Column = column;
            this.OnPropertyChanged("Row");
            this.OnPropertyChanged("Column");
            this.OnPropertyChanged("Coordinates");
        }
    }
}
