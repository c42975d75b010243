/*
 * Pairs a named, described command with its ICommand and parameter, held as dependency properties,
 * and with a list of ContextGestures that bind it to keys on UI elements. Each public constructor
 * creates the list and subscribes the handler before any gesture is added. That handler sets the
 * Parent of each added gesture and clears the UI of each removed one, which removes its
 * InputBinding. A gesture binds once its Parent has a Command and then its UI, Key or Modifiers is
 * set. Serialization keeps Name, Description and the gestures; Command and Parameter are not
 * written.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Runtime.Serialization;
using System.Security.Permissions;



namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// A command that is independent of the model the view is bound to.
    /// </summary>
    [Serializable]
    public class ViewCommand : DependencyObject, INotifyPropertyChanged, ISerializable
    {
        #region Constructors
        public ViewCommand()
        {
            InitGestureList();
        }
        public ViewCommand(String Name, String Description)
        {
            _name = Name;
            _description = Description;
            InitGestureList();
        }

        public ViewCommand(String Name, String Description, Object Parameter)
        {
            _name = Name;
            _description = Description;
            this.Parameter = Parameter;
            InitGestureList();
        }

        public ViewCommand(String Name, String Description, Object Parameter, ContextGesture c)
        {
            _name = Name;
            _description = Description;
            this.Parameter = Parameter;
            InitGestureList();
            // Added after InitGestureList so that OnCollectionChanged assigns this ViewCommand as
            // the Parent of c.
            _ContextGestures.Add(c);
        }

        public ViewCommand(String Name, String Description, Object Parameter, ContextGesture[] ca)
        {
            _name = Name;
            _description = Description;
            this.Parameter = Parameter;
            InitGestureList();
            foreach (ContextGesture c in ca)
            {
                _ContextGestures.Add(c);
            }
        }

        /// <summary>
        /// The list comes from the stream and the handler is attached afterwards, so gestures
        /// restored with it get no Parent from this constructor, and Command and Parameter start
        /// unset.
        /// </summary>
        protected ViewCommand(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            _name = info.GetString("Name");
            _description = info.GetString("Description");
            _ContextGestures = (ContextGestureList)info.GetValue("Gestures", typeof(ContextGestureList));
            _ContextGestures.CollectionChanged += OnCollectionChanged;
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("Name", _name);
            info.AddValue("Description", _description);
            // The list serializes through SerializableObservableCollection, with each
            // ContextGesture writing only its Key, Modifier and Context.
            info.AddValue("Gestures", _ContextGestures);
        }
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        #region DependencyProperty

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(ViewCommand), new PropertyMetadata(null, new PropertyChangedCallback(CommandChanged)));
        public static readonly DependencyProperty ParameterProperty =
            DependencyProperty.Register("Parameter", typeof(object), typeof(ViewCommand));

        #endregion

        #region Public Properties
        [Localizability(LocalizationCategory.NeverLocalize)]
        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }
        /// <summary>
        /// Runs whenever the effective Command value changes, including through bindings. It raises
        /// Command on the ViewCommand and, for a ModelCommand, calls OnCanExecuteChanged with this
        /// ViewCommand as sender. Existing InputBindings keep the command they were created with.
        /// </summary>
        public static void CommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ViewCommand)
            {
                (d as ViewCommand).NotifyPropertyChanged("Command");
            }
            if (e.NewValue is ModelCommand)
            {
                (e.NewValue as ModelCommand).OnCanExecuteChanged(d, new EventArgs());
            }
        }

        [Localizability(LocalizationCategory.NeverLocalize)]
        public object Parameter
        {
            get { return GetValue(ParameterProperty); }
            // Only this setter raises the notification; a change made to ParameterProperty through
            // a binding or a direct SetValue skips it, because the property has no change
            // callback.
            set { SetValue(ParameterProperty, value); NotifyPropertyChanged("Parameter"); }

        }

        private String _name;
        /// <summary>
        /// The name is used as a key for the view command. 
        /// </summary>
        [Localizability(LocalizationCategory.NeverLocalize)]
        public String Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        private String _description;
        /// <summary>
        /// The description can appear in the menu and can give the user an explanation of the view command
        /// </summary>
        public String Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                NotifyPropertyChanged("Description");
            }
        }

        private ContextGestureList _ContextGestures;

        /// <summary>
        /// The list has no setter, so it can be edited but not replaced, and the CollectionChanged
        /// subscription stays on the list in use.
        /// </summary>
        public ContextGestureList ContextGestures
        {
            get
            {
                return _ContextGestures;
            }
        }
        #endregion

        #region Private functions

        private void InitGestureList()
        {
            _ContextGestures = new ContextGestureList();
            _ContextGestures.CollectionChanged += OnCollectionChanged;
        }
        private void OnCollectionChanged(System.Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled; Replace, Move and Reset change no Parent or UI,
            // although each still raises ContextGestures.
            if (sender == _ContextGestures && e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                foreach (ContextGesture cg in e.NewItems)
                {
                    cg.Parent = this;
                }
            }

            if (sender == _ContextGestures && e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                foreach (ContextGesture cg in e.OldItems)
                {
                    // Setting UI to null makes the gesture remove its InputBinding from the
                    // element it was on.
                    cg.UI = null;
                }
            }

            NotifyPropertyChanged("ContextGestures");
        }

        #endregion

    }
}
