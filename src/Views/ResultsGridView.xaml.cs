/*
 * Code-behind for a DevExpress results grid that takes a ResultsGridViewModel from its DataContext
 * on Loaded and keeps the grid's column layout in memory streams held on that view model. On first
 * display for a view model, it restores the stored layout or saves the current one, records an
 * initial layout for later resets, and assigns the rows at ContextIdle priority. OnRender then
 * marks the view model Loaded at idle time; until then, and while a restore is running, sort,
 * group and layout changes are not forwarded to UpdateSessionXmlData. It also sets which
 * enable/disable context-menu items are visible, pins columns and writes its own tab-separated
 * clipboard text.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Utils;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.SessionModule.Result.Behaviours;
using Brimerel.MIP.UI.SessionModule.Result.Helpers;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Views
{
    public partial class ResultsGridView
    {
        /// <summary>
        /// When true and the grid already has grouped columns on Loaded, the ResultsSorting
        /// resource is switched to False and groups are sorted by the first group summary instead.
        /// </summary>
        public static readonly DependencyProperty UseCustomGroupRowSortingProperty = DependencyProperty.Register(
            "UseCustomGroupRowSorting", typeof(bool), typeof(ResultsGridView), new PropertyMetadata(false));

        public static readonly DependencyProperty NumberFormatProperty =
            DependencyProperty.Register("NumberFormat", typeof(int), typeof(ResultsGridView),
                new FrameworkPropertyMetadata(1));

        public static readonly DependencyProperty NumberFormatTypeProperty =
            DependencyProperty.Register("NumberFormatType", typeof(CalculatedDataNumberFormatType), typeof(ResultsGridView),
                new FrameworkPropertyMetadata(CalculatedDataNumberFormatType.Much));

        /// <summary>
        /// The RelayCommand in the metadata default is one instance shared by every
        /// ResultsGridView, so it only knows which view to preview from the parameter it is given.
        /// </summary>
        internal static readonly DependencyPropertyKey ShowPreviewCommandKey =
            DependencyProperty.RegisterReadOnly("ShowPreviewCommand", typeof(ICommand), typeof(ResultsGridView),
                new FrameworkPropertyMetadata(new RelayCommand(ShowGridPreview)));

        public static readonly DependencyProperty ShowPreviewCommandProperty = ShowPreviewCommandKey.DependencyProperty;

        /// <summary>
        /// Set each time a column header menu opens; the pin check item acts on this column.
        /// </summary>
        private GridMenuInfo _currentColumnMenu;
        private ResultsGridViewModel _vm;
        /// <summary>
        /// True only while Restore runs; UpdateSessionXmlData ignores grid events while it is set.
        /// </summary>
        private bool _restoring;
        /// <summary>
        /// Stops later Loaded events from restoring and saving again for the same view model;
        /// cleared whenever the DataContext changes.
        /// </summary>
        private bool _initialRestoreAndSaveDone;

        public ResultsGridView()
        {
            // The ResultsSorting resource is added after the XAML is built and starts as True;
            // OnLoaded replaces it with False when custom group summary sorting applies.
            InitializeComponent();

            //Sorting by group rows
            Resources.Add("ResultsSorting", DefaultBoolean.True);
        }

        public int NumberFormat
        {
            get => (int) GetValue(NumberFormatProperty);
            set => SetValue(NumberFormatProperty, value);
        }

        public CalculatedDataNumberFormatType NumberFormatType
        {
            get => (CalculatedDataNumberFormatType) GetValue(NumberFormatTypeProperty);
            set => SetValue(NumberFormatTypeProperty, value);
        }

        public bool UseCustomGroupRowSorting
        {
            get => (bool) GetValue(UseCustomGroupRowSortingProperty);
            set => SetValue(UseCustomGroupRowSortingProperty, value);
        }

        public ICommand ShowPreviewCommand => (ICommand) GetValue(ShowPreviewCommandProperty);

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Runs after every render, queued for idle time; once it sets Loaded,
            // UpdateSessionXmlData starts passing grid changes on, and the result entity's busy
            // flag is cleared.
            DispatcherHelper.ExecuteWhenIdle(() =>
            {
                // Results view only after successful rendering. DataGrid is only possible after loading.
                if (_vm != null)
                {
                    _vm.Loaded = true;
                    _vm.ResultEntity.IsBusy = false;
                }
            });
        }

        /// <summary>
        /// The parameter must be a ResultsGridView or the cast throws; its host window is passed to
        /// the print preview dialog.
        /// </summary>
        private static void ShowGridPreview(object param)
        {
            var control = (ResultsGridView)param;
            var window = Window.GetWindow(control);
            control.GridView.ShowPrintPreviewDialog(window);
        }

        /// <summary>
        /// Does nothing when the grid has no group summaries; otherwise it adds an ascending sort
        /// on the first summary, keyed by the column's field name, without removing existing group
        /// summary sort entries.
        /// </summary>
        private void SortGroupsBySummary(GridColumn column)
        {
            if (ResultsGrid.GroupSummary.Count > 0)
            {
                var sortInfo = new GridGroupSummarySortInfo(ResultsGrid.GroupSummary[0], column.FieldName,
                    ListSortDirection.Ascending);
                ResultsGrid.GroupSummarySortInfo.Add(sortInfo);
            }
        }

        private void CheckItem1_OnCheckedChanged(object sender, ItemClickEventArgs e)
        {
            var menu = sender as BarCheckItem;

            // IsChecked is nullable, so a null state unpins the column just like false.
            _currentColumnMenu.Column.Fixed = menu.IsChecked == true ? FixedStyle.Left : FixedStyle.None;
        }

        /// <summary>
        /// Only a column header menu records its column; any other menu type recomputes which
        /// enable/disable items are shown.
        /// </summary>
        private void View_OnShowGridMenu(object sender, GridMenuEventArgs e)
        {
            if (e.MenuType == GridMenuType.Column)
            {
                _currentColumnMenu = e.MenuInfo;
            }
            else
            {
                UpdateResultContextMenu();
            }
        }

        /// <summary>
        /// Returns without touching any item's visibility when there is no view model, no
        /// selection, or no ResultItem, so items keep the visibility they were last given. Every
        /// item also needs a ProtocolStep model on the result entity. Disable items show if any
        /// selected result is enabled, and enable items show if any is disabled, so a mixed
        /// selection shows both. The sample, replicate, kinetic and wavelength items show only for
        /// a single selection.
        /// </summary>
        private void UpdateResultContextMenu()
        {
            if (_vm == null)
            {
                return;
            }

            var isKineticRelevant = _vm.SelectedResults.Count != 0;

            if (isKineticRelevant == false)
            {
                return;
            }

            var isKinetic = _vm.ResultEntity != null ? _vm.ResultEntity.GetModel<ProtocolStep>() : null;
            var isKineticPresent = isKinetic != null;

            if (_vm.ResultEntity.ResultItem == null)
            {
                return;
            }

            var selectedResults = _vm.SelectedResults;
            var isMultipleSelected = selectedResults.Count > 1;
            var isDisabled = selectedResults.Any(x => x.IsDisabled);
            var isEnabled = selectedResults.Any(x => !x.IsDisabled);
            BarBtnDisable.IsVisible = isKineticPresent && isEnabled;
            BarBtnEnable.IsVisible = isKineticPresent && isDisabled;

            var sampleExist = selectedResults.Any(x => x.Sample != null);
            SampleDisable.IsVisible = isKineticPresent && isEnabled && !isMultipleSelected && sampleExist;
            SampleEnable.IsVisible = isKineticPresent && isDisabled && !isMultipleSelected && sampleExist;

            var wellExist = selectedResults.Any(x => x.Well != null);
            ReplicateDisable.IsVisible = isKineticPresent && isEnabled && !isMultipleSelected && wellExist;
            ReplicateEnable.IsVisible = isKineticPresent && isDisabled && !isMultipleSelected && wellExist;

            // The kinetic items need a step that lies inside a kinetic loop.
            var isKineticPartOfReads = isKinetic != null && isKinetic.IsInsideKineticLoop();
            KineticDisable.IsVisible = isKineticPresent && isEnabled && !isMultipleSelected && isKineticPartOfReads;
            KineticEnable.IsVisible = isKineticPresent && isDisabled && !isMultipleSelected && isKineticPartOfReads;

            // The selection was checked to be non-empty above, so First() has an element.
            var wlExcitation = selectedResults.First().Wavelength;
            var wlEmission = selectedResults.First().WavelengthEm;
            // True when any result in the whole list differs from the selected result's excitation
            // or emission wavelength; a null wavelength on the selected result is not compared.
            // Example: selected 450 excitation, null emission, list holding 450 and 520 gives
            // true.
            var diferentWave = _vm.Results.Any(x =>
                (wlExcitation != null && !wlExcitation.Equals(x.Wavelength)) ||
                (wlEmission != null && !wlEmission.Equals(x.WavelengthEm)));

            WaveDisable.IsVisible = isKineticPresent && isEnabled && !isMultipleSelected && diferentWave;
            WaveEnable.IsVisible = isKineticPresent && isDisabled && !isMultipleSelected && diferentWave;
        }

        //The Order is loaded -> Rendering (-> idle-> calcdata)
        private void ResultsGridView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Any other DataContext type leaves _vm null, and only the clipboard mode below is
            // set.
            _vm = DataContext as ResultsGridViewModel;

            if (UseCustomGroupRowSorting && GridView.GroupedColumns != null && GridView.GroupedColumns.Any())
            {
                Resources["ResultsSorting"] = DefaultBoolean.False;
                SortGroupsBySummary(GridView.GroupedColumns[0]);
            }

            if (_vm != null)
            {
                // Handlers are attached on every Loaded and detached in
                // ResultGridControl_Unloaded, which keeps one subscription per load.
                _vm.ResultEntity.ResetGrid += _vm_ResetGrid;
                _vm.SaveGrid += _vm_SaveGrid;
                _vm.ResultsUpdated += _vm_ResultsUpdated;
                _vm.HasBeenVisited = true;

                // Later loads with the same view model only reattach the handlers and keep the
                // layout the grid already has.
                if (_initialRestoreAndSaveDone)
                {
                    return;
                }

                // The step's columns are shown from the first display on; a stored layout is
                // then restored onto them.
                ResultsGrid.ColumnsSource = _vm.Settings.Columns;

                // Restore(false) returns true only when the view model holds a readable, non-empty
                // LayoutStream; otherwise the current layout becomes that stream.
                if (Restore(false) == false)
                {
                    SaveLayout();
                }

                // Captured once per view model; ResetGrid later restores from it.
                SaveInitialLayout();
                _initialRestoreAndSaveDone = true;

                // The rows are assigned through the dispatcher at ContextIdle, the same priority
                // Restore uses to queue its layout restores.
                ResultsGrid.BeginDataUpdate();
                DispatcherHelper.Execute(() =>
                {
                    ResultsGrid.ItemsSource = _vm.Results; //Setting ItemsSource as late as possible
                }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                ResultsGrid.EndDataUpdate();
            }

            // Set on every load, even without a view model; copying itself is built in
            // ResultsGrid_OnCopyingToClipboard.
            GridView.DataControl.ClipboardCopyMode = ClipboardCopyMode.ExcludeHeader;
        }

        /// <summary>
        /// Every result step is shown through one content template, so this view is handed each
        /// step's grid in turn: it leaves the previous grid and takes the new one as on its first
        /// display (now, or on the next Loaded).
        /// </summary>
        private void ResultsGridView_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _initialRestoreAndSaveDone = false;
            if (IsLoaded)
            {
                // _vm still points to the previous view model here, so its handlers are detached
                // before OnLoaded reads the new DataContext; neither handler reads the event args,
                // so null is passed.
                ResultGridControl_Unloaded(sender, null);
                ResultsGridView_OnLoaded(sender, null);
            }
        }

        private void _vm_ResultsUpdated(object sender, EventArgs e)
        {
            // Makes the grid reread values from its current ItemsSource after the view model
            // reports updated results.
            ResultsGrid.DataController.RefreshData();
        }

        private void ResultGridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // ResultEntity may be null at this point, so only its handler is guarded separately.
            if (_vm != null)
            {
                if (_vm.ResultEntity != null)
                {
                    _vm.ResultEntity.ResetGrid -= _vm_ResetGrid;
                }

                _vm.SaveGrid -= _vm_SaveGrid;
                _vm.ResultsUpdated -= _vm_ResultsUpdated;
            }
        }

        private void _vm_SaveGrid(object sender, EventArgs e)
        {
            SaveLayout();
        }

        private void _vm_ResetGrid(object sender, EventArgs e)
        {
            // Resets to the layout captured by SaveInitialLayout, not to the last saved one.
            Restore(true);
        }

        private void SaveLayout()
        {
            if (_vm != null)
            {
                // Each save replaces LayoutStream with a new stream whose position is left at its
                // end; Restore rewinds it to 0 before reading.
                DispatcherHelper.ExecuteNow(() =>
                {
                    _vm.LayoutStream = new MemoryStream();
                    ResultsGrid.SaveLayoutToStream(_vm.LayoutStream);
                });
            }
        }

        private void SaveInitialLayout()
        {
            // A view model that already holds an initial layout keeps it, so reloads never
            // overwrite the reset target.
            if (_vm.InitialLayoutStream != null)
            {
                return;
            }

            DispatcherHelper.ExecuteWhenIdle(() =>
            {
                _vm.InitialLayoutStream = new MemoryStream();
                ResultsGrid.SaveLayoutToStream(_vm.InitialLayoutStream);
            });
        }

        /// <summary>
        /// The initial path restores InitialLayoutStream, hides the group panel, and always returns
        /// false. The other path returns true only for a readable, non-empty LayoutStream. Restores
        /// are queued at ContextIdle. Dynamic column grids keep their current columns, while other
        /// grids first get ColumnsSource reset from Settings.Columns so that the layout applies to
        /// those columns. Only the dynamic, non-initial restore swallows exceptions.
        /// </summary>
        private bool Restore(bool initial)
        {
            if (_vm == null)
            {
                return false;
            }

            try
            {
                _restoring = true;

                if (initial)
                {
                    if (_vm.InitialLayoutStream != null && _vm.InitialLayoutStream.Length > 0)
                    {
                        _vm.Settings.ShowGroupPanel = false;

                        if (_vm.IsDynamicColumnGrid)
                        {
                            _vm.InitialLayoutStream.Position = 0;
                            DispatcherHelper.Execute(() =>
                            {
                                ResultsGrid.RestoreLayoutFromStream(_vm.InitialLayoutStream);
                            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                        }
                        else
                        {
                            ResultsGrid.ColumnsSource = _vm.Settings.Columns;
                            DispatcherHelper.Execute(() =>
                            {
                                _vm.InitialLayoutStream.Position = 0;
                                ResultsGrid.RestoreLayoutFromStream(_vm.InitialLayoutStream);
                            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                        }
                    }
                }
                else
                {
                    if (_vm.LayoutStream != null && _vm.LayoutStream.CanRead)
                    {
                        if (_vm.LayoutStream.Length <= 0)
                        {
                            return false;
                        }

                        if (_vm.IsDynamicColumnGrid)
                        {
                            DispatcherHelper.Execute(() =>
                            {
                                try
                                {
                                    _vm.LayoutStream.Position = 0;
                                    ResultsGrid.RestoreLayoutFromStream(_vm.LayoutStream);
                                }
                                catch
                                {
                                }
                            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                        }
                        else
                        {
                            ResultsGrid.ColumnsSource = _vm.Settings.Columns;
                            DispatcherHelper.Execute(() =>
                            {
                                _vm.LayoutStream.Position = 0;
                                ResultsGrid.RestoreLayoutFromStream(_vm.LayoutStream);
                            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                        }

                        return true;
                    }

                    return false;
                }
            }
            finally
            {
                _restoring = false;
            }

            return false;
        }

        private void BarBtnCopy_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // Raises CopyingToClipboard, which the handler below takes over.
            ResultsGrid.CopySelectedItemsToClipboard();
        }

        /// <summary>
        /// Writes one line per selected Result and skips items of any other type. Each value goes
        /// into the slot of the visible column whose FieldName equals its key's text, formatted
        /// with the view model's number settings. Empty slots append nothing, and every slot,
        /// including the last, is followed by a tab. Example: visible columns A, B, C with A=1.5,
        /// C=2 give "1.5\t\t2\t". Setting Handled stops the grid's own copy.
        /// </summary>
        private void ResultsGrid_OnCopyingToClipboard(object sender, CopyingToClipboardEventArgs e)
        {
            Clipboard.Clear();
            var sb = new System.Text.StringBuilder();
            foreach (var item in ResultsGrid.SelectedItems)
            {
                var res = item as UI.SessionModule.Result.Models.Result;
                if (res != null)
                {
                    var visibleColumns = new string[GridView.VisibleColumns.Count];
                    foreach (var data in res.Data)
                    {
                        if (data.Value?.Data == null)
                        {
                            continue;
                        }

                        foreach (var column in GridView.VisibleColumns)
                        {
                            if (column.FieldName == data.Key.ToString() && column.VisibleIndex >= 0)
                            {
                                var formattedData = UIResultFormatter.Format(data.Value.Data.ToString(),
                                    _vm.NumberFormat, _vm.NumberFormatType, column.FieldName);

                                visibleColumns[column.VisibleIndex] = formattedData;
                            }
                        }
                    }

                    foreach (var column in visibleColumns)
                    {
                        sb.Append(column);
                        sb.Append("\t");
                    }

                    sb.AppendLine();
                }
            }

            Clipboard.SetData(DataFormats.Text, sb.ToString());
            e.Handled = true;
        }

        private void ResultsGrid_EndSorting(object sender, RoutedEventArgs e)
        {
            // Left unhandled so the event keeps routing to other handlers.
            e.Handled = false;
            UpdateSessionXmlData();
        }

        private void ResultsGrid_EndGrouping(object sender, RoutedEventArgs e)
        {
            e.Handled = false;
            UpdateSessionXmlData();
        }

        private void UpdateSessionXmlData()
        {
            // Grid events raised before the first idle render, or while a layout restore is
            // running, are not written to the session data.
            if (_vm == null || _vm.Loaded == false || _restoring)
            {
                return;
            }

            _vm.UpdateSessionXmlData();
        }

        private void GridLayoutHelperBehavior_OnLayoutChanged(object sender, LayoutEventArgs e)
        {
            // A change with no column, or one to a column that is not grouped, is written to the
            // session data; a change to a grouped column instead records its visibility as a user
            // choice on the view model.
            if (e.ChangedColumns == null || (e.ChangedColumns != null && e.ChangedColumns.GroupIndex == -1))
            {
                UpdateSessionXmlData();
                return;
            }

            if (_vm != null)
            {
                _vm.UpdateUserChangeColumnVisibility(e.ChangedColumns.FieldName, e.ChangedColumns.Visible);
            }
        }
    }
}
