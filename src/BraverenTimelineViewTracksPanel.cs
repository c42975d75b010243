/*
 * Virtualizing panel that stacks timeline tracks vertically and supplies its own scroll
 * information. It scrolls vertically by whole tracks and horizontally in pixels, over a width of
 * UIScale times EndTime in seconds. MeasureOverride realizes containers from the first visible
 * track until the height is filled and records the viewport and extent. ArrangeOverride then
 * places the containers so that the first visible one sits at the top. Horizontal offsets are
 * pushed to a ScrollViewer inside each track rather than applied to this panel's own layout.
 * UIScale and EndTime are bound on load to an ancestor BraverenTimelineView, and scale handling
 * and container cleanup are deferred to idle dispatcher passes.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Braveren.AppFramework;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Arranges its children in lines stacked above and below each other.
	/// </summary>
	public class BraverenTimelineViewTracksPanel : VirtualizingPanel, IScrollInfo
	{
		public BraverenTimelineViewTracksPanel()
		{
			// The bindings to the enclosing view need the visual tree, so they are set up in the
			// Loaded handler rather than here.
			Loaded += OnLoaded;
		}

		/// <summary>
		/// Pixels per second of timeline. AffectsMeasure recomputes the extent width, and the
		/// change handler also remeasures the nested track panels.
		/// </summary>
		public static readonly DependencyProperty UIScaleProperty = DependencyProperty.Register(
			"UIScale",
			typeof(double),
			typeof(BraverenTimelineViewTracksPanel),
			new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsMeasure, OnUIScaleChanged));

		public double UIScale
		{
			get { return (double)GetValue(UIScaleProperty); }
			set { SetValue(UIScaleProperty, value); }
		}

		/// <summary>
		/// Length of the timeline. With the default of one hour and UIScale 1, the scrollable width
		/// is 3600.
		/// </summary>
		public static readonly DependencyProperty EndTimeProperty = DependencyProperty.Register(
			"EndTime",
			typeof(TimeSpan),
			typeof(BraverenTimelineViewTracksPanel),
			new FrameworkPropertyMetadata(new TimeSpan(1, 0, 0), FrameworkPropertyMetadataOptions.AffectsMeasure));

		public TimeSpan EndTime
		{
			get { return (TimeSpan)GetValue(EndTimeProperty); }
			set { SetValue(EndTimeProperty, value); }
		}

		/// <summary>
		/// The vertical offset counts tracks, so its integer part is the index of the first visible
		/// track.
		/// </summary>
		public int VisibleIndexStart
		{
			get { return (int)_ScrollData.Offset.Y; }
		}

		/// <summary>
		/// Exclusive end set by the last measure. It is the index of the first track not fully
		/// shown, or the item count when all tracks fit.
		/// </summary>
		public int VisibleIndexEnd
		{
			get { return _VisibleIndexEnd; }
		}

		/// <summary>
		/// Tells the owning ScrollViewer to re-read the extent, viewport and offsets. Does nothing
		/// before an owner is assigned.
		/// </summary>
		private void OnScrollDataChanged()
		{
			if (ScrollOwner != null)
			{
				ScrollOwner.InvalidateScrollInfo();
			}
		}

		private int _VisibleIndexEnd;
		/// <summary>
		/// Each flag keeps at most one idle callback queued, and that callback clears the flag when
		/// it runs.
		/// </summary>
		private bool _CleanupScheduled = false;

		private bool _InvalidMeasureChildScheduled = false;

		private ScrollData _ScrollData = new ScrollData();

		private static void OnUIScaleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			(sender as BraverenTimelineViewTracksPanel).OnUIScaleChanged(e);
		}

		private void OnUIScaleChanged(DependencyPropertyChangedEventArgs e)
		{
			// A delayed handler is used to prevent to expensive calls when doing animation
			if (!_InvalidMeasureChildScheduled)
			{
				// A burst of scale changes, such as during an animation, queues only one idle
				// pass.
				_InvalidMeasureChildScheduled = true;
				this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new OnUIScaleChangedDelayedEventHandler(OnUIScaleChangedDelayed));
			}
		}

		private delegate void OnUIScaleChangedDelayedEventHandler();
		private void OnUIScaleChangedDelayed()
		{
			// Cleared first, so a scale change made after this pass queues a new one.
			_InvalidMeasureChildScheduled = false;

			UIElementCollection children = InternalChildren;
			foreach (UIElement child in children)
			{
				// Only the BraverenTimelineViewTrackPanel inside each track container is
				// invalidated. The containers themselves are remeasured through this panel's own
				// AffectsMeasure.
				BraverenTimelineViewTrackPanel childPanel = VisualTree.FindAssignableChild<BraverenTimelineViewTrackPanel>(child);
				if (childPanel != null)
				{
					childPanel.InvalidateMeasure();
				}
			}
		}

		protected override Size MeasureOverride(Size constraint)
		{
			// ItemsControl.GetItemsOwner() returns the item's original parent ItemsControl.
			ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);

			// Check whether out ItemsControl has any items to generate visuals for
			if (itemsControl == null || itemsControl.HasItems == false)
			{
				return new Size(0, 0);
			}

			// Get the total number of items that this ItemsControl hosts.
			int itemCount = itemsControl.Items.Count;

			UIElementCollection children = InternalChildren;

			IItemContainerGenerator generator = this.ItemContainerGenerator;

			// Tracks get the full width but unlimited height, so each one reports its natural
			// height.
			Size childConstraint = new Size(constraint.Width, Double.PositiveInfinity);

			int startIndex = VisibleIndexStart;
			int index = VisibleIndexStart;

			int addBeforeIndex;

			// Extent width in pixels. For example, UIScale 2 and EndTime of 30 minutes give 3600.
			double totalHeight = UIScale * EndTime.TotalSeconds;

			// Create as many items as needed to fill viewport, including those that are
			// partially visible (we add partially visible item in the loop and test if all
			// viewport height had been filled after that). Last iterated index will be the
			// lowest visible index at the scroll position.
			double realizedHeight = 0;

			GeneratorPosition position = generator.GeneratorPositionFromIndex(startIndex);
			// A GeneratorPosition points at the nearest realized container plus an offset past it,
			// and an unrealized item goes right after that container. With nothing realized, index
			// 5 gives Index -1 and Offset 6, so the new container is inserted at child 0.
			addBeforeIndex = (position.Offset == 0) ? position.Index : (position.Index + 1);
			bool newlyRealized;

			using (generator.StartAt(position, GeneratorDirection.Forward, true))
			{
				while (index < itemCount)
				{
					// Containers that are already realized come back with newlyRealized false and
					// keep their place in the children list.
					UIElement child = generator.GenerateNext(out newlyRealized) as UIElement;
					if (newlyRealized)
					{
						// new item generated instead of recycled
						if (addBeforeIndex >= children.Count)
						{
							AddInternalChild(child);
						}
						else
						{
							InsertInternalChild(addBeforeIndex, child);
						}

						generator.PrepareItemContainer(child);
					}

					child.Measure(childConstraint);

					// A new track starts at the horizontal offset the others were given
					if (newlyRealized)
					{
						ScrollViewer sv = VisualTree.FindAssignableChild<ScrollViewer>(child);
						if (sv != null)
							sv.ScrollToHorizontalOffset(_ScrollData.Offset.X);
					}

					Size childSize = child.DesiredSize;
					realizedHeight += childSize.Height;
					// The track that crosses the bottom edge stays realized, but index is not
					// advanced, so it counts as not fully visible. For example, starting at track
					// 3 with tracks 100 high in a height of 350, the loop breaks at index 6, so
					// VisibleIndexEnd is 6 and the viewport is 3 tracks.
					if (realizedHeight > constraint.Height)
						break;

					index += 1;
					addBeforeIndex += 1;
				}
			}

			_VisibleIndexEnd = index;

			// Update scroll data
			Vector offset = _ScrollData.Offset;
			// The viewport counts the fully shown tracks only, so the last offset shows the last track whole
			UpdateScrollData(new Size(constraint.Width, (double)Math.Max(1, _VisibleIndexEnd - startIndex)), new Size(totalHeight, itemCount), offset);

			// Unused elements are cleaned up later to avoid constant recreation anew.
			// We schedule cleanup of unused items for later to avoid design-time collections modification
			// exceptions in bound EnumerableCollections which otherwise occur when bring into view.
			if (!_CleanupScheduled)
			{
				// The flag stops repeated measure passes from queueing more than one cleanup.
				_CleanupScheduled = true;
				this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new CleanUpUnsedItemsDelegate(CleanUpUnsusedItems));
			}

			// The desired height covers only the realized tracks. The scroll extent, not this
			// size, represents the full list.
			return new Size(constraint.Width, realizedHeight);
		}

		protected override Size ArrangeOverride(Size arrangeSize)
		{
			int startIndex = VisibleIndexStart;
			UIElementCollection children = InternalChildren;
			int count = children.Count;

			IItemContainerGenerator generator = this.ItemContainerGenerator;

			Rect arrangeRect = new Rect(arrangeSize);

			// Recomputes the viewport with the arrange width, which can differ from the measure
			// constraint. The extent and offset are kept as they are.
			UpdateScrollData(new Size(arrangeSize.Width, (double)Math.Max(1, _VisibleIndexEnd - startIndex)), _ScrollData.Extent, _ScrollData.Offset);

			GeneratorPosition position = generator.GeneratorPositionFromIndex(startIndex);
			// Containers realized before the first visible track are placed above the top edge.
			// The starting Y is moved up by their summed heights, so the first visible track lands
			// at 0.
			for (int i = 0; i < position.Index; i++)
			{
				arrangeRect.Y -= children[i].DesiredSize.Height;
			}

			// Every realized container is arranged at full width, one after another, including the
			// off-screen ones still waiting for cleanup.
			for (int i = 0; i < count; i++)
			{
				UIElement child = children[i];
				Size childSize = child.DesiredSize;

				arrangeRect.Width = arrangeSize.Width;
				arrangeRect.Height = childSize.Height;

				child.Arrange(arrangeRect);

				arrangeRect.Y += childSize.Height;
			}

			return arrangeSize;
		}

		/// <summary>
		/// Drops the containers of removed, replaced or moved items; the next measure generates
		/// what is needed.
		/// </summary>
		protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
		{
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Replace:
					// Removed or replaced items lose their containers at the reported position,
					// while a moved item's containers are dropped at its old position.
					RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
					break;
				case NotifyCollectionChangedAction.Move:
					RemoveInternalChildRange(args.OldPosition.Index, args.ItemUICount);
					break;
			}
		}

		private delegate void CleanUpUnsedItemsDelegate();

		/// <summary>
		/// Keeps one container on each side of the visible range, at startIndex - 1 and endIndex +
		/// 1, and removes containers further out until it reaches an index with no container. For
		/// example, with start 5 and end 9 it walks down from 3 and up from 11.
		/// </summary>
		private void CleanUpUnsusedItems()
		{
			ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
			int itemCount = itemsControl == null ? 0 : itemsControl.Items.Count;

			UIElementCollection children = InternalChildren;

			IItemContainerGenerator generator = this.ItemContainerGenerator;

			int startIndex = VisibleIndexStart;
			int endIndex = VisibleIndexEnd;

			// Remove previously visible items that became invisible because of the scroll event.
			for (int i = startIndex - 1 - 1; i > -1; i--)
			{
				GeneratorPosition childGeneratorPos = generator.GeneratorPositionFromIndex(i);
				// A nonzero offset means index i has no container, which ends the walk in that
				// direction.
				if (childGeneratorPos.Offset != 0)
					break;

				// The generator entry and the visual child are removed together, which keeps
				// generator positions and child indexes in step.
				generator.Remove(childGeneratorPos, 1);
				RemoveInternalChildRange(childGeneratorPos.Index, 1);
			}

			for (int i = endIndex + 1 + 1; i < itemCount; i++)
			{
				GeneratorPosition childGeneratorPos = generator.GeneratorPositionFromIndex(i);
				if (childGeneratorPos.Offset != 0)
					break;

				generator.Remove(childGeneratorPos, 1);
				RemoveInternalChildRange(childGeneratorPos.Index, 1);
			}

			// Cleared at the end so that the next measure can queue another cleanup.
			_CleanupScheduled = false;
		}

#region IScrollInfo

		public ScrollViewer ScrollOwner
		{
			get { return _ScrollData.ScrollOwner; }
			set
			{
				// A new owner resets the stored layout and forces a measure, so the owner receives
				// fresh values.
				if (value != _ScrollData.ScrollOwner)
				{
					_ScrollData.ClearLayout();
					_ScrollData.ScrollOwner = value;
					InvalidateMeasure();
				}
			}
		}

		public double ViewportHeight
		{
			get
			{
				if (_ScrollData == null)
					return 0;
				else
					return _ScrollData.Viewport.Height;
			}
		}

		public double ViewportWidth
		{
			get
			{
				if (_ScrollData == null)
					return 0;
				else
					return _ScrollData.Viewport.Width;
			}
		}

		[System.ComponentModel.DefaultValue(false)]
		public bool CanHorizontallyScroll
		{
			get
			{
				if (_ScrollData == null)
					return false;
				else
					return _ScrollData.AllowHorizontal;
			}
			set
			{
				if (_ScrollData.AllowHorizontal != value)
				{
					_ScrollData.AllowHorizontal = value;
					InvalidateMeasure();
				}
			}
		}

		[System.ComponentModel.DefaultValue(false)]
		public bool CanVerticallyScroll
		{
			get
			{
				if (_ScrollData == null)
					return false;
				else
					return _ScrollData.AllowVertical;
			}
			set
			{
				if (_ScrollData.AllowVertical != value)
				{
					_ScrollData.AllowVertical = value;
					InvalidateMeasure();
				}
			}
		}

		public double ExtentHeight
		{
			get
			{
				if (_ScrollData == null)
					return 0;
				else
					return _ScrollData.Extent.Height;
			}
		}

		public double ExtentWidth
		{
			get
			{
				if (_ScrollData == null)
					return 0;
				else
					return _ScrollData.Extent.Width;
			}
		}

		public double HorizontalOffset
		{
			get
			{
				if (_ScrollData == null)
					return 0;
				else
					return _ScrollData.Offset.X;
			}
		}

		public double VerticalOffset
		{
			get
			{
				if (_ScrollData == null)
					return 0;
				else
					return _ScrollData.Offset.Y;
			}
		}

		public void SetHorizontalOffset(double offset)
		{
			// Clamped to the range from 0 to extent minus viewport width. For example, an extent
			// of 3600 and a viewport of 800 allow offsets up to 2800.
			offset = Math.Max(0.0, Math.Min(offset, _ScrollData.Extent.Width - _ScrollData.Viewport.Width));

			if (!DoubleUtil.AreClose(offset, _ScrollData.Offset.X))
			{
				_ScrollData.Offset.X = offset;

				// propagate the offset to the children
				UIElementCollection children = InternalChildren;
				// The panel itself does not shift horizontally. Instead, each track's inner
				// ScrollViewer is scrolled to the same offset, and newly realized tracks pick it
				// up in MeasureOverride.
				foreach (UIElement child in children)
				{
					ScrollViewer sv = VisualTree.FindAssignableChild<ScrollViewer>(child);
					if (sv != null)
					{
						sv.ScrollToHorizontalOffset(offset);
					}
				}

				OnScrollDataChanged();
			}
		}

		public void SetVerticalOffset(double offset)
		{
			// Clamped, then floored to a whole track index, then remeasured so that containers are
			// realized from the new first track. For example, with 10 tracks and 4 fully visible,
			// the largest offset is 6, and an offset of 2.7 becomes 2.
			offset = Math.Max(0.0, Math.Min(offset, _ScrollData.Extent.Height - _ScrollData.Viewport.Height));

			if (!DoubleUtil.AreClose(offset, _ScrollData.Offset.Y))
			{
				_ScrollData.Offset.Y = Math.Floor(offset);
				InvalidateMeasure();

				OnScrollDataChanged();
			}
		}

		public Rect MakeVisible(Visual visual, Rect rectangle)
		{
			return Rect.Empty;
		}

		/// <summary>
		/// Vertical lines and pages move by tracks: one track per line and ViewportHeight tracks
		/// per page.
		/// </summary>
		public void LineUp()
		{
			SetVerticalOffset(VerticalOffset - 1);
		}

		public void LineDown()
		{
			SetVerticalOffset(VerticalOffset + 1);
		}

		/// <summary>
		/// Horizontal line steps are 16 pixels.
		/// </summary>
		public void LineLeft()
		{
			SetHorizontalOffset(HorizontalOffset - 16);
		}

		public void LineRight()
		{
			SetHorizontalOffset(HorizontalOffset + 16);
		}

		public void PageUp()
		{
			SetVerticalOffset(VerticalOffset - ViewportHeight);
		}

		public void PageDown()
		{
			SetVerticalOffset(VerticalOffset + ViewportHeight);
		}

		public void PageLeft()
		{
			SetHorizontalOffset(HorizontalOffset - ViewportWidth);
		}

		public void PageRight()
		{
			SetHorizontalOffset(HorizontalOffset + ViewportWidth);
		}

		public void MouseWheelUp()
		{
			// Wheel steps scale with the number of visible tracks. For example, 3 wheel lines with
			// 4 tracks visible move by 1.2, so scrolling down from offset 2 lands on 3 after
			// flooring.
			SetVerticalOffset(VerticalOffset - SystemParameters.WheelScrollLines * ViewportHeight / 10.0);
		}

		public void MouseWheelDown()
		{
			SetVerticalOffset(VerticalOffset + SystemParameters.WheelScrollLines * ViewportHeight / 10.0);
		}

		public void MouseWheelLeft()
		{
			SetHorizontalOffset(HorizontalOffset - SystemParameters.WheelScrollLines * 16);
		}

		public void MouseWheelRight()
		{
			SetHorizontalOffset(HorizontalOffset + SystemParameters.WheelScrollLines * 16);
		}

		/// <summary>
		/// Stores and announces the new values only when the viewport, extent or offset differs
		/// according to DoubleUtil.AreClose. This keeps repeated layout passes from invalidating
		/// the owner again.
		/// </summary>
		private void UpdateScrollData(Size viewport, Size extent, Vector offset)
		{
			bool check = true;
			check &= DoubleUtil.AreClose(viewport, _ScrollData.Viewport);
			check &= DoubleUtil.AreClose(extent, _ScrollData.Extent);
			check &= DoubleUtil.AreClose(offset, _ScrollData.Offset);

			// update only when there is a change
			if (!check)
			{
				_ScrollData.Viewport = viewport;
				_ScrollData.Extent = extent;
				_ScrollData.Offset = offset;
				OnScrollDataChanged();
			}
		}

#endregion

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Walks up to the enclosing view. Without one, UIScale and EndTime keep their defaults
			// or any local values.
			BraverenTimelineView view = VisualTree.FindAssignableParent<BraverenTimelineView>(this);
			if (view != null)
			{
				Binding uiScaleBinding = new Binding("UIScale");
				uiScaleBinding.Source = view;
				// The bindings are one-way: the view drives the scale and length, and the panel
				// never writes back.
				uiScaleBinding.Mode = BindingMode.OneWay;
				SetBinding(BraverenTimelineViewTracksPanel.UIScaleProperty, uiScaleBinding);

				Binding endTimeBinding = new Binding("EndTime");
				endTimeBinding.Source = view;
				endTimeBinding.Mode = BindingMode.OneWay;
				SetBinding(BraverenTimelineViewTracksPanel.EndTimeProperty, endTimeBinding);
			}
		}
	}
}
