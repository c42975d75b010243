/*
 * Routes the application-wide Cut, Copy and Paste commands to the ClipboardManager activated most
 * recently, whose subscribers supply or consume the clipboard data. A static constructor registers
 * class command bindings on UIElement, and their handlers find the active manager through one
 * static weak reference that Activate sets and Deactivate clears. In follow-focus mode the
 * attached element's keyboard focus events call Activate and Deactivate; in manual mode the caller
 * must call them. Cut and Copy raise their event with empty args and put any DataObject the
 * handler filled in onto the clipboard, while Paste reads the clipboard first and passes it to the
 * handler.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Contains information about a <see cref="E:ClipboardManager.Cut"/>,
	/// <see cref="E:ClipboardManager.Copy"/>, or <see cref="E:ClipboardManager.Paste"/> event.
	/// </summary>
	public class ClipboardEventArgs : EventArgs
	{
		/// <summary>
		/// Null when the parameterless constructor is used; Cut and Copy handlers are expected to
		/// assign it, and the manager writes it to the clipboard only if it is non-null afterwards.
		/// </summary>
		private IDataObject _data;
		private object _origSource;
		
		/// <summary>
		/// Creates a new empty instance of <see cref="ClipboardEventArgs"/>.
		/// </summary>
		public ClipboardEventArgs ()
		{
		}
		
		/// <summary>
		/// Creates a new instance of <see cref="ClipboardEventArgs"/>.
		/// </summary>
		/// <param name="data">
		/// An <see cref="IDataObject"/> containing data to exchange over the clipboard.
		/// </param>
		public ClipboardEventArgs (IDataObject data)
		{
			_data = data;
			// Defaults the source to the element holding keyboard focus at construction time; the
			// two-argument constructor chains here and then overwrites it.
			_origSource = Keyboard.FocusedElement;
		}
		
		/// <summary>
		/// Creates a new instance of <see cref="ClipboardEventArgs"/>.
		/// </summary>
		/// <param name="data">
		/// An <see cref="IDataObject"/> containing data to exchange over the clipboard.
		/// </param>
		/// <param name="origSource">
		/// An object representing the original source of the event.
		/// </param>
		/// <remarks>
		/// Use this constructor to create args from a <see cref="ClipboardManager"/> event.
		/// </remarks>
		public ClipboardEventArgs (IDataObject data, object origSource) : this (data)
		{
			// Replaces the focused element recorded by the chained constructor with the caller's
			// source.
			_origSource = origSource;
		}
		
		/// <summary>
		/// Gets or sets a data object representing data to exchange over the
		/// clipboard.
		/// </summary>
		public IDataObject DataObject
		{
			// Settable so Cut and Copy handlers can hand back the object to place on the
			// clipboard.
			get { return _data; }
			set { _data = value; }
		}
		
		/// <summary>
		/// Gets an object representing the original source of the event.
		/// </summary>
		public object OriginalSource
		{
			get { return _origSource; }
		}
	}
	
	/// <summary>
	/// Provides methods to handle clipboard events for a UIElement window element.
	/// </summary>
	/// <remarks>
	/// The <see cref="P:ClipboardManager.Activation"/> property value will determine how the
	/// clipboard manager is activated.  If you're providing cut, copy, and paste
	/// capability for an editable window element (e.g., a text box) use the default
	/// <see cref="F:ClipboardManager.Activation.FollowFocus"/> value.  If you're providing
	/// the capability for a non-editable graphic or application select some specific element,
	/// use the <see cref="F:ClipboardManager.Activation.Manual"/> value and call <see cref="M:ClipboardManager.Activate"/>
	/// and <see cref="M:ClipboardManager.Deactivate"/> as necessary.
	/// </remarks>
	/// <example>
	/// <code language="C#">
	/// // MyClass is defined as:
	/// // public partial class MyClass : UserControl
	/// 
	/// public MyClass () : base()
	/// {
	/// 	ClipboardManager clipboardMgr = new ClipboardManager (_tbText, ClipboardManager.Activation.FollowFocus);
	///		clipboardMgr.Cut += OnCutToClipboard;
	///	 	clipboardMgr.Copy += OnCopyToClipboard;
	///	 	clipboardMgr.Paste += OnPasteFromClipboard;
	/// }
	/// 
	/// void OnCutToClipboard (object sender, ClipboardEventArgs e)
	/// {
	/// 	_tbText.Cut ();
	/// }
	///
	/// void OnCopyToClipboard (object sender, ClipboardEventArgs e)
	/// {
	/// 	_tbText.Copy ();
	/// }
	/// 
	/// void OnPasteFromClipboard (object sender, ClipboardEventArgs e)
	/// {
	/// 	_tbText.Paste ();
	/// }
	/// </code>
	/// </example>
	public class ClipboardManager
	{
		#region Public definitions
		
		/// <summary>
		/// Specifies whether or not the clipboard manager should follow the keyboard focus.
		/// </summary>
		public enum Activation
		{
			/// <summary>
			/// The clipboard manager will follow the keyboard focus.
			/// </summary>
			FollowFocus = 0,
			/// <summary>
			/// The clipboard manager must be manually activated.
			/// </summary>
			Manual = 1
		};
		
		/// <summary>
		/// Occurs when <see cref="M:ApplicationCommands.Cut"/> has been invoked on this
		/// object's attached element.
		/// </summary>
		/// <remarks>
		/// Perform any actions related to cutting to clipboard in the event handler.  Finally,
		/// set the <see cref="ClipboardEventArgs">ClipboardEventArgs.<see cref="P:ClipboardEventArgs.DataObject">
		/// DataObject</see></see> property to an <see cref="IDataObject"/> that holds the object
		/// being cut.
		/// </remarks>
		public event ClipboardEventHandler Cut;
		
		/// <summary>
		/// Occurs when <see cref="M:ApplicationCommands.Copy"/> has been invoked on this
		/// object's attached element.
		/// </summary>
		/// <remarks>
		/// Perform any actions related to copying to clipboard in the event handler.  Finally,
		/// set the <see cref="ClipboardEventArgs">ClipboardEventArgs.<see cref="P:ClipboardEventArgs.DataObject">
		/// DataObject</see></see> property to an <see cref="IDataObject"/> that holds the object
		/// being copied.
		/// </remarks>
		public event ClipboardEventHandler Copy;
		
		/// <summary>
		/// Occurs when <see cref="M:ApplicationCommands.Paste"/> has been invoked on this
		/// object's attached element.
		/// </summary>
		/// <remarks>
		/// Finish the actions related to pasting from the clipboard in the event handler.  Use the
		/// <see cref="ClipboardEventArgs">ClipboardEventArgs.<see cref="P:ClipboardEventArgs.DataObject">
		/// DataObject</see></see> property to retrieve the object being pasted.
		/// </remarks>
		public event ClipboardEventHandler Paste;
		
		/// <summary>
		/// Occurs when <see cref="M:ClipboardManager.Activate"/> has been invoked on this
		/// object. The attached element must have keyboard focus before invoking <see cref="M:ClipboardManager.Activate"/>.
		/// </summary>
		/// <remarks>
		/// If working with a <see cref="ClipboardManager"/> with a manual activation (<see cref="F:Activation.Manual"/>),
		/// use this event to upate the state of the document, text selection, etc. as it applies to your
		/// application.
		/// </remarks>
		public event ClipboardEventHandler Activated;
		
		/// <summary>
		/// Determines whether the Cut operation is able to execute on this object.
		/// </summary>
		/// <remarks>
		/// This property can be used to supplement the built-in <see cref="E:ClipboardManager.Cut"/>
		/// event handler in your <see cref="ClipboardManager"/> object.
		/// </remarks>
		public bool CanCut
		{
			// True only while the flag is set and at least one Cut handler is subscribed, so a
			// manager with no handler never enables the command.
			get { return _canCut && Cut != null; }
			set { _canCut = value; }
		}
		bool _canCut = true;
		
		/// <summary>
		/// Determines whether the Copy operation is able to execute on this object.
		/// </summary>
		/// <remarks>
		/// This property can be used to supplement the built-in <see cref="E:ClipboardManager.Copy"/>
		/// event handler in your <see cref="ClipboardManager"/> object.
		/// </remarks>
		public bool CanCopy
		{
			get { return _canCopy && Copy != null; }
			set { _canCopy = value; }
		}
		bool _canCopy = true;
		
		/// <summary>
		/// Determines whether the Paste operation is able to execute on this object.
		/// </summary>
		public bool CanPaste
		{
			get { return _canPaste && Paste != null; }
			set { _canPaste = value; }
		}
		/// <summary>
		/// Unlike cut and copy, paste starts disabled: it stays unavailable even with a Paste
		/// handler until CanPaste is set to true.
		/// </summary>
		bool _canPaste = false;
		
		/// <summary>
		/// The associated <see cref="UIElement"/> that this object supports.
		/// </summary>
		public UIElement AttachedElement
		{
			get { return _uiElement; }
		}
		/// <summary>
		/// Used only for AttachedElement and, in follow-focus mode, the focus subscriptions; the
		/// command handlers never check whether this element is the command's target.
		/// </summary>
		UIElement _uiElement;
		
		#endregion
		#region Constructors
		
		/// <summary>
		/// Creates an instance of the ClipboardManager class.
		/// </summary>
		/// <param name="attachedElement">
		/// A <see cref="UIElement"/> this instance will support.
		/// </param>
		/// <param name="followFocus">
		/// The <see cref="ClipboardManager.Activation"/> mode for the clipboard
		/// manager.
		/// </param>
		public ClipboardManager (UIElement attachedElement, Activation followFocus)
		{
			_uiElement = attachedElement;
			// Only follow-focus mode hooks the element's focus events, so attachedElement must be
			// non-null in that mode; in manual mode the element is merely stored and nothing
			// activates the manager until Activate is called.
			if (followFocus == Activation.FollowFocus)
			{
				_uiElement.GotKeyboardFocus += OnElementGotFocus;
				_uiElement.LostKeyboardFocus += OnElementLostFocus;
			}
		}
		
		#endregion
		#region Public methods
		
		/// <summary>
		/// Call this method to activate the <see cref="ClipboardManager"/>.
		/// </summary>
		/// <remarks>
		/// If working with a <see cref="ClipboardManager"/> with a manual activation (<see cref="F:Activation.Manual"/>),
		/// invoke this mode after setting keyboard focus to the application element. The attached element must have keyboard focus
		/// before invoking <see cref="M:ClipboardManager.Activate"/>.
		/// </remarks>
		public void Activate ()
		{
			// Manage the clipboard.
			// 
			IDataObject clipboardDataObject = Clipboard.GetDataObject ();
			// The args carry the current clipboard contents so Activated handlers can inspect what
			// is available to paste before the command state is refreshed.
			ClipboardEventArgs clipboardEventArgs = new ClipboardEventArgs (clipboardDataObject);
			// Replaces whichever manager was active before, so only one manager in the application
			// is active at a time; the weak reference keeps the static slot from holding this
			// manager or its element alive.
			_focusedManager = new WeakReference (this);

			// Raise activation event
			// 
			if (Activated != null)
				Activated (this, clipboardEventArgs);
			
			// Update the manager's state.
			// 
			RefreshCanExecute ();
		}
		
		/// <summary>
		/// Call this method to deactivate the <see cref="ClipboardManager"/>.
		/// </summary>
		/// <remarks>
		/// If working with a <see cref="ClipboardManager"/> with a manual activation (<see cref="F:Activation.Manual"/>),
		/// invoke this mode anytime the keyboard focus is unset on the application element.
		/// </remarks>
		public void Deactivate ()
		{
			// Clears the shared slot only while this manager holds it, so a manager activated since
			// stays active; after this the class handlers find no manager and leave CanExecute to
			// other bindings.
			if (FocusedManager == this)
				_focusedManager = null;
			
			// Update the manager's state.
			// 
			RefreshCanExecute ();
		}
		
		#endregion
		#region Class-level command handlers
		
		/// <summary>
		/// Registers class command bindings on the <see cref="UIElement"/> type.
		/// </summary>
		static ClipboardManager ()
		{
			// Class bindings on UIElement apply to every element in the application, but only once
			// this type has been used, because the static constructor runs on first use of
			// ClipboardManager.
			CommandManager.RegisterClassCommandBinding (typeof (UIElement), new CommandBinding (ApplicationCommands.Cut, ClassExecuteCut, ClassCanExecuteCut));
			CommandManager.RegisterClassCommandBinding (typeof (UIElement), new CommandBinding (ApplicationCommands.Copy, ClassExecuteCopy, ClassCanExecuteCopy));
			CommandManager.RegisterClassCommandBinding (typeof (UIElement), new CommandBinding (ApplicationCommands.Paste, ClassExecutePaste, ClassCanExecutePaste));
		}
		
		/// <summary>
		/// Returns null when no manager has been activated, after Deactivate, or once the activated
		/// manager has been garbage collected.
		/// </summary>
		static private ClipboardManager FocusedManager
		{
			get
			{
				if (_focusedManager == null)
					return null;
				return _focusedManager.Target as ClipboardManager;
			}
		}

		/// <summary>
		/// Executes the Cut operation on the focused clipboard manager.
		/// </summary>
		/// <param name="sender">The source of the Executed event command.</param>
		/// <param name="e">A <see cref="RoutedEventArgs"></see> object that contains event data.</param>
		static private void ClassExecuteCut (object sender, ExecutedRoutedEventArgs e)
		{
			ClipboardManager clipboardManager = FocusedManager;
			if (clipboardManager != null)
				clipboardManager.CutToClipboard ();
			// Marks the command handled even when no manager is active, so it is not routed
			// further once this handler runs.
			e.Handled = true;
		}
		
		/// <summary>
		/// Executes the Copy operation on the focused clipboard manager.
		/// </summary>
		/// <param name="sender">The source of the Executed event command.</param>
		/// <param name="e">A <see cref="RoutedEventArgs"></see> object that contains event data.</param>
		static private void ClassExecuteCopy (object sender, ExecutedRoutedEventArgs e)
		{
			ClipboardManager clipboardManager = FocusedManager;
			if (clipboardManager != null)
				clipboardManager.CopyToClipboard ();
			e.Handled = true;
		}
		
		/// <summary>
		/// Executes the Paste operation on the focused clipboard manager.
		/// </summary>
		/// <param name="sender">The source of the Executed event command.</param>
		/// <param name="e">A <see cref="RoutedEventArgs"></see> object that contains event data.</param>
		static private void ClassExecutePaste (object sender, ExecutedRoutedEventArgs e)
		{
			ClipboardManager clipboardManager = FocusedManager;
			if (clipboardManager != null)
				clipboardManager.PasteFromClipboard ();
			e.Handled = true;
		}
		
		/// <summary>
		/// Determines whether the Cut operation is able to execute on the targeted object.
		/// </summary>
		/// <param name="sender">The source of the CanExecute event command.</param>
		/// <param name="e">A <see cref="RoutedEventArgs"></see> object that contains event data.</param>
		static private void ClassCanExecuteCut (object sender, CanExecuteRoutedEventArgs e)
		{
			// Only answers when a manager is active; otherwise the event is left unhandled, so the
			// command's availability falls to any other binding along the route.
			ClipboardManager clipboardManager = FocusedManager;
			if (clipboardManager != null)
			{
				e.CanExecute = clipboardManager.CanCut;
				e.Handled = true;
			}
		}
		
		/// <summary>
		/// Determines whether the Copy operation is able to execute on the targeted object.
		/// </summary>
		/// <param name="sender">The source of the CanExecute event command.</param>
		/// <param name="e">A <see cref="RoutedEventArgs"></see> object that contains event data.</param>
		static private void ClassCanExecuteCopy (object sender, CanExecuteRoutedEventArgs e)
		{
			ClipboardManager clipboardManager = FocusedManager;
			if (clipboardManager != null)
			{
				e.CanExecute = clipboardManager.CanCopy;
				e.Handled = true;
			}
		}
		
		/// <summary>
		/// Determines whether the Paste operation is able to execute on the targeted object.
		/// </summary>
		/// <param name="sender">The source of the CanExecute event command.</param>
		/// <param name="e">A <see cref="RoutedEventArgs"></see> object that contains event data.</param>
		static private void ClassCanExecutePaste (object sender, CanExecuteRoutedEventArgs e)
		{
			ClipboardManager clipboardManager = FocusedManager;
			if (clipboardManager != null)
			{
				// Because CanPaste defaults to false, paste stays disabled for an active manager
				// until a caller sets the flag, for instance from an Activated handler.
				e.CanExecute = clipboardManager.CanPaste;
				e.Handled = true;
			}
		}
		
		#endregion
		#region Private methods
		
		/// <summary>
		/// Call this method to trigger execution of the command bindings.
		/// </summary>
		private void RefreshCanExecute ()
		{
			// Makes WPF query CanExecute again, so menu items and buttons bound to Cut, Copy and
			// Paste reflect the newly active manager and its flags.
			CommandManager.InvalidateRequerySuggested ();
		}
		
		/// <summary>
		/// The <see cref="UIElement.GotKeyboardFocus"/> event handler for the attached element.
		/// </summary>
		private void OnElementGotFocus (object sender, KeyboardFocusChangedEventArgs e)
		{
			// Activation runs on every focus gain, so moving focus between two attached elements
			// hands the shared slot to the element that gained focus.
			Activate ();
		}
		
		/// <summary>
		/// The <see cref="UIElement.LostKeyboardFocus"/> event handler for the attached element.
		/// </summary>
		private void OnElementLostFocus (object sender, KeyboardFocusChangedEventArgs e)
		{
			// If the new focus is a sub menu item of the current element managing our clipboard,
			// then ignore the focus shift (for an autoPopup ContextMenu, there seems to be a
			// bug that causes the to look like the focus has moved to the new menu item when a
			// sub menu is expanded.
			if (e.NewFocus != null)
			{
				// IsAssignableFrom also matches subclasses of MenuItem and ContextMenu; returning
				// here keeps this manager active so commands chosen from the menu still reach it.
				if (typeof(MenuItem).IsAssignableFrom (e.NewFocus.GetType ()) || typeof(ContextMenu).IsAssignableFrom (e.NewFocus.GetType ()))
					return;
			}

			// Any other focus target, including a null one, deactivates the manager.
			Deactivate ();
		}
		
		/// <summary>
		/// Call this method to trigger Cut operations.
		/// </summary>
		void CutToClipboard ()
		{
			// Uses the parameterless constructor, so OriginalSource is null and DataObject starts
			// null; if no handler sets DataObject the clipboard is left unchanged.
			ClipboardEventArgs clipboardEventArgs = new ClipboardEventArgs ();
			if (Cut != null)
				Cut (this, clipboardEventArgs);
			if (clipboardEventArgs.DataObject != null)
				Clipboard.SetDataObject (clipboardEventArgs.DataObject);
		}
		
		/// <summary>
		/// Call this method to trigger Copy operations.
		/// </summary>
		void CopyToClipboard ()
		{
			// Same sequence as cut: the handler fills DataObject and only a non-null result
			// replaces the clipboard contents.
			ClipboardEventArgs clipboardEventArgs = new ClipboardEventArgs ();
			if (Copy != null)
				Copy (this, clipboardEventArgs);
			if (clipboardEventArgs.DataObject != null)
				Clipboard.SetDataObject (clipboardEventArgs.DataObject);
		}
		
		/// <summary>
		/// Call this method to trigger Paste operations.
		/// </summary>
		void PasteFromClipboard ()
		{
			// Reads the clipboard before raising Paste; the args record the element focused at
			// paste time as OriginalSource, and the handler is responsible for inserting the data.
			IDataObject clipboardDataObject = Clipboard.GetDataObject ();
			ClipboardEventArgs clipboardEventArgs = new ClipboardEventArgs (clipboardDataObject);
			if (Paste != null)
				Paste (this, clipboardEventArgs);
		}
		
		#endregion
		/// <summary>
		/// Shared by every ClipboardManager instance; it is the only link between the static
		/// command handlers and an instance, set by Activate and cleared by Deactivate.
		/// </summary>
		static WeakReference _focusedManager;
	}
}
