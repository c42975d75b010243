/*
 * Templated timeline control that keeps a track-header list and a track list scrolled to the same
 * vertical offset, and turns a logical zoom value into a UI scale factor. OnApplyTemplate picks
 * the named parts out of the control template. On Loaded, OnLoaded finds the ScrollViewer inside
 * each items control and subscribes to its ScrollChanged event. The two handlers then copy the
 * vertical offset across in both directions. LogicalScale is mapped linearly into the read-only
 * UIScale whenever it changes and once at initialization. The rest of the dependency properties
 * hold the templates, styles and selectors that the control template is expected to pass on to
 * headers, tracks and track items.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Names the template parts OnApplyTemplate looks up; a template that omits one simply leaves
	/// the matching field null.
	/// </summary>
	[TemplatePart(Name = "PART_TrackItemsControl", Type = typeof(ItemsControl))]
	[TemplatePart(Name = "PART_VerticalScrollBar", Type = typeof(BraverenScrollBar))]
	[TemplatePart(Name = "PART_TrackHeaderItemsControl", Type = typeof(ItemsControl))]
	[TemplatePart(Name = "PART_HorizontalScrollBar", Type = typeof(BraverenScrollBar))]
	public class BraverenTimelineView : System.Windows.Controls.Control
	{
		static BraverenTimelineView()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(BraverenTimelineView), new FrameworkPropertyMetadata(typeof(BraverenTimelineView)));
		}

		public BraverenTimelineView()
		{
            this.Loaded += new RoutedEventHandler(OnLoaded);
		}

		#region Variables
		ScrollBar _VerticalScrollBar = null;
		ScrollBar _HorizontalScrollBar = null;

		ItemsControl _ItemsControlTrackHeader = null;
		/// <summary>
		/// Found on Loaded rather than in OnApplyTemplate because the items controls' own
		/// templates, which contain these viewers, are expanded by then.
		/// </summary>
		ScrollViewer _TrackHeaderScrollViewer = null;

		ItemsControl _ItemsControlTrack = null;
		ScrollViewer _TrackScrollViewer = null;
		#endregion

		#region Properties
		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IList), typeof(BraverenTimelineView), new FrameworkPropertyMetadata(null, OnItemsSourceChanged));
		public IList ItemsSource
		{
			get { return (IList)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}
		/// <summary>
		/// Defaults to 0.5; the value is expected in 0..1 but is not clamped.
		/// </summary>
		public static readonly DependencyProperty LogicalScaleProperty = DependencyProperty.Register("LogicalScale", typeof(double), typeof(BraverenTimelineView), new FrameworkPropertyMetadata(0.5, OnLogicalScaleChanged));
		public double LogicalScale
		{
			get { return (double)GetValue(LogicalScaleProperty); }
			set { SetValue(LogicalScaleProperty, value); }
		}
		/// <summary>
		/// Read-only to callers; only UpdateUIScale writes it, through the private key.
		/// </summary>
		private static readonly DependencyPropertyKey UIScalePropertyKey = DependencyProperty.RegisterReadOnly("UIScale", typeof(double), typeof(BraverenTimelineView), new FrameworkPropertyMetadata(1.0));
		public static readonly DependencyProperty UIScaleProperty = UIScalePropertyKey.DependencyProperty;
		public double UIScale
		{
			get { return (double)GetValue(UIScaleProperty); }
			private set { SetValue(UIScalePropertyKey, value); }
		}
		/// <summary>
		/// Defaults to one hour.
		/// </summary>
		public static readonly DependencyProperty EndTimeProperty = DependencyProperty.Register("EndTime", typeof(TimeSpan), typeof(BraverenTimelineView), new FrameworkPropertyMetadata(new TimeSpan(1, 0, 0)));
		public TimeSpan EndTime
		{
			get { return (TimeSpan)GetValue(EndTimeProperty); }
			set { SetValue(EndTimeProperty, value); }
		}

		#region TrackHeader Dependency Properties
		public static readonly DependencyProperty TrackHeaderTemplateProperty = DependencyProperty.Register("TrackHeaderTemplate", typeof(DataTemplate), typeof(BraverenTimelineView), new FrameworkPropertyMetadata(null));
		public DataTemplate TrackHeaderTemplate
		{
			get { return (DataTemplate)GetValue(TrackHeaderTemplateProperty); }
			set { SetValue(TrackHeaderTemplateProperty, value); }
		}
		public static readonly DependencyProperty TrackHeaderTemplateSelectorProperty = DependencyProperty.Register("TrackHeaderTemplateSelector", typeof(DataTemplateSelector), typeof(BraverenTimelineView), new FrameworkPropertyMetadata(null));
		public DataTemplateSelector TrackHeaderTemplateSelector
		{
			get { return (DataTemplateSelector)GetValue(TrackHeaderTemplateSelectorProperty); }
			set { SetValue(TrackHeaderTemplateSelectorProperty, value); }
		}
		public static readonly DependencyProperty TrackHeaderStyleProperty = DependencyProperty.Register("TrackHeaderStyle", typeof(Style), typeof(BraverenTimelineView), new FrameworkPropertyMetadata(null));
		public Style TrackHeaderStyle
		{
			get { return (Style)GetValue(TrackHeaderStyleProperty); }
			set { SetValue(TrackHeaderStyleProperty, value); }
		}
		public static readonly DependencyProperty TrackHeaderStyleSelectorProperty = DependencyProperty.Register("TrackHeaderStyleSelector", typeof(StyleSelector), typeof(BraverenTimelineView), new FrameworkPropertyMetadata(null));
		public StyleSelector TrackHeaderStyleSelector
		{
			get { return (StyleSelector)GetValue(TrackHeaderStyleSelectorProperty); }
			set { SetValue(TrackHeaderStyleSelectorProperty, value); }
		}
		#endregion

		#region Track Dependency Properties
		public static readonly DependencyProperty TrackTemplateProperty = DependencyProperty.Register("TrackTemplate", typeof(DataTemplate), typeof(BraverenTimelineView), new FrameworkPropertyMetadata(null));
		public DataTemplate TrackTemplate
		{
			get { return (DataTemplate)GetValue(TrackTemplateProperty); }
			set { SetValue(TrackTemplateProperty, value); }
		}
		public static readonly DependencyProperty TrackTemplateSelectorProperty = DependencyProperty.Register("TrackTemplateSelector", typeof(DataTemplateSelector), typeof(BraverenTimelineView), new FrameworkPropertyMetadata(null));
		public DataTemplateSelector TrackTemplateSelector
		{
			get { return (DataTemplateSelector)GetValue(TrackTemplateSelectorProperty); }
			set { SetValue(TrackTemplateSelectorProperty, value); }
		}
		public static readonly DependencyProperty TrackStyleProperty = DependencyProperty.Register("TrackStyle", typeof(Style), typeof(BraverenTimelineView), new FrameworkPropertyMetadata(null));
		public Style TrackStyle
		{
			get { return (Style)GetValue(TrackStyleProperty); }
			set { SetValue(TrackStyleProperty, value); }
		}
		public static readonly DependencyProperty TrackStyleSelectorProperty = DependencyProperty.Register("TrackStyleSelector", typeof(StyleSelector), typeof(BraverenTimelineView), new FrameworkPropertyMetadata(null));
		public StyleSelector TrackStyleSelector
		{
			get { return (StyleSelector)GetValue(TrackStyleSelectorProperty); }
			set { SetValue(TrackStyleSelectorProperty, value); }
		}
		#endregion

		#region TrackItem Dependency Properties
		public static readonly DependencyProperty TrackItemTemplateProperty = DependencyProperty.Register("TrackItemTemplate", typeof(DataTemplate), typeof(BraverenTimelineView), new FrameworkPropertyMetadata(null));
		public DataTemplate TrackItemTemplate
		{
			get { return (DataTemplate)GetValue(TrackItemTemplateProperty); }
			set { SetValue(TrackItemTemplateProperty, value); }
		}
		public static readonly DependencyProperty TrackItemTemplateSelectorProperty = DependencyProperty.Register("TrackItemTemplateSelector", typeof(DataTemplateSelector), typeof(BraverenTimelineView), new FrameworkPropertyMetadata(null));
		public DataTemplateSelector TrackItemTemplateSelector
		{
			get { return (DataTemplateSelector)GetValue(TrackItemTemplateSelectorProperty); }
			set { SetValue(TrackItemTemplateSelectorProperty, value); }
		}
		#endregion

		#region TrackHeaders ItemsControl
		/// <summary>
		/// Exposes the header part so callers can reach it; null until a template containing it has
		/// been applied.
		/// </summary>
		public ItemsControl ItemsControlTrackHeader
		{
			get { return _ItemsControlTrackHeader; }
		}
		#endregion
		#endregion

		#region Events
        private static void OnItemsSourceChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BraverenTimelineView)sender).OnItemsSourceChanged(e);
        }

        private void OnItemsSourceChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnLogicalScaleChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BraverenTimelineView)sender).OnLogicalScaleChanged(e);
        }

        private void OnLogicalScaleChanged(DependencyPropertyChangedEventArgs e)
        {
            // Keeps UIScale in step with every LogicalScale change.
            UpdateUIScale();
        }

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// The changed callback does not run for the 0.5 default, so without this call UIScale
			// would stay at its 1.0 metadata default until LogicalScale is first set.
			UpdateUIScale();
		}

		/// <summary>
		/// Parts are looked up by name with as-casts, so a missing or differently typed part leaves
		/// its field null instead of throwing.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_HorizontalScrollBar = GetTemplateChild("PART_HorizontalScrollBar") as ScrollBar;
			_VerticalScrollBar = GetTemplateChild("PART_VerticalScrollBar") as ScrollBar;

			_ItemsControlTrackHeader = GetTemplateChild("PART_TrackHeaderItemsControl") as ItemsControl;
			_ItemsControlTrack = GetTemplateChild("PART_TrackItemsControl") as ItemsControl;
		}

        /// <summary>
        /// Each step is guarded, so if a part or its ScrollViewer is absent that direction of
        /// syncing is just skipped.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_ItemsControlTrackHeader != null)
            {
                // If VisualTree.FindAssignableChild returns no ScrollViewer, the header list is
                // never synced.
                _TrackHeaderScrollViewer = VisualTree.FindAssignableChild<ScrollViewer>(_ItemsControlTrackHeader);
            }

            if (_TrackHeaderScrollViewer != null)
            {
                _TrackHeaderScrollViewer.ScrollChanged += new ScrollChangedEventHandler(OnTrackHeaderScrollViewerScrollChanged);
            }

            if (_ItemsControlTrack != null)
            {
                _TrackScrollViewer = VisualTree.FindAssignableChild<ScrollViewer>(_ItemsControlTrack);
            }
            
            if (_TrackScrollViewer != null)
            {
                _TrackScrollViewer.ScrollChanged += new ScrollChangedEventHandler(OnTrackScrollViewerScrollChanged);
            }

            // The scroll bar parts drive the track ScrollViewer, whose own bars the template hides.
            if (_HorizontalScrollBar != null)
            {
                _HorizontalScrollBar.Scroll += new ScrollEventHandler(OnHorizontalScrollBarScroll);
            }

            if (_VerticalScrollBar != null)
            {
                _VerticalScrollBar.Scroll += new ScrollEventHandler(OnVerticalScrollBarScroll);
            }
        }

        /// <summary>
        /// Gets called when the track header ScrollViewer has scrolled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTrackHeaderScrollViewerScrollChanged(Object sender, ScrollChangedEventArgs e)
        {
            // The offset comparison stops the echo: when the track moves the header, the header's
            // event finds the track already at that offset and does nothing more.
            if (_TrackScrollViewer != null && _TrackScrollViewer.VerticalOffset != e.VerticalOffset)
            {
                // Sync vertical scrolling between the track and track header ScrollViewers
                _TrackScrollViewer.ScrollToVerticalOffset(e.VerticalOffset);
            }
        }

        /// <summary>
        /// Gets called when the track ScrollViewer has scrolled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTrackScrollViewerScrollChanged(Object sender, ScrollChangedEventArgs e)
        {
            // Pushes the track's offset to the header without comparing first; the header
            // handler's comparison is what ends the round trip.
            if (_TrackHeaderScrollViewer != null)
            {
                // Sync the track header scroll position with the track's vertical scroll position
                _TrackHeaderScrollViewer.ScrollToVerticalOffset(_TrackScrollViewer.VerticalOffset);
            }

            // The event also bubbles up from the tracks' own ScrollViewers, so the bars are set
            // from the track ScrollViewer itself.
            UpdateScrollBar(_HorizontalScrollBar, _TrackScrollViewer.HorizontalOffset, _TrackScrollViewer.ScrollableWidth, _TrackScrollViewer.ViewportWidth);
            UpdateScrollBar(_VerticalScrollBar, _TrackScrollViewer.VerticalOffset, _TrackScrollViewer.ScrollableHeight, _TrackScrollViewer.ViewportHeight);
        }

        private void OnHorizontalScrollBarScroll(Object sender, ScrollEventArgs e)
        {
            if (_TrackScrollViewer != null)
            {
                _TrackScrollViewer.ScrollToHorizontalOffset(e.NewValue);
            }
        }

        private void OnVerticalScrollBarScroll(Object sender, ScrollEventArgs e)
        {
            if (_TrackScrollViewer != null)
            {
                _TrackScrollViewer.ScrollToVerticalOffset(e.NewValue);
            }
        }
        #endregion

		#region Helper Methods
		private static void UpdateScrollBar(ScrollBar scrollBar, double offset, double scrollable, double viewport)
		{
			if (scrollBar != null)
			{
				scrollBar.Maximum = scrollable;
				scrollBar.ViewportSize = viewport;
				scrollBar.LargeChange = viewport;
				scrollBar.Value = offset;
			}
		}

		/// <summary>
		/// Maps LogicalScale linearly onto minScale..maxScale: 0 gives minScale, 1 gives 10, and
		/// values outside 0..1 extrapolate past those ends.
		/// </summary>
		private void UpdateUIScale()
		{
            //Update the UI Scale
            double minScale = 0.2777777777777778;
            double maxScale = 10.0;
            // Worked example for the 0.5 default: 10 − 0.27778 = 9.72222, times 0.5 = 4.86111,
            // plus 0.27778 gives a UIScale of about 5.13889.
            double newFactor = minScale + (((maxScale - minScale) * LogicalScale));
            UIScale = newFactor;
		}
		#endregion
	}
}
