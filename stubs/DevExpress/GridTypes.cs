// Stand-in for the DevExpress.Xpf.Grid columns, view, row data, summaries, enums and event arguments that the module uses.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Printing;

namespace DevExpress.Xpf.Grid
{
    #region Enums

    /// <summary>
    /// Where a column is pinned.
    /// </summary>
    public enum FixedStyle
    {
        /// <summary>Not pinned.</summary>
        None,

        /// <summary>Shown before the other columns.</summary>
        Left
    }

    /// <summary>
    /// What a selection holds.
    /// </summary>
    public enum MultiSelectMode
    {
        /// <summary>Whole rows.</summary>
        Row
    }

    /// <summary>
    /// Whether copied rows start with a header line.
    /// </summary>
    public enum ClipboardCopyMode
    {
        /// <summary>With the header line.</summary>
        IncludeHeader,

        /// <summary>Rows only.</summary>
        ExcludeHeader
    }

    /// <summary>
    /// The part of the grid a context menu was opened on.
    /// </summary>
    public enum GridMenuType
    {
        /// <summary>A column header.</summary>
        Column,

        /// <summary>A data cell.</summary>
        RowCell
    }

    /// <summary>
    /// Where a summary is aligned.
    /// </summary>
    public enum GridSummaryItemAlignment
    {
        /// <summary>Under its column.</summary>
        Default,

        /// <summary>At the left.</summary>
        Left,

        /// <summary>At the right.</summary>
        Right
    }

    #endregion

    #region Columns

    /// <summary>
    /// A grid column: the member it shows and its layout.
    /// </summary>
    public abstract class BaseColumn : FrameworkContentElement
    {
        /// <summary>The caption.</summary>
        public static readonly DependencyProperty HeaderProperty = Register("Header", (object)null);

        /// <summary>The member path shown ("Name", "Sample.Name", "[key]").</summary>
        public static readonly DependencyProperty FieldNameProperty = Register("FieldName", (string)null);

        /// <summary>Whether the column is shown.</summary>
        public static readonly DependencyProperty VisibleProperty = Register("Visible", true);

        /// <summary>The position among the shown columns; -1 when hidden or not placed.</summary>
        public static readonly DependencyProperty VisibleIndexProperty = Register("VisibleIndex", -1);

        /// <summary>The grouping level; -1 when the rows are not grouped by this column.</summary>
        public static readonly DependencyProperty GroupIndexProperty = Register("GroupIndex", -1);

        /// <summary>The width; NaN fits the content.</summary>
        public static readonly DependencyProperty WidthProperty = Register("Width", double.NaN);

        /// <summary>Where the column is pinned.</summary>
        public static readonly DependencyProperty FixedProperty = Register("Fixed", FixedStyle.None);

        /// <summary>Whether a header click sorts by this column.</summary>
        public static readonly DependencyProperty AllowSortingProperty = Register("AllowSorting", DefaultBoolean.Default);

        /// <summary>The cell template; its data context is a <see cref="GridCellData"/>.</summary>
        public static readonly DependencyProperty CellTemplateProperty = Register("CellTemplate", (DataTemplate)null);

        internal GridControl Owner;

        /// <summary>The caption.</summary>
        public object Header
        {
            get { return this.GetValue(HeaderProperty); }
            set { this.SetValue(HeaderProperty, value); }
        }

        /// <summary>The member path shown.</summary>
        public string FieldName
        {
            get { return (string)this.GetValue(FieldNameProperty); }
            set { this.SetValue(FieldNameProperty, value); }
        }

        /// <summary>Whether the column is shown.</summary>
        public bool Visible
        {
            get { return (bool)this.GetValue(VisibleProperty); }
            set { this.SetValue(VisibleProperty, value); }
        }

        /// <summary>The position among the shown columns.</summary>
        public int VisibleIndex
        {
            get { return (int)this.GetValue(VisibleIndexProperty); }
            set { this.SetValue(VisibleIndexProperty, value); }
        }

        /// <summary>The grouping level, or -1.</summary>
        public int GroupIndex
        {
            get { return (int)this.GetValue(GroupIndexProperty); }
            set { this.SetValue(GroupIndexProperty, value); }
        }

        /// <summary>The width.</summary>
        public double Width
        {
            get { return (double)this.GetValue(WidthProperty); }
            set { this.SetValue(WidthProperty, value); }
        }

