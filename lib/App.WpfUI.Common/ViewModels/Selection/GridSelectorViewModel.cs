namespace Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Input;
    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.UI.App.WpfUI.Common.Behaviours.Parameters;
    using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection.Arguments;

    /// <summary>
    /// A grid of selectable items: block selection by mouse, Ctrl for several blocks, row and column headers.
    /// </summary>
    public abstract class GridSelectorViewModel : ViewModelBase, ISelectableGrid, IViewModel
    {
        #region Fields

        /// <summary>Whether every item is selected.</summary>
        protected bool _isAllSelected;

        /// <summary>Whether the running selection was started from a header.</summary>
        protected bool _isSelectingFromHeader;

        private readonly RangeHandlingObservableCollection<ISelectableItem> selectedItems = new RangeHandlingObservableCollection<ISelectableItem>();
        private int selecting;
        private int horizontalSelectionSize;
        private int verticalSelectionSize;

        #endregion

        /// <summary>
        /// Creates the grid selector.
        /// </summary>
        protected GridSelectorViewModel(Guid viewId, bool useHeaders)
            : base(viewId)
        {
            this.Identifier = Guid.NewGuid();
            this.UseHeaders = useHeaders;
            this.RowHeaderSelector = new HeaderSelectorViewModel(this);
            this.ColumnHeaderSelector = new HeaderSelectorViewModel(this);
            this.SetMouseButtonCommand = new RelayCommand(this.SetMouseButton);
            this.SetEndItemCommand = new RelayCommand(o => this.SetEndItem(o as ISelectableItem));
        }

        /// <summary>Raised when the selection changed.</summary>
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>Raised when a selection change is complete.</summary>
        public event EventHandler<SelectionInformation> SelectorStateChanged;

        #region Properties

        /// <summary>Gets the grid's identity.</summary>
        public Guid Identifier { get; private set; }

        /// <summary>Gets the number of columns.</summary>
        public virtual int Columns
        {
            get { return this.ItemArray != null ? this.ItemArray.GetLength(0) : 0; }
        }

        /// <summary>Gets the number of rows.</summary>
        public virtual int Rows
        {
            get { return this.ItemArray != null ? this.ItemArray.GetLength(1) : 0; }
        }

        /// <summary>Gets every item.</summary>
        public virtual IList<ISelectableItem> Items
        {
            get { return this.ItemArray != null ? this.ItemArray.Cast<ISelectableItem>().Where(i => i != null).ToList() : new List<ISelectableItem>(); }
        }

        /// <summary>Gets the items by [column, row].</summary>
        public virtual ISelectableItem[,] ItemArray
        {
            get { return null; }
        }

        /// <summary>Gets the selected items.</summary>
        public IList<ISelectableItem> SelectedItems
        {
            get { return this.selectedItems; }
        }

        /// <summary>Gets whether the grid has headers.</summary>
        public bool UseHeaders { get; private set; }

        /// <summary>Gets whether the headers can be used.</summary>
        public virtual bool HeadersEnabled
        {
            get { return this.UseHeaders; }
        }

        /// <summary>Gets the row headers.</summary>
        public HeaderSelectorViewModel RowHeaderSelector { get; private set; }

        /// <summary>Gets the column headers.</summary>
        public HeaderSelectorViewModel ColumnHeaderSelector { get; private set; }

        /// <summary>Gets or sets the width of the selection.</summary>
        public virtual int HorizontalSelectionSize
        {
            get { return this.horizontalSelectionSize; }
            set { this.SetAndNotifyPropertyValue(ref this.horizontalSelectionSize, value, () => this.HorizontalSelectionSize); }
        }

        /// <summary>Gets or sets the height of the selection.</summary>
        public virtual int VerticalSelectionSize
        {
            get { return this.verticalSelectionSize; }
            set { this.SetAndNotifyPropertyValue(ref this.verticalSelectionSize, value, () => this.VerticalSelectionSize); }
        }

        /// <summary>Gets or sets whether every item is selected; setting selects all or clears.</summary>
        public bool IsAllSelected
        {
            get
            {
                return this._isAllSelected;
            }

            set
            {
                if (value)
                {
                    this.OnSelectAllStarting();
                    this.SetSelection(this.Items.Where(i => i != null && this.CanSelect(i)));
                    this.OnSelectAllEnding();
                }
                else
                {
                    this.ClearSelectionBase();
                }

                this.SetAndNotifyPropertyValue(ref this._isAllSelected, value, () => this.IsAllSelected);
            }
        }

        /// <summary>Gets or sets whether Ctrl is held.</summary>
        public bool IsCtrlPressed
        {
            get { return this.Get<bool>(); }
            set { this.Set(value); }
        }

        /// <summary>Gets or sets whether the left button is down on the grid.</summary>
        public bool LeftMouseButtonDown
        {
            get { return this.Get<bool>(); }
            set { this.Set(value); }
        }

        /// <summary>Gets or sets whether a selection is being dragged.</summary>
        public bool LeftMouseButtonSelecting
        {
            get { return this.Get<bool>(); }
            set { this.Set(value); }
        }

        /// <summary>Gets or sets whether the selection holds blocks that do not touch.</summary>
        public bool NonAdjacentSelection
        {
            get { return this.Get<bool>(); }
            set { this.Set(value); }
        }

        /// <summary>Gets the direction of the last block from its start item.</summary>
        public SelectionDirection SelectionDirection
        {
            get { return this.Get<SelectionDirection>(); }
            private set { this.Set(value); }
        }

        /// <summary>Gets the direction of the first block of the selection.</summary>
        public SelectionDirection StartingSelectionDirection
        {
            get { return this.Get<SelectionDirection>(); }
            private set { this.Set(value); }
        }

        /// <summary>Gets the command taking <see cref="MouseArguments"/>.</summary>
        public ICommand SetMouseButtonCommand { get; private set; }

        /// <summary>Gets the command taking the clicked item: selects it (with Ctrl, adds it).</summary>
        public ICommand SetEndItemCommand { get; private set; }

        #endregion

        #region Public methods

        /// <summary>Gets the item at a position, or null outside the grid.</summary>
        public ISelectableItem GetItem(int column, int row)
        {
            var array = this.ItemArray;
            if (array == null || column < 0 || row < 0 || column >= array.GetLength(0) || row >= array.GetLength(1))
            {
                return null;
            }

            return array[column, row];
        }

        /// <summary>Gets the items inside a block.</summary>
        public IList<ISelectableItem> GetItems(Rectangle block)
        {
            var result = new List<ISelectableItem>();
            for (var row = block.Top; row < block.Bottom; row++)
            {
                for (var column = block.Left; column < block.Right; column++)
                {
                    var item = this.GetItem(column, row);
                    if (item != null)
                    {
                        result.Add(item);
                    }
                }
            }

            return result;
        }

        /// <summary>Gets the items of a row or column header.</summary>
        public IEnumerable<ISelectableItem> GetHeaderItems(IHeaderViewModel header)
        {
            return header.Type == HeaderType.Row
                ? this.GetItems(new Rectangle(0, header.Index, this.Columns, 1))
                : this.GetItems(new Rectangle(header.Index, 0, 1, this.Rows));
        }

        /// <summary>Creates a header.</summary>
        public virtual HeaderViewModel CreateHeader(HeaderType type, int index, HeaderSelectorViewModel container)
        {
            return new HeaderViewModel(type, index, container);
        }

        /// <summary>Called when a header selection starts.</summary>
        public virtual void OnHeaderSelectionStarting(IHeaderViewModel startHeader, bool isCtrlPressed)
        {
            this._isSelectingFromHeader = true;
            this.IsCtrlPressed = isCtrlPressed;
        }

        /// <summary>Called when a header selection ends, once the headers' items are selected.</summary>
        public virtual void OnHeaderSelectionEnding(IList<IHeaderViewModel> headers, HeaderType headerType)
        {
        }

        /// <summary>
        /// Selects the items of a clicked header (with Ctrl, adds them) in blocks of the selection size along the header,
        /// each block only where <see cref="CanSelectBlock"/> allows it, between the header selection hooks.
        /// </summary>
        public void SelectHeader(IHeaderViewModel header, bool isCtrlPressed)
        {
            this.OnHeaderSelectionStarting(header, isCtrlPressed);
            var width = Math.Max(1, this.HorizontalSelectionSize);
            var height = Math.Max(1, this.VerticalSelectionSize);
            var isRow = header.Type == HeaderType.Row;
            var blocks = new List<Rectangle>();
            for (var i = 0; i < (isRow ? this.Columns : this.Rows); i += isRow ? width : height)
            {
                blocks.Add(isRow ? new Rectangle(i, header.Index, width, height) : new Rectangle(header.Index, i, width, height));
            }

            this.SelectBlocks(blocks.Where(this.CanSelectBlock).ToList(), isCtrlPressed);
            this._isSelectingFromHeader = false;
            var selector = isRow ? this.RowHeaderSelector : this.ColumnHeaderSelector;
            this.OnHeaderSelectionEnding(selector.SelectedHeaders, header.Type);
        }

        /// <summary>Selects exactly the given items.</summary>
        public void SetSelection(IEnumerable<ISelectableItem> items)
        {
            try
            {
                this.StartSelecting();
                this.selectedItems.Clear();
                this.RemoveSelectionBlocksFromItems();
                foreach (var item in items.Where(i => i != null && this.CanSelect(i)).Distinct().ToList())
                {
                    item.SelectionBlock = new Rectangle(item.Column, item.Row, 1, 1);
                    this.selectedItems.Add(item);
                }

                this.UpdateSelectionBlockCount();
                this.UpdateSelection();
                this.UpdateIsSelectedValues();
                this.NotifySelectionChanged();
            }
            finally
            {
                this.EndSelecting();
            }
        }

        /// <summary>Sets the selection size, e.g. that of the clipboard's content.</summary>
        public void UpdateSelectionSize(Size size)
        {
            this.HorizontalSelectionSize = size.Width;
            this.VerticalSelectionSize = size.Height;
        }

        /// <summary>Follows a key going down or up (Ctrl).</summary>
        public void KeyPressUpdate(KeyPressParameter parameter)
        {
            if (parameter != null && (parameter.Key == Key.LeftCtrl || parameter.Key == Key.RightCtrl))
            {
                this.IsCtrlPressed = parameter.IsDown;
            }
        }

        #endregion

        #region Protected methods

        /// <summary>Sets up the headers for a grid size.</summary>
        protected void SetOrUpdateHeaders(int columns, int rows)
        {
            this.Fill(this.ColumnHeaderSelector, HeaderType.Column, columns);
            this.Fill(this.RowHeaderSelector, HeaderType.Row, rows);
        }

        /// <summary>Lays the items out by [column, row].</summary>
        protected ISelectableItem[,] CreateItemArray(IEnumerable<ISelectableItem> items)
        {
            var array = new ISelectableItem[this.Columns, this.Rows];
            foreach (var item in items.Where(i => i != null && i.Column < this.Columns && i.Row < this.Rows))
            {
                array[item.Column, item.Row] = item;
            }

            return array;
        }

        /// <summary>Whether an item may be selected.</summary>
        protected virtual bool CanSelect(ISelectableItem item)
        {
            return item != null;
        }

        /// <summary>Whether a block may be selected.</summary>
        protected virtual bool CanSelectBlock(Rectangle block)
        {
            return block.Left >= 0 && block.Top >= 0 && block.Right <= this.Columns && block.Bottom <= this.Rows;
        }

        /// <summary>Called when a block selection starts.</summary>
        protected virtual void OnSelectionStarting(ISelectableItem startItem, bool ctrlPressed)
        {
        }

        /// <summary>Called when a block selection ends.</summary>
        protected virtual void OnSelectionEnding(ISelectableItem endItem)
        {
        }

        /// <summary>Called before all items are selected.</summary>
        protected virtual void OnSelectAllStarting()
        {
        }

        /// <summary>Called after all items are selected.</summary>
        protected virtual void OnSelectAllEnding()
        {
        }

        /// <summary>Called when the selected items changed.</summary>
        protected virtual void OnSelectionChanged(IList<ISelectableItem> selection)
        {
        }

        /// <summary>Called once a selection is complete.</summary>
        protected virtual void OnNotifySelectionChange(IList<ISelectableItem> selection)
        {
        }

        /// <summary>Begins a selection change; changes nest.</summary>
        protected void StartSelecting()
        {
            this.selecting++;
        }

        /// <summary>Ends a selection change; the outermost end reports the completed selection.</summary>
        protected void EndSelecting()
        {
            if (this.selecting > 0 && --this.selecting == 0)
            {
                this.OnNotifySelectionChange(this.SelectedItems.ToList());
                var handler = this.SelectorStateChanged;
                if (handler != null)
                {
                    handler(this, new SelectionInformation { Selector = this, ViewId = this.ViewId });
                }
            }
        }

        /// <summary>Reports the changed selection.</summary>
        protected void NotifySelectionChanged()
        {
            this.OnSelectionChanged(this.SelectedItems.ToList());
            var handler = this.SelectionChanged;
            if (handler != null)
            {
                handler(this, new SelectionChangedEventArgs { SelectorIdentifier = this.Identifier });
            }

            this.OnPropertyChanged("SelectedItems");
        }

        /// <summary>Clears the selection.</summary>
        protected void ClearSelectionBase()
        {
            try
            {
                this.StartSelecting();
                this.selectedItems.Clear();
                this.RemoveSelectionBlocksFromItems();
                this.UpdateSelectionBlockCount();
                this.UpdateSelection();
                this.UpdateIsSelectedValues();
                this.SetAndNotifyPropertyValue(ref this._isAllSelected, false, () => this.IsAllSelected);
                this.NotifySelectionChanged();
            }
            finally
            {
                this.EndSelecting();
            }
        }

        /// <summary>Drops the selection blocks of every item.</summary>
        protected void RemoveSelectionBlocksFromItems()
        {
            foreach (var item in this.Items.Where(i => i != null))
            {
                item.SelectionBlock = Rectangle.Empty;
            }
        }

        /// <summary>Drops the selection blocks of items no longer selected.</summary>
        protected void RemoveUnwantedSelectionBlocks()
        {
            var selected = new HashSet<ISelectableItem>(this.SelectedItems);
            foreach (var item in this.Items.Where(i => i != null && !selected.Contains(i)))
            {
                item.SelectionBlock = Rectangle.Empty;
            }
        }

        /// <summary>Finds whether the selection blocks lie apart (<see cref="NonAdjacentSelection"/>).</summary>
        protected void UpdateSelectionBlockCount()
        {
            var blocks = this.SelectedItems.Select(i => i.SelectionBlock).Distinct().ToList();
            this.NonAdjacentSelection = blocks.Count > 1 && blocks.Any(b => !blocks.Any(o => o != b && Rectangle.Inflate(o, 1, 1).IntersectsWith(b)));
        }

        /// <summary>Tells the bindings that the selection size may read otherwise now; the size itself is the one <see cref="UpdateSelectionSize"/> set.</summary>
        protected void UpdateSelection()
        {
            this.OnPropertyChanged("HorizontalSelectionSize");
            this.OnPropertyChanged("VerticalSelectionSize");
        }

        /// <summary>Sets IsSelected of every item and header from the selection.</summary>
        protected void UpdateIsSelectedValues()
        {
            var selected = new HashSet<ISelectableItem>(this.SelectedItems);
            foreach (var item in this.Items.Where(i => i != null))
            {
                item.IsSelected = selected.Contains(item);
            }

            this.UpdateHeaderSelections();
        }

        /// <summary>Marks the headers whose items are all selected.</summary>
        protected void UpdateHeaderSelections()
        {
            foreach (var header in this.RowHeaderSelector.Headers.Concat(this.ColumnHeaderSelector.Headers))
            {
                var items = this.GetHeaderItems(header).Where(this.CanSelect).ToList();
                header.IsSelected = items.Count > 0 && items.All(i => i.IsSelected);
            }
        }

        /// <summary>Releases the headers.</summary>
        protected override void Dispose(bool disposing)
        {
            if (!this._disposed && disposing)
            {
                foreach (var header in this.RowHeaderSelector.Headers.Concat(this.ColumnHeaderSelector.Headers).OfType<IDisposable>())
                {
                    header.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Private methods

        private void Fill(HeaderSelectorViewModel selector, HeaderType type, int count)
        {
            foreach (var header in selector.Headers.OfType<IDisposable>())
            {
                header.Dispose();
            }

            selector.Headers.Clear();
            if (!this.UseHeaders)
            {
                return;
            }

            for (var i = 0; i < count; i++)
            {
                selector.Headers.Add(this.CreateHeader(type, i, selector));
            }
        }

        private void SetMouseButton(object parameter)
        {
            var arguments = parameter as MouseArguments;
            if (arguments == null || arguments.Button != MouseButton.Left)
            {
                return;
            }

            this.IsCtrlPressed = arguments.IsCtrlPressed;
            this.LeftMouseButtonDown = arguments.State == MouseButtonState.Pressed;
            if (!this.LeftMouseButtonDown)
            {
                this.LeftMouseButtonSelecting = false;
            }
        }

        private void SetEndItem(ISelectableItem endItem)
        {
            if (endItem == null)
            {
                return;
            }

            this.LeftMouseButtonSelecting = false;
            var ctrl = this.IsCtrlPressed;
            this.OnSelectionStarting(endItem, ctrl);
            var block = new Rectangle(endItem.Column, endItem.Row, Math.Max(1, this.HorizontalSelectionSize), Math.Max(1, this.VerticalSelectionSize));
            if (!this.CanSelectBlock(block))
            {
                this.OnSelectionEnding(endItem);
                return;
            }

            this.SelectBlocks(new[] { block }, ctrl);
            this.OnSelectionEnding(endItem);
        }

        private void SelectBlocks(IList<Rectangle> blocks, bool ctrl)
        {
            try
            {
                this.StartSelecting();
                this.SelectionDirection = SelectionDirection.BottomRight;
                if (!ctrl || this.SelectedItems.Count == 0)
                {
                    this.StartingSelectionDirection = SelectionDirection.BottomRight;
                    this.selectedItems.Clear();
                }

                foreach (var block in blocks)
                {
                    foreach (var item in this.GetItems(block).Where(this.CanSelect))
                    {
                        item.SelectionBlock = block;
                        if (!this.selectedItems.Contains(item))
                        {
                            this.selectedItems.Add(item);
                        }
                    }
                }

                this.RemoveUnwantedSelectionBlocks();
                this.UpdateSelectionBlockCount();
                this.UpdateSelection();
                this.UpdateIsSelectedValues();
                this.SetAndNotifyPropertyValue(ref this._isAllSelected, this.SelectedItems.Count == this.Items.Count(i => i != null && this.CanSelect(i)), () => this.IsAllSelected);
                this.NotifySelectionChanged();
            }
            finally
            {
                this.EndSelecting();
            }
        }

        #endregion
    }
}
