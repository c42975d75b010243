/*
 * Lets WPF elements appear on top of a hosted Win32 child window (the first HwndHost child), which
 * otherwise draws over WPF content. In Popup mode each registered element moves into its own
 * transparent popup window placed over the panel. In Clip mode the elements go into an internal
 * Grid, and holes are cut in the hosted window's region wherever opaque overlay content lies.
 * _Mode records which of these is active, and every rebuild runs TerminateOverlay and then
 * InitializeOverlay. The overlay starts only once the panel is initialized and holds an HwndHost,
 * and arrange or size changes refresh the popup rectangles or the window region.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Braveren.AppFramework;

namespace Braveren.AppFramework.WPF
{
    public class BraverenOverlayPanel : Grid
    {
        /// <summary>
        /// Win32 and GDI entry points for Clip mode: regions are built with CreateRectRgn,
        /// CreateRoundRectRgn and CombineRgn, then given to the hosted window through SetWindowRgn.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool redraw);

        [DllImport("GDI32.dll")]
        private static extern IntPtr CreateRectRgn(int left, int top, int right, int bottom);

        [DllImport("GDI32.dll")]
        private static extern IntPtr CreateRoundRectRgn(int left, int top, int right, int bottom, int widthEllipse, int heightEllipse);

        [DllImport("GDI32.dll")]
        private static extern int CombineRgn(IntPtr dest, IntPtr src1, IntPtr src2, int combineMode);

        [DllImport("gdi32.dll")]
        private static extern IntPtr DeleteObject(IntPtr hGdiObject);

        /// <summary>
        /// Loading starts the overlay and unloading ends it. Size changes redo popup layout or
        /// clipping in whichever mode is active.
        /// </summary>
        public BraverenOverlayPanel()
        {
            Loaded += new RoutedEventHandler(OnLoaded);
            Unloaded += new RoutedEventHandler(OnUnloaded);
            SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
        }

        /// <summary>
        /// Defaults to Automatic. Any change goes through OnOverlayModeChanged, which tears the
        /// overlay down and builds it again in the new mode.
        /// </summary>
        public static readonly DependencyProperty OverlayModeProperty = DependencyProperty.Register("OverlayMode", typeof(BraverenOverlayPanelOverlayMode),
                                                                                                    typeof(BraverenOverlayPanel), new FrameworkPropertyMetadata(BraverenOverlayPanelOverlayMode.Automatic,
                                                                                                                                                            new PropertyChangedCallback(OnOverlayModeChanged)));

        public BraverenOverlayPanelOverlayMode OverlayMode
        {
            get { return (BraverenOverlayPanelOverlayMode)GetValue(OverlayModeProperty); }
            set { SetValue(OverlayModeProperty, value); }
        }

        /// <summary>
        /// Rebuilds the overlay with the same steps as the private UpdateOverlay. It does nothing
        /// before the panel is initialized.
        /// </summary>
        public void UpdateOverLay()
        {
            if (!IsInitialized)
            {
                return;
            }

            TerminateOverlay();
            InitializeOverlay();
        }

        /// <summary>
        /// Off means that no popups and no clipping grid exist. InitializeOverlay acts only from
        /// Off, so a second call without a terminate in between is ignored.
        /// </summary>
        BraverenOverlayPanel.Mode _Mode = BraverenOverlayPanel.Mode.Off;

        void InitializeOverlay()
        {
            if (!IsInitialized || _Mode != Mode.Off)
            {
                return;
            }

            // Without a hosted window there is nothing to overlay. OnVisualChildrenChanged calls
            // this again once an HwndHost is added.
            if (_HwndHost == null)
            {
                return;
            }

            BraverenOverlayPanelOverlayMode mode = OverlayMode;

            // Transparency, or Automatic on Vista or later, selects popups. Clipping, or Automatic
            // on XP, selects region clipping. If neither test holds, _Mode stays Off and no
            // overlay is shown.
            if (mode == BraverenOverlayPanelOverlayMode.Transparency || (mode == BraverenOverlayPanelOverlayMode.Automatic && OSVersionUtil.IsWindowsVistaOrBetter))
            {
                // _Mode is set before InitializePopup because UpdatePopupLayout, which runs inside
                // it, returns early unless the mode is Popup.
                _Mode = Mode.Popup;
                InitializePopup();
            }
            else if (mode == BraverenOverlayPanelOverlayMode.Clipping || (mode == BraverenOverlayPanelOverlayMode.Automatic && OSVersionUtil.IsWindowsXP))
            {
                _Mode = Mode.Clip;
                InitializeClipping();
            }
        }

        /// <summary>
        /// Undoes whichever strategy is active, then resets _Mode to Off so that the next
        /// InitializeOverlay can run.
        /// </summary>
        void TerminateOverlay()
        {
            if (_Mode == Mode.Off)
            {
                return;
            }

            if (_Mode == Mode.Popup)
            {
                TerminatePopup();
            }
            else if (_Mode == Mode.Clip)
            {
                TerminateClipping();
            }

            _Mode = Mode.Off;
        }

        void UpdateOverlay()
        {
            if (!IsInitialized)
            {
                return;
            }

            TerminateOverlay();
            InitializeOverlay();
        }

        /// <summary>
        /// Adding an element twice replaces its layout. The rebuild puts the element into the
        /// active strategy, and before initialization the element is simply kept until the overlay
        /// starts.
        /// </summary>
        public void AddOverlayElement(FrameworkElement element, LayoutInformation layout)
        {
            if (_OverlayElements.ContainsKey(element))
            {
                _OverlayElements[element] = layout;
            }
            else
            {
                _OverlayElements.Add(element, layout);
            }

            UpdateOverlay();
        }

        public void RemoveOverlayElement(FrameworkElement element)
        {
            if (_OverlayElements.ContainsKey(element))
            {
                // The overlay is terminated while the element is still registered, so its popup or
                // clipping grid lets go of it and its layout is reset. It is rebuilt only if it
                // was active before.
                bool updateRequired = _Mode != Mode.Off;

                TerminateOverlay();

                _OverlayElements.Remove(element);

                if (updateRequired)
                {
                    InitializeOverlay();
                }
            }
        }

        /// <summary>
        /// Static property callback that forwards to the instance handler of the panel whose
        /// OverlayMode changed.
        /// </summary>
        static void OnOverlayModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((BraverenOverlayPanel)sender).OnOverlayModeChanged(e);
        }

        void OnOverlayModeChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateOverlay();
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            InitializeOverlay();
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            TerminateOverlay();
        }

        /// <summary>
        /// Popups are separate top-level windows and do not follow the owner window when it moves.
        /// Each one is therefore moved to its stored offset, converted to screen coordinates.
        /// </summary>
        void OnWindowLocationChanged(object sender, EventArgs e)
        {
            if (IsVisible && _Mode == Mode.Popup)
            {
                foreach (OverlayPopup popup in _OverlayElementPopups.Values)
                {
                    // The offsets are device-independent; PointToScreen gives the device pixels SetWindowPos takes
                    Point offset = PointToScreen(new Point(popup.HorizontalOffset, popup.VerticalOffset));
                    popup.SetPosition(offset);
                }
            }
        }

        /// <summary>
        /// After the base Grid arranges its children, the popup rectangles or the window region are
        /// recomputed so the overlay matches the new layout.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            Size size = base.ArrangeOverride(arrangeSize);

            if (_Mode == Mode.Popup)
            {
                UpdatePopupLayout();
            }
            else if (_Mode == Mode.Clip)
            {
                UpdateClipping();
            }

            return size;
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_Mode == Mode.Popup)
            {
                UpdatePopupLayout();
            }
            else if (_Mode == Mode.Clip)
            {
                UpdateClipping();
            }
        }

        /// <summary>
        /// Only the first HwndHost added is tracked, and later ones are ignored while one is held.
        /// When that host is removed, the overlay ends before the reference is cleared, so
        /// TerminateClipping can still reset the host's region.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            if (visualAdded != null)
            {
                HwndHost hwndHost = visualAdded as HwndHost;

                if (hwndHost != null && _HwndHost == null)
                {
                    _HwndHost = hwndHost;
                    InitializeOverlay();
                }
            }
            else if (visualRemoved != null && visualRemoved == _HwndHost)
            {
                TerminateOverlay();
                _HwndHost = null;
            }
        }

        HwndHost _HwndHost;
        /// <summary>
        /// The window whose LocationChanged event moves the popups. It is set and subscribed only
        /// in Popup mode.
        /// </summary>
        Window _Window;

        enum Mode
        {
            Off,
            Clip,
            Popup
        }

        /// <summary>
        /// The registered elements and their layout, kept across mode changes. The popup dictionary
        /// below is filled only in Popup mode and uses the same keys.
        /// </summary>
        Dictionary<FrameworkElement, LayoutInformation> _OverlayElements = new Dictionary<FrameworkElement, LayoutInformation>();
        Dictionary<FrameworkElement, OverlayPopup> _OverlayElementPopups = new Dictionary<FrameworkElement, OverlayPopup>();

        #region Popup
        delegate void SimpleDelegate();

        /// <summary>
        /// Each element is measured against the panel size and wrapped in a transparent popup
        /// placed relative to the panel. The popup is then added as a child of this Grid.
        /// </summary>
        void InitializePopup()
        {
            Size size = new Size(ActualWidth, ActualHeight);

            foreach (FrameworkElement element in _OverlayElements.Keys)
            {
                element.Measure(size);

                OverlayPopup popup = new OverlayPopup();
                popup.AllowsTransparency = true;
                popup.PlacementTarget = this;
                popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
                popup.Child = element;

                Children.Add(popup);
                _OverlayElementPopups.Add(element, popup);
            }

            // Sizes and offsets are set before the popups open, so they first appear in place.
            UpdatePopupLayout();

            foreach (OverlayPopup popup in _OverlayElementPopups.Values)
            {
                popup.IsOpen = true;
            }

            // A second layout pass is queued at Background priority so it runs after pending
            // layout work, once ActualWidth and ActualHeight have settled.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new SimpleDelegate(UpdatePopupLayout));

            if (_Window == null)
            {
                _Window = Window.GetWindow(this);

                if (_Window != null)
                {
                    _Window.LocationChanged += new EventHandler(OnWindowLocationChanged);
                }
            }
        }

        /// <summary>
        /// A new handler for the same method and target is equal to the one subscribed, so the
        /// subscription is removed. Each child is detached before its popup closes, so the element
        /// can be parented again by the clipping grid or a later rebuild.
        /// </summary>
        void TerminatePopup()
        {
            if (_Window != null)
            {
                _Window.LocationChanged -= new EventHandler(OnWindowLocationChanged);
                _Window = null;
            }

            foreach (FrameworkElement element in _OverlayElementPopups.Keys)
            {
                OverlayPopup popup = _OverlayElementPopups[element];
                popup.Child = null;
                popup.IsOpen = false;
                Children.Remove(popup);
                element.InvalidateMeasure();
                element.InvalidateArrange();
            }

            _OverlayElementPopups.Clear();
        }

        /// <summary>
        /// Sizes and places each popup from the element's layout information.
        /// </summary>
        void UpdatePopupLayout()
        {
            // The call queued by InitializePopup may run after the popups are gone
            if (_Mode != Mode.Popup)
            {
                return;
            }

            // This subscribes to LocationChanged here too, in case no window could be found when
            // InitializePopup ran.
            if (_Window == null)
            {
                _Window = Window.GetWindow(this);

                if (_Window != null)
                {
                    _Window.LocationChanged += new EventHandler(OnWindowLocationChanged);
                }
            }

            Size size = new Size(ActualWidth, ActualHeight);

            foreach (FrameworkElement element in _OverlayElements.Keys)
            {
                LayoutInformation layoutInformation = _OverlayElements[element];

                // In Popup mode every registered element has a popup, because InitializePopup
                // creates one per key and each add or remove rebuilds the overlay. Without that,
                // this indexer would throw.
                OverlayPopup popup = _OverlayElementPopups[element];

                element.Measure(size);

                Rect rect = CalcLayoutRect(size, element, layoutInformation.Margin, layoutInformation.HorizontalAlignment, layoutInformation.VerticalAlignment);

                // An element lying wholly outside the panel gets a popup of zero size, and its
                // offsets keep their previous values.
                if (rect.IsEmpty)
                {
                    popup.Width = 0;
                    popup.Height = 0;
                }
                else
                {
                    popup.Width = rect.Width;
                    popup.Height = rect.Height;
                    popup.HorizontalOffset = rect.X;
                    popup.VerticalOffset = rect.Y;
                }
            }
        }

        /// <summary>
        /// Example for a panel 400 wide with margins Left 10 and Right 30. An explicit Width of 100
        /// gives X = 200 + (10 - 30) - 50 = 130 when centred or stretched, and 400 - 30 - 100 = 270
        /// when right-aligned. Stretch without a Width gives width 360 at X = 10.
        /// </summary>
        Rect CalcLayoutRect(Size size, FrameworkElement element, Thickness margin, HorizontalAlignment hAlign, VerticalAlignment vAlign)
        {
            // bug in popup sizing code causes a crash when alignment = stretch and the size > screen
            Rect layoutRect = new Rect();

            double halfWidth = size.Width / 2;
            // An unset Width is NaN, and Math.Min returns NaN for it, so the desired-size branch
            // is taken. An explicit Stretch is placed like Center.
            double width = Math.Min(element.Width, size.Width);

            if (!double.IsNaN(width))
            {
                layoutRect.Width = width;

                switch (hAlign)
                {
                    case HorizontalAlignment.Center:
                    case HorizontalAlignment.Stretch:
                        layoutRect.X = halfWidth + (margin.Left - margin.Right) - (width / 2);
                        break;
                    case HorizontalAlignment.Left:
                        layoutRect.X = margin.Left;
                        break;
                    case HorizontalAlignment.Right:
                        layoutRect.X = size.Width - margin.Right - layoutRect.Width;
                        break;
                }
            }
            else
            {
                double desiredWidth = element.DesiredSize.Width;

                switch (hAlign)
                {
                    case HorizontalAlignment.Stretch:
                        layoutRect.Width = Math.Max(0, size.Width - margin.Left - margin.Right);
                        layoutRect.X = margin.Left;
                        break;
                    case HorizontalAlignment.Center:
                        layoutRect.Width = desiredWidth;
                        // Without an explicit width, centring uses half the desired width around
                        // the panel midpoint, and the margins are not applied.
                        layoutRect.X = halfWidth - (desiredWidth / 2);
                        break;
                    case HorizontalAlignment.Left:
                        layoutRect.Width = desiredWidth;
                        layoutRect.X = margin.Left;
                        break;
                    case HorizontalAlignment.Right:
                        layoutRect.Width = desiredWidth;
                        layoutRect.X = size.Width - margin.Right - desiredWidth;
                        break;
                }
            }

            double halfHeight = size.Height / 2;
            double height = Math.Min(element.Height, size.Height);

            if (!double.IsNaN(height))
            {
                layoutRect.Height = height;

                switch (vAlign)
                {
                    case VerticalAlignment.Center:
                    case VerticalAlignment.Stretch:
                        layoutRect.Y = halfHeight + (margin.Top - margin.Bottom) - (height / 2);
                        break;
                    case VerticalAlignment.Top:
                        layoutRect.Y = margin.Top;
                        break;
                    case VerticalAlignment.Bottom:
                        layoutRect.Y = size.Height - margin.Bottom - layoutRect.Height;
                        break;
                }
            }
            else
            {
                double desiredHeight = element.DesiredSize.Height;

                switch (vAlign)
                {
                    case VerticalAlignment.Stretch:
                        layoutRect.Height = Math.Max(0, size.Height - margin.Top - margin.Bottom);
                        layoutRect.Y = margin.Top;
                        break;
                    case VerticalAlignment.Center:
                        layoutRect.Height = desiredHeight;
                        layoutRect.Y = halfHeight - (desiredHeight / 2);
                        break;
                    case VerticalAlignment.Top:
                        layoutRect.Height = desiredHeight;
                        layoutRect.Y = margin.Top;
                        break;
                    case VerticalAlignment.Bottom:
                        layoutRect.Height = desiredHeight;
                        layoutRect.Y = size.Height - margin.Bottom - desiredHeight;
                        break;
                }
            }

            // A rectangle partly outside the panel is trimmed to it. One wholly outside becomes
            // Rect.Empty, which UpdatePopupLayout turns into a zero-size popup.
            layoutRect = Rect.Intersect(layoutRect, new Rect(size));

            return layoutRect;
        }
        #endregion

        #region Clipping
        /// <summary>
        /// The elements take their margin and alignment from the layout information and share one
        /// Grid inside this panel, so normal WPF layout places them. UpdateClipping then cuts the
        /// hosted window around them during arrange.
        /// </summary>
        void InitializeClipping()
        {
            _ClippingLayoutGrid = new Grid();

            foreach (FrameworkElement element in _OverlayElements.Keys)
            {
                LayoutInformation layoutInformation = _OverlayElements[element];
                element.Margin = layoutInformation.Margin;
                element.HorizontalAlignment = layoutInformation.HorizontalAlignment;
                element.VerticalAlignment = layoutInformation.VerticalAlignment;
                _ClippingLayoutGrid.Children.Add(element);
            }

            Children.Add(_ClippingLayoutGrid);
        }

        void TerminateClipping()
        {
            if (_HwndHost != null)
            {
                // A zero region handle removes the window region, so the hosted window is shown
                // whole again.
                SetWindowRgn(_HwndHost.Handle, IntPtr.Zero, true);
            }

            if (_ClippingLayoutGrid != null)
            {
                Children.Remove(_ClippingLayoutGrid);

                // The elements are removed from the grid before their margin and alignment are
                // reset to Grid defaults, which leaves them free for Popup mode or re-adding.
                _ClippingLayoutGrid.Children.Clear();
                _ClippingLayoutGrid = null;

                foreach (FrameworkElement element in _OverlayElements.Keys)
                {
                    element.Margin = new Thickness(0);
                    element.HorizontalAlignment = HorizontalAlignment.Stretch;
                    element.VerticalAlignment = VerticalAlignment.Stretch;

                    element.InvalidateMeasure();
                    element.InvalidateArrange();
                }
            }
        }

        /// <summary>
        /// Starts from a rectangle covering the whole panel in device pixels, for example 600 by
        /// 450 for a 400 by 300 panel at 150% scaling. The opaque overlay areas are XORed out of
        /// it, and the result is given to the hosted window. Once SetWindowRgn succeeds, the system
        /// owns the region, so it is not deleted here.
        /// </summary>
        void UpdateClipping()
        {
            if (_HwndHost != null)
            {
                PresentationSource presentationSource = PresentationSource.FromVisual(this);

                // A panel that is not yet shown in a window has no device transform, so clipping
                // is skipped.
                if (presentationSource == null)
                {
                    return;
                }

                System.Windows.Media.Matrix matrix = presentationSource.CompositionTarget.TransformToDevice;

                // determine the clip rectangle max
                Point point = matrix.Transform(new Point(ActualWidth, ActualHeight));
                IntPtr region = CreateRectRgn(0, 0, (int)point.X, (int)point.Y);

                UpdateClipping(region, matrix, _ClippingLayoutGrid);

                SetWindowRgn(_HwndHost.Handle, region, true);
            }
        }

        /// <summary>
        /// Walks the overlay tree. A Panel or Border whose background is null or
        /// Brushes.Transparent is looked through to its visible children, and anything else cuts
        /// out its whole bounding box. The comparison is by reference, so another transparent brush
        /// instance counts as opaque.
        /// </summary>
        void UpdateClipping(IntPtr fullRgn, System.Windows.Media.Matrix matrix, FrameworkElement element)
        {
            if (element == null)
            {
                return;
            }

            if (element is Panel)
            {
                Panel panel = element as Panel;
                Brush background = panel.Background;

                if (background == null || background == Brushes.Transparent)
                {
                    foreach (FrameworkElement child in panel.Children)
                    {
                        if (child.Visibility == Visibility.Visible)
                        {
                            UpdateClipping(fullRgn, matrix, child);
                        }
                    }
                }
                else
                {
                    // create a clip region

                    CombineRegions(fullRgn, matrix, panel, 0);
                }
            }
            else if (element is Border)
            {
                Border border = element as Border;
                Brush background = border.Background;
                if (background == null || background == Brushes.Transparent)
                {
                    // A Border child that is not a FrameworkElement arrives as null and adds
                    // nothing.
                    UpdateClipping(fullRgn, matrix, border.Child as FrameworkElement);
                }
                else
                {
                    // create a clip region
                    CombineRegions(fullRgn, matrix, border, (int)Math.Round(border.CornerRadius.TopLeft));
                }
            }
            else
            {
                // Any other element, such as a control, cuts out its full rectangle even if parts
                // of it are transparent.
                CombineRegions(fullRgn, matrix, element, 0);
            }
        }

        /// <summary>
        /// The element's corners are translated into panel coordinates and then into device pixels,
        /// and rounded half away from zero. Right and bottom get one more pixel because GDI
        /// rectangle regions exclude those edges: at scale 1, an element at 10,20 sized 100 by 50
        /// gives 10,20,111,71.
        /// </summary>
        void CombineRegions(IntPtr fullRgn, System.Windows.Media.Matrix matrix, FrameworkElement element, int radius)
        {
            Point topLeft = matrix.Transform(element.TranslatePoint(new Point(0, 0), this));
            Point bottomRight = matrix.Transform(element.TranslatePoint(new Point(element.ActualWidth, element.ActualHeight), this));

            int left = (int)Math.Round(topLeft.X, MidpointRounding.AwayFromZero);
            int top = (int)Math.Round(topLeft.Y, MidpointRounding.AwayFromZero);
            int right = (int)Math.Round(bottomRight.X, MidpointRounding.AwayFromZero) + 1;
            int bottom = (int)Math.Round(bottomRight.Y, MidpointRounding.AwayFromZero) + 1;

            IntPtr rgn;

            if (radius == 0)
            {
                rgn = CreateRectRgn(left, top, right, bottom);
            }
            else
            {
                // CreateRoundRectRgn takes the ellipse width and height, so the corner radius is
                // doubled and then scaled. For example, radius 4 at 125% becomes 8 and then 10
                // device pixels.
                radius *= 2;
                Point size = matrix.Transform(new Point(radius, radius));
                rgn = CreateRoundRectRgn(left, top, right, bottom, (int)size.X, (int)size.Y);
            }

            // The XOR removes the element's area from the region the hosted window paints, leaving
            // a hole through which the WPF content shows.
            CombineRgn(fullRgn, fullRgn, rgn, 4); // RGN_XOR

            // CombineRgn writes its result into fullRgn, so the temporary region is freed here.
            DeleteObject(rgn);
        }

        Grid _ClippingLayoutGrid;
        #endregion
    }

    /// <summary>
    /// A Popup that exposes its own window handle, so it can be moved and sized directly with
    /// SetWindowPos in device pixels without WPF placing it again.
    /// </summary>
    class OverlayPopup : Popup
    {
        const int SWP_NOSIZE = 0x0001;
        const int SWP_NOMOVE = 0x0002;
        const int SWP_NOZORDER = 0x0004;
        const int SWP_NOACTIVATE = 0x0010;

        MethodInfo _repositionMethodInfo;

        [DllImport("user32")]
        static extern int SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int cx, int cy, int wFlags);

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);

            // avoid moving the popup in the Z order when this call is made
            // it causes the popup to appear on top of the Windows system taskbar
            PresentationSource source = PresentationSource.FromVisual(Child);
            // The device transform captured here is the one SetSize uses. Before the popup first
            // opens, the identity matrix applies.
            _Transform = source.CompositionTarget.TransformToDevice;
            IntPtr hwnd = ((HwndSource)source).Handle;
            SetWindowPos(hwnd, new IntPtr(-2), 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE);
        }

        /// <summary>
        /// Looks up a non-public instance method named Reposition on the runtime type and caches
        /// it. If the lookup returns null, the call is skipped.
        /// </summary>
        public void UpdatePosition()
        {
            if (_repositionMethodInfo == null)
            {
                _repositionMethodInfo = GetType().GetMethod("Reposition", BindingFlags.NonPublic | BindingFlags.Instance);
            }

            if (_repositionMethodInfo != null)
            {
                _repositionMethodInfo.Invoke(this, null);
            }
        }

        /// <summary>
        /// Expects screen coordinates in device pixels, which are truncated to whole pixels. It
        /// does nothing until the popup has a window.
        /// </summary>
        public void SetPosition(Point pos)
        {
            IntPtr hwnd = HWnd;

            if (hwnd != IntPtr.Zero)
            {
                SetWindowPos(hwnd, IntPtr.Zero, (int)pos.X, (int)pos.Y, 0, 0, SWP_NOZORDER | SWP_NOSIZE | SWP_NOACTIVATE);
            }
        }

        public void SetSize(Size size)
        {
            IntPtr hwnd = HWnd;

            if (hwnd != IntPtr.Zero)
            {
                // Converts from device-independent units, for example 200 by 100 at 150% scaling
                // becomes 300 by 150 pixels.
                Point phySize = _Transform.Transform(new Point(size.Width, size.Height));
                SetWindowPos(hwnd, IntPtr.Zero, 0, 0, (int)phySize.X, (int)phySize.Y, SWP_NOMOVE | SWP_NOZORDER | SWP_NOACTIVATE);
            }
        }

        /// <summary>
        /// Resolved from the child's presentation source and cached once it is non-zero. It stays
        /// zero until the child is shown in the popup's window.
        /// </summary>
        IntPtr HWnd
        {
            get
            {
                if (_HWnd == IntPtr.Zero)
                {
                    HwndSource source = PresentationSource.FromVisual(Child) as HwndSource;

                    if (source != null)
                    {
                        _HWnd = source.Handle;
                    }
                }

                return _HWnd;
            }
        }

        IntPtr _HWnd = IntPtr.Zero;
        System.Windows.Media.Matrix _Transform = System.Windows.Media.Matrix.Identity;
    }
}
