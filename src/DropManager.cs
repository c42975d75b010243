/*
 * Turns the preview drag-and-drop events of one attached element into this manager's CanDrop,
 * CanDropRepeated, DragOver, DragLeave and Dropped events, and shows a DropFeedbackControl while
 * dragging. Each handler wraps the WPF DragEventArgs in a new DropEventArgs that carries
 * AllowDropFlags. On enter, CanDrop handlers choose the effects and feedback flags, and feedback
 * is created if both are set. During drag over, CanDropRepeated, if subscribed, decides again and
 * moves the feedback to RelatedTarget. Otherwise the effect chosen on enter is reused. Leave and
 * drop discard the feedback, and drop asks CanDrop once more before raising Dropped.
 */
using System;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
public class DropManager
{

	public event CanDropEventHandler CanDrop;
	public event CanDropEventHandler CanDropRepeated;
	public event DroppedEventHandler Dropped;
	public event DroppedEventHandler DragOver;
	public event DroppedEventHandler DragLeave;
	
	// Member variables
	//
	private UIElement		_UIElement;
	private	UIElement		_adornerContainer;
	private	DropFeedbackControl	_DropFeedback;
	private DropFlags		_AllowDropFlags=DropFlags.OntoRoot;
    /// <summary>
    /// Holds the effect CanDrop handlers left on enter; it is replayed on every drag over when
    /// CanDropRepeated has no subscribers.
    /// </summary>
    private	DragDropEffects _CanDropEffect;
	private DropEventArgs	_dropEventArgs;
	private Style           _dropFeedBackStyle;

	public DropManager()
	{
	}

	public DropManager( UIElement attachedUIElement )
	{
		AttachedUIElement = attachedUIElement;
	}

	public UIElement AttachedUIElement	
	{
		get
		{
			return _UIElement;
		}
		set
		{
			// Assigning the same element does nothing, so handlers are never subscribed twice.
			// Assigning null only unsubscribes, and AllowDrop stays true on the old element.
			if ( _UIElement != value )
			{
				if ( _UIElement != null )
				{
					_UIElement.PreviewDragEnter -= new DragEventHandler( OnPreviewDragEnter );
					_UIElement.PreviewDragOver -= new DragEventHandler( OnPreviewDragOver );
					_UIElement.PreviewDragLeave -= new DragEventHandler( OnPreviewDragLeave );
					_UIElement.PreviewDrop -= new DragEventHandler( OnPreviewDrop );
				}

				_UIElement = value;

				if ( _UIElement != null )
				{
					_UIElement.AllowDrop = true;
					_UIElement.PreviewDragEnter += new DragEventHandler( OnPreviewDragEnter );
					_UIElement.PreviewDragOver += new DragEventHandler( OnPreviewDragOver );
					_UIElement.PreviewDragLeave += new DragEventHandler( OnPreviewDragLeave );
					_UIElement.PreviewDrop += new DragEventHandler( OnPreviewDrop );
				}
			}
		}
	}

	public UIElement FeedbackAdornerContainer	
	{
		get
		{
			return _adornerContainer;
		}
		set
		{
			_adornerContainer = value;
		}
	}

	public DropFlags AllowDropFlags
	{
		get
		{
			return _AllowDropFlags;
		}
		set
		{
			_AllowDropFlags = value;
		}
	}

	public Style DropFeedBackStyle 
	{
		get
		{
			return _dropFeedBackStyle;
		}
		set
		{
			_dropFeedBackStyle = value;
		}
	}

	private void OnPreviewDragEnter( Object sender, DragEventArgs e )
	{
		_dropEventArgs = new DropEventArgs( e, e.Source, _AllowDropFlags );
        OnCanDrop( this, _dropEventArgs );

		// Feedback is shown only when handlers allowed some effect and also asked for feedback
		// flags.
		if ( (_dropEventArgs.DragEventArgs.Effects != DragDropEffects.None) 
	      && (_dropEventArgs.FeedbackDropFlags != DropFlags.None) )
		{
			// Leave and drop set this field to null, so each drag that enters gets a new control
			// over the container, or over the attached element when no container is set.
			if ( _DropFeedback == null )
			{
				_DropFeedback = new DropFeedbackControl( (_adornerContainer != null) ? _adornerContainer : _UIElement );
			}
			if ( this.DropFeedBackStyle != null )
			{
				_DropFeedback.Style = DropFeedBackStyle;
			}
			_DropFeedback.AdornedUIElement = (_dropEventArgs.FeedbackDropFlags != DropFlags.None) ? _UIElement : null;
			_DropFeedback.DropFlags = _dropEventArgs.FeedbackDropFlags;
		}

		// This is read after CanDrop ran, so it is the handlers' decision, not the effects the
		// drag source offered.
		_CanDropEffect = e.Effects;
        e.Handled = true;
	}

