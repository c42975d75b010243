/*
 * Models selectable options and named sets of them. An Option raises an IsSelected change on every
 * assignment, and an OptionSet forwards those changes from the options it was built with as its
 * own IsSelected change. In active mode the set's state is derived from its options as true, null
 * or false, and setting it pushes the value down to each option. In passive mode the set only
 * stores a tri-state value.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
	[Serializable()]
	public class Option : INotifyPropertyChanged
	{
		#region Fields

		private string _name;
		private bool _selected;
		private object _tag;
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the Option class.
		/// </summary>
		public Option(string name, object tag, bool selected)
		{
			_name = name;
			_selected = selected;
			_tag = tag;
		}
		#endregion
		#region INotifyPropertyChanged Member

		/// <summary>
		/// Handlers are not serialized, and the add and remove accessors lock on the instance.
		/// </summary>
		[NonSerialized]
		private PropertyChangedEventHandler _propertyChanged;
		/// <summary>
		/// Occurs when a Option property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_propertyChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_propertyChanged -= value;
			}
		}
		#endregion
		#region Properties
		/// <summary>
		/// Gets the Option's name.
		/// </summary>
		public string Name { get { return _name; } }
		/// <summary>
		/// Gets or sets a value indicating whether this Option is set.
		/// </summary>
		public bool IsSelected
		{
			get { return _selected; }
			// Raises the change even when the value is unchanged.
			set
			{
				_selected = value;
				NotifyPropertyChanged("IsSelected");
			}
		}
		/// <summary>
		/// Gets the Option's value.
		/// </summary>
		public object Tag { get { return _tag; } }
		#endregion
		#region Helpers
		/// <summary>
		/// Always reports IsSelected, whatever name is passed.
		/// </summary>
		private void NotifyPropertyChanged(string info)
		{
			if (!(_propertyChanged == null))
			{
				this._propertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
			}
		}
		#endregion
	}


	[Serializable()]
	public class OptionSet : INotifyPropertyChanged 
    {
		#region Fields
		private string _name;
		private ObservableCollection<Option> _options;
		/// <summary>
		/// True derives IsSelected from the options; false returns _selection, which starts as
		/// null.
		/// </summary>
		private bool _activeSelection;
		private bool? _selection;
		private bool _autoNotify;
		#endregion
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the OptionSet class.
		/// </summary>
		public OptionSet(string setName, ObservableCollection<Option> options, bool activeSetSelection)
		{
			_name = setName;
			_options = options;
			_selection = null;
			_activeSelection = activeSetSelection;
			_autoNotify = true;
			foreach (Option op in options)
			{
				op.PropertyChanged += new PropertyChangedEventHandler(this.OnChildOptionChanged);
			}
		}
		#endregion
		#region Events
		/// <summary>
		/// Handles the OnChildOptionChanged event.
		/// </summary>
		public void OnChildOptionChanged(object sender, PropertyChangedEventArgs args) 
        {
			// Forwards option changes only while notifications are on and the set is either active
			// or passively marked true.
			if ((this._autoNotify && (this._activeSelection || this._selection == true)))
			{
				this.NotifyPropertyChanged("IsSelected");
			}
		}
		#endregion
		#region INotifyPropertyChanged Member

		[NonSerialized]
		private PropertyChangedEventHandler _propertyChanged;
		/// <summary>
		/// Occurs when a OptionSet property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_propertyChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_propertyChanged -= value;
			}
		}
		#endregion
		#region Properties
		/// <summary>
		/// Gets the OptionSet's name.
		/// </summary>
		public string Name { get { return _name; } }
		/// <summary>
		/// Gets or sets a value indicating whether this OptionSet is set.
		/// </summary>
		public bool? IsSelected
		{
			// In active mode, two of three options set gives null, all three gives true and none
			// gives false; an empty collection also gives false.
			get {
				// all elements have to be set for the set to be selected
				bool isOneSet = false;
				bool isAllSet = true;
				if (this._activeSelection == false)
				{
					return this._selection;
				}

				// selected is not set - so we need to aggregate from the children
				foreach (Option op in _options)
				{
					if (op.IsSelected == true)
					{
						isOneSet = true;
					}
					else
					{
						isAllSet = false;
					}
				}

				if (isOneSet == true && isAllSet == true)
				{
					return true;
				}
				else if (isOneSet == true)
				{
					return null;
				}
				else
				{
					return false;
				}
			}
			// In active mode each option's setter fires, so listeners get one notification per
			// option plus one at the end; a null value throws InvalidOperationException at the
			// bool cast.
			set
			{
				// explicit set of the mask
				if (this._activeSelection == false)
				{
					this._selection = value;
				}
				else {
					foreach (Option op in _options)
					{
						op.IsSelected = (bool)value;
					}
				}
				if (this._autoNotify)
				{
					this.NotifyPropertyChanged("IsSelected");
				}
			}
		}
		/// <summary>
		/// Gets the set Options.
		/// </summary>
		public ObservableCollection<Option> Options { get { return _options; } }
		/// <summary>
		/// Sets the notification mode.
		/// </summary>
		public bool AutoNotify
		{
			// Turning this off silences both forwarded and direct notifications; Notify still
			// raises one.
			set
			{
				this._autoNotify = value;
			}
		}
		#endregion
		#region Helpers
		private void NotifyPropertyChanged(string info)
		{
			if (!(_propertyChanged == null))
			{
				this._propertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
			}
		}
		/// <summary>
		/// Explicit notification of set selection state 
		/// </summary>
		public void Notify()
		{
			this.NotifyPropertyChanged("IsSelected");
		}
		#endregion
	}
}
