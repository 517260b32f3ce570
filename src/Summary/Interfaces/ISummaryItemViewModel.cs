/*
 * One summary item: a title, a handle, a sort-info provider and a loading flag. Update reloads it
 * from a summary item with a list of column sort settings, and Refresh redraws it.
 */
using System.Collections.Generic;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;

namespace Brimerel.MIP.UI.SessionModule.Summary.Interfaces
{
    public interface ISummaryItemViewModel
    {
        string Title { get; set; }

        SummaryItemHandle ItemHandle { get; }

        IColumnSortInfoProvider SortInfoProvider { get; }

        bool IsLoading { get; set; }

        void Update(SummaryItem summaryItem, List<ColumnSortInfo> sortInfo);

        void Refresh();
    }
}
