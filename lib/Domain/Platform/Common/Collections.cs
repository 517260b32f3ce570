using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Brimerel.MIP.Platform.Common
{
    /// <summary>
    /// A collection that adds and removes many items with one notification.
    /// </summary>
    public interface IRangeHandlingObservableCollection
    {
        /// <summary>Adds the items.</summary>
        void AddRange(IEnumerable items);

        /// <summary>Removes the items.</summary>
        void RemoveRange(IEnumerable items);
    }

    /// <summary>
    /// A typed collection that adds and removes many items with one notification.
    /// </summary>
    public interface IRangeHandlingObservableCollection<in T>
    {
        /// <summary>Adds the items.</summary>
        void AddRange(IEnumerable<T> items);

        /// <summary>Removes the items.</summary>
        void RemoveRange(IEnumerable<T> items);
    }

    /// <summary>
    /// An observable collection that adds and removes many items with one reset notification,
    /// and can change silently and notify later.
    /// </summary>
    public class RangeHandlingObservableCollection<T> : ObservableCollection<T>, IRangeHandlingObservableCollection<T>, IRangeHandlingObservableCollection
    {
        /// <summary>Initializes a new instance of the <see cref="RangeHandlingObservableCollection{T}"/> class.</summary>
        public RangeHandlingObservableCollection()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="RangeHandlingObservableCollection{T}"/> class with items.</summary>
        public RangeHandlingObservableCollection(IEnumerable<T> items)
            : base(items)
        {
        }

        /// <summary>Adds the items and raises one reset.</summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                this.Items.Insert(this.GetInsertIndex(item), item);
            }

            this.NotifyReset();
        }

        /// <summary>Removes the items and raises one reset.</summary>
        public void RemoveRange(IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                this.Items.Remove(item);
            }

            this.NotifyReset();
        }

        /// <summary>Adds an item without notification.</summary>
        public void AddWithoutNotify(T item)
        {
            this.Items.Insert(this.GetInsertIndex(item), item);
        }

        /// <summary>Removes all items without notification.</summary>
        public void ClearWithoutNotify()
        {
            this.Items.Clear();
        }

        /// <summary>Raises a reset, e.g. after silent changes.</summary>
        public void NotifyReset()
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>Returns where an added item goes: at the end.</summary>
        protected virtual int GetInsertIndex(T item)
        {
            return this.Count;
        }

        void IRangeHandlingObservableCollection.AddRange(IEnumerable items)
        {
            this.AddRange(items.Cast<T>());
        }

        void IRangeHandlingObservableCollection.RemoveRange(IEnumerable items)
        {
            this.RemoveRange(items.Cast<T>());
        }
    }

    /// <summary>
    /// A range-handling collection that keeps its items sorted by a key.
    /// </summary>
    public class SortedRangeHandlingObservableCollection<T, TKey> : RangeHandlingObservableCollection<T>
    {
        private readonly Func<T, TKey> keySelector;

        /// <summary>Initializes a new instance of the <see cref="SortedRangeHandlingObservableCollection{T, TKey}"/> class.</summary>
        public SortedRangeHandlingObservableCollection(Func<T, TKey> keySelector)
        {
            this.keySelector = keySelector;
        }

        /// <summary>Initializes a new instance of the <see cref="SortedRangeHandlingObservableCollection{T, TKey}"/> class with items.</summary>
        public SortedRangeHandlingObservableCollection(Func<T, TKey> keySelector, IEnumerable<T> items)
            : base(items.OrderBy(keySelector))
        {
            this.keySelector = keySelector;
        }

        /// <summary>Inserts the item at its sorted position, whatever index is asked.</summary>
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(this.GetInsertIndex(item), item);
        }

        /// <summary>Returns the sorted position of the item (after equal keys).</summary>
        protected override int GetInsertIndex(T item)
        {
            var key = this.keySelector(item);
            var comparer = Comparer<TKey>.Default;
            var position = 0;
            while (position < this.Count && comparer.Compare(this.keySelector(this[position]), key) <= 0)
            {
                position++;
            }

            return position;
        }
    }

    /// <summary>
    /// One undoable change: what to do and how to undo it.
    /// </summary>
    public class UndoRedoAction
    {
        /// <summary>Gets or sets the change.</summary>
        public Action Execute { get; set; }

        /// <summary>Gets or sets the undoing of the change.</summary>
        public Action UnExecute { get; set; }
    }

    /// <summary>
    /// Changes that are undone and redone together.
    /// </summary>
    public class UndoRedoActionPackage
    {
        private readonly List<UndoRedoAction> actions = new List<UndoRedoAction>();

        /// <summary>Gets whether the package holds changes.</summary>
        public bool HasActions
        {
            get { return this.actions.Count > 0; }
        }

        /// <summary>Adds a change.</summary>
        public void AddAction(UndoRedoAction action)
        {
            this.actions.Add(action);
        }

        /// <summary>Undoes the changes in the order they were added.</summary>
        public void Undo()
        {
            foreach (var action in this.actions.Where(a => a.UnExecute != null))
            {
                action.UnExecute();
            }
        }

        /// <summary>Redoes the changes, first first.</summary>
        public void Redo()
        {
            foreach (var action in this.actions.Where(a => a.Execute != null))
            {
                action.Execute();
            }
        }
    }
}