        /// <summary>Where the column is pinned.</summary>
        public FixedStyle Fixed
        {
            get { return (FixedStyle)this.GetValue(FixedProperty); }
            set { this.SetValue(FixedProperty, value); }
        }

        /// <summary>Whether a header click sorts by this column.</summary>
        public DefaultBoolean AllowSorting
        {
            get { return (DefaultBoolean)this.GetValue(AllowSortingProperty); }
            set { this.SetValue(AllowSortingProperty, value); }
        }

        /// <summary>True unless sorting is switched off.</summary>
        public bool ActualAllowSorting
        {
            get { return this.AllowSorting != DefaultBoolean.False; }
        }

        /// <summary>The cell template.</summary>
        public DataTemplate CellTemplate
        {
            get { return (DataTemplate)this.GetValue(CellTemplateProperty); }
            set { this.SetValue(CellTemplateProperty, value); }
        }

        private static DependencyProperty Register<T>(string name, T defaultValue)
        {
            return DependencyProperty.Register(name, typeof(T), typeof(BaseColumn), new PropertyMetadata(defaultValue, (d, e) =>
            {
                var column = (BaseColumn)d;
                if (column.Owner != null)
                {
                    column.Owner.OnColumnChanged((GridColumn)column, e.Property);
                }
            }));
        }
    }

    /// <summary>
    /// A column of a <see cref="GridControl"/>.
    /// </summary>
    public class GridColumn : BaseColumn
    {
    }

    #endregion

    #region View

    /// <summary>
    /// The grid's table layout: the shown and grouped columns, the context menus and printing.
    /// </summary>
    public class TableView : GridView
    {
        /// <summary>When true the column header menu offers grouping by the column.</summary>
        public static readonly DependencyProperty ShowGroupPanelProperty = DependencyProperty.Register("ShowGroupPanel", typeof(bool), typeof(TableView), new PropertyMetadata(true));

        private readonly TableView prototype;

        /// <summary>
        /// Creates an empty view.
        /// </summary>
        public TableView()
        {
            this.Commands = new TableViewCommands(this);
            this.VisibleColumns = this.GroupedColumns = new GridColumn[0];
            this.RowCellMenuCustomizations = new ObservableCollection<BarItem>();
            this.ColumnMenuCustomizations = new ObservableCollection<BarItem>();
        }

        /// <summary>
        /// Raised before a context menu opens; handlers may show or hide its items.
        /// </summary>
        public event EventHandler<GridMenuEventArgs> ShowGridMenu;

        internal TableView(TableView prototype)
            : this()
        {
            this.prototype = prototype;
            this.AutoWidth = prototype.AutoWidth;
            this.ShowGroupPanel = prototype.ShowGroupPanel;
            this.RowCellMenuCustomizations = prototype.RowCellMenuCustomizations;
            this.ColumnMenuCustomizations = prototype.ColumnMenuCustomizations;
        }

        /// <summary>The grid's data context.</summary>
        public object DataContext
        {
            get { return this.DataControl == null ? null : this.DataControl.DataContext; }
        }

        /// <summary>The grid that shows this view.</summary>
        public GridControl DataControl { get; internal set; }

        /// <summary>The view's commands.</summary>
        public TableViewCommands Commands { get; private set; }

        /// <summary>The shown columns, in order.</summary>
        public IList<GridColumn> VisibleColumns { get; internal set; }

        /// <summary>The grouping columns, by level.</summary>
        public IList<GridColumn> GroupedColumns { get; internal set; }

        /// <summary>The items of the cell context menu.</summary>
        public ObservableCollection<BarItem> RowCellMenuCustomizations { get; }

        /// <summary>The items of the column header context menu.</summary>
        public ObservableCollection<BarItem> ColumnMenuCustomizations { get; }

        /// <summary>When true the shown columns share the grid's width.</summary>
        public bool AutoWidth { get; set; }

        /// <summary>When true the column header menu offers grouping by the column.</summary>
        public bool ShowGroupPanel
        {
            get { return (bool)this.GetValue(ShowGroupPanelProperty); }
            set { this.SetValue(ShowGroupPanelProperty, value); }
        }

        /// <summary>
        /// Sizes every shown column to its content.
        /// </summary>
        public void BestFitColumns()
        {
            foreach (var column in this.Columns)
            {
                column.Width = column.ActualWidth;
                column.Width = double.NaN;
            }
        }

