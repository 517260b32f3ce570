/*
 * Presents a single summary grid as a tab. Loading state and refresh calls pass straight through
 * to the grid. The grid's sort changes are raised again as this tab's ColumnSortInfoChanged, with
 * the tab as sender. The constructor subscribes to the grid, and that subscription lasts until
 * Dispose removes it.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.Summary.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Summary.ViewModels
{
    public class GeneralTabViewModel : NotifyBaseClass, ISummaryTabViewModel
    {
        public event EventHandler ColumnSortInfoChanged;

        public GeneralTabViewModel(DynamicSummaryGridViewModel grid)
        {
            Grid = grid;
            this.Grid.SortInfoChanged += Grid_SortInfoChanged;
        }

        public string Name
        {
            get
            {
                return this.Get<string>();
            }

            set
            {
                this.Set(value);
            }
        }

        public DynamicSummaryGridViewModel Grid { get; private set; }

        public Dictionary<SummaryItemHandle, List<ColumnSortInfo>> SortInfo
        {
            get
            {
                // Each read builds a new dictionary holding at most one entry: the grid's current
                // sort, keyed by its item handle. If either the handle or the provider is missing,
                // the dictionary stays empty, so a caller merging all tabs simply gets nothing
                // from this one.
                var ret = new Dictionary<SummaryItemHandle, List<ColumnSortInfo>>();
                if (this.Grid.ItemHandle != null && this.Grid.SortInfoProvider != null)
                {
                    ret[this.Grid.ItemHandle] = this.Grid.SortInfoProvider.SortInfo;
                }

                return ret;
            }
        }

        public bool IsLoading
        {
            get { return this.Grid.IsLoading; }
            set { this.Grid.IsLoading = value; }
        }

        public void Refresh()
        {
            this.Grid.Refresh();
        }

        public void Dispose()
        {
            this.Grid.SortInfoChanged -= this.Grid_SortInfoChanged;
        }

        private void Grid_SortInfoChanged(object sender, EventArgs e)
        {
            this.ColumnSortInfoChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
