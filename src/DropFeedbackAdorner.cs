/*
 * Shows a feedback element in the adorner layer of a container, positioned over an adorned
 * element. Attach and Detach add the adorner to that layer and remove it. The TopLeft setter asks
 * the layer to update, which reapplies GetDesiredTransform to move the feedback. The layout
 * overrides size the single ContentPresenter child and can clip the whole layer to the container's
 * bounds.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{

internal class DropFeedbackAdorner : System.Windows.Documents.Adorner
{
	private ContentPresenter	_ContentPresenter;
	private Point				_TopLeft;
	private	AdornerLayer		_AdornerLayer;
	private	bool				_IsAttached;
	private bool				_sizeFeedbackControl;
	private bool				_clipFeedbackToContainer;
	private UIElement			_adornerContainer;
	
	public DropFeedbackAdorner( UIElement feedbackUIElement, UIElement adornedUIElement, 
		                        UIElement adornerContainer, 
								bool sizeFeedback, bool clipToContainer )
		: base( adornedUIElement ) 
	{
		// The container falls back to the adorned element, and the adorner layer is looked up from
		// the container rather than from the adorned element.
		_adornerContainer = (adornerContainer != null) ? adornerContainer : adornedUIElement;

		_AdornerLayer = AdornerLayer.GetAdornerLayer( _adornerContainer );
		
		_ContentPresenter = new ContentPresenter();
		// Hit testing is off so that mouse and drag events over the feedback reach the elements
		// beneath it.
		_ContentPresenter.IsHitTestVisible = false;
		_ContentPresenter.Content = feedbackUIElement;

		_sizeFeedbackControl = sizeFeedback;
		_clipFeedbackToContainer = clipToContainer;
	}



	public Point TopLeft
	{
		get
		{
			return _TopLeft;
		}
		set
		{
			_TopLeft = value;
			// The layer update makes GetDesiredTransform run again, so the new offset takes
			// effect.
			UpdateAdorner();
		}
	}

	public void Attach()
	{
		// Repeated calls add the adorner to the layer only once.
		if ( _IsAttached )
			return;

		_AdornerLayer.Add( this );
		_IsAttached = true;
	}

	public void Detach()
	{
		if ( !_IsAttached )
			return;

		_AdornerLayer.Remove( this );
		// ArrangeOverride sets the clip on the layer itself, so it is cleared here; otherwise
		// other adorners in that layer would stay clipped.
		if ( _clipFeedbackToContainer )
			_AdornerLayer.Clip = null;
		_IsAttached = false;
	}

	public void UpdateAdorner()
	{
		if ( _IsAttached && _AdornerLayer != null ) 
			_AdornerLayer.Update( this.AdornedElement );
	}
	protected override Size MeasureOverride( Size constraint )
	{
		_ContentPresenter.Measure( constraint );
		// The presenter is always measured, but with sizeFeedback the adorner takes the adorned
		// element's render size.
		if ( _sizeFeedbackControl && this.AdornedElement != null )
			return this.AdornedElement.RenderSize;
		else
			return _ContentPresenter.DesiredSize;
	}

	protected override Size ArrangeOverride( Size finalSize )
	{
		_ContentPresenter.Arrange( new Rect( finalSize ) );
		if ( _clipFeedbackToContainer )
		{
			// The container's origin is mapped into layer coordinates. For example, a 100x50
			// container at (20,30) in the layer gives a clip of (20,30,100,50).
			RectangleGeometry g = new RectangleGeometry( new Rect( _adornerContainer.TranslatePoint( new Point( 0, 0 ), _AdornerLayer ), _adornerContainer.RenderSize ) );
			_AdornerLayer.Clip = g;
		}
		return finalSize;
	}


	/// <summary>
	/// There is exactly one visual child, so the index is not checked.
	/// </summary>
	protected override Visual GetVisualChild( Int32 index )
	{
		return _ContentPresenter;
	}

	protected override Int32 VisualChildrenCount
	{
		get
		{
			return 1;
		}
	}

	public override GeneralTransform GetDesiredTransform( GeneralTransform transform )
	{
		GeneralTransformGroup result = new GeneralTransformGroup();
		// The TopLeft offset comes before the base transform, so TopLeft is measured in the
		// adorned element's coordinates.
		result.Children.Add( new TranslateTransform( _TopLeft.X, _TopLeft.Y ) );
		result.Children.Add( base.GetDesiredTransform( transform ) );
		
		return result;
	}
}
}
