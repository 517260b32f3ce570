/*
 * Combines a dynamic grid, with its title hidden, and a curve-fit graph for one standard curve
 * summary item. The loading flag and the sort provider come from the grid. Update sets the title,
 * fills the grid, copies the grid's handle, blanks the grid's title and then updates the graph.
 * Refresh forwards to the grid and then the graph.
 */
using System.Collections.Generic;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.Summary.Interfaces;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Summary.ViewModels.SummaryItems
{
    public class StandardCurveSummaryViewModel : NotifyBaseClass, ISummaryItemViewModel
    {

        public StandardCurveSummaryViewModel()
        {
            Grid = new DynamicSummaryGridViewModel() { ShowTitle = false};
            Graph = new CurveFitGraphViewModel();
        }

        public DynamicSummaryGridViewModel Grid { get; private set; }

        public CurveFitGraphViewModel Graph { get; private set; }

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

        /// <summary>
        /// The handle is taken from the grid on update, so the tab's sort map can keep this item's
        /// sort settings.
        /// </summary>
        public SummaryItemHandle ItemHandle { get; private set; }

        public IColumnSortInfoProvider SortInfoProvider
        {
            get { return Grid.SortInfoProvider; }
        }

        public void Update(SummaryItem summaryItem, List<ColumnSortInfo> sortInfo)
        {
            Title = summaryItem.Name;

            Grid.Update(summaryItem, sortInfo);
            // This must follow Grid.Update, because only then does the grid hold the handle for
            // this item.
            ItemHandle = Grid.ItemHandle;
            // Blanking comes after Grid.Update so that any title that call sets does not remain;
            // this view model's own Title carries the name.
            Grid.Title = string.Empty;
            Graph.Update(summaryItem);
        }

        public void Refresh()
        {
            Grid.Refresh();
            Graph.Refresh();
        }
    }
}
