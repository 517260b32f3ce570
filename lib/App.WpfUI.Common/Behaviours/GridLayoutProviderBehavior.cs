/*
 * Reports the sorting of the default collection view over an ItemsControl's ItemsSource as
 * ColumnSortInfo entries, and reapplies saved ones. The view field is the shared state: it is null
 * while there is no ItemsSource, and while it is set, every change to its sort descriptions raises
 * SortInfoChanged. Attaching also subscribes to the control's Items, so that a Reset there
 * resolves the view again.
 */
namespace Brimerel.MIP.UI.App.WpfUI.Common.Behaviours
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Interactivity;
    using Brimerel.MIP.Platform.Domain;

    /// <summary>
    /// Reads and restores the column sorting of a grid through the sort descriptions of its items' default view.
    /// </summary>
    public class GridLayoutProviderBehavior : Behavior<ItemsControl>, IColumnSortInfoProvider
    {
        /// <summary>
        /// While this is null, SortInfo returns an empty list and RestoreSortInfo does nothing.
        /// </summary>
        private ICollectionView view;

        /// <summary>Raised when the sorting changed.</summary>
        public event EventHandler SortInfoChanged;

        /// <summary>Gets the current sorting.</summary>
        public List<ColumnSortInfo> SortInfo
        {
            get
            {
                return this.view == null
                    ? new List<ColumnSortInfo>()
                    : this.view.SortDescriptions.Select(d => new ColumnSortInfo { FieldName = d.PropertyName, Descending = d.Direction == ListSortDirection.Descending }).ToList();
            }
        }

        /// <summary>Applies a saved sorting.</summary>
        public void RestoreSortInfo(List<ColumnSortInfo> sortInfo)
        {
            if (this.view == null || sortInfo == null)
            {
                return;
            }

            // DeferRefresh gives one re-sort for the clear and all the adds. Each Clear and Add
            // still raises SortInfoChanged, so restoring two columns raises it three times.
            using (this.view.DeferRefresh())
            {
                this.view.SortDescriptions.Clear();
                foreach (var info in sortInfo)
                {
                    // The list order is kept, so the first entry becomes the primary sort key.
                    this.view.SortDescriptions.Add(new SortDescription(info.FieldName, info.Descending ? ListSortDirection.Descending : ListSortDirection.Ascending));
                }
            }
        }

        /// <summary>Follows the grid's items.</summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            ((INotifyCollectionChanged)this.AssociatedObject.Items).CollectionChanged += this.OnItemsChanged;
            // The ItemsSource may already be set when the behavior is attached, so the view is
            // resolved now.
            this.Attach();
        }

        /// <summary>Stops following the grid.</summary>
        protected override void OnDetaching()
        {
            ((INotifyCollectionChanged)this.AssociatedObject.Items).CollectionChanged -= this.OnItemsChanged;
            this.Detach();
            base.OnDetaching();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset may come with a new ItemsSource, so the sort handler moves from the old view
            // to the new one. Other actions keep the same view.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.Detach();
                this.Attach();
            }
        }

        private void Attach()
        {
            this.view = this.AssociatedObject.ItemsSource != null ? CollectionViewSource.GetDefaultView(this.AssociatedObject.ItemsSource) : null;
            if (this.view != null)
            {
                ((INotifyCollectionChanged)this.view.SortDescriptions).CollectionChanged += this.OnSortChanged;
            }
        }

        /// <summary>
        /// Unsubscribing before the view is dropped stops an old view from still raising
        /// SortInfoChanged.
        /// </summary>
        private void Detach()
        {
            if (this.view != null)
            {
                ((INotifyCollectionChanged)this.view.SortDescriptions).CollectionChanged -= this.OnSortChanged;
                this.view = null;
            }
        }

        private void OnSortChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var handler = this.SortInfoChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
