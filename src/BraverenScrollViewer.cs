using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// A ScrollViewer whose horizontal bar is a BraverenScrollBar: its template hands the two
	/// HorizontalScrollBarAutoToolTip properties on to that bar, which shows the content in a
	/// tool tip while its thumb is dragged.
	/// </summary>
	public class BraverenScrollViewer : ScrollViewer
	{
		static BraverenScrollViewer()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(BraverenScrollViewer), new FrameworkPropertyMetadata(typeof(BraverenScrollViewer)));
		}

		public static readonly DependencyProperty HorizontalScrollBarAutoToolTipPlacementProperty = DependencyProperty.Register("HorizontalScrollBarAutoToolTipPlacement", typeof(AutoToolTipPlacement), typeof(BraverenScrollViewer), new FrameworkPropertyMetadata(AutoToolTipPlacement.None));
		public AutoToolTipPlacement HorizontalScrollBarAutoToolTipPlacement
		{
			get { return (AutoToolTipPlacement)GetValue(HorizontalScrollBarAutoToolTipPlacementProperty); }
			set { SetValue(HorizontalScrollBarAutoToolTipPlacementProperty, value); }
		}

		public static readonly DependencyProperty HorizontalScrollBarAutoToolTipContentProperty = DependencyProperty.Register("HorizontalScrollBarAutoToolTipContent", typeof(object), typeof(BraverenScrollViewer), new FrameworkPropertyMetadata(null));
		public object HorizontalScrollBarAutoToolTipContent
		{
			get { return GetValue(HorizontalScrollBarAutoToolTipContentProperty); }
			set { SetValue(HorizontalScrollBarAutoToolTipContentProperty, value); }
		}
	}
}
