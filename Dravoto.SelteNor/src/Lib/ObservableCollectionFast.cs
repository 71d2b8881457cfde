/*
 * An ObservableCollection that writes a batch of changes straight into the underlying Items list
 * and then raises one Count, one Item[] and one Reset notification, instead of one event per
 * element. AddRange, RemoveRange and Reset each copy their input into a List, change Items, and
 * then notify. IsNullOrEmpty and IsEqual let them return early. Reset also stays silent when the
 * new contents equal the old.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Dravoto.SelteNor.Lib
{
    public class ObservableCollectionFast<T> : ObservableCollection<T>
    {
        public ObservableCollectionFast() : base() { }
        public ObservableCollectionFast(IEnumerable<T> collection) : base(collection) { }
        public ObservableCollectionFast(List<T> list) : base(list) { }

        /// <summary>
        /// Reads at most one element, so a long or lazy sequence is never walked in full; null
        /// counts as empty.
        /// </summary>
        private bool IsNullOrEmpty(IEnumerable<T> collection)
        {
            bool isEmpty = true;

            if (collection != null)
            {
                foreach (T item in collection)
                {
                    isEmpty = false;
                    break;
                }
            }

            return isEmpty;
        }

        /// <summary>
        /// Steps both sequences together and compares elements with Equals. The result is true only
        /// when every pair matches and both sequences end on the same step; for example, [a,b]
        /// against [a,b,c] is false on the third step, where only one side moves. Elements of
        /// items1 must be non-null, because Equals is called on them.
        /// </summary>
        private bool IsEqual(IEnumerable<T> items1, IEnumerable<T> items2)
        {
            bool compareResult = false;
            bool done = false;

            IEnumerator<T> enumerator1 = items1.GetEnumerator();
            IEnumerator<T> enumerator2 = items2.GetEnumerator();

            do
            {
                compareResult = true;

                bool movenext1 = enumerator1.MoveNext();
                bool movenext2 = enumerator2.MoveNext();

                if (movenext1 && movenext2)
                {
                    if (!enumerator1.Current.Equals(enumerator2.Current))
                    {
                        compareResult = false;
                        done = true;
                    }
                }
                else
                {
                    if (movenext1 || movenext2)
                        compareResult = false;

                    done = true;
                }
            }
            while (!done);

            return compareResult;
        }

        public virtual void AddRange(IEnumerable<T> collection)
        {
            if (IsNullOrEmpty(collection))
                return;
            // A lazy query over these items is read before they change.
            collection = new List<T>(collection);

			foreach (T item in collection)
			{
				// Adding to Items bypasses InsertItem, so no per-item CollectionChanged fires; the
				// single Reset below tells listeners to reload everything.
				Items.Add(item);
			}

			OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public virtual void RemoveRange(IEnumerable<T> collection)
        {
            if (IsNullOrEmpty(collection))
                return;

            bool removedSomething = false;
            // A lazy query over these items is read before they change.
            collection = new List<T>(collection);
			foreach (T item in collection)
			{
				// Remove deletes only the first match, so each duplicate in the input removes one
				// more copy.
				if (Items.Remove(item))
					removedSomething = true;
			}

			// Nothing is raised when no item was found.
			if (removedSomething)
			{
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
				OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
        }

		/// <summary>
		/// Replaces the whole contents with this one item.
		/// </summary>
		public virtual void Reset(T item)
		{
			Reset(new List<T>() { item });
		}

        public virtual void Reset(IEnumerable<T> collection)
        {
            // Nothing to do when both the new and the current contents are empty.
            if (IsNullOrEmpty(collection) && IsNullOrEmpty(Items))
                return;

            // The same items in the same order raise no events. A null collection skips this check
            // and simply clears the list.
            if ((collection != null) && IsEqual(collection, Items))
                return;

            // Remembered so that Count is announced only when it changes; for example, replacing 3
            // items with 3 others raises just Item[] and Reset.
            int current = Count;
            // A lazy query over these items is read before they change.
            if (collection != null)
                collection = new List<T>(collection);
            Items.Clear();
            if (!IsNullOrEmpty(collection))
            {
				foreach (T item in collection)
					Items.Add(item);
            }

			if (Count != current)
				OnPropertyChanged(new PropertyChangedEventArgs("Count"));

            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
