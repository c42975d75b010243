/*
 * Presents a BraverenObservableCollection<T> through the standard list and change-notification
 * interfaces that WPF binds to. Every list and collection member, generic or not, forwards
 * straight to the inner collection, so the wrapper keeps no items of its own. Change events from
 * the inner collection are translated into NotifyCollectionChangedEventArgs and re-raised with the
 * wrapper as sender. Its property-change events pass through with the same arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;

using Braveren.ObjectModel;
using NotifyBraverenCollectionChangedAction = Braveren.ObjectModel.NotifyBraverenCollectionChangedAction;
using NotifyBraverenCollectionChangedEventHandler = Braveren.ObjectModel.NotifyBraverenCollectionChangedEventHandler;
using NotifyBraverenCollectionChangedEventArgs = Braveren.ObjectModel.NotifyBraverenCollectionChangedEventArgs;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// The non-generic interfaces are implemented explicitly and cast the inner collection to the
    /// matching interface.
    /// </summary>
    public class WrappedBraverenObservableCollection<T> : INotifyCollectionChanged, INotifyPropertyChanged, IList<T>, IList
    {
        #region Constructors
        public WrappedBraverenObservableCollection(BraverenObservableCollection<T> collection)
        {
            // Because the wrapper subscribes here, listeners hear about changes made through the
            // wrapper and also changes made directly on the inner collection.
            this._InnerCollection = collection;
            // Through these handlers the inner collection holds a reference to this wrapper for as
            // long as the subscription exists.
            this._InnerCollection.PropertyChanged += OnInnerCollectionPropertyChanged;
            this._InnerCollection.CollectionChanged += OnInnerCollectionCollectionChanged;
        }

        /// <summary>
        /// No need to use this constructor since it doesn't build anything.
        /// </summary>
        private WrappedBraverenObservableCollection()
        {

        }
        #endregion

        #region INotifyCollectionChanged Members

        /// <summary>
        /// Raised only from OnInnerCollectionCollectionChanged; the mutating members never raise it
        /// themselves.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Listeners receive the inner collection's PropertyChanged arguments unchanged, including
        /// their property names.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region IList<T> Members

        /// <summary>
        /// Search and equality rules are those of the inner collection.
        /// </summary>
        public int IndexOf(T item)
        {
            return this._InnerCollection.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            // Nothing is raised here directly; the notification comes back through the subscribed
            // handler.
            this._InnerCollection.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            this._InnerCollection.RemoveAt(index);
        }

        public T this[int index]
        {
            get
            {
                // Index range checks are left to the inner collection.
                return _InnerCollection[index];
            }
            set
            {
                _InnerCollection[index] = value;
            }
        }

        #endregion

        #region ICollection<T> Members

        public void Add(T item)
        {
            this._InnerCollection.Add(item);
        }

        public void Clear()
        {
            this._InnerCollection.Clear();
        }

        public bool Contains(T item)
        {
            return this._InnerCollection.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            this._InnerCollection.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return _InnerCollection.Count;
            }
        }

        /// <summary>
        /// Explicit, so the generic read-only flag comes from the inner collection's own
        /// ICollection&lt;T&gt; implementation.
        /// </summary>
        bool ICollection<T>.IsReadOnly
        {
            get
            {
                return ((ICollection<T>)_InnerCollection).IsReadOnly;
            }
        }

        public bool Remove(T item)
        {
            return _InnerCollection.Remove(item);
        }

        #endregion

        #region IEnumerable<T> Members

        /// <summary>
        /// Enumerates the inner collection's live items under its own rules for changes made during
        /// enumeration.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return this._InnerCollection.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)this._InnerCollection).GetEnumerator();
        }

        #endregion
        #region IList Members

        /// <summary>
        /// Values typed as object are checked by the inner collection's IList implementation, not
        /// by the wrapper.
        /// </summary>
        int IList.Add(object value)
        {
            return ((IList)this._InnerCollection).Add(value);
        }

        void IList.Clear()
        {
            ((IList)this._InnerCollection).Clear();
        }

        bool IList.Contains(object value)
        {
            return ((IList)this._InnerCollection).Contains(value);
        }

        int IList.IndexOf(object value)
        {
            return ((IList)this._InnerCollection).IndexOf(value);
        }

        void IList.Insert(int index, object value)
        {
            ((IList)this._InnerCollection).Insert(index, value);
        }

        bool IList.IsFixedSize
        {
            get
            {
                return ((IList)this._InnerCollection).IsFixedSize;
            }
        }

        bool IList.IsReadOnly
        {
            get
            {
                return ((IList)this._InnerCollection).IsReadOnly;
            }
        }

        void IList.Remove(object value)
        {
            ((IList)this._InnerCollection).Remove(value);
        }

        void IList.RemoveAt(int index)
        {
            ((IList)this._InnerCollection).RemoveAt(index);
        }

        object IList.this[int index]
        {
            get
            {
                return ((IList)this._InnerCollection)[index];
            }
            set
            {
                ((IList)this._InnerCollection)[index] = value;
            }
        }

        #endregion

        #region ICollection Members

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)this._InnerCollection).CopyTo(array, index);
        }

        /// <summary>
        /// Gives the same number as the public Count, read through the non-generic interface.
        /// </summary>
        int ICollection.Count
        {
            get
            {
                return ((ICollection)this._InnerCollection).Count;
            }
        }

        bool ICollection.IsSynchronized
        {
            get
            {
                return ((ICollection)this._InnerCollection).IsSynchronized;
            }
        }

        /// <summary>
        /// Locking on this root locks the inner collection's root; the wrapper has no separate lock
        /// object.
        /// </summary>
        object ICollection.SyncRoot
        {
            get
            {
                return ((ICollection)this._InnerCollection).SyncRoot;
            }
        }

        #endregion

        #region Private Members
        private void OnInnerCollectionCollectionChanged(object sender, NotifyBraverenCollectionChangedEventArgs e)
        {
            // When nobody is listening, no arguments are built at all.
            if (CollectionChanged != null)
            {
                NotifyCollectionChangedEventArgs args = null;
                // Each Braveren action maps to the WPF action of the same name; any action not
                // listed leaves args null, and nothing is raised.
                switch(e.Action)
                {
                    case NotifyBraverenCollectionChangedAction.Reset:
                        args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                        break;
                    case NotifyBraverenCollectionChangedAction.Add:
                        // Add and Remove each carry one item list and one starting index.
                        args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                                                                    e.NewItems,
                                                                    e.NewStartingIndex);
                        break;
                    case NotifyBraverenCollectionChangedAction.Move:
                        // Move passes the new index before the old one, the order this WPF
                        // constructor takes.
                        args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move,
                                                                    e.NewItems,
                                                                    e.NewStartingIndex,
                                                                    e.OldStartingIndex);
                        break;                    
                    case NotifyBraverenCollectionChangedAction.Remove:
                        args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                                                                    e.OldItems,
                                                                    e.OldStartingIndex);
                        break;
                    case NotifyBraverenCollectionChangedAction.Replace:
                        // Replace is raised without an index, pairing the new items with the old
                        // items they replace.
                        args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                                                                    e.NewItems,
                                                                    e.OldItems);
                        break;
                    
                }
                if (args != null)
                {
                    // The sender is this wrapper rather than the inner collection, so bound views
                    // see the object they were given.
                    CollectionChanged(this, args);
                }
            }
        }

        private void OnInnerCollectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                // Only the sender changes; the same arguments object is passed on.
                PropertyChanged(this, e);
            }
        }
        #endregion
        #region Private Fields
        /// <summary>
        /// Assigned by the public constructor; the private constructor leaves it null.
        /// </summary>
        private BraverenObservableCollection<T> _InnerCollection;
        #endregion
    }
}
