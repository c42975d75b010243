/*
 * Gives each timeline track its item templates from the nearest ancestor BraverenTimelineView.
 * Once the template is applied, the track binds its ItemTemplate and ItemTemplateSelector one-way
 * to that view's TrackItemTemplate and TrackItemTemplateSelector.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
	public class BraverenTimelineViewTrackControl : ItemsControl
	{
		static BraverenTimelineViewTrackControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata( typeof( BraverenTimelineViewTrackControl ), new FrameworkPropertyMetadata( typeof( BraverenTimelineViewTrackControl ) ) );
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			BraverenTimelineView ownerView = VisualTree.FindAssignableParent<BraverenTimelineView>( this );

			// Without such an ancestor, the templates stay as set locally or by style.
			if ( ownerView != null )
			{
				Binding binding = new Binding( "TrackItemTemplate" );
				// Using the view as Source means later changes to its templates reach the track.
				binding.Source = ownerView;
				binding.Mode = BindingMode.OneWay;
				SetBinding( ItemTemplateProperty, binding );

				binding = new Binding( "TrackItemTemplateSelector" );
				binding.Source = ownerView;
				binding.Mode = BindingMode.OneWay;
				SetBinding( ItemTemplateSelectorProperty, binding );
			}
		}
	}
}
