/*
 * Wraps a Dictionary and raises DictionaryChanged after each Add, Replace, Remove or Clear. The
 * event carries the action, the key and the old and new values. Every mutating path, including the
 * KeyValuePair and non-generic IDictionary forms, ends in Add, the indexer setter, Remove or
 * Clear, so a call raises at most one event. Reads go straight to the inner dictionary. Handlers
 * run after the inner dictionary has changed, so they already see the new state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Braveren.AppFramework
{
	public enum NotifyDictionaryChangedAction
	{
		Add,
		Replace,
		Remove,
		Clear
	}

	/// <summary>
	/// Fields that do not apply hold default values: Add has a default OldValue, Remove a default
	/// NewValue, and Clear a default Key and both values.
	/// </summary>
	public class NotifyDictionaryChangedEventArgs<TKey, TValue> : EventArgs
	{
		public NotifyDictionaryChangedEventArgs(NotifyDictionaryChangedAction action, TKey key, TValue oldValue, TValue newValue)
		{
			Action = action;
			Key = key;
			OldValue = oldValue;
			NewValue = newValue;
		}

		public NotifyDictionaryChangedAction Action { get; private set; }
		public TKey Key { get; private set; }
		public TValue OldValue { get; private set; }
		public TValue NewValue { get; private set; }
	}

	public delegate void NotifyDictionaryChangedEventHandler<TKey, TValue>(object sender, NotifyDictionaryChangedEventArgs<TKey, TValue> e);

	/// <summary>
	/// A dictionary that raises DictionaryChanged after each change. It is also a non-generic
	/// IDictionary, so XamlWriter writes its entries with x:Key and XamlReader adds them back.
	/// </summary>
	public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IDictionary
	{
		private readonly Dictionary<TKey, TValue> m_Dictionary = new Dictionary<TKey, TValue>();

		public event NotifyDictionaryChangedEventHandler<TKey, TValue> DictionaryChanged;

		/// <summary>
		/// Handlers run synchronously on the calling thread. An exception in one propagates out of
		/// the mutating call, whose change is already made.
		/// </summary>
		protected virtual void OnDictionaryChanged(NotifyDictionaryChangedEventArgs<TKey, TValue> e)
		{
			if (DictionaryChanged != null)
				DictionaryChanged(this, e);
		}

		public TValue this[TKey key]
		{
			get { return m_Dictionary[key]; }
			set
			{
				TValue oldValue;
				// An existing key raises Replace with the old value; a new key goes through Add
				// and raises Add. Example: with {a:1}, this["a"]=2 raises Replace(a,1,2) and
				// this["b"]=3 raises Add(b,default,3).
				if (m_Dictionary.TryGetValue(key, out oldValue))
				{
					m_Dictionary[key] = value;
					OnDictionaryChanged(new NotifyDictionaryChangedEventArgs<TKey, TValue>(NotifyDictionaryChangedAction.Replace, key, oldValue, value));
				}
				else
				{
					Add(key, value);
				}
			}
		}

		public void Add(TKey key, TValue value)
		{
			// On a duplicate key the inner Add throws ArgumentException before the event, so a
			// failed add raises nothing.
			m_Dictionary.Add(key, value);
			OnDictionaryChanged(new NotifyDictionaryChangedEventArgs<TKey, TValue>(NotifyDictionaryChangedAction.Add, key, default(TValue), value));
		}

		public bool Remove(TKey key)
		{
			TValue oldValue;
			// The lookup captures the old value for the event. A missing key returns false and
			// raises no event.
			if (!m_Dictionary.TryGetValue(key, out oldValue))
				return false;
			m_Dictionary.Remove(key);
			OnDictionaryChanged(new NotifyDictionaryChangedEventArgs<TKey, TValue>(NotifyDictionaryChangedAction.Remove, key, oldValue, default(TValue)));
			return true;
		}

		public void Clear()
		{
			// Raised even when the dictionary was already empty. The event carries none of the
			// removed entries.
			m_Dictionary.Clear();
			OnDictionaryChanged(new NotifyDictionaryChangedEventArgs<TKey, TValue>(NotifyDictionaryChangedAction.Clear, default(TKey), default(TValue), default(TValue)));
		}

		public bool ContainsKey(TKey key)
		{
			return m_Dictionary.ContainsKey(key);
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			return m_Dictionary.TryGetValue(key, out value);
		}

		public int Count
		{
			get { return m_Dictionary.Count; }
		}

		/// <summary>
		/// Keeps serializers that honour this attribute from writing Keys and Values as properties.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ICollection<TKey> Keys
		{
			get { return m_Dictionary.Keys; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ICollection<TValue> Values
		{
			get { return m_Dictionary.Values; }
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			// Enumerates the inner dictionary directly, so changing this dictionary during
			// enumeration makes the next MoveNext throw.
			return m_Dictionary.GetEnumerator();
		}

		#region Interface forwarding

		bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly { get { return false; } }

		void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
		{
			Add(item.Key, item.Value);
		}

		bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
		{
			return ((ICollection<KeyValuePair<TKey, TValue>>)m_Dictionary).Contains(item);
		}

		void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			((ICollection<KeyValuePair<TKey, TValue>>)m_Dictionary).CopyTo(array, arrayIndex);
		}

		bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
		{
			// Removes only when both key and value match under the default equality comparer. With
			// {a:1}, removing (a,2) returns false and raises nothing.
			return ((ICollection<KeyValuePair<TKey, TValue>>)this).Contains(item) && Remove(item.Key);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_Dictionary.GetEnumerator();
		}

		object IDictionary.this[object key]
		{
			get
			{
				TValue value;
				// Returns null for a key of another type or a missing key, whereas the generic
				// indexer throws KeyNotFoundException for a missing key.
				return (key is TKey && m_Dictionary.TryGetValue((TKey)key, out value)) ? (object)value : null;
			}
			// Casts unchecked, so a key or value of another type throws InvalidCastException. It
			// goes through the generic indexer and so raises Add or Replace.
			set { this[(TKey)key] = (TValue)value; }
		}

		void IDictionary.Add(object key, object value)
		{
			Add((TKey)key, (TValue)value);
		}

		bool IDictionary.Contains(object key)
		{
			// A key of another type counts as absent. Remove below ignores such a key the same
			// way.
			return key is TKey && ContainsKey((TKey)key);
		}

		void IDictionary.Remove(object key)
		{
			if (key is TKey)
				Remove((TKey)key);
		}

		IDictionaryEnumerator IDictionary.GetEnumerator()
		{
			return ((IDictionary)m_Dictionary).GetEnumerator();
		}

		ICollection IDictionary.Keys { get { return m_Dictionary.Keys; } }
		ICollection IDictionary.Values { get { return m_Dictionary.Values; } }
		bool IDictionary.IsFixedSize { get { return false; } }
		bool IDictionary.IsReadOnly { get { return false; } }
		bool ICollection.IsSynchronized { get { return false; } }
		object ICollection.SyncRoot { get { return ((ICollection)m_Dictionary).SyncRoot; } }

		void ICollection.CopyTo(Array array, int index)
		{
			((ICollection)m_Dictionary).CopyTo(array, index);
		}

		#endregion
	}
}
