/*
 * Combines a dynamic grid, with its title hidden, and a dose-response graph for one summary item.
 * The loading flag and the sort provider come from the grid. Update sets the title and handle from
 * the item, fills the grid, blanks the grid's title and then updates the graph with the stored
 * session. Refresh forwards to the grid and then the graph.
 */
using System.Collections.Generic;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.Summary.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Summary.ViewModels.SummaryItems
{
    public class DoseResponseSummaryViewModel : NotifyBaseClass, ISummaryItemViewModel
    {
        private readonly SessionViewModel _sessionViewModel;

        public DoseResponseSummaryViewModel(SessionViewModel sessionViewModel)
        {
            _sessionViewModel = sessionViewModel;
            Grid = new DynamicSummaryGridViewModel() {ShowTitle = false};
            // The graph is built without authorization, so each group model it creates receives
            // null.
            Graph = new DoseResponseGraphViewModel(authorization: null);
        }

        public DynamicSummaryGridViewModel Grid { get; private set; }

        public DoseResponseGraphViewModel Graph { get; private set; }

        public string Title
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public bool IsLoading
        {
            get { return Grid.IsLoading; }
            set { Grid.IsLoading = value; }
        }

        public SummaryItemHandle ItemHandle { get; private set; }

        public IColumnSortInfoProvider SortInfoProvider
        {
            get { return Grid.SortInfoProvider; }
        }

        public void Update(SummaryItem summaryItem, List<ColumnSortInfo> sortInfo)
        {
            Title = summaryItem.Name;
            // The handle comes straight from the summary item; the tab uses it as the key in its
            // sort map.
            ItemHandle = summaryItem.Handle;

            Grid.Update(summaryItem, sortInfo);
            // Blanking comes after Grid.Update so that whatever title that call sets does not
            // remain; this view model's own Title carries the name.
            Grid.Title = string.Empty;
            Graph.Update(summaryItem, _sessionViewModel);
        }

        public void Refresh()
        {
            Grid.Refresh();
            Graph.Refresh();
        }
    }
}
