using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// The IScrollInfo state of a scrolling panel. Offset is a field so that callers can set
	/// Offset.X and Offset.Y on their own.
	/// </summary>
	internal class ScrollData
	{
		public Vector Offset;
		public Size Viewport;
		public Size Extent;
		public bool AllowHorizontal;
		public bool AllowVertical;
		public ScrollViewer ScrollOwner;

		/// <summary>
		/// Forgets the layout; the owner and the allow flags stay.
		/// </summary>
		public void ClearLayout()
		{
			Offset = new Vector();
			Viewport = new Size();
			Extent = new Size();
		}
	}
}
