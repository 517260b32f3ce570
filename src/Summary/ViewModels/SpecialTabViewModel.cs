/*
 * Presents a fixed set of summary item view models as a single tab and forwards tab-level
 * operations to each item. The constructor copies the given items into an observable collection.
 * Reading IsLoading reports the first item's flag, and setting it pushes the value to every item.
 * SortInfo builds a new map on each read from item handle to that item's current column sort list.
 * Refresh calls Refresh on each item in collection order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.Summary.Interfaces;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Summary.ViewModels
{
    public class SpecialTabViewModel : NotifyBaseClass, ISummaryTabViewModel, IDisposable
    {
        /// <summary>
        /// The caller's list is copied into a new observable collection, so later changes to that
        /// list do not reach the tab.
        /// </summary>
        public SpecialTabViewModel(IList<ISummaryItemViewModel> items)
        {
            Items = new ObservableCollection<ISummaryItemViewModel>(items);
        }

        public event EventHandler ColumnSortInfoChanged;

        public string Name { get { return Brimerel.MIP.Platform.Domain.Resources.Platform_Domain.SummaryTabMisc; } }

        public ObservableCollection<ISummaryItemViewModel> Items { get; private set; }

        public bool IsLoading
        {
            get
            {
                // Only the first item is consulted; with no items FirstOrDefault yields false.
                return Items.Select(x => x.IsLoading).FirstOrDefault();
            }
            set
            {
                foreach (var item in Items)
                {
                    item.IsLoading = value;
                }
            }
        }

        public Dictionary<SummaryItemHandle, List<ColumnSortInfo>> SortInfo
        {
            get
            {
                // A new dictionary is built on every read, so callers get a snapshot rather than a
                // live view.
                var sortInfo = new Dictionary<SummaryItemHandle, List<ColumnSortInfo>>();
                foreach (var item in Items)
                {
                    // Items lacking a handle or a sort provider are left out, so no key is null;
                    // if two items share a handle, the later one overwrites the earlier entry.
                    if (item.ItemHandle != null && item.SortInfoProvider != null)
                    {
                        sortInfo[item.ItemHandle] = item.SortInfoProvider.SortInfo;
                    }
                }
                return sortInfo;
            }
        }

        public void Refresh()
        {
            foreach (var item in Items)
            {
                item.Refresh();
            }
        }

        public void Dispose()
        {

        }

        private void NotifySortInfoChanged()
        {
            // The event is raised only when at least one handler is attached, with empty event
            // args and this tab as sender.
            if(ColumnSortInfoChanged != null)
            {
                ColumnSortInfoChanged(this, EventArgs.Empty);
            }
        }
    }
}
