namespace Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// The row or column headers of a grid.
    /// </summary>
    public class HeaderSelectorViewModel : NotifyBase
    {
        /// <summary>Creates the selector of a grid's row or column headers.</summary>
        public HeaderSelectorViewModel(GridSelectorViewModel grid)
        {
            this.Grid = grid;
            this.Headers = new ObservableCollection<IHeaderViewModel>();
        }

        /// <summary>Gets the grid.</summary>
        public GridSelectorViewModel Grid { get; private set; }

        /// <summary>Gets the headers.</summary>
        public IList<IHeaderViewModel> Headers { get; private set; }

        /// <summary>Gets the headers whose items are all selected.</summary>
        public IList<IHeaderViewModel> SelectedHeaders
        {
            get { return this.Headers.Where(h => h.IsSelected).ToList(); }
        }

        /// <summary>Gets or sets whether the left button is down on a header.</summary>
        public bool LeftMouseButtonDown
        {
            get { return this.Get<bool>(); }
            set { this.Set(value); }
        }

        /// <summary>Gets or sets whether headers are being dragged over.</summary>
        public bool LeftMouseButtonSelecting
        {
            get { return this.Get<bool>(); }
            set { this.Set(value); }
        }

        /// <summary>Gets or sets whether the headers being selected are not adjacent.</summary>
        public bool NonAdjacentSelection
        {
            get { return this.Get<bool>(); }
            set { this.Set(value); }
        }
    }

    /// <summary>
    /// A row or column header.
    /// </summary>
    public class HeaderViewModel : DisposableViewModelBase, IHeaderViewModel
    {
        /// <summary>Creates the header.</summary>
        public HeaderViewModel(HeaderType type, int index, HeaderSelectorViewModel selector)
        {
            this.Type = type;
            this.Index = index;
            this.Selector = selector;
        }

        /// <summary>Gets whether the header heads a row or a column.</summary>
        public HeaderType Type { get; private set; }

        /// <summary>Gets the row or column index.</summary>
        public int Index { get; private set; }

        /// <summary>Gets the header text: a row letter or a column number.</summary>
        public string Text
        {
            get { return this.Type == HeaderType.Row ? SelectableItemViewModelBase.RowLetters(this.Index) : (this.Index + 1).ToString(); }
        }

        /// <summary>Gets the selector holding the header.</summary>
        public HeaderSelectorViewModel Selector { get; private set; }

        /// <summary>Gets or sets whether all items under the header are selected.</summary>
        public bool IsSelected
        {
            get { return this.Get<bool>(); }
            set { this.Set(value); }
        }

        /// <summary>Gets the items under the header.</summary>
        public virtual IEnumerable<ISelectableItem> HeaderItems
        {
            get { return this.Selector != null ? this.Selector.Grid.GetHeaderItems(this) : Enumerable.Empty<ISelectableItem>(); }
        }

        /// <summary>Gets whether any item under the header holds data.</summary>
        public bool HasData
        {
            get { return this.HeaderItems != null && this.HeaderItems.Any(i => i != null && i.HasData); }
        }

        /// <summary>Reads the header's items again.</summary>
        public virtual void SetOrUpdateHeaderItems()
        {
            this.OnPropertyChanged("HeaderItems");
            this.OnPropertyChanged("HasData");
        }
    }
}
