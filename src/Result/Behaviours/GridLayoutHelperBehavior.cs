/*
 * Raises LayoutChanged on the attached DevExpress GridControl when a tracked column's Visible or
 * VisibleIndex value changes, or when the column collection is reset. On attach, if the grid
 * already has columns, it hooks the collection and subscribes only the Wavelength_B and OPCount
 * columns. Otherwise that same work waits for the grid's Loaded event. Columns added later through
 * the collection are subscribed whatever their field name. Events are posted through the
 * Dispatcher so listeners read updated column state, and cleanup runs once, either from
 * OnDetaching or from the grid's Unloaded.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;
using DevExpress.Xpf.Grid;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.Behaviours
{
    /// <summary>
    /// A behavior class to perform layout try to save on any grid column changes.
    /// </summary>
    public class GridLayoutHelperBehavior : Behavior<GridControl>
    {
        /// <summary>
        /// Set after the first cleanup so that Unloaded followed by a framework detach does not
        /// unsubscribe again or call base.OnDetaching twice.
        /// </summary>
        private bool _isCleanedUp = false;

        /// <summary>
        /// Event layout changed event.
        /// </summary>
        public event EventHandler<LayoutEventArgs> LayoutChanged;

        /// <summary>
        /// The grid control.
        /// </summary>
        public GridControl Grid => AssociatedObject;

        /// <summary>
        /// The Visible descriptor.
        /// </summary>
        public DependencyPropertyDescriptor VisibleDescriptor => DependencyPropertyDescriptor.FromProperty(BaseColumn.VisibleProperty, typeof(GridColumn));

        /// <summary>
        /// A descriptor for Visible Index Property
        /// </summary>
        public DependencyPropertyDescriptor VisibleIndexDescriptor => DependencyPropertyDescriptor.FromProperty(BaseColumn.VisibleIndexProperty, typeof(GridColumn));

        /// <summary>
        /// On attached
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            // A null or empty collection means the columns are not built yet, so subscription is
            // put off until OnGridLoaded.
            if (Grid.Columns != null && Grid.Columns.Any())
            {
                Grid.Columns.CollectionChanged += ColumnsCollectionChanged;

                // Loading existing Grid columns like WavelengthA/B and OPCount.
                foreach (var gridColumn in Grid.Columns)
                {
                    // Only these two field names are tracked among the existing columns, and every
                    // other column is skipped.
                    if (!gridColumn.FieldName.Equals(CalculationDataType.Wavelength_B.ToString()) &&
                        !gridColumn.FieldName.Equals(CalculationDataType.OPCount.ToString()))
                    {
                        continue;
                    }

                    SubscribeColumns(gridColumn);
                }
            }
            else
            {
                Grid.Loaded += OnGridLoaded;
            }

            // Unloaded is hooked on both paths and calls OnDetaching directly, so cleanup also
            // happens when the grid unloads.
            AssociatedObject.Unloaded += AssociatedObject_Unloaded;
        }

        /// <summary>
        /// On Detach
        /// </summary>
        protected override void OnDetaching()
        {
            if (!_isCleanedUp)
            {
                // Cleanup walks every column currently in the collection, not only the two tracked
                // field names.
                Grid.Columns.CollectionChanged -= ColumnsCollectionChanged;

                foreach (var gridColumn in Grid.Columns)
                {
                    UnSubscribeColumns(gridColumn);
                }

                Grid.Loaded -= OnGridLoaded;

                base.OnDetaching();

                _isCleanedUp = true;
            }
        }

        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            if (!_isCleanedUp)
            {
                // The handler removes itself before cleanup, so a later Unloaded does nothing.
                AssociatedObject.Unloaded -= AssociatedObject_Unloaded;
                OnDetaching();
            }
        }

        #region private methods

        private void SubscribeColumns(GridColumn column)
        {
            // Both properties feed the same handler, so hiding a column and moving it both raise
            // LayoutChanged for that column.
            VisibleDescriptor.AddValueChanged(column, OnColumnVisibleChanged);
            VisibleIndexDescriptor.AddValueChanged(column, OnColumnVisibleChanged);
        }

        private void UnSubscribeColumns(GridColumn column)
        {
            VisibleDescriptor.RemoveValueChanged(column, OnColumnVisibleChanged);
            VisibleIndexDescriptor.RemoveValueChanged(column, OnColumnVisibleChanged);
        }

        private void ProcessColumnVisibilityChanging(GridColumn column)
        {
            // Need to dispatch, or the visible is not yet set false and the layout is not yet refreshed
            Dispatcher.BeginInvoke(new Action(() =>
                LayoutChanged.Invoke(this, new LayoutEventArgs { ChangedColumns = column })));
        }

        /// <summary>
        /// Reached only when the grid had no columns at attach time; it uses the same field-name
        /// filter as OnAttached.
        /// </summary>
        private void OnGridLoaded(object sender, RoutedEventArgs e)
        {
            // Loading existing Grid columns like WavelengthA/B and OPCount.
            foreach (var gridColumn in Grid.Columns)
            {
                if (!gridColumn.FieldName.Equals(CalculationDataType.Wavelength_B.ToString()) &&
                    !gridColumn.FieldName.Equals(CalculationDataType.OPCount.ToString()))
                {
                    continue;
                }

                SubscribeColumns(gridColumn);
            }

            // The collection is hooked after the existing columns are handled, so only later
            // additions and removals pass through ColumnsCollectionChanged.
            Grid.Columns.CollectionChanged += ColumnsCollectionChanged;
        }

        private void ColumnsCollectionChanged(
            object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Removed columns are unsubscribed and added ones subscribed with no field-name
            // filter, so a Replace both drops and adds handlers.
            if (e.OldItems != null)
            {
                foreach (GridColumn column in e.OldItems)
                {
                    UnSubscribeColumns(column);
                }
            }

            if (e.NewItems != null)
            {
                foreach (GridColumn column in e.NewItems)
                {
                    SubscribeColumns(column);
                }
            }


            // A Reset raises LayoutChanged with ChangedColumns left null, which marks a
            // whole-layout change rather than a single column.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // we need to dispatch this or the Visibility property of the columns haven't yet updated
                Dispatcher.BeginInvoke(new Action(() =>
                    this.LayoutChanged.Invoke(this, new LayoutEventArgs())));

                
            }
        }
        
        void OnColumnVisibleChanged(object sender, EventArgs args)
        {
            var column = (GridColumn)sender;
            // Changes are reported only once the grid is loaded and only for columns that allow
            // sorting, so changes made while the grid is still loading are ignored.
            if (this.Grid.IsLoaded && column.ActualAllowSorting && column != null)
            {
                ProcessColumnVisibilityChanging(column);
            }
        }
        #endregion private methods
    }

    /// <summary>
    /// Layout arguments returned to the Viewmodel.
    /// </summary>
    public class LayoutEventArgs : EventArgs
    {
        /// <summary>
        /// Null when the event comes from a collection Reset.
        /// </summary>
        public GridColumn ChangedColumns { get; set; }
    }
}
