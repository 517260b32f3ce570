/*
 * Disposable summary tab with a name, a loading flag and a refresh. It keeps column sort lists
 * keyed by the same handle type each summary item exposes and raises an event when sorting
 * changes.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Summary.Interfaces
{
    public interface ISummaryTabViewModel : IDisposable
    {
        event EventHandler ColumnSortInfoChanged;

        string Name { get; }

        bool IsLoading { get; set; }

        Dictionary<SummaryItemHandle, List<ColumnSortInfo>> SortInfo { get; }

        void Refresh();
    }
}
