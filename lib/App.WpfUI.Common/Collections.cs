namespace Brimerel.MIP.UI.App.WpfUI.Common
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// An observable collection that adds many items with one notification.
    /// </summary>
    /// <typeparam name="T">The item type.</typeparam>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        /// <summary>Creates an empty collection.</summary>
        public ObservableRangeCollection()
        {
        }

        /// <summary>Creates the collection with the given items.</summary>
        public ObservableRangeCollection(IEnumerable<T> items)
            : base(items)
        {
        }

        /// <summary>Adds the items and raises one Reset.</summary>
        public void AddRange(IEnumerable<T> items)
        {
            this.CheckReentrancy();
            foreach (var item in items.ToList())
            {
                this.Items.Add(item);
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    /// <summary>
    /// Helpers on sequences and observable collections.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>Runs the action on every item of a list (sequences use DevExpress.Mvvm.Native's ForEach).</summary>
        public static void ForEach<T>(this IList<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        /// <summary>Copies the items into a new observable collection.</summary>
        public static ObservableCollection<T> ToObservable<T>(this IEnumerable<T> items)
        {
            return new ObservableCollection<T>(items);
        }

        /// <summary>Adds the items one by one.</summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                collection.Add(item);
            }
        }

        /// <summary>Inserts the item before the first item with a greater key.</summary>
        public static void AddSorted<T, TKey>(this ObservableCollection<T> collection, T item, Func<T, TKey> key)
        {
            var comparer = Comparer<TKey>.Default;
            var index = 0;
            while (index < collection.Count && comparer.Compare(key(collection[index]), key(item)) <= 0)
            {
                index++;
            }

            collection.Insert(index, item);
        }
    }
}
