/*
 * Keeps the items in a private List<T> and reports every change twice: PropertyChanged for "Count"
 * and/or "Item[]", then one CollectionChanged event. All single-item changes run through Insert,
 * RemoveAt, the indexer setter, Move or Clear, and Add, Remove, AddRange and RemoveRange only call
 * those, so listeners see one event per item, in order, after the list has already changed. The
 * non-generic IList members forward to the typed ones, casting object values to T.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Braveren.ObjectModel
{
	public enum NotifyBraverenCollectionChangedAction
	{
		Add,
		Remove,
		Replace,
		Move,
		Reset
	}

	/// <summary>
	/// One change of a <see cref="BraverenObservableCollection{T}"/>: the added item at
	/// NewStartingIndex, the removed item at OldStartingIndex, a move, a replace or a reset.
	/// </summary>
	public class NotifyBraverenCollectionChangedEventArgs : EventArgs
	{
		public NotifyBraverenCollectionChangedEventArgs(NotifyBraverenCollectionChangedAction action,
			IList newItems, int newStartingIndex, IList oldItems, int oldStartingIndex)
		{
			Action = action;
			NewItems = newItems;
			NewStartingIndex = newStartingIndex;
			OldItems = oldItems;
			OldStartingIndex = oldStartingIndex;
		}

		public NotifyBraverenCollectionChangedAction Action { get; private set; }
		public IList NewItems { get; private set; }
		public IList OldItems { get; private set; }
		public int NewStartingIndex { get; private set; }
		public int OldStartingIndex { get; private set; }
	}

	public delegate void NotifyBraverenCollectionChangedEventHandler(object sender, NotifyBraverenCollectionChangedEventArgs e);

	/// <summary>
	/// An ordered list that announces its changes, a range as one event per item, with its own
	/// CollectionChanged event, and raises PropertyChanged for Count and Item[].
	/// </summary>
	public class BraverenObservableCollection<T> : IList<T>, IList, INotifyPropertyChanged
	{
		private readonly List<T> m_Items = new List<T>();

		public event NotifyBraverenCollectionChangedEventHandler CollectionChanged;
		public event PropertyChangedEventHandler PropertyChanged;

		public int Count
		{
			get { return m_Items.Count; }
		}

		public T this[int index]
		{
			get { return m_Items[index]; }
			set
			{
				T oldItem = m_Items[index];
				m_Items[index] = value;
				OnPropertyChanged("Item[]");
				// Count is unchanged, so only Item[] is raised, and the old and new indexes are
				// the same.
				OnCollectionChanged(NotifyBraverenCollectionChangedAction.Replace, new T[] { value }, index, new T[] { oldItem }, index);
			}
		}

		public void Add(T item)
		{
			// Inserting at the old Count appends, so the Add event reports that index; adding to a
			// 3-item list reports NewStartingIndex 3.
			Insert(m_Items.Count, item);
		}

		public void Insert(int index, T item)
		{
			m_Items.Insert(index, item);
			OnCountChanged();
			// Null OldItems and OldStartingIndex -1 mean nothing was removed; RemoveAt uses the
			// mirror image for new items.
			OnCollectionChanged(NotifyBraverenCollectionChangedAction.Add, new T[] { item }, index, null, -1);
		}

		/// <summary>Adds the items at the end, one Add event per item.</summary>
		public void AddRange(IEnumerable<T> items)
		{
			// The source is copied first so that items may enumerate this collection itself;
			// enumerating m_Items while Add inserts into it would throw.
			foreach (T item in new List<T>(items))
				Add(item);
		}

		public void RemoveAt(int index)
		{
			// The item is read before removal so the event can carry it; an out-of-range index
			// throws here, before anything changes or is announced.
			T item = m_Items[index];
			m_Items.RemoveAt(index);
			OnCountChanged();
			OnCollectionChanged(NotifyBraverenCollectionChangedAction.Remove, null, -1, new T[] { item }, index);
		}

		public bool Remove(T item)
		{
			int index = m_Items.IndexOf(item);
			if (index < 0)
				return false;
			RemoveAt(index);
			return true;
		}

		/// <summary>Removes count items from index on, one Remove event per item.</summary>
		public void RemoveRange(int index, int count)
		{
			// Each removal shifts the next item down into index; RemoveRange(2, 3) on
			// [a,b,c,d,e,f] removes c, d and e, each reported at index 2.
			for (int i = 0; i < count; i++)
				RemoveAt(index);
		}

		public void Move(int oldIndex, int newIndex)
		{
			T item = m_Items[oldIndex];
			m_Items.RemoveAt(oldIndex);
			// newIndex counts in the list after the removal: Move(0, 2) on [a,b,c] gives [b,c] and
			// then [b,c,a]; Count stays, so only Item[] is raised.
			m_Items.Insert(newIndex, item);
			OnPropertyChanged("Item[]");
			OnCollectionChanged(NotifyBraverenCollectionChangedAction.Move, new T[] { item }, newIndex, new T[] { item }, oldIndex);
		}

		public void Clear()
		{
			m_Items.Clear();
			OnCountChanged();
			// A Reset carries no items or indexes, so handlers must reread the whole collection.
			OnCollectionChanged(NotifyBraverenCollectionChangedAction.Reset, null, -1, null, -1);
		}

		public bool Contains(T item)
		{
			return m_Items.Contains(item);
		}

		public int IndexOf(T item)
		{
			return m_Items.IndexOf(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			m_Items.CopyTo(array, arrayIndex);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}

		private void OnCountChanged()
		{
			OnPropertyChanged("Count");
			OnPropertyChanged("Item[]");
		}

		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		private void OnCollectionChanged(NotifyBraverenCollectionChangedAction action, IList newItems, int newIndex, IList oldItems, int oldIndex)
		{
			if (CollectionChanged != null)
				CollectionChanged(this, new NotifyBraverenCollectionChangedEventArgs(action, newItems, newIndex, oldItems, oldIndex));
		}

		#region Interface forwarding

		bool ICollection<T>.IsReadOnly { get { return false; } }

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}

		object IList.this[int index]
		{
			get { return m_Items[index]; }
			// Goes through the typed setter so the events fire; a value of another type throws
			// InvalidCastException.
			set { this[index] = (T)value; }
		}

		int IList.Add(object value)
		{
			Add((T)value);
			// Add always appends, so the new item sits at Count - 1.
			return m_Items.Count - 1;
		}

		bool IList.Contains(object value)
		{
			// A value not of type T, null included, gives false here, -1 from IndexOf and no
			// change from Remove instead of a cast exception.
			return value is T && Contains((T)value);
		}

		int IList.IndexOf(object value)
		{
			return value is T ? IndexOf((T)value) : -1;
		}

		void IList.Insert(int index, object value)
		{
			Insert(index, (T)value);
		}

		void IList.Remove(object value)
		{
			if (value is T)
				Remove((T)value);
		}

		bool IList.IsFixedSize { get { return false; } }
		bool IList.IsReadOnly { get { return false; } }
		bool ICollection.IsSynchronized { get { return false; } }
		object ICollection.SyncRoot { get { return ((ICollection)m_Items).SyncRoot; } }

		void ICollection.CopyTo(Array array, int index)
		{
			((ICollection)m_Items).CopyTo(array, index);
		}

		#endregion
	}
}
