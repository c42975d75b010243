/*
 * Ties a keyboard shortcut tagged with a context string to a ViewCommand and installs it as an
 * InputBinding on a UIElement. A gesture gets its Parent when it is added to a ViewCommand's
 * ContextGestures. After that, setting UI, Key or Modifiers drops the old binding and builds a new
 * one from the current gesture and the parent's Command and Parameter. Only Key, Modifiers and
 * Context are serialized, and the gesture is rebuilt from them on load.
 * SerializableObservableCollection stores its items as a count plus numbered entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Braveren.AppFramework.WPF
{
    [Serializable]
    public class ContextGesture : INotifyPropertyChanged, ISerializable 
    {
        /// <summary>
        /// Set by ViewCommand when this gesture joins its ContextGestures; BindUI creates nothing
        /// while this or its Command is null.
        /// </summary>
        internal ViewCommand Parent = null;

        #region Constructor
        public ContextGesture()
        {
            _context = "";
        }

        /// <summary>
        /// Writes the fields directly rather than through the setters, so no binding is attempted;
        /// MakeGesture then builds the SingleKeyGesture if Key is not None.
        /// </summary>
        public ContextGesture(String Context, Key Key, ModifierKeys Modifiers)
        {
            _context = Context;
            _key = Key;
            _modifiers = Modifiers;
            MakeGesture();
        }


        /// <summary>
        /// The gesture itself is not stored, so MakeGesture rebuilds it from Key and Modifiers, and
        /// a gesture of any other kind comes back as null.
        /// </summary>
        protected ContextGesture(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            _key = (Key)info.GetValue("Key", typeof(Key));
            _modifiers = (ModifierKeys)info.GetValue("Modifier", typeof(ModifierKeys));
            MakeGesture();
            _context = info.GetString("Context");
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("Key", _key);
            info.AddValue("Modifier", _modifiers);
            info.AddValue("Context", _context);
        }
        #endregion

        #region Notification
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        #region Private Function
        /// <summary>
        /// Assigns through the Gesture setter, which skips an equal SingleKeyGesture; when Key is
        /// None a key gesture is cleared, but a gesture of any other kind is kept.
        /// </summary>
        private void MakeGesture()
        {
            if (Key != Key.None)
            {
                try
                {
                    Gesture = new SingleKeyGesture(Key, Modifiers);
                }
                catch (NotSupportedException)
                {
                    Gesture = null;
                }
            }
            else if (Gesture is SingleKeyGesture)
            {
                // No key means no key gesture, so a cleared shortcut is not bound again.
                Gesture = null;
            }
        }
        #endregion

        #region Member Data
        private InputGesture _gesture;
        public InputGesture Gesture
        {

            get
            {
                return _gesture;
            }
            set
            {
                // CompareGesture treats only two SingleKeyGestures with the same Key and Modifiers
                // as equal, so null or any other gesture type is stored and raised again.
                if (!CompareGesture(value))
                {
                    if (value is KeyGesture)
                    {
                        // A WPF KeyGesture is stored as a SingleKeyGesture with the same Key and
                        // Modifiers, so it is matched through SingleKeyGesture.Matches.
                        _gesture = new SingleKeyGesture(((value as KeyGesture).Key), ((value as KeyGesture).Modifiers));
                    }
                    else
                    {
                        _gesture = value;
                    }
                    NotifyPropertyChanged("Gesture");
                    // Copies the key into the fields while bypassing the Key and Modifiers
                    // setters, so no rebinding happens; a binding already on UI keeps the old
                    // gesture until UI, Key or Modifiers is set again.
                    if (_gesture is SingleKeyGesture)
                    {
                        _key = (_gesture as SingleKeyGesture).Key;
                        _modifiers = (_gesture as SingleKeyGesture).Modifiers;
                    }
                }
            }
        }
        public bool CompareGesture(InputGesture ig)
        {
            if (ig == null || Gesture == null || ig.GetType() != Gesture.GetType())
                return false;
            else if (ig is SingleKeyGesture && ((ig as SingleKeyGesture).Key == (Gesture as SingleKeyGesture).Key && (ig as SingleKeyGesture).Modifiers == (Gesture as SingleKeyGesture).Modifiers))
                return true;
            return false;
        }

        private Key _key;
        public Key Key
        {
            get
            {
                return _key;
            }
            set
            {
                if (_key == value) return;
                ReleaseUI();
                _key = value;
                NotifyPropertyChanged("Key");
                BindUI();
            }
        }

        private ModifierKeys _modifiers;
        public ModifierKeys Modifiers
        {
            get
            {
                return _modifiers;
            }
            set
            {
                // Follows the same release, store and rebind order as Key. For example, going from
                // Control to Control|Shift with Key S replaces the Ctrl+S binding with
                // Ctrl+Shift+S. Assigning an equal value does nothing.
                if (_modifiers == value) return;
                ReleaseUI();
                _modifiers = value;
                NotifyPropertyChanged("Modifiers");
                BindUI();
            }
        }

        private string _context;
        public string Context
        {
            get
            {
                return _context;
            }
            set
            {
                _context = value;
                NotifyPropertyChanged("Context");
            }
        }

        private UIElement _UI = null;
        internal UIElement UI
        {
            set
            {
                // Assigning null only releases the binding from the previous element; ViewCommand
                // does this for gestures removed from its list.
                if (_UI == value) return;
                ReleaseUI();
                _UI = value;
                BindUI();
            }
            get
            {
                return _UI;
            }
        }

        private InputBinding _binding = null;
        /// <summary>
        /// Refreshes Gesture first, then binds only when UI, Gesture, Parent and its Command are
        /// all present. Parameter is copied at this moment, so later Parameter or Command changes
        /// do not reach this binding.
        /// </summary>
        private void BindUI()
        {
            MakeGesture();
            if (_UI == null || Gesture == null || Parent == null || Parent.Command == null) return;
            _binding = new InputBinding(Parent.Command, Gesture);
            _binding.CommandParameter = Parent.Parameter;
            _UI.InputBindings.Add(_binding);
        }

        private void ReleaseUI()
        {
            if (_UI == null) return;
            if (_UI.InputBindings.IndexOf(_binding) != -1)
                _UI.InputBindings.Remove(_binding);
            _binding = null;
        }

        public ViewCommandTemplate Template { get; set; }

        internal bool _CreatedForMultipleInstance { get; set; }

        #endregion

    }

    [Serializable]
    public class SerializableObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>, ISerializable
    {
        #region Constructor
        public SerializableObservableCollection() : base() { }

        /// <summary>
        /// Reads Count, then Item0, Item1 and so on in order; for example, a count of 2 adds two
        /// items. No outside handler is attached yet while these Adds raise CollectionChanged.
        /// </summary>
        protected SerializableObservableCollection(System.Runtime.Serialization.SerializationInfo info,
                                         System.Runtime.Serialization.StreamingContext context)
        {
            int Count = info.GetInt32("Count");
            for (int i = 0; i < Count; i++)
            {
                this.Add((T)info.GetValue("Item" + i.ToString(), (typeof(T))));
            }
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Count is written first so the constructor knows how many numbered entries to read;
            // an empty list stores only Count.
            info.AddValue("Count", this.Count);
            for (int i = 0; i < this.Count; i++)
            {
                info.AddValue("Item" + i.ToString(), this.Items[i]);
            }
        }
        #endregion

    }

    [Serializable]
    public class ContextGestureList : SerializableObservableCollection<ContextGesture>
    {
        #region Constructor
        public ContextGestureList() : base() { }
        protected ContextGestureList(System.Runtime.Serialization.SerializationInfo info,
                                         System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        #endregion

    }
}
