// Stand-in for DevExpress.Xpf.Grid.GridControl: a WPF ListView that shows its ItemsSource in its Columns, groups by the
// columns' GroupIndex (with custom group comparison, group texts and group summaries), sorts on header clicks, shows
// row details, opens the view's context menus, copies and prints rows, and saves and restores its column layout as XML text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using DevExpress.Data;
using DevExpress.Xpf.Bars;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// A data grid.
    /// </summary>
    public class GridControl : ListView
    {
        #region Fields

        /// <summary>The source of generated columns: one column per item.</summary>
        public static readonly DependencyProperty ColumnsSourceProperty = DependencyProperty.Register(
            "ColumnsSource", typeof(IEnumerable), typeof(GridControl), new PropertyMetadata(null, (d, e) => ((GridControl)d).GenerateColumns()));

        /// <summary>The template of a generated column: a <see cref="GridColumn"/> whose data context is the source item.</summary>
        public static readonly DependencyProperty ColumnGeneratorTemplateProperty = DependencyProperty.Register(
            "ColumnGeneratorTemplate", typeof(DataTemplate), typeof(GridControl), new PropertyMetadata(null, (d, e) => ((GridControl)d).GenerateColumns()));

        /// <summary>A list kept equal to the selected rows, for a binding to a view model's collection.</summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
            "SelectedItems", typeof(IList), typeof(GridControl), new PropertyMetadata(null));

        /// <summary>The detail grid shown under an expanded row.</summary>
        public static readonly DependencyProperty DetailDescriptorProperty = DependencyProperty.Register("DetailDescriptor", typeof(DataControlDetailDescriptor), typeof(GridControl));

        /// <summary>Raised after a header click sorted the rows.</summary>
        public static readonly RoutedEvent EndSortingEvent = EventManager.RegisterRoutedEvent("EndSorting", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(GridControl));

        /// <summary>Raised after the grouping columns changed.</summary>
        public static readonly RoutedEvent EndGroupingEvent = EventManager.RegisterRoutedEvent("EndGrouping", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(GridControl));

        private readonly Dictionary<GridViewColumn, GridColumn> shown = new Dictionary<GridViewColumn, GridColumn>();
        private readonly Dictionary<object, RowData> rows = new Dictionary<object, RowData>();
        private readonly HashSet<object> expanded = new HashSet<object>();
        private readonly List<object> adopted = new List<object>();
        private GridColumn sortColumn;
        private bool sortDescending;
        private int updateLocks;
        private bool rebuilding;

        #endregion

        /// <summary>
        /// The selected rows: the bound list where one is set, else the list's own selection.
        /// </summary>
        public new IList SelectedItems
        {
            get { return (IList)this.GetValue(SelectedItemsProperty) ?? base.SelectedItems; }
            set { this.SetValue(SelectedItemsProperty, value); }
        }

        /// <summary>
        /// Creates the grid with a table view.
        /// </summary>
        public GridControl()
        {
            this.Columns = new ObservableCollection<GridColumn>();
            this.Columns.CollectionChanged += (s, e) => this.OnColumnsChanged();
            this.GroupSummary = new ObservableCollection<GridSummaryItem>();
            this.GroupSummarySortInfo = new ObservableCollection<GridGroupSummarySortInfo>();
            this.GroupSummarySortInfo.CollectionChanged += (s, e) => this.ApplySort();
            this.SelectionMode = SelectionMode.Extended;
            // The bound list is only updated from the grid's own selection, so items added to or
            // removed from the bound list are never read back as selected rows; DevExpress also
            // selects rows when the bound collection changes. Setting the property does not seed
            // or clear the list either.
            this.SelectionChanged += (s, e) =>
            {
                var bound = (IList)this.GetValue(SelectedItemsProperty);
                if (bound != null)
                {
                    foreach (var row in e.RemovedItems)
                    {
                        bound.Remove(row);
                    }

                    foreach (var row in e.AddedItems)
                    {
                        bound.Add(row);
                    }
                }
            };
            this.View = new TableView();
            var header = new FrameworkElementFactory(typeof(TextBlock));
            header.SetBinding(TextBlock.TextProperty, new Binding { Converter = new FuncConverter(g => this.GroupHeader((CollectionViewGroup)g)) });
            header.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            header.SetValue(TextBlock.MarginProperty, new Thickness(2, 4, 2, 2));
            this.GroupStyle.Add(new GroupStyle { HeaderTemplate = new DataTemplate { VisualTree = header } });
            this.Loaded += (s, e) => this.OnLoaded(s, e);
            this.SizeChanged += (s, e) => this.FitWidths();
            this.AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(this.OnHeaderClick));
        }

        #region Events

        /// <summary>Compares two rows' values when grouping; a handler sets Result and Handled.</summary>
        public event EventHandler<CustomColumnSortEventArgs> CustomColumnGroup;

        /// <summary>Asks for a group header's text.</summary>
        public event EventHandler<CustomGroupDisplayTextEventArgs> CustomGroupDisplayText;

        /// <summary>Computes a custom summary step by step.</summary>
        public event EventHandler<CustomSummaryEventArgs> CustomSummary;

        /// <summary>Raised before selected rows are copied; a handler may copy them itself.</summary>
        public event EventHandler<CopyingToClipboardEventArgs> CopyingToClipboard;

        /// <summary>Raised after a header click sorted the rows.</summary>
        public event RoutedEventHandler EndSorting
        {
            add { this.AddHandler(EndSortingEvent, value); }
            remove { this.RemoveHandler(EndSortingEvent, value); }
        }

        /// <summary>Raised after the grouping columns changed.</summary>
        public event RoutedEventHandler EndGrouping
        {
            add { this.AddHandler(EndGroupingEvent, value); }
            remove { this.RemoveHandler(EndGroupingEvent, value); }
        }

        #endregion

        #region Properties

        /// <summary>The columns.</summary>
        public ObservableCollection<GridColumn> Columns { get; }

        /// <summary>The source of generated columns.</summary>
        public IEnumerable ColumnsSource
        {
            get { return (IEnumerable)this.GetValue(ColumnsSourceProperty); }
            set { this.SetValue(ColumnsSourceProperty, value); }
        }

        /// <summary>The template of a generated column.</summary>
        public DataTemplate ColumnGeneratorTemplate
        {
            get { return (DataTemplate)this.GetValue(ColumnGeneratorTemplateProperty); }
            set { this.SetValue(ColumnGeneratorTemplateProperty, value); }
        }

        /// <summary>The detail grid shown under an expanded row.</summary>
        public DataControlDetailDescriptor DetailDescriptor
        {
            get { return (DataControlDetailDescriptor)this.GetValue(DetailDescriptorProperty); }
            set { this.SetValue(DetailDescriptorProperty, value); }
        }

        /// <summary>The summaries shown in group headers.</summary>
        public ObservableCollection<GridSummaryItem> GroupSummary { get; }

        /// <summary>Orders groups by their summaries.</summary>
        public ObservableCollection<GridGroupSummarySortInfo> GroupSummarySortInfo { get; }

        /// <summary>Whether copied rows start with a header line.</summary>
        public ClipboardCopyMode ClipboardCopyMode { get; set; }

        /// <summary>The grid itself, which refreshes its rows.</summary>
        public GridControl DataController
        {
            get { return this; }
        }

        /// <summary>The number of shown rows.</summary>
        public int VisibleRowCount
        {
            // Items.Count counts data rows only, so group rows are left out here, unlike
            // DevExpress, where VisibleRowCount also counts group rows.
            get { return this.Items.Count; }
        }

        /// <summary>The items, the columns and the menu items, so that these inherit the data context and resources.</summary>
        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new List<object>(this.adopted);
                var items = base.LogicalChildren;
                while (items != null && items.MoveNext())
                {
                    children.Add(items.Current);
                }

                return children.GetEnumerator();
            }
        }

        private IList<GridColumn> Grouped
        {
            get { return this.Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex).ToList(); }
        }

        #endregion

        #region Public methods

        /// <summary>Stops layout updates until <see cref="EndDataUpdate"/>.</summary>
        public void BeginDataUpdate()
        {
            this.updateLocks++;
        }

        /// <summary>Ends a <see cref="BeginDataUpdate"/> and lays the columns out.</summary>
        public void EndDataUpdate()
        {
            if (--this.updateLocks <= 0)
            {
                this.updateLocks = 0;
                this.Rebuild();
            }
        }

        /// <summary>Re-reads, re-sorts and re-groups the rows.</summary>
        public void RefreshData()
        {
            this.Items.Refresh();
        }

        /// <summary>The item at an index of the source list.</summary>
        public object GetRowByListIndex(int listSourceRowIndex)
        {
            return this.ItemsSource == null ? null : this.ItemsSource.Cast<object>().ElementAtOrDefault(listSourceRowIndex);
        }

        /// <summary>The grouping level of a row: a group row's level, or the number of grouping levels for a data row.</summary>
        public int GetRowLevelByRowHandle(int rowHandle)
        {
            // In this stub a negative handle stands for a grouping level (-1 is level 0, -2 is
            // level 1), matching the RowHandle that GroupText passes. In DevExpress, group rows
            // get their own sequential negative handles, whatever their level.
            return rowHandle < 0 ? -rowHandle - 1 : this.Items.GroupDescriptions.Count;
        }

        /// <summary>Shows the detail of the row with a handle.</summary>
        public void ExpandMasterRow(int rowHandle)
        {
            this.SetExpanded(rowHandle, true);
        }

        /// <summary>Copies the selected rows' shown values to the clipboard as tab-separated text.</summary>
        public void CopySelectedItemsToClipboard()
        {
            var e = new CopyingToClipboardEventArgs();
            if (this.CopyingToClipboard != null)
            {
                this.CopyingToClipboard(this, e);
            }

            if (!e.Handled)
            {
                var text = new StringBuilder();
                // Members.Get returns cell values that are turned into text with Convert.ToString,
                // so column display formats and cell templates do not affect the copied text.
                // DevExpress copies the cells' display text.
                foreach (var line in this.TextLines(this.SelectedItems, this.ClipboardCopyMode != ClipboardCopyMode.ExcludeHeader))
                {
                    text.AppendLine(string.Join("\t", line));
                }

                Clipboard.SetText(text.ToString());
            }
        }

        /// <summary>Writes the columns' layout and the sort as XML text.</summary>
        public void SaveLayoutToStream(Stream stream)
        {
            foreach (var pair in this.shown.ToList())
            {
                pair.Value.Width = pair.Key.ActualWidth > 0 ? pair.Key.ActualWidth : pair.Key.Width;
            }

            // The XML uses this stub's own element names and carries only these attributes. A
            // layout saved by DevExpress, which uses its own serializer format, has no Column
            // elements at the root, so restoring it here changes nothing.
            new XElement(
                "GridLayout",
                new XAttribute("SortField", this.sortColumn == null ? string.Empty : this.sortColumn.FieldName ?? string.Empty),
                new XAttribute("SortDescending", this.sortDescending),
                this.Columns.Select(c => new XElement(
                    "Column",
                    new XAttribute("FieldName", c.FieldName ?? string.Empty),
                    new XAttribute("Visible", c.Visible),
                    new XAttribute("VisibleIndex", c.VisibleIndex),
                    new XAttribute("GroupIndex", c.GroupIndex),
                    new XAttribute("Width", c.Width),
                    new XAttribute("Fixed", c.Fixed)))).Save(stream);
        }

        /// <summary>Applies a layout written by <see cref="SaveLayoutToStream"/> to the columns of the same field names; other text is ignored.</summary>
        public void RestoreLayoutFromStream(Stream stream)
        {
            XElement root;
            try
            {
                root = XElement.Load(stream);
            }
            catch (XmlException)
            {
                return;
            }

            this.BeginDataUpdate();
            foreach (var element in root.Elements("Column"))
            {
                var column = this.Columns.FirstOrDefault(c => (c.FieldName ?? string.Empty) == (string)element.Attribute("FieldName"));
                if (column != null)
                {
                    column.Visible = (bool?)element.Attribute("Visible") ?? column.Visible;
                    column.VisibleIndex = (int?)element.Attribute("VisibleIndex") ?? column.VisibleIndex;
                    column.GroupIndex = (int?)element.Attribute("GroupIndex") ?? column.GroupIndex;
                    column.Width = (double?)element.Attribute("Width") ?? column.Width;
                    FixedStyle style;
                    if (Enum.TryParse((string)element.Attribute("Fixed"), out style))
                    {
                        column.Fixed = style;
                    }
                }
            }

            var sortField = (string)root.Attribute("SortField");
            this.sortColumn = string.IsNullOrEmpty(sortField) ? null : this.Columns.FirstOrDefault(c => c.FieldName == sortField);
            this.sortDescending = (bool?)root.Attribute("SortDescending") == true;
            this.EndDataUpdate();
            this.ApplySort();
        }

        #endregion

        #region Internal and protected methods

        internal void CollapseMasterRow(int rowHandle)
        {
            this.SetExpanded(rowHandle, false);
        }

        internal GridControl Clone()
        {
            var grid = new GridControl { DetailDescriptor = this.DetailDescriptor, MaxHeight = this.MaxHeight };
            var view = this.View as TableView;
            if (view != null)
            {
                grid.View = new TableView(view);
            }

            foreach (var c in this.Columns)
            {
                grid.Columns.Add(new GridColumn { FieldName = c.FieldName, Header = c.Header, Visible = c.Visible, VisibleIndex = c.VisibleIndex, GroupIndex = c.GroupIndex, Width = c.Width, Fixed = c.Fixed, AllowSorting = c.AllowSorting, CellTemplate = c.CellTemplate });
            }

            return grid;
        }

        internal IEnumerable<string[]> TextLines(IEnumerable items, bool header)
        {
            var view = this.View as TableView;
            var columns = view == null ? new GridColumn[0] : view.VisibleColumns;
            if (header)
            {
                yield return columns.Select(c => Convert.ToString(c.Header ?? c.FieldName)).ToArray();
            }

            foreach (var item in items)
            {
                yield return columns.Select(c => Convert.ToString(Members.Get(item, c.FieldName))).ToArray();
            }
        }

        internal void OnColumnChanged(GridColumn column, DependencyProperty property)
        {
            var view = this.shown.FirstOrDefault(p => p.Value == column).Key;
            if (property == BaseColumn.WidthProperty && view != null)
            {
                view.Width = column.Width;
            }
            else if (property != BaseColumn.WidthProperty)
            {
                this.Rebuild();
            }
        }

        /// <summary>
        /// Runs when the grid is loaded; lays the columns out.
        /// </summary>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Rebuild();
        }

        /// <summary>
        /// Links a new view to the grid.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ViewProperty && e.NewValue is TableView)
            {
                ((TableView)e.NewValue).DataControl = this;
                this.Rebuild();
            }
        }

        /// <summary>
        /// Forgets the old rows and sorts and groups the new ones.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            this.rows.Clear();
            this.expanded.Clear();
            this.ApplySort();
        }

        /// <summary>
        /// Gives a row the detail area when a detail descriptor is set.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var container = element as ListViewItem;
            if (container == null || this.DetailDescriptor == null)
            {
                return;
            }

            var row = new FrameworkElementFactory(typeof(GridViewRowPresenter));
            row.SetValue(GridViewRowPresenter.ColumnsProperty, new TemplateBindingExtension(GridView.ColumnCollectionProperty));
            row.SetValue(GridViewRowPresenter.ContentProperty, new TemplateBindingExtension(ContentControl.ContentProperty));
            var detail = new FrameworkElementFactory(typeof(ContentPresenter), "Detail");
            detail.SetValue(MarginProperty, new Thickness(24, 2, 2, 6));
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.AppendChild(row);
            panel.AppendChild(detail);
            var border = new FrameworkElementFactory(typeof(Border), "Border");
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.AppendChild(panel);
            var template = new ControlTemplate(typeof(ListViewItem)) { VisualTree = border };
            var selected = new Trigger { Property = ListBoxItem.IsSelectedProperty, Value = true };
            selected.Setters.Add(new Setter(Border.BackgroundProperty, SystemColors.HighlightBrush, "Border"));
            template.Triggers.Add(selected);
            // A row's detail appears only through ExpandMasterRow, since no expand button is
            // placed in the row. DevExpress master rows show their own expand and collapse
            // buttons.
            container.Template = template;
            container.ApplyTemplate();
            this.ShowDetail(container, item);
        }

        /// <summary>
        /// Opens the view's cell or column menu after a right click, raising ShowGridMenu first.
        /// </summary>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            var view = this.View as TableView;
            var header = Find<GridViewColumnHeader>(e.OriginalSource as DependencyObject);
            var cell = Find<GridCellContentPresenter>(e.OriginalSource as DependencyObject);
            GridColumn column;
            GridMenuEventArgs args;
            if (e.Handled || view == null || Find<GridControl>(e.OriginalSource as DependencyObject) != this)
            {
                return;
            }

            if (header != null && header.Column != null && this.shown.TryGetValue(header.Column, out column))
            {
                args = new GridMenuEventArgs { MenuType = GridMenuType.Column, MenuInfo = new GridMenuInfo { Column = column }, TargetElement = header, Items = view.ColumnMenuCustomizations };
            }
            else if (cell != null)
            {
                args = new GridMenuEventArgs { MenuType = GridMenuType.RowCell, MenuInfo = new GridMenuInfo { Column = cell.Content is GridCellData ? ((GridCellData)cell.Content).Column : null }, TargetElement = cell, Items = view.RowCellMenuCustomizations };
            }
            else
            {
                return;
            }

            args.Source = this;
            args.MenuInfo.View = view;
            view.OnShowGridMenu(args);
            // The menu holds only the view's customization items plus, for a column header, the
            // group item below. DevExpress also shows its built-in column and cell menu items,
            // such as sorting and the column chooser.
            var menu = new ContextMenu { PlacementTarget = this };
            foreach (var item in args.Items)
            {
                if (item.Parent == null)
                {
                    this.AddLogicalChild(item);
                    this.adopted.Add(item);
                }

                item.DataContext = args.MenuInfo;
                var menuItem = new MenuItem { Header = item.Content, Visibility = item.Visibility };
                var check = item as BarCheckItem;
                menuItem.IsCheckable = check != null;
                menuItem.IsChecked = check != null && check.IsChecked == true;
                var target = item;
                menuItem.Click += (s, a) => target.PerformClick();
                menu.Items.Add(menuItem);
            }

            // ShowGroupPanel only decides whether this menu item appears. No group panel is drawn,
            // and headers cannot be dragged to group, unlike DevExpress.
            if (args.MenuType == GridMenuType.Column && view.ShowGroupPanel)
            {
                var grouped = args.MenuInfo.Column.GroupIndex >= 0;
                var group = new MenuItem { Header = grouped ? "Ungroup" : "Group by this column" };
                group.Click += (s, a) =>
                {
                    this.BeginDataUpdate();
                    args.MenuInfo.Column.GroupIndex = grouped ? -1 : int.MaxValue;
                    var level = 0;
                    foreach (var c in this.Grouped)
                    {
                        c.GroupIndex = level++;
                    }

                    this.EndDataUpdate();
                };
                menu.Items.Add(group);
            }

            if (menu.Items.Count > 0)
            {
                menu.IsOpen = true;
                e.Handled = true;
            }
        }

        #endregion

        #region Private methods

        private static T Find<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }

            return (T)element;
        }

        private static int Compare(object value1, object value2)
        {
            try
            {
                return Comparer.Default.Compare(value1, value2);
            }
            catch (ArgumentException)
            {
                return string.Compare(Convert.ToString(value1), Convert.ToString(value2), StringComparison.CurrentCulture);
            }
        }

        private static IEnumerable<object> Leaves(CollectionViewGroup group)
        {
            return group.Items.SelectMany(i => i is CollectionViewGroup ? Leaves((CollectionViewGroup)i) : new[] { i });
        }

        private object GetRowData(object item)
        {
            RowData data = null;
            if (item != null && !this.rows.TryGetValue(item, out data))
            {
                data = new RowData(this, item);
                this.rows[item] = data;
            }

            return data;
        }

        private void OnColumnsChanged()
        {
            foreach (var column in this.adopted.OfType<GridColumn>().Except(this.Columns).ToList())
            {
                this.RemoveLogicalChild(column);
                this.adopted.Remove(column);
                column.Owner = null;
            }

            foreach (var column in this.Columns.Except(this.adopted.OfType<GridColumn>()).ToList())
            {
                this.AddLogicalChild(column);
                this.adopted.Add(column);
                column.Owner = this;
            }

            this.Rebuild();
        }

        private void GenerateColumns()
        {
            this.BeginDataUpdate();
            this.Columns.Clear();
            foreach (var item in this.ColumnsSource ?? new object[0])
            {
                // The template's root is the column, or a ContentControl holding it.
                var content = this.ColumnGeneratorTemplate == null ? null : this.ColumnGeneratorTemplate.LoadContent();
                var holder = content as ContentControl;
                var column = (holder == null ? content : holder.Content) as GridColumn;
                if (holder != null)
                {
                    holder.Content = null;
                }

                if (column == null)
                {
                    column = new GridColumn();
                    column.SetBinding(BaseColumn.FieldNameProperty, "FieldName");
                    column.SetBinding(BaseColumn.HeaderProperty, "Header");
                }

                column.DataContext = item;
                this.Columns.Add(column);
            }

            this.EndDataUpdate();
        }

        private void Rebuild()
        {
            var view = this.View as TableView;
            if (this.updateLocks > 0 || this.rebuilding || view == null)
            {
                return;
            }

            this.rebuilding = true;
            try
            {
                // FixedStyle.Left only moves a column to the front. The column still scrolls
                // horizontally, and Right is treated like None, whereas DevExpress keeps fixed
                // columns in place at the left or right edge.
                var visible = this.Columns.Where(c => c.Visible)
                    .OrderBy(c => c.Fixed == FixedStyle.Left ? 0 : 1)
                    .ThenBy(c => c.VisibleIndex < 0 ? int.MaxValue : c.VisibleIndex)
                    .ThenBy(c => this.Columns.IndexOf(c)).ToList();
                foreach (var column in this.Columns)
                {
                    column.VisibleIndex = visible.IndexOf(column);
                }

                foreach (var pair in this.shown)
                {
                    pair.Value.Width = pair.Key.Width;
                }

                view.Columns.Clear();
                this.shown.Clear();
                foreach (var column in visible)
                {
                    var text = new FrameworkElementFactory(typeof(TextBlock));
                    var field = column.FieldName ?? string.Empty;
                    text.SetBinding(TextBlock.TextProperty, new Binding(field.StartsWith("[") || field.Length == 0 ? "Row" + field : "Row." + field));
                    var cell = new FrameworkElementFactory(typeof(GridCellContentPresenter));
                    var owner = column;
                    cell.SetBinding(ContentPresenter.ContentProperty, new Binding { Converter = new FuncConverter(item => item == null ? null : new GridCellData((RowData)this.GetRowData(item), owner)) });
                    cell.SetValue(ContentPresenter.ContentTemplateProperty, column.CellTemplate ?? new DataTemplate { VisualTree = text });
                    var viewColumn = new GridViewColumn { Header = column.Header ?? column.FieldName, Width = column.Width, CellTemplate = new DataTemplate { VisualTree = cell } };
                    view.Columns.Add(viewColumn);
                    this.shown[viewColumn] = column;
                }

                view.VisibleColumns = visible;
                var grouped = this.Grouped;
                if (!grouped.SequenceEqual(view.GroupedColumns))
                {
                    view.GroupedColumns = grouped;
                    this.Items.GroupDescriptions.Clear();
                    foreach (var column in grouped)
                    {
                        this.Items.GroupDescriptions.Add(new ColumnGroup(this, column));
                    }

                    this.ApplySort();
                    this.RaiseEvent(new RoutedEventArgs(EndGroupingEvent, this));
                }

                this.FitWidths();
            }
            finally
            {
                this.rebuilding = false;
            }
        }

        private void FitWidths()
        {
            var view = this.View as TableView;
            if (view != null && view.AutoWidth && view.Columns.Count > 0 && this.ActualWidth > 0)
            {
                foreach (var column in view.Columns)
                {
                    // The width is split evenly among the shown columns and their own Width values
                    // are ignored. For example, with ActualWidth 600, a 17-pixel scroll bar and 5
                    // columns, each column gets (600 - 17 - 8) / 5 = 115. DevExpress AutoWidth
                    // instead keeps the columns' relative widths.
                    column.Width = Math.Max(20, (this.ActualWidth - SystemParameters.VerticalScrollBarWidth - 8) / view.Columns.Count);
                }
            }
        }

        private void OnHeaderClick(object sender, RoutedEventArgs e)
        {
            var header = e.OriginalSource as GridViewColumnHeader;
            GridColumn column;
            if (header != null && header.Column != null && this.shown.TryGetValue(header.Column, out column) && column.ActualAllowSorting)
            {
                // Only one sort column is kept. Clicking the same header flips the direction, and
                // clicking another header starts that column ascending. There is no Shift-click
                // multi-column sort as in DevExpress.
                this.sortDescending = this.sortColumn == column && !this.sortDescending;
                this.sortColumn = column;
                this.ApplySort();
                this.RaiseEvent(new RoutedEventArgs(EndSortingEvent, this));
            }
        }

        private void SetExpanded(int rowHandle, bool expand)
        {
            if (rowHandle < 0 || rowHandle >= this.Items.Count)
            {
                return;
            }

            var item = this.Items[rowHandle];
            if (expand)
            {
                this.expanded.Add(item);
            }
            else
            {
                this.expanded.Remove(item);
            }

            var container = this.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
            if (container != null)
            {
                this.ShowDetail(container, item);
            }
        }

        private void ShowDetail(ListViewItem container, object item)
        {
            var detail = container.Template.FindName("Detail", container) as ContentPresenter;
            if (detail != null)
            {
                detail.Visibility = this.expanded.Contains(item) ? Visibility.Visible : Visibility.Collapsed;
                if (detail.Content == null && detail.Visibility == Visibility.Visible)
                {
                    detail.Content = this.DetailDescriptor.Create((RowData)this.GetRowData(item));
                }
            }
        }

        private string GroupText(GridColumn column, object item, int level)
        {
            var value = Members.Get(item, column.FieldName);
            var e = new CustomGroupDisplayTextEventArgs { Column = column, Value = value, Row = item, RowHandle = -level - 1, DisplayText = Convert.ToString(value, CultureInfo.CurrentCulture) };
            if (this.CustomGroupDisplayText != null)
            {
                this.CustomGroupDisplayText(this, e);
            }

            return e.DisplayText;
        }

        private string GroupHeader(CollectionViewGroup group)
        {
            var items = Leaves(group).ToList();
            return string.Join("    ", new[] { Convert.ToString(group.Name) }.Concat(this.GroupSummary.Select(s => Convert.ToString(this.Summary(s, items)))));
        }

        private object Summary(GridSummaryItem item, IEnumerable<object> rows)
        {
            // Every group summary item is computed through CustomSummary, and with no handler its
            // TotalValue stays as the event args leave it. DevExpress raises CustomSummary only
            // for custom summaries and computes the built-in summary types itself.
            var e = new CustomSummaryEventArgs { Item = item, SummaryProcess = CustomSummaryProcess.Start };
            var handler = this.CustomSummary ?? ((s, a) => { });
            handler(this, e);
            foreach (var row in rows)
            {
                e.SummaryProcess = CustomSummaryProcess.Calculate;
                e.FieldValue = Members.Get(row, item.FieldName);
                handler(this, e);
            }

            e.SummaryProcess = CustomSummaryProcess.Finalize;
            handler(this, e);
            return e.TotalValue;
        }

        private void ApplySort()
        {
            var view = this.ItemsSource == null ? null : CollectionViewSource.GetDefaultView(this.ItemsSource) as ListCollectionView;
            var grouped = this.Grouped;
            if (view == null)
            {
                return;
            }

            if (grouped.Count == 0 && this.sortColumn == null)
            {
                view.CustomSort = null;
                return;
            }

            var index = new Dictionary<object, int>();
            foreach (var item in this.ItemsSource)
            {
                if (item != null && !index.ContainsKey(item))
                {
                    index[item] = index.Count;
                }
            }

            Func<object, int> position = item => item != null && index.ContainsKey(item) ? index[item] : -1;

            // Group summaries by level and group key, for the levels that GroupSummarySortInfo orders.
            var summaries = new Dictionary<string, object>[grouped.Count];
            var directions = new ListSortDirection[grouped.Count];
            Func<int, object, string> key = (level, item) => string.Join("\n", grouped.Take(level + 1).Select((c, l) => this.GroupText(c, item, l)));
            for (var level = 0; level < grouped.Count; level++)
            {
                var info = this.GroupSummarySortInfo.FirstOrDefault(i => i.FieldName == grouped[level].FieldName);
                if (info != null)
                {
                    var level1 = level;
                    directions[level] = info.SortOrder;
                    summaries[level] = index.Keys.GroupBy(i => key(level1, i)).ToDictionary(g => g.Key, g => this.Summary(info.SummaryItem, g));
                }
            }

            view.CustomSort = Comparer<object>.Create((x, y) =>
            {
                for (var level = 0; level < grouped.Count; level++)
                {
                    var result = summaries[level] == null ? 0 : Compare(summaries[level][key(level, x)], summaries[level][key(level, y)]);
                    result = directions[level] == ListSortDirection.Descending ? -result : result;
                    if (result == 0)
                    {
                        // CustomColumnGroup is raised for every grouped column whose summaries
                        // tie. DevExpress raises it only for columns whose SortMode is Custom.
                        var e = new CustomColumnSortEventArgs { Source = this, Column = grouped[level], Value1 = Members.Get(x, grouped[level].FieldName), Value2 = Members.Get(y, grouped[level].FieldName), ListSourceRowIndex1 = position(x), ListSourceRowIndex2 = position(y) };
                        if (this.CustomColumnGroup != null)
                        {
                            this.CustomColumnGroup(this, e);
                        }

                        result = e.Handled ? e.Result : Compare(e.Value1, e.Value2);
                    }

                    if (result != 0)
                    {
                        return result;
                    }
                }

                var sorted = this.sortColumn == null ? 0 : Compare(Members.Get(x, this.sortColumn.FieldName), Members.Get(y, this.sortColumn.FieldName));
                return sorted != 0 ? (this.sortDescending ? -sorted : sorted) : position(x).CompareTo(position(y));
            });
        }

        #endregion

        /// <summary>
        /// Groups rows by a column's group text.
        /// </summary>
        private sealed class ColumnGroup : GroupDescription
        {
            private readonly GridControl grid;
            private readonly GridColumn column;

            internal ColumnGroup(GridControl grid, GridColumn column)
            {
                this.grid = grid;
                this.column = column;
            }

            public override object GroupNameFromItem(object item, int level, CultureInfo culture)
            {
                // Rows are grouped by the display text from CustomGroupDisplayText, so two values
                // with the same text fall into one group. In DevExpress the display text only
                // labels a group, which is formed by value.
                return this.grid.GroupText(this.column, item, level);
            }
        }
    }
}
