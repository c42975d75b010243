using System;
using System.Windows;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Makes an element a drag source, the drag half beside DropManager: CanDrag on the button
	/// down, BeginDrag once the mouse moved past the system drag distance, then the drag itself with
	/// the handler's data and feedback, and EndDrag; NoDrag on a release without a drag when asked for.
	/// </summary>
	public class DragManager
	{
		public event CanDragEventHandler CanDrag;
		public event DraggingEventHandler BeginDrag;
		public event DraggingEventHandler EndDrag;
		public event DraggingEventHandler NoDrag;

		// Member variables
		//
		private UIElement			_UIElement;
		private CanDragEventArgs	_canDragEventArgs;	// set from button down until a drag or release
		private Point				_dragStartPoint;
		private DropFeedbackAdorner	_dragFeedbackAdorner;
		private Vector				_dragFeedbackOffset;

		public DragManager( UIElement attachedUIElement )
		{
			_UIElement = attachedUIElement;
			// tunnelling, so that a handler can keep the item from changing the selection
			_UIElement.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
			_UIElement.PreviewMouseMove += OnPreviewMouseMove;
			_UIElement.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
			_UIElement.GiveFeedback += OnGiveFeedback;
		}

		private void OnPreviewMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			CanDragEventArgs args = new CanDragEventArgs( e );
			if ( CanDrag != null )
				CanDrag( this, args );

			_canDragEventArgs = args.CanDrag ? args : null;
			_dragStartPoint = e.GetPosition( _UIElement );
		}

		private void OnPreviewMouseMove( object sender, MouseEventArgs e )
		{
			if ( _canDragEventArgs == null )
				return;

			if ( e.LeftButton != MouseButtonState.Pressed )
			{
				// released where we did not see it
				_canDragEventArgs = null;
				return;
			}

			Vector moved = e.GetPosition( _UIElement ) - _dragStartPoint;
			if ( Math.Abs( moved.X ) < SystemParameters.MinimumHorizontalDragDistance
			  && Math.Abs( moved.Y ) < SystemParameters.MinimumVerticalDragDistance )
				return;

			DraggingEventArgs args = new DraggingEventArgs( e, _canDragEventArgs.RelatedSource );
			_canDragEventArgs = null;
			if ( BeginDrag != null )
				BeginDrag( this, args );

			if ( args.DataObject != null )
			{
				ShowDragFeedback( args );
				args.Effects = DragDrop.DoDragDrop( _UIElement, args.DataObject, args.AllowedEffects );
				HideDragFeedback();
			}
			if ( EndDrag != null )
				EndDrag( this, args );
		}

		private void OnPreviewMouseLeftButtonUp( object sender, MouseButtonEventArgs e )
		{
			CanDragEventArgs canDragEventArgs = _canDragEventArgs;
			_canDragEventArgs = null;

			if ( canDragEventArgs != null && canDragEventArgs.WantNoDragEvent && NoDrag != null )
				NoDrag( this, new DraggingEventArgs( e, canDragEventArgs.RelatedSource ) );
		}

		private void ShowDragFeedback( DraggingEventArgs e )
		{
			if ( e.DragFeedback == null )
				return;

			UIElement placementTarget = e.DragFeedbackPlacementTarget ?? _UIElement;
			_dragFeedbackAdorner = new DropFeedbackAdorner( e.DragFeedback, placementTarget, _UIElement, false, false );
			_dragFeedbackOffset = (Vector)e.DragFeedbackOffset;
			_dragFeedbackAdorner.TopLeft = e.MouseEventArgs.GetPosition( placementTarget ) - _dragFeedbackOffset;
			_dragFeedbackAdorner.Attach();
		}

		// Raised on the drag source while the drag runs: moves the feedback with the cursor,
		// which WPF mouse events no longer report.
		private void OnGiveFeedback( object sender, GiveFeedbackEventArgs e )
		{
			if ( _dragFeedbackAdorner != null )
				_dragFeedbackAdorner.TopLeft = MouseUtil.GetPosition( _dragFeedbackAdorner.AdornedElement ) - _dragFeedbackOffset;
		}

		private void HideDragFeedback()
		{
			if ( _dragFeedbackAdorner != null )
			{
				_dragFeedbackAdorner.Detach();
				_dragFeedbackAdorner = null;
			}
		}
	}
}