        /// <summary>
        /// Shows the grid's rows as a printable table in a preview window.
        /// </summary>
        public void ShowPrintPreviewDialog(Window owner)
        {
            if (this.DataControl != null)
            {
                PrintPreview.Show(owner, PrintPreview.ToDocument(PrintPreview.Table(this.DataControl.TextLines(this.DataControl.Items, true).ToList(), 45)));
            }
        }

        internal void OnShowGridMenu(GridMenuEventArgs e)
        {
            if (this.prototype != null)
            {
                this.prototype.OnShowGridMenu(e);
            }
            else if (this.ShowGridMenu != null)
            {
                this.ShowGridMenu(this, e);
            }
        }
    }

    /// <summary>
    /// Commands of a <see cref="TableView"/>; their parameter is a row handle.
    /// </summary>
    public class TableViewCommands
    {
        internal TableViewCommands(TableView view)
        {
            this.ExpandMasterRow = new RelayCommand(h => view.DataControl.ExpandMasterRow((int)h));
            this.CollapseMasterRow = new RelayCommand(h => view.DataControl.CollapseMasterRow((int)h));
        }

        /// <summary>Shows a row's detail.</summary>
        public ICommand ExpandMasterRow { get; private set; }

        /// <summary>Hides a row's detail.</summary>
        public ICommand CollapseMasterRow { get; private set; }

        private sealed class RelayCommand : ICommand
        {
            private readonly Action<object> action;

