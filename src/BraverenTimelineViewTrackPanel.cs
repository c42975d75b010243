using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Braveren.AppFramework.WPF
{
    public class BraverenTimelineViewTrackPanel : VirtualizingPanel, IScrollInfo
    {
        //***************************************************************
        //***************************************************************
        // Public Constructors
        //***************************************************************
        //***************************************************************

        #region Constructors

        public BraverenTimelineViewTrackPanel()
        {
            Loaded += this.OnLoaded;
        }

        #endregion Constructors
        //***************************************************************
        //***************************************************************
        // Public Instance Properties
        //***************************************************************
        //***************************************************************

        #region Public Properties

        public double UIScale
        {
            get { return (double) GetValue(UIScaleProperty); }
            set { SetValue(UIScaleProperty, value); }
        }

        public TimeSpan EndTime
        {
            get { return (TimeSpan) GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }

        public int VisibleIndexStart
        {
            get { return _VisibleIndexStart; }
        }

        public int VisibleIndexEnd
        {
            get { return _VisibleIndexEnd; }
        }

        #endregion Public Properties
        //***************************************************************
        //***************************************************************
        // Protected Instance Methods
        //***************************************************************
        //***************************************************************

        #region Protected Methods

        protected override Size MeasureOverride(Size constraint)
        {
            ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);

            if (itemsControl == null || !itemsControl.HasItems)
            {
                return new Size(0, 0);
            }

            var items = itemsControl.Items.Count;
            UIElementCollection children = InternalChildren; // This is the actual collection of real visual children.
            IItemContainerGenerator generator = ItemContainerGenerator;
            var childConstraint = new Size(constraint.Width, double.PositiveInfinity);
            double fullWidthReal = UIScale * EndTime.TotalSeconds; // This is the full width of the scrollable area in real time
            double maxHeight = 0;
            IList ItemsList = itemsControl.Items;

            // The visible range is taken from this measure's viewport, not the one of the measure before
            UpdateScrollData(constraint, _ScrollData.Extent, _ScrollData.Offset);
            CalcVisibleParams( ItemsList );
            int indexRel = VisibleIndexStart;
            int itemIndex = VisibleIndexStart;

            int childrenIndex, arrangeIndexEnd = VisibleIndexEnd;
            GeneratorPosition startPos = generator.GeneratorPositionFromIndex(indexRel);
            childrenIndex = (startPos.Offset == 0) ? startPos.Index : startPos.Index + 1;

            bool newlyRealized;
            UIElement child;
            using (generator.StartAt(startPos, GeneratorDirection.Forward, true))
            {
                while (itemIndex <= arrangeIndexEnd)
                {
                    child = generator.GenerateNext(out newlyRealized) as UIElement;
                    if (newlyRealized)
                    {
                        // Figure out if we need to insert the child at the end or somewhere in the middle
                        if (childrenIndex >= children.Count)
                        {
                            AddInternalChild(child);  // simply add it to the end
                        }
                        else
                        {
                            InsertInternalChild(childrenIndex, child);
                        }
                        generator.PrepareItemContainer(child);
                    }
                    if (!child.IsMeasureValid)
                    {
                        child.Measure(childConstraint);
                    }

                    Size childDesiredSize = child.DesiredSize;
                    maxHeight = Math.Max(maxHeight, childDesiredSize.Height);

                    itemIndex++;
                    childrenIndex++;
                }
            }

            Vector offset = _ScrollData.Offset;
            UpdateScrollData(new Size(constraint.Width, constraint.Height), new Size(fullWidthReal, maxHeight), offset);

            EnsureCleanup(/* delay = */ false);   // Cleans up visuals that have moved off-screen...  This time: Do NOT delay.
 
            // Returns its minimum size: we don't need any more than enough to fit all of our children.
            return new Size(constraint.Width, maxHeight);
        }

        // Arrange children at their desired size:
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            UIElementCollection children = this.InternalChildren;
            int horzCount = children.Count;
            Rect rect = new Rect(arrangeSize);

            double uiScale = this.UIScale;
            double startX = -this._ScrollData.Offset.X;
            rect.Y = -this._ScrollData.Offset.Y;

            for (int i = 0; i < horzCount; ++i)
            {
                if (children[i] is FrameworkElement)
                {
                    FrameworkElement child = (FrameworkElement) children[i];
                    ITimePosition itemInfo = child.DataContext as ITimePosition;
                    if (itemInfo != null)
                    {
                        rect.X = startX + itemInfo.StartTime.TotalSeconds * this.UIScale;
                        rect.Width = (itemInfo.EndTime - itemInfo.StartTime).TotalSeconds * this.UIScale;
                        rect.Height = child.DesiredSize.Height;
                        child.Arrange(rect);
                    }
                }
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
                    RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                    break;
                case NotifyCollectionChangedAction.Move:
                    RemoveInternalChildRange(args.OldPosition.Index, args.ItemUICount);
                    break;
            }
        }

        #endregion Protected Methods
        //***************************************************************
        //***************************************************************
        // Private Instance Methods
        //***************************************************************
        //***************************************************************

        #region Non Public Methods

        void CleanUpUnsusedItems()
        {
            ItemsControl currItems = ItemsControl.GetItemsOwner(this);
            int itemCount = (currItems == null) ? 0 : currItems.Items.Count;
            UIElementCollection children = InternalChildren; // This is the actual collection of real visual children.
            IItemContainerGenerator generator = ItemContainerGenerator;

            int arrangeIndexStart = VisibleIndexStart;
            int arrangeIndexEnd = VisibleIndexEnd;

            // Remove the left overs...  One to the left and one to the right might have some things left of them...
            int childIndex = arrangeIndexStart - 1 - 1;
            while (childIndex > -1)
            {
                GeneratorPosition childGenPos = generator.GeneratorPositionFromIndex(childIndex--);
                if (childGenPos.Offset == 0)
                {
                    generator.Remove(childGenPos, 1);
                    RemoveInternalChildRange(childGenPos.Index, 1);
                }
            }
            childIndex = arrangeIndexEnd + 1 + 1;
            while (childIndex < itemCount)
            {
                GeneratorPosition childGenPos = generator.GeneratorPositionFromIndex(childIndex++);
                if (childGenPos.Offset == 0)
                {
                    generator.Remove(childGenPos, 1);
                    RemoveInternalChildRange(childGenPos.Index, 1);
                }
            }

            _CleanupScheduled = false;
        }

        // ***
        // *** Scrolling implementation
        // ***

        void UpdateScrollData(Size viewport, Size extent, Vector offset)
        {
            if (double.IsInfinity(viewport.Width))
            {
                viewport.Width = 0;
            }

            bool unchanged = true;
            unchanged &= DoubleUtil.AreClose(viewport, _ScrollData.Viewport);
            unchanged &= DoubleUtil.AreClose(extent, _ScrollData.Extent);
            unchanged &= DoubleUtil.AreClose(offset, _ScrollData.Offset);
            if (!unchanged)
            {
                _ScrollData.Viewport = viewport;
                _ScrollData.Extent = extent;
                _ScrollData.Offset = offset;
                OnScrollDataChanged();
            }
        }

        void CalcVisibleParams(IList items)
        {
            if (items == null || items.Count == 0)
            {
                _VisibleIndexStart = _VisibleIndexEnd = -1;
                return;
            }

            double uiScale = this.UIScale;
            TimeSpan startVisibleTime = TimeSpan.FromSeconds(_ScrollData.Offset.X / uiScale);
            TimeSpan endVisibleTime = TimeSpan.FromSeconds((_ScrollData.Offset.X + _ScrollData.Viewport.Width) / uiScale);

            int midPointIndex = -1;

            // Binary search for the start index...
            ITimePosition currITP;
            int indexA = 0;
            int indexB = items.Count - 1;
            while ( indexA <= indexB )
            {
                midPointIndex = indexA + ( (indexB - indexA) >> 1 );
                currITP = (ITimePosition) items[midPointIndex];
                // If n.endTime is less than start...  it's to the left of the start index
                if (currITP.EndTime < startVisibleTime)
                {
                    indexA = midPointIndex + 1;
                }
                // if start- index i's start time is less than start...  it is the first thing that shows up in the viewable region...
                else if (currITP.StartTime <= startVisibleTime)
                {
                    break;
                }
                // otherwise...  it's to the right...
                else
                {
                    indexB = midPointIndex - 1;
                }
            }
            _VisibleIndexStart = midPointIndex;

            // ...And the end index
            if (midPointIndex > -1)
            {
                indexA = _VisibleIndexStart;
                indexB = items.Count - 1;
                while (indexA <= indexB)
                {
                    midPointIndex = indexA + ( (indexB - indexA) >> 1 );
                    currITP = (ITimePosition)items[midPointIndex];
                    // If n.startTime is greater than end...  it's to the right of the start index
                    if (currITP.StartTime > endVisibleTime)
                    {
                        indexB = midPointIndex - 1;
                    }
                    // if start- index i's start time is less than end...  it is the first thing that shows up in the viewable region...
                    else if (currITP.EndTime >= endVisibleTime)
                    {
                        break;
                    }
                    // otherwise...  it's to the left...
                    else
                    {
                        indexA = midPointIndex + 1;
                    }
                }
            }
            _VisibleIndexEnd = midPointIndex;

        }

        void EnsureCleanup(bool delay)
        {
            if (delay)
            {
                bool setNewTimer = true;
                if (_CleanupOperation != null)
                {
                    setNewTimer = _CleanupOperation.Abort();
                    if (setNewTimer)
                        _CleanupOperation = null;
                }
                if (setNewTimer && _CleanupDelay == null)
                {
                    _CleanupDelay = new DispatcherTimer();
                    _CleanupDelay.Tick += this.OnDelayCleanup;
                    _CleanupDelay.Interval = TimeSpan.FromMilliseconds(500);
                    _CleanupDelay.Start();
                }
            }
            else
            {
                // NOTE: we may have to switch to DispatcherPriority.ContextIdle.
                // I see we have a case sometimes where the dispatcher operation gets aborted immediately by ContextIdle...  and never runs again...

                if (_CleanupOperation == null && _CleanupDelay == null)
                    _CleanupOperation = this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(OnCleanUp), /* arg = */ null);
            }
        }

        object OnCleanUp(object args)
        {
            bool success = false;
            try
            {
                success = CleanUp();
            }
            finally
            {
                _CleanupOperation = null;
            }
            if (!success) // We didn't clean up fully because the user is dragging with the mouse.
                EnsureCleanup(/* delay = */ true);
            return null;
        }


        // Cleanup is not done while we're dragging...  so we'll cleanup when the timer elapses...
        void OnDelayCleanup(object sender, EventArgs e)
        {
            bool success = false;
            try
            {
                success = CleanUp();
            }
            finally
            {
                if (success)
                {
                    _CleanupDelay.Stop();
                    _CleanupDelay = null;
                }
            }
        }
    
        // Returns true if was able to clean up...  Could return false if the user is scrolling...

        private bool CleanUp()
        {
            // If we're dragging the mouse...  wait until the timer elapses 
            if (Mouse.LeftButton == MouseButtonState.Pressed)
                return false;

            bool perfectCleanUp = true;

            ItemsControl currItems = ItemsControl.GetItemsOwner(this);
            int itemCount = (currItems == null) ? 0 : currItems.Items.Count;
            UIElementCollection children = InternalChildren; // This is the actual collection of real visual children.
            IItemContainerGenerator generator = ItemContainerGenerator;

            int arrangeIndexStart = VisibleIndexStart;
            int arrangeIndexEnd = VisibleIndexEnd;

            // Remove the left overs...  One to the left and one to the right might have some things left of them...
            int childIndex = arrangeIndexStart - 1 - 1;
            while (childIndex > -1)
            {
                GeneratorPosition childGenPos = generator.GeneratorPositionFromIndex(childIndex--);
                if (childGenPos.Offset == 0)
                {
                    generator.Remove(childGenPos, 1);
                    RemoveInternalChildRange(childGenPos.Index, 1);
                }
            }
            childIndex = arrangeIndexEnd + 1 + 1;
            while (childIndex < itemCount)
            {
                GeneratorPosition childGenPos = generator.GeneratorPositionFromIndex(childIndex++);
                if (childGenPos.Offset == 0)
                {
                    generator.Remove(childGenPos, 1);
                    RemoveInternalChildRange(childGenPos.Index, 1);
                }
            }

            return perfectCleanUp; // We finished cleanly...  If we returned false..  we should do this again...
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            BraverenTimelineView timelineView = VisualTree.FindAssignableParent<BraverenTimelineView>(this);
            if (timelineView != null)
            {
                Binding timeScaleBinding = new Binding("UIScale");
                timeScaleBinding.Source = timelineView;
                timeScaleBinding.Mode = BindingMode.OneWay;
                this.SetBinding(UIScaleProperty, timeScaleBinding);

                Binding endTimeBinding = new Binding("EndTime");
                endTimeBinding.Source = timelineView;
                endTimeBinding.Mode = BindingMode.OneWay;
                this.SetBinding(EndTimeProperty, endTimeBinding);

            }
        }

        #endregion Non Public Methods

        #region IScrollInfo Members

        /// <summary>
        /// Specifies the scroll viewer that owns the scrolling behavior used with panel. 
        /// </summary> 
        public ScrollViewer ScrollOwner
        {
            get
            {
                return _ScrollData.ScrollOwner;
            }

            set
            {
                if (value != _ScrollData.ScrollOwner)
                {
                    _ScrollData.ClearLayout();
                    _ScrollData.ScrollOwner = value;
                    InvalidateMeasure();
                }
            }
        }

        /// <summary>
        /// Height of the viewport that content is visible through. 
        /// </summary>
        public double ViewportHeight
        {
            get
            {
                if (_ScrollData == null)
                {
                    return 0;
                }
                else
                {
                    return _ScrollData.Viewport.Height;
                }
            }
        }

        /// <summary>
        /// Width of the viewport that content is visible through.         
        /// </summary>
        public double ViewportWidth
        {
            get
            {
                if (_ScrollData == null)
                {
                    return 0;
                }
                else
                {
                    return _ScrollData.Viewport.Width;
                }
            }
        }

        /// <summary>
        /// True if content can be scrolled horizontally.         
        /// </summary> 
        [DefaultValue(false)]
        public bool CanHorizontallyScroll
        {
            get
            {
                if (_ScrollData == null)
                {
                    return false;
                }
                else
                {
                    return _ScrollData.AllowHorizontal;
                }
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

        /// <summary>
        /// True if content can be scrolled vertically.         
        /// </summary>
        [DefaultValue(false)]
        public bool CanVerticallyScroll
        {
            get
            {
                if (_ScrollData == null)
                {
                    return false;
                }
                else
                {
                    return _ScrollData.AllowVertical;
                }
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

        /// <summary>
        /// Height of the extent that is greater than the viewport.  Typically you will use ScrollViewer.ExtentHeight instead.         
        /// </summary>
        public double ExtentHeight
        {
            get
            {
                if (_ScrollData == null)
                {
                    return 0;
                }
                else
                {
                    return _ScrollData.Extent.Height;
                }
            }
        }

        public double ExtentWidth
        {
            get
            {
                if (_ScrollData == null)
                {
                    return 0;
                }
                else
                {
                    return _ScrollData.Extent.Width;
                }
            }
        }

        /// <summary>
        /// Horizontal offset from initial content position.  
        /// </summary> 
        public double HorizontalOffset
        {
            get
            {
                if (_ScrollData == null)
                {
                    return 0;
                }
                else
                {
                    return _ScrollData.Offset.X;
                }
            }
        }

        public double VerticalOffset
        {
            get
            {
                if (_ScrollData == null)
                {
                    return 0;
                }
                else
                {
                    return _ScrollData.Offset.Y;
                }
            }
        }

        /// <summary>
        /// Sets the horizontal offset, clamped to the scrollable range, and invalidates the measure when it changes.
        /// </summary>
        /// <param name="offset">New offset position.  Value is in "content" coordinate space, which you can think of as DIPs. </param> 
        public void SetHorizontalOffset(double offset)
        {
            offset = Math.Max(0, Math.Min(offset, _ScrollData.Extent.Width - _ScrollData.Viewport.Width));
            if (!DoubleUtil.AreClose(offset, _ScrollData.Offset.X))
            {
                _ScrollData.Offset.X = offset;
                InvalidateMeasure();
                OnScrollDataChanged();
            }
        }

        public void SetVerticalOffset(double offset)
        {
            offset = Math.Max(0, Math.Min(offset, _ScrollData.Extent.Height - _ScrollData.Viewport.Height));
            if (!DoubleUtil.AreClose(offset, _ScrollData.Offset.Y))
            {
                _ScrollData.Offset.Y = Math.Floor(offset);
                InvalidateMeasure();
                OnScrollDataChanged();
            }
        }

        private void OnScrollDataChanged()
        {
            if (ScrollOwner != null)
            {
                ScrollOwner.InvalidateScrollInfo();
            }
        }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return Rect.Empty;
        }

        public void LineUp()
        {
            SetVerticalOffset(VerticalOffset - 1.0);
        }

        public void LineDown()
        {
            SetVerticalOffset(VerticalOffset + 1.0);
        }

        public void LineLeft()
        {
            return; // NOT SUPPORTED
        }

        public void LineRight()
        {
            return; // NOT SUPPORTED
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
            return; // NOT SUPPORTED
        }

        public void PageRight()
        {
            return; // NOT SUPPORTED
        }

        public void MouseWheelUp()
        {
            SetVerticalOffset(VerticalOffset - SystemParameters.WheelScrollLines * ViewportHeight/10.0 );
        }

        public void MouseWheelDown()
        {
            SetVerticalOffset(VerticalOffset + SystemParameters.WheelScrollLines * ViewportHeight / 10.0 );
        }

        public void MouseWheelLeft()
        {
            return; // NOT SUPPORTED
        }

        public void MouseWheelRight()
        {
            return; // NOT SUPPORTED
        }

        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty UIScaleProperty =
            DependencyProperty.Register("UIScale", typeof (double),
                                        typeof (BraverenTimelineViewTrackPanel), 
                                        new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        
        public static readonly DependencyProperty EndTimeProperty =
            DependencyProperty.Register("EndTime", typeof(TimeSpan),
                                        typeof(BraverenTimelineViewTrackPanel),
                                        new FrameworkPropertyMetadata(new TimeSpan( 1,0,0 ), FrameworkPropertyMetadataOptions.AffectsMeasure));

        #endregion Dependency Properties


        //***************************************************************
        //***************************************************************
        // Private Instance Variables
        //***************************************************************
        //***************************************************************

        #region Private Members

        delegate void CleanUpUnsedItemsDelegate();
        int _VisibleIndexStart;
        int _VisibleIndexEnd;
		ScrollData _ScrollData = new ScrollData();
        DispatcherTimer _CleanupDelay;
        DispatcherOperation _CleanupOperation;
        bool _CleanupScheduled;

        #endregion Private Members
    }
}
