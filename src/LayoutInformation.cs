/*
 * Value type that bundles a margin with horizontal and vertical alignment, so an element's three
 * layout settings travel together.
 */
using System.Windows;

namespace Braveren.AppFramework.WPF
{
	public struct LayoutInformation
	{
		public LayoutInformation( Thickness margin, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment )
		{
			Margin = margin;
			HorizontalAlignment = horizontalAlignment;
			VerticalAlignment = verticalAlignment;
		}

		public Thickness Margin;
		public HorizontalAlignment HorizontalAlignment;
		public VerticalAlignment VerticalAlignment;
	}
}
