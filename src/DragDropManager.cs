/*
 * Holds the drop-target advisor as an attached property. Changing the advisor unhooks the old
 * advisor's preview drag handlers and hooks the new advisor's, and it hands the element to the
 * advisor as TargetUI. During a drag the advisor's IsValidDataObject decides whether the data is
 * accepted; a valid drop is passed to OnDropCompleted with the drop position.
 */
using System.Windows;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Attached property DropTargetAdvisor: setting it makes the element a drop target whose drops
	/// the advisor accepts (IsValidDataObject) and completes (OnDropCompleted); null undoes it.
	/// </summary>
	public static class DragDropManager
	{
		public static readonly DependencyProperty DropTargetAdvisorProperty =
			DependencyProperty.RegisterAttached( "DropTargetAdvisor", typeof( IDropTargetAdvisor ), typeof( DragDropManager ),
				new FrameworkPropertyMetadata( null, new PropertyChangedCallback( OnDropTargetAdvisorChanged ) ) );

		public static IDropTargetAdvisor GetDropTargetAdvisor( DependencyObject element )
		{
			return (IDropTargetAdvisor)element.GetValue( DropTargetAdvisorProperty );
		}

		public static void SetDropTargetAdvisor( DependencyObject element, IDropTargetAdvisor advisor )
		{
			element.SetValue( DropTargetAdvisorProperty, advisor );
		}

		private static void OnDropTargetAdvisorChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			// Setting the property on something that is not a UIElement throws
			// InvalidCastException here.
			UIElement element = (UIElement)d;
			IDropTargetAdvisor oldAdvisor = (IDropTargetAdvisor)e.OldValue;
			IDropTargetAdvisor newAdvisor = (IDropTargetAdvisor)e.NewValue;

			if ( oldAdvisor != null )
			{
				oldAdvisor.TargetUI = null;
				// DragEnter and DragOver share one handler. The same references are removed before
				// any are added, so replacing the advisor does not stack handlers.
				element.PreviewDragEnter -= OnPreviewDragOver;
				element.PreviewDragOver -= OnPreviewDragOver;
				element.PreviewDrop -= OnPreviewDrop;
			}

			if ( newAdvisor != null )
			{
				newAdvisor.TargetUI = element;
				element.PreviewDragEnter += OnPreviewDragOver;
				element.PreviewDragOver += OnPreviewDragOver;
				element.PreviewDrop += OnPreviewDrop;
			}
			// AllowDrop follows the advisor: true only while one is set.
			element.AllowDrop = newAdvisor != null;
		}

		private static void OnPreviewDragOver( object sender, DragEventArgs e )
		{
			// The advisor is read from the property at event time rather than captured. Valid data
			// leaves Effects as they are, so the effects the source allowed stay.
			if ( !GetDropTargetAdvisor( (DependencyObject)sender ).IsValidDataObject( e.Data ) )
				e.Effects = DragDropEffects.None;
			// Handling the preview event keeps ordinary DragEnter, DragOver and Drop handlers from
			// running for this drag.
			e.Handled = true;
		}

		private static void OnPreviewDrop( object sender, DragEventArgs e )
		{
			IDropTargetAdvisor advisor = GetDropTargetAdvisor( (DependencyObject)sender );
			if ( advisor.IsValidDataObject( e.Data ) )
				advisor.OnDropCompleted( sender, e, e.GetPosition( (UIElement)sender ) );
			else
				e.Effects = DragDropEffects.None;
			e.Handled = true;
		}
	}
}