            internal RelayCommand(Action<object> action)
            {
                this.action = action;
            }

            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                this.action(parameter);
            }
        }
    }

    #endregion

    #region Rows

    /// <summary>
    /// A row's position in the grid's current order.
    /// </summary>
    public class RowHandle
    {
        internal RowHandle(int value)
        {
            this.Value = value;
        }

        /// <summary>The row's index among the shown rows.</summary>
        public int Value { get; private set; }
    }

    /// <summary>
    /// A shown row: the data context of cells and row details.
    /// </summary>
    public class RowData
    {
        private readonly GridControl grid;

        internal RowData(GridControl grid, object row)
        {
            this.grid = grid;
            this.Row = row;
        }

        /// <summary>The row's item.</summary>
        public object Row { get; private set; }

        /// <summary>The row's current handle.</summary>
        public RowHandle RowHandle
        {
            get { return new RowHandle(this.grid.Items.IndexOf(this.Row)); }
        }

        /// <summary>The grid's view.</summary>
        public TableView View
        {
            get { return this.grid.View as TableView; }
        }
    }

    /// <summary>
    /// A cell: the data context of cell templates.
    /// </summary>
    public class GridCellData
    {
        internal GridCellData(RowData rowData, GridColumn column)
        {
            this.RowData = rowData;
            this.Column = column;
        }

        /// <summary>The cell's row.</summary>
        public RowData RowData { get; private set; }

        /// <summary>The cell's column.</summary>
        public GridColumn Column { get; private set; }

        /// <summary>The row's item.</summary>
        public object Row
        {
            get { return this.RowData.Row; }
        }
    }

    /// <summary>
    /// A grid cell; its content is a <see cref="GridCellData"/>.
    /// </summary>
    public class GridCellContentPresenter : ContentPresenter
    {
        /// <summary>The cell's row.</summary>
        public RowData RowData
        {
            get { return this.Content is GridCellData ? ((GridCellData)this.Content).RowData : null; }
        }
    }

    /// <summary>
    /// A detail grid: for each expanded row, a copy of DataControl showing the items that ItemsSourceBinding reads from the row.
    /// </summary>
    [ContentProperty("DataControl")]
    public class DataControlDetailDescriptor
    {
        /// <summary>The binding, relative to the master row's item, of the detail rows.</summary>
        public BindingBase ItemsSourceBinding { get; set; }

        /// <summary>The detail grid copied for each row.</summary>
        public GridControl DataControl { get; set; }

        internal GridControl Create(RowData row)
        {
            var grid = this.DataControl == null ? new GridControl() : this.DataControl.Clone();
            var binding = this.ItemsSourceBinding as Binding;
            grid.DataContext = row;
            if (binding != null)
            {
                grid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Path = binding.Path, Converter = binding.Converter, ConverterParameter = binding.ConverterParameter, Source = row.Row });
            }

            return grid;
        }
    }

    #endregion

    #region Summaries

    /// <summary>
    /// A summary computed over each group's rows and shown in the group header.
    /// </summary>
    public class GridSummaryItem
    {
        /// <summary>The member summarised.</summary>
        public string FieldName { get; set; }

        /// <summary>How it is computed.</summary>
        public SummaryItemType SummaryType { get; set; }

        /// <summary>Where it is aligned.</summary>
        public GridSummaryItemAlignment Alignment { get; set; }

        /// <summary>Free data for the summary's handlers.</summary>
        public object Tag { get; set; }
    }

    /// <summary>
    /// Orders the groups of a column by a group summary.
    /// </summary>
    public class GridGroupSummarySortInfo
    {
        internal readonly GridSummaryItem SummaryItem;
        internal readonly string FieldName;
        internal readonly ListSortDirection SortOrder;

        /// <summary>
        /// Orders the groups of the column <paramref name="fieldName"/> by <paramref name="summaryItem"/>.
        /// </summary>
        public GridGroupSummarySortInfo(GridSummaryItem summaryItem, string fieldName, ListSortDirection sortOrder)
        {
            this.SummaryItem = summaryItem;
            this.FieldName = fieldName;
            this.SortOrder = sortOrder;
        }
    }

    #endregion

    #region Event arguments

    /// <summary>
    /// Arguments of a custom comparison of two rows' values.
    /// </summary>
    public class CustomColumnSortEventArgs : EventArgs
    {
        /// <summary>The grid.</summary>
        public GridControl Source { get; internal set; }

        /// <summary>The column compared.</summary>
        public GridColumn Column { get; internal set; }

        /// <summary>The first row's value.</summary>
        public object Value1 { get; internal set; }

        /// <summary>The second row's value.</summary>
        public object Value2 { get; internal set; }

        /// <summary>The first row's index in the source list.</summary>
        public int ListSourceRowIndex1 { get; internal set; }

        /// <summary>The second row's index in the source list.</summary>
        public int ListSourceRowIndex2 { get; internal set; }

        /// <summary>The handler's answer: negative, zero or positive.</summary>
        public int Result { get; set; }

        /// <summary>True when Result is to be used.</summary>
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Arguments of a group header text request.
    /// </summary>
    public class CustomGroupDisplayTextEventArgs : EventArgs
    {
        /// <summary>The grouping column.</summary>
        public GridColumn Column { get; internal set; }

        /// <summary>The group's value.</summary>
        public object Value { get; internal set; }

        /// <summary>A row of the group.</summary>
        public object Row { get; internal set; }

        /// <summary>The group row's handle (negative; see GetRowLevelByRowHandle).</summary>
        public int RowHandle { get; internal set; }

        /// <summary>The text shown.</summary>
        public string DisplayText { get; set; }
    }

    /// <summary>
    /// Arguments of a copy to the clipboard.
    /// </summary>
    public class CopyingToClipboardEventArgs : EventArgs
    {
        /// <summary>True when the handler did the copy.</summary>
        public bool Handled { get; set; }
    }

    /// <summary>
    /// The column a menu was opened on.
    /// </summary>
    public class GridMenuInfo
    {
        /// <summary>The column.</summary>
        public GridColumn Column { get; internal set; }

        /// <summary>The grid's view; the menu items' data context is this info.</summary>
        public TableView View { get; internal set; }
    }

    /// <summary>
    /// Arguments of a context menu about to open.
    /// </summary>
    public class GridMenuEventArgs : EventArgs
    {
        /// <summary>The grid.</summary>
        public object Source { get; internal set; }

        /// <summary>The part the menu was opened on.</summary>
        public GridMenuType MenuType { get; internal set; }

        /// <summary>The column (column menus).</summary>
        public GridMenuInfo MenuInfo { get; internal set; }

        /// <summary>The header or <see cref="GridCellContentPresenter"/> clicked.</summary>
        public DependencyObject TargetElement { get; internal set; }

        /// <summary>The menu's items.</summary>
        public IEnumerable<BarItem> Items { get; internal set; }
    }

    #endregion

    /// <summary>
    /// A one-way converter from a function.
    /// </summary>
    internal sealed class FuncConverter : IValueConverter
    {
        private readonly Func<object, object> convert;

        internal FuncConverter(Func<object, object> convert)
        {
            this.convert = convert;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return this.convert(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
