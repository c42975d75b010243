using System;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// The items panel of BraverenTimelineControl: lays its dates out from left to right,
	/// virtualizing and scrolling by item, and publishes the date of the item at the left edge
	/// of the viewport as FirstVisibleDate.
	/// </summary>
	public class BraverenTimelinePanel : VirtualizingStackPanel
	{
		public BraverenTimelinePanel()
		{
			Orientation = Orientation.Horizontal;
		}

		private static readonly DependencyPropertyKey FirstVisibleDatePropertyKey = DependencyProperty.RegisterReadOnly("FirstVisibleDate", typeof(DateTime), typeof(BraverenTimelinePanel), new FrameworkPropertyMetadata(DateTime.MinValue));
		public static readonly DependencyProperty FirstVisibleDateProperty = FirstVisibleDatePropertyKey.DependencyProperty;
		public DateTime FirstVisibleDate
		{
			get { return (DateTime)GetValue(FirstVisibleDateProperty); }
			private set { SetValue(FirstVisibleDatePropertyKey, value); }
		}

		/// <summary>
		/// Scrolling by item makes HorizontalOffset the index of the first visible item.
		/// </summary>
		protected override Size ArrangeOverride(Size arrangeSize)
		{
			Size size = base.ArrangeOverride(arrangeSize);

			ItemsControl owner = ItemsControl.GetItemsOwner(this);
			int index = (int)HorizontalOffset;
			if (owner != null && index < owner.Items.Count && owner.Items[index] is DateTime)
			{
				FirstVisibleDate = (DateTime)owner.Items[index];
			}
			return size;
		}
	}
}
