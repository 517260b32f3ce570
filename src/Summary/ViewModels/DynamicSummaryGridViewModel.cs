  /*
   * Turns a summary item into column settings and rows for a dynamic grid, and keeps that grid's
   * sort order across rebuilds. The public Update records the item's sort info, handle and name,
   * then rebuilds the columns and rows. Saved sort info lives in _savedSortInfo, which Update and
   * the provider's SortInfoChanged events both write. RestoreSortInfo pushes it back to the
   * current provider. Assigning SortInfoProvider moves the event subscription from the old
   * provider to the new one.
   */
  using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Behaviours;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels;
using Brimerel.MIP.UI.SessionModule.Summary.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;

namespace Brimerel.MIP.UI.SessionModule.Summary.ViewModels
{
    public class DynamicSummaryGridViewModel : NotifyBaseClass, IDynamicGridViewModel, ISummaryItemViewModel
    {
        public DynamicSummaryGridViewModel()
        {
            DynamicResults = new ObservableCollection<DynamicDictionary>();
            // Settings is created once here, and Update replaces only its Columns collection; the
            // column menu and group panel stay off.
            Settings = new GridSettings {
                IsColumnMenuEnabled = false,
                ShowGroupPanel = false,
                Columns = new ObservableCollection<ColumnSettings>()
            };
            ShowTitle = true;
        }


        public event EventHandler RefreshRequested;
        public event EventHandler SortInfoChanged;




        public GridSettings Settings { get; private set; }

        public ObservableCollection<DynamicDictionary> DynamicResults
        {
            get { return Get<ObservableCollection<DynamicDictionary>>(nameof(DynamicResults)); }
            private set { Set(value, nameof(DynamicResults)); }
        }

        public bool IsLoading
        {
            get { return Get<bool>(nameof(IsLoading)); }
            set { Set(value, nameof(IsLoading)); }
        }

        public string Title
        {
            // A null name passed in by Update reads back as an empty string.
            get { return Get<string>(nameof(Title)) ?? string.Empty; }
            set { Set(value, nameof(Title)); }
        }

        public bool IsSortingAllowed
        {
            get { return Get<bool>(nameof(IsSortingAllowed)); }
            set { Set(value, nameof(IsSortingAllowed)); }
        }

        public SummaryItemHandle ItemHandle { get; private set; }

        public IColumnSortInfoProvider SortInfoProvider
        {
            get { return Get<IColumnSortInfoProvider>(nameof(SortInfoProvider)); }
            set
            {
                // This must come before Set so the handler is removed from the old provider while
                // the getter still returns it; after Set, only the new provider is reachable.
                // Assigning the same provider again detaches and reattaches it, leaving one
                // subscription.
                UnsubscribeFromSortInfoProvider();
                Set(value, nameof(SortInfoProvider));
                SubscribeToSortInfoProvider();
            }
        }

        public bool ShowTitle
        {
            get { return Get<bool>(nameof(ShowTitle)); }
            set { Set(value, nameof(ShowTitle)); }
        }




        /// <summary>
        /// Nothing happens until some sort info has been saved and a provider is set; a null
        /// sortInfo passed to Update turns this into a no-op.
        /// </summary>
        public void RestoreSortInfo()
        {
            if (_savedSortInfo == null || SortInfoProvider == null)
            {
                return;
            }

            SortInfoProvider.RestoreSortInfo(_savedSortInfo);
        }


        public void Update(SummaryItem summaryItem, List<ColumnSortInfo> sortInfo)
        {
            // Update stores the sort info but does not apply it; a caller has to call
            // RestoreSortInfo afterwards.
            _savedSortInfo = sortInfo;

            ItemHandle = summaryItem.Handle;
            Title = summaryItem.Name;

            // summaryItem and its column and row lists must be non-null, since they are
            // dereferenced and enumerated.
            Update(summaryItem.FixedColumns, summaryItem.StepColumns, summaryItem.Rows);
        }

        public void Refresh()
        {
            // With no listeners attached, a refresh request is dropped.
            if (RefreshRequested == null)
            {
                return;
            }

            DispatcherHelper.ExecuteInBackground(() => RefreshRequested(this, EventArgs.Empty));
        }




        private List<ColumnSortInfo> _savedSortInfo;



        /// <summary>
        /// Fixed columns come first, then step columns, with one running index. With 2 fixed and 3
        /// step columns, indexes 0 and 1 are pinned left and 2, 3 and 4 are not pinned.
        /// </summary>
        private void Update(IList<Tuple<string, string>> fixedColumns, IList<Tuple<string, string>> stepColumns,
            IList<IDictionary<string, SummaryCell>> rows)
        {
            var columns = new List<ColumnSettings>();
            var columnIndex = 0;
            var resultRows = new List<DynamicDictionary>();

            foreach (var fixedColumn in fixedColumns)
            {
                columns.Add(CreateGridColumn(fixedColumn.Item1, fixedColumn.Item2, true, columnIndex++));
            }

            foreach (var stepColumn in stepColumns)
            {
                columns.Add(CreateGridColumn(stepColumn.Item1, stepColumn.Item2, false, columnIndex++));
            }

            foreach (var row in rows)
            {
                // Values are cast to object because DynamicDictionary is built from an
                // object-valued dictionary; keys are kept as they are.
                var adaptedRow = row.ToDictionary(x => x.Key, x => (object)x.Value);
                resultRows.Add(new DynamicDictionary(adaptedRow, new SummaryCell(string.Empty)));
            }

            // Both collections are replaced rather than changed in place, so views bound to the
            // old instances no longer see updates.
            Settings.Columns = new ObservableCollection<ColumnSettings>(columns);
            DynamicResults = new ObservableCollection<DynamicDictionary>(resultRows);
        }

        private ColumnSettings CreateGridColumn(string field, string header, bool isFixed, int index)
        {
            // Every column is created as Administration, the type that keeps its field name.
            return new ColumnSettings(CalculationDataType.Administration, index) {
                FieldName = field,
                Header = header,
                Fixed = isFixed ? DevExpress.Xpf.Grid.FixedStyle.Left : DevExpress.Xpf.Grid.FixedStyle.None
            };
        }


        #region Implementation - Event Handling

        private void OnSortInfoChanged(object sender, EventArgs e)
        {
            // Only a GridLayoutProviderBehavior sender updates the saved sort info; any other
            // sender still raises SortInfoChanged but leaves the saved value as it was.
            var gridLayoutProvider = sender as GridLayoutProviderBehavior;
            if (gridLayoutProvider != null)
            {
                _savedSortInfo = gridLayoutProvider.SortInfo;
            }

            SortInfoChanged?.Invoke(this, EventArgs.Empty);
        }

        private void SubscribeToSortInfoProvider()
        {
            var sortInfoProvider = SortInfoProvider;
            // A null provider leaves nothing to attach to.
            if (sortInfoProvider == null)
            {
                return;
            }

            sortInfoProvider.SortInfoChanged += OnSortInfoChanged;
        }

        private void UnsubscribeFromSortInfoProvider()
        {
            var sortInfoProvider = SortInfoProvider;
            if (sortInfoProvider == null)
            {
                return;
            }

            sortInfoProvider.SortInfoChanged -= OnSortInfoChanged;
        }

        #endregion // Implementation - Event Handling
    }
}
