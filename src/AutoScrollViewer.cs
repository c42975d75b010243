using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Braveren.AppFramework.WPF
{
    public class AutoScrollViewer : ScrollViewer
    {
        /// <summary>
        /// Constructs a new AutoScrollViewer.
        /// </summary>
        public AutoScrollViewer()
            : base()
        {
            this.AllowDrop = true;
            this.ResetAutoScroll();
            this._scrollResetTimer = new DispatcherTimer(
                    new TimeSpan(0, 0, 1), DispatcherPriority.Send, ResetTimerEvent, this.Dispatcher);
            this._scrollResetTimer.Stop();
        }

        /// <summary>
        /// Resets the auto scroll timer every second if no drag over event occured. This is used in 
        /// case, when the cursor leaves the AutoScrollViewer, to have the view still continuously 
        /// scrolled.
        /// </summary>
        private void ResetTimerEvent(object sender, EventArgs e)
        {
            if (this._timerReset)
            {
                this.ResetAutoScroll();
                this._scrollResetTimer.Stop();
                this._timerReset = false;
            }
            else
                this._timerReset = true;
        }

        int _autoScrollTicks;
        bool _timerReset;
        DispatcherTimer _scrollResetTimer;

        /// <summary>
        /// The amount of drag over events needed until the scrolling is started. This is to be used, when
        /// the dependend process is slow and the scrolling would not be smooth enough.
        /// </summary>
        public int ScrollDelay
        {
            get { return (int)GetValue(ScrollDelayProperty); }
            set { SetValue(ScrollDelayProperty, value); }
        }
        public static readonly DependencyProperty ScrollDelayProperty =
                DependencyProperty.Register("ScrollDelay", typeof(int), typeof(AutoScrollViewer),
                                            new UIPropertyMetadata(10));

        /// <summary>
        /// The height in pixels of the areas at the top and bottom edge in which a drag over scrolls.
        /// </summary>
        public double DropScrollRange
        {
            get { return (double)GetValue(DropScrollRangeProperty); }
            set { SetValue(DropScrollRangeProperty, value); }
        }
        public static readonly DependencyProperty DropScrollRangeProperty =
                DependencyProperty.Register("DropScrollRange", typeof(double), typeof(AutoScrollViewer),
                                            new UIPropertyMetadata(10.0));

        /// <summary>
        /// Normally 1. Decrease if it is to fast.
        /// </summary>
        public double DropScrollPixels
        {
            get { return (double)GetValue(DropScrollPixelsProperty); }
            set { SetValue(DropScrollPixelsProperty, value); }
        }
        public static readonly DependencyProperty DropScrollPixelsProperty =
                DependencyProperty.Register("DropScrollPixels", typeof(double), typeof(AutoScrollViewer),
                                            new UIPropertyMetadata(1.0));

        /// <summary>
        /// Scrolls up the given number of pixels.
        /// </summary>
        public void PixelUp(double pixels)
        {
            this.Presenter.SetVerticalOffset(this.Presenter.VerticalOffset - pixels);
        }

        /// <summary>
        /// Scrolls down the given number of pixels
        /// </summary>
        public void PixelDown(double pixels)
        {
            this.Presenter.SetVerticalOffset(this.Presenter.VerticalOffset + pixels);
        }

        // The ScrollContentPresenter, or with content scrolling the panel that scrolls itself
        IScrollInfo Presenter
        {
            get
            {
                return this.ScrollInfo;
            }
        }

        /// <summary>
        ///  Calculates and returns the number of pixels to scroll. (To be placed in drag over events)
        /// </summary>
        private double GetScrollPixels()
        {
            double scrollPixels = 0;
            if (this._autoScrollTicks > 0)
                scrollPixels = this.DropScrollPixels * this._autoScrollTicks;
            this._autoScrollTicks++;
            return scrollPixels;
        }
        
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            if (this._autoScrollTicks <= 0)
            {
                this._autoScrollTicks++;
                return;
            }
            this._timerReset = false;
            if (!this._scrollResetTimer.IsEnabled)
                this._scrollResetTimer.Start();
            double y = e.GetPosition(this).Y;
            if (y < DropScrollRange) // scroll up
            {
                PixelUp(GetScrollPixels());
            }
            else if (y > ActualHeight - DropScrollRange) // scroll down
            {
                PixelDown(GetScrollPixels());
            }
            else
            {
                this.ResetAutoScroll();
            }
        }

        private void ResetAutoScroll()
        {
            this._autoScrollTicks = - this.ScrollDelay;
        }
    }
}