	private void OnPreviewDragLeave( Object sender, DragEventArgs e )
	{
		if ( _DropFeedback != null )
		{
			_DropFeedback.AdornedUIElement = null;
			_DropFeedback = null;
		}
		// A new args object is built for each event, and the field is cleared afterwards so no
		// stale args outlive the event.
		_dropEventArgs = new DropEventArgs( e, e.Source, _AllowDropFlags );
		OnDragLeave( sender, _dropEventArgs );
		_dropEventArgs = null;
	}

	private void OnPreviewDragOver( Object sender, DragEventArgs e )
	{
		_dropEventArgs = new DropEventArgs( e, e.Source, _AllowDropFlags );
		// With subscribers, Effects and Handled are left to those handlers on each move, and the
		// feedback follows the target they report.
		if ( CanDropRepeated != null )
		{
			CanDropRepeated( this, _dropEventArgs );
			if ( _DropFeedback != null )
			{
				// When RelatedTarget is not a UIElement, the as-cast yields null.
				_DropFeedback.AdornedUIElement = ( _dropEventArgs.FeedbackDropFlags != DropFlags.None ) ? _dropEventArgs.RelatedTarget as UIElement : null;
				_DropFeedback.DropFlags = _dropEventArgs.FeedbackDropFlags;
			}

		}
		else
		{
			e.Effects = _CanDropEffect;
			e.Handled = true;
		}
		// DragOver and DragLeave pass on the WPF sender, while CanDrop and Dropped pass this
		// manager.
		OnDragOver( sender, _dropEventArgs );
	}

	private void OnPreviewDrop( Object sender, DragEventArgs e )
	{
		if ( _DropFeedback != null )
		{
			_DropFeedback.AdornedUIElement = null;
			_DropFeedback = null;
		}
		_dropEventArgs = new DropEventArgs( e, e.Source, _AllowDropFlags );
		// CanDrop runs again at the drop point so that Dropped handlers get effects and flags for
		// the final position.
		OnCanDrop( this, _dropEventArgs );

		OnDropped( this, _dropEventArgs );
		
		_dropEventArgs = null;
		e.Handled = true;
	}

	/// <summary>
	/// Effect of a drop back onto the drag source when it allows both moving and copying:
	/// Copy with Ctrl held, else Move.
	/// </summary>
	internal static DragDropEffects GetSelfDropEffects( DragEventArgs e )
	{
		const DragDropEffects moveCopy = DragDropEffects.Move | DragDropEffects.Copy;
		// Example: with Move|Copy|Link allowed and Ctrl held, the result is Copy. With only Copy
		// allowed, e.Effects is returned unchanged.
		if ( (e.AllowedEffects & moveCopy) != moveCopy )
			return e.Effects;
		return ( (e.KeyStates & DragDropKeyStates.ControlKey) != 0 ) ? DragDropEffects.Copy : DragDropEffects.Move;
	}

	/// <summary>
	/// Subclasses can override these to react without subscribing; calling the base method raises
	/// the event.
	/// </summary>
	protected virtual void OnCanDrop( Object sender, DropEventArgs e )
	{
		if ( CanDrop != null )
			CanDrop( sender, e );
	}

	protected virtual void OnDropped( Object sender, DropEventArgs e )
	{
		if ( Dropped != null )
			Dropped( sender, e );
	}

	protected virtual void OnDragOver( Object sender, DropEventArgs e )
	{
		if ( DragOver != null )
			DragOver( sender, e );
	}

	protected virtual void OnDragLeave( Object sender, DropEventArgs e )
	{
		if ( DragLeave != null )
			DragLeave( sender, e );
	}
}
}
