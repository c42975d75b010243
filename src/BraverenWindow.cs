/*
 * A WPF window that can draw its own frame. When CustomWindowStyle is not System and
 * ForceWindowStyleSystem is off, it replaces the Win32 style bits and clips the native window to a
 * rounded region built from CornerRadius. It also handles resizing and moving itself, by
 * hit-testing the mouse against a stroke of the same outline and sending system commands.
 * UpdateWindowRegion keeps the native region and the hit-test geometry in step and reruns on size,
 * corner radius and NoClipOnMaximized changes, but does nothing until OnSourceInitialized has
 * stored the HwndSource. A message hook lets subclasses constrain sizes during a drag, and named
 * windows can save and restore bounds and state through ISettings.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    [System.Windows.TemplatePart(Name = "PART_WindowCaption", Type = typeof(WindowCaption))]
    public class BraverenWindow : Window
    {

        // Constructors
        public BraverenWindow()
        {
            // The static flag is copied once, at construction, so changing ForceSystemWindow later
            // affects only windows created afterwards.
            ForceWindowStyleSystem = ForceSystemWindow;
        }

        /// <summary>
        /// The property fields declared at the end of the class have no initializers, so this
        /// static constructor is where they get their values. CustomWindowStyle defaults to System,
        /// so the custom frame is off unless a window sets another style.
        /// </summary>
        static BraverenWindow()
        {
            // CustomWindowStyle
            CustomWindowStyleProperty = DependencyProperty.Register("CustomWindowStyle",
                typeof(CustomWindowStyle), typeof(BraverenWindow),
                new FrameworkPropertyMetadata(CustomWindowStyle.System,
                                              FrameworkPropertyMetadataOptions.AffectsMeasure |
                                              FrameworkPropertyMetadataOptions.AffectsArrange));

            // ForceWindowStyleSystem
            ForceWindowStyleSystemPropertyKey = DependencyProperty.RegisterReadOnly("ForceWindowStyleSystem",
                typeof(bool), typeof(BraverenWindow),
                new FrameworkPropertyMetadata(false));
            // The public property is taken from the private key, so outside code can read
            // ForceWindowStyleSystem but only this class can write it.
            ForceWindowStyleSystemProperty = ForceWindowStyleSystemPropertyKey.DependencyProperty;

            // CornerRadius
            CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(BraverenWindow),
                new FrameworkPropertyMetadata(new CornerRadius(0), FrameworkPropertyMetadataOptions.AffectsMeasure |
                                              FrameworkPropertyMetadataOptions.AffectsArrange,
                                              new PropertyChangedCallback(OnCornerRadiusChanged)));

            // Makes WPF look up a theme style keyed by this type rather than by Window, which is
            // where the template with PART_WindowCaption is expected to come from.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BraverenWindow), new FrameworkPropertyMetadata(typeof(BraverenWindow)));
        }

        // Public static properties
        public static bool ForceSystemWindow { get { return s_ForceSystemWindow; } set { s_ForceSystemWindow = value; } }

        // Public properties
        [Category("Behavior")]
        public WindowRestoreMode WindowRestoreMode { get { return m_WindowRestoreMode; } set { m_WindowRestoreMode = value; } }

        [Category("Appearance"),
         DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CustomWindowStyle CustomWindowStyle { get { return (CustomWindowStyle)GetValue(CustomWindowStyleProperty); } set { SetValue(CustomWindowStyleProperty, value); } }

        /// <summary>
        /// The private setter writes through the key, because a read-only dependency property
        /// cannot be set through its public identifier.
        /// </summary>
        public bool ForceWindowStyleSystem { get { return (bool)GetValue(ForceWindowStyleSystemProperty); } private set { SetValue(ForceWindowStyleSystemPropertyKey, value); } }

        [Description("Sets the corner radius."), Category("Appearance")]
        public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }

        [Category("Behavior")]
        public bool NoClipOnMaximized { get { return m_NoClipOnMaximized; } set { if (m_NoClipOnMaximized != value) { m_NoClipOnMaximized = value; UpdateWindowRegion(); } } }

        public WindowCaption WindowCaption { get { return m_WindowCaption; } }

        /// <summary>
        /// The getter reports the content's ActualWidth and ActualHeight, or Size.Empty when
        /// Content is not a FrameworkElement. The setter grows or shrinks the window by the
        /// difference, so the frame keeps its size. For example, content of 300x200 set to 400x250
        /// adds 100 to Width and 50 to Height.
        /// </summary>
        public Size ContentSize { get { FrameworkElement fe = Content as FrameworkElement; return fe != null ? new Size(fe.ActualWidth, fe.ActualHeight) : System.Windows.Size.Empty; } set { var contentSize = ContentSize; if (contentSize != value) { Width += value.Width - contentSize.Width; Height += value.Height - contentSize.Height; } } }

        /// <summary>
        /// Reports how far the content sits from each window edge.
        /// </summary>
        public Thickness WindowFrameThickness
        {
            get
            {
                // With the system frame, the sides and bottom get the system border width, and the
                // top also gets the caption height.
                if (IsWindowStyleSystem)
                {
                    double borderWidth = SystemParameters.BorderWidth;
                    return new Thickness(borderWidth, borderWidth + SystemParameters.CaptionHeight, borderWidth, borderWidth);
                }

                // Only the first logical child is measured. For a child at (5,30) that renders
                // 390x265 inside a 400x300 window, the result is (5,30,5,5). With no child, or a
                // child that is not a UIElement, the result is zero on all sides.
                var it = LogicalChildren;
                if (it.MoveNext())
                {
                    UIElement el = it.Current as UIElement;
                    if (el != null)
                    {
                        var leftTop = el.TranslatePoint(new Point(0, 0), this);
                        var rightBottom = el.TranslatePoint(new Point(el.RenderSize.Width, el.RenderSize.Height), this);
                        return new Thickness(leftTop.X, leftTop.Y, ActualWidth - rightBottom.X, ActualHeight - rightBottom.Y);
                    }
                }
                return new Thickness(0);
            }
        }

        /// <summary>
        /// Starts a system-managed resize only when the custom frame is active, the left button is
        /// down and the pointer is over a resize band. Returns true when a resize ran, so callers
        /// know not to start a move instead.
        /// </summary>
        public bool DragResize()
        {
            if (!IsWindowStyleSystem && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                ResizeAction resizeAction = GetResizeAction();
                if (resizeAction != ResizeAction.None)
                {
                    DragResize(resizeAction);
                    return true;
                }
            }
            return false;
        }

        // Event Handlers
        private static void OnCornerRadiusChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BraverenWindow)sender).OnCornerRadiusChanged(e);
        }

        // Private members
        private string SettingsPath { get { return string.Format("{0}_{1}", GetType().Name, Name); } }

        /// <summary>
        /// Every custom-frame path checks this first: either the static force flag or the System
        /// style switches off all region, cursor and resize handling.
        /// </summary>
        private bool IsWindowStyleSystem { get { return ForceWindowStyleSystem || CustomWindowStyle == CustomWindowStyle.System; } }

        void OnCornerRadiusChanged(DependencyPropertyChangedEventArgs e)
        {
            var cr = (CornerRadius)e.NewValue;
            // The uniform flag lets UpdateWindowRegion choose a single rounded-rectangle region
            // over building a path corner by corner.
            m_UniformCornerRadius = cr.TopLeft == cr.TopRight && cr.TopLeft == cr.BottomLeft && cr.TopLeft == cr.BottomRight;
            UpdateWindowRegion();
        }

        // Protected Methods
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // In the designer, nothing is read from the settings.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            var restoreMode = WindowRestoreMode;
            // A name is required because SettingsPath builds the storage key from the type name
            // and Name, such as "MainWindow_main", so unnamed windows would share one key.
            if (restoreMode != WindowRestoreMode.None && Name != null && !string.IsNullOrEmpty(Name))
            {
                ISettings settings = PublicInterface.Get<ISettings>();
                if (settings != null)
                {
                    // The stored object is cast directly to WindowRestoreInfo below, so a
                    // different type stored under this key throws InvalidCastException.
                    object info = settings.ReadObjectBin<object>(SettingsPath, "RestoreInfo", null);
                    if (info != null)
                    {
                        // Starts from the current bounds, so any part the restore mode leaves out
                        // keeps the values from XAML or code.
                        Rect bounds = new Rect(Left, Top, Width, Height);
                        WindowRestoreInfo restoreInfo = (WindowRestoreInfo)info;
                        // Empty saved bounds, which RestoreBounds can produce, are not applied at
                        // all, and in that case the saved state is not applied either.
                        if (!restoreInfo.Bounds.IsEmpty)
                        {
                            // WindowRestoreMode is used as bit flags. With Location and State set,
                            // the saved position and state are used but the XAML width and height
                            // are kept.
                            if ((restoreMode & WindowRestoreMode.Location) != WindowRestoreMode.None)
                            {
                                bounds.X = restoreInfo.Bounds.Left;
                                bounds.Y = restoreInfo.Bounds.Top;
                            }

                            if ((restoreMode & WindowRestoreMode.Size) != WindowRestoreMode.None)
                            {
                                bounds.Width = restoreInfo.Bounds.Width;
                                bounds.Height = restoreInfo.Bounds.Height;
                            }

                            // The merged rectangle goes through
                            // VisualObjectAlign.FitToScreenBounds before any of its four values
                            // are assigned to the window.
                            bounds = VisualObjectAlign.FitToScreenBounds(bounds);
                            Left = bounds.X;
                            Top = bounds.Y;
                            Width = bounds.Width;
                            Height = bounds.Height;

                            if ((restoreMode & WindowRestoreMode.State) != WindowRestoreMode.None)
                            {
                                // The state is set after the bounds, so a window restored as
                                // Maximized returns to the saved normal bounds when un-maximized.
                                WindowState = restoreInfo.WindowState;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The same name and mode conditions as in OnInitialized decide whether anything is
        /// written.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (WindowRestoreMode != WindowRestoreMode.None && !string.IsNullOrEmpty(Name))
            {
                ISettings settings = PublicInterface.Get<ISettings>();
                if (settings != null)
                {
                    WindowRestoreInfo restoreInfo = new WindowRestoreInfo();
                    // RestoreBounds holds the normal-state bounds even while the window is
                    // maximized or minimized, so the saved size is not the full-screen size.
                    restoreInfo.Bounds = RestoreBounds;
                    restoreInfo.WindowState = WindowState;
                    settings.WriteObjectBin(SettingsPath, "RestoreInfo", restoreInfo);
                }
            }

            // Settings are written before base.OnClosing raises the Closing event, so they are
            // saved even if a handler cancels the close.
            base.OnClosing(e);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // This stays null when the template has no PART_WindowCaption or the part is not a
            // WindowCaption.
            m_WindowCaption = GetTemplateChild("PART_WindowCaption") as WindowCaption;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // perform DragResize when window style is not system
            if (e.ClickCount == 1 && Keyboard.Modifiers == ModifierKeys.None)
            {
                if (DragResize())
                {
                    // Marking the event handled stops the resize click from reaching other
                    // handlers.
                    e.Handled = true;
                }
                else if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // the passive list and tree items leave the click unhandled for dragging
                    // the item, not the window
                    DependencyObject source = e.OriginalSource as Visual;
                    // DragMove throws unless the left button is down, which the check above guards
                    // against.
                    if (VisualTree.FindAssignableParent<BraverenPassiveListBoxItem>(source, true) == null &&
                        VisualTree.FindAssignableParent<BraverenPassiveTreeViewItem>(source, true) == null)
                        DragMove();
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // With the system frame the cursor is never changed here, so Windows' own frame
            // cursors apply.
            if (!IsWindowStyleSystem)
            {
                ResizeAction resizeAction = GetResizeAction();
                if (resizeAction != ResizeAction.None)
                {
                    // Opposite corners share a diagonal cursor, and opposite edges share a
                    // straight one.
                    switch (resizeAction)
                    {
                        case ResizeAction.NorthWest:
                        case ResizeAction.SouthEast:
                            Cursor = System.Windows.Input.Cursors.SizeNWSE;
                            break;
                        case ResizeAction.NorthEast:
                        case ResizeAction.SouthWest:
                            Cursor = System.Windows.Input.Cursors.SizeNESW;
                            break;
                        case ResizeAction.North:
                        case ResizeAction.South:
                            Cursor = System.Windows.Input.Cursors.SizeNS;
                            break;
                        case ResizeAction.West:
                        case ResizeAction.East:
                            Cursor = System.Windows.Input.Cursors.SizeWE;
                            break;
                    }
                }
                else
                    Cursor = System.Windows.Input.Cursors.Arrow;
            }
            base.OnMouseMove(e);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The native region and hit-test geometry are sized in pixels from ActualWidth and
            // ActualHeight, so they must be rebuilt after every size change.
            UpdateWindowRegion();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            SizeToContent sizeToContent = SizeToContent;
            // The custom path is used only with the custom frame and SizeToContent on. It measures
            // the first visual child with the full available size and returns that child's desired
            // size, with no extra size for a system frame.
            if (IsWindowStyleSystem || sizeToContent == SizeToContent.Manual)
            {
                return base.MeasureOverride(availableSize);
            }

            // With no visual child, or a child that is not a UIElement, the window asks for zero
            // size.
            Size desiredSize = new Size(0, 0);
            if (VisualChildrenCount > 0)
            {
                UIElement element = this.GetVisualChild(0) as UIElement;
                if (element != null)
                {
                    element.Measure(availableSize);
                    desiredSize = element.DesiredSize;
                }
            }
            return desiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (IsWindowStyleSystem || SizeToContent == SizeToContent.Manual)
            {
                return base.ArrangeOverride(arrangeBounds);
            }

            if (VisualChildrenCount > 0)
            {
                UIElement element = this.GetVisualChild(0) as UIElement;
                if (element != null)
                {
                    Size arrangeSize = new Size();
                    // The child is placed at the origin with whole, non-negative dimensions.
                    // Bounds of 300.7x200.4 give the child 300x200, while the window still reports
                    // the unrounded bounds.
                    arrangeSize.Width = Math.Max(0.0, Math.Floor(arrangeBounds.Width));
                    arrangeSize.Height = Math.Max(0.0, Math.Floor(arrangeBounds.Height));
                    element.Arrange(new Rect(arrangeSize));
                }
            }
            return arrangeBounds;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The HWND first exists at this point, so the handle and the HwndSource are stored
            // here for the region code, message sending and hook.
            WindowInteropHelper interopHelper = new WindowInteropHelper(this);
            m_Handle = interopHelper.Handle;
            m_HwndSource = HwndSource.FromHwnd(m_Handle);
            if (m_HwndSource != null)
            {
                // The hook is added for every window, including system-framed ones, so OnResizing
                // and OnResized work in both modes.
                m_HwndSource.AddHook(new HwndSourceHook(WinProc));
            }

            if (!IsWindowStyleSystem)
            {
                // The style is replaced outright, without WS_CAPTION or a sizing frame, so Windows
                // draws no caption or border of its own. Clipping and the system menu are kept.
                uint windowStyle = WS_CLIPSIBLINGS | WS_CLIPCHILDREN | WS_SYSMENU;
                if (ResizeMode != ResizeMode.NoResize)
                {
                    // Any ResizeMode other than NoResize keeps the minimize box. For example,
                    // CanMinimize gets only this box.
                    windowStyle |= WS_MINIMIZEBOX;
                }
                if (ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip)
                {
                    // The maximize box is added only for the resizable modes.
                    windowStyle |= WS_MAXIMIZEBOX;
                }
                BraverenWindow.SetWindowLong(m_Handle, GWL_STYLE, (int)windowStyle);
                // Calls to UpdateWindowRegion made before this point returned early without an
                // HwndSource, so the first region is applied here.
                UpdateWindowRegion();
            }
        }

        protected virtual void DragResize(ResizeAction resizeAction)
        {
            // Message send to windows that causes a windows managed drag
            BraverenWindow.SendMessage(m_Handle, WM_SYSCOMMAND, (IntPtr)(SC_SIZE + (int)resizeAction), IntPtr.Zero);

            // Message send to WindowsManager that behavior needs to be restored so that mouse up events are generated
            BraverenWindow.SendMessage(m_Handle, WM_LBUTTONUP, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Called from WinProc on WM_EXITSIZEMOVE, which Windows sends after a move loop as well as
        /// after a size loop, so overrides also run after a plain move.
        /// </summary>
        protected virtual void OnResized()
        {
        }

        /// <summary>
        /// Receives the logical size being dragged to. Returning Size.Empty leaves the drag
        /// rectangle alone, and any other size is forced onto it. bAdjustHeight is false for top
        /// and bottom edge drags and true otherwise, and tells the override which dimension it
        /// should derive.
        /// </summary>
        protected virtual Size OnResizing(Size size, bool bAdjustHeight)
        {
            return System.Windows.Size.Empty;
        }

        protected void UpdateWindowRegion()
        {
            // A system-framed window keeps no region, and m_ResizeGeometry is not updated, so it
            // keeps whatever it last held.
            if (IsWindowStyleSystem)
            {
                return;
            }

            // Until OnSourceInitialized has run there is no composition target to convert units.
            if (m_HwndSource == null || m_HwndSource.CompositionTarget == null)
            {
                return;
            }

            var renderSize = new Point(ActualWidth, ActualHeight);
            // At 144 DPI, M11 is 1.5, so a 400x300 window becomes 600x450 device pixels and a
            // radius of 8 becomes 12. Only the horizontal scale is applied to radii.
            var toDevice = m_HwndSource.CompositionTarget.TransformToDevice;
            var physicalSize = toDevice.Transform(renderSize);
            var cornerRadius = CornerRadius;
            // the regions are in device pixels, so their corner radii are too
            var physicalRadius = new CornerRadius(cornerRadius.TopLeft * toDevice.M11, cornerRadius.TopRight * toDevice.M11,
                                                  cornerRadius.BottomRight * toDevice.M11, cornerRadius.BottomLeft * toDevice.M11);

            // m_UniformCornerRadius starts true to match the default CornerRadius of 0, and
            // changes only through OnCornerRadiusChanged. Passing IntPtr.Zero removes any region,
            // and the hit-test outline becomes the plain rectangle.
            if ((m_NoClipOnMaximized && WindowState == WindowState.Maximized) || (m_UniformCornerRadius && cornerRadius.TopLeft == 0))
            {
                BraverenWindow.SetWindowRgn(m_Handle, IntPtr.Zero, true);
                m_ResizeGeometry = new RectangleGeometry(new Rect(0, 0, renderSize.X, renderSize.Y));
                return;
            }
            else if (m_UniformCornerRadius)
            {
                // CreateRoundRectRgn takes the ellipse width and height, which are the diameter. A
                // device radius of 12 is passed as 24.
                BraverenWindow.SetWindowRgn(m_Handle, BraverenWindow.CreateRoundRectRgn(0, 0, (int)Math.Round(physicalSize.X), (int)Math.Round(physicalSize.Y),
                                    2 * (int)physicalRadius.TopLeft, 2 * (int)physicalRadius.TopLeft), true);
            }
            else
            {
                // Once SetWindowRgn succeeds, the system owns the region handle, so it is not
                // deleted here.
                BraverenWindow.SetWindowRgn(m_Handle, CreateRoundedRectangleRegion((int)Math.Round(physicalSize.X), (int)Math.Round(physicalSize.Y), physicalRadius), true);
            }

            // The hit-test outline stays in logical units because GetResizeAction compares it with
            // Mouse.GetPosition, which is also logical.
            m_ResizeGeometry = CreateRoundedRectGeometry(renderSize.X, renderSize.Y, cornerRadius);
        }

        /// <summary>
        /// Traces the outline as a GDI path on the window's DC, corner by corner from top-left to
        /// bottom-left. A non-zero corner is a quarter arc of radius r around a centre inset by r
        /// on both axes, and a zero corner is a line to the corner point. AngleArc also draws the
        /// straight segment from the current position to the arc's start, which forms the edges.
        /// The DC is released before the region handle is returned to the caller.
        /// </summary>
        IntPtr CreateRoundedRectangleRegion(double inWidth, double inHeight, CornerRadius radius)
        {
            IntPtr hdc = BraverenWindow.GetWindowDC(m_Handle);
            int width = (int)inWidth;
            int height = (int)inHeight;

            BraverenWindow.BeginPath(hdc);
            int r = (int)radius.TopLeft;
            if (r != 0) BraverenWindow.AngleArc(hdc, r, r, r, 180, -90); else BraverenWindow.LineTo(hdc, 0, 0);
            r = (int)radius.TopRight;
            if (r != 0) BraverenWindow.AngleArc(hdc, width - r, r, r, 90, -90); else BraverenWindow.LineTo(hdc, width, 0);
            r = (int)radius.BottomRight;
            if (r != 0) BraverenWindow.AngleArc(hdc, width - r, height - r, r, 0, -90); else BraverenWindow.LineTo(hdc, width, height);
            r = (int)radius.BottomLeft;
            if (r != 0) BraverenWindow.AngleArc(hdc, r, height - r, r, 270, -90); else BraverenWindow.LineTo(hdc, 0, height);
            BraverenWindow.EndPath(hdc);
            IntPtr region = BraverenWindow.PathToRegion(hdc);
            BraverenWindow.ReleaseDC(m_Handle, hdc);
            return region;
        }

        /// <summary>
        /// Builds the same rounded outline as a closed, filled StreamGeometry in logical units for
        /// resize hit-testing. A non-zero corner is a straight edge followed by a clockwise quarter
        /// arc. With width 400 and a top-right radius of 10, it draws a line to (390,0) and then an
        /// arc to (400,10).
        /// </summary>
        Geometry CreateRoundedRectGeometry(Double width, Double height, CornerRadius radius)
        {
            StreamGeometry geom = new StreamGeometry();

            using (StreamGeometryContext ctx = geom.Open())
            {
                Double r = radius.TopLeft;
                // The figure starts on the left edge at the top-left radius, so the first segment
                // ends at the top edge.
                ctx.BeginFigure(new Point(0, r), true, true);
                if (r != 0) ctx.ArcTo(new Point(r, 0), new Size(r, r), 0, false, System.Windows.Media.SweepDirection.Clockwise, true, true);
                else ctx.LineTo(new Point(r, 0), true, true);
                r = radius.TopRight;
                if (r != 0) { ctx.LineTo(new Point(width - r, 0), true, true); ctx.ArcTo(new Point(width, r), new Size(r, r), 0, false, System.Windows.Media.SweepDirection.Clockwise, true, true); }
                else ctx.LineTo(new Point(width, 0), true, true);
                r = radius.BottomRight;
                if (r != 0) { ctx.LineTo(new Point(width, height - r), true, true); ctx.ArcTo(new Point(width - r, height), new Size(r, r), 0, false, System.Windows.Media.SweepDirection.Clockwise, true, true); }
                else ctx.LineTo(new Point(width, height), true, true);
                r = radius.BottomLeft;
                if (r != 0) { ctx.LineTo(new Point(r, height), true, true); ctx.ArcTo(new Point(0, height - r), new Size(r, r), 0, false, System.Windows.Media.SweepDirection.Clockwise, true, true); }
                else ctx.LineTo(new Point(0, height), true, true);
            }
            return geom;
        }

        /// <summary>
        /// Maps the pointer position to a resize edge or corner, or None.
        /// </summary>
        protected ResizeAction GetResizeAction()
        {
            Point p = Mouse.GetPosition(this);
            // Resizing is offered only for CanResize, not CanResizeWithGrip, and never when
            // maximized. The pointer must lie on the 8-unit stroke centred on the outline, so only
            // a band 4 units inside the edge qualifies.
            if (ResizeMode != System.Windows.ResizeMode.CanResize || WindowState == WindowState.Maximized|| m_ResizeGeometry == null || !m_ResizeGeometry.StrokeContains(m_ResizePen, p))
                return ResizeAction.None;

            CornerRadius cr = CornerRadius;
            // Corner zones are at least m_MinCornerResizeSize square, or as large as that corner's
            // radius. With zero radii in a 400x300 window, the point (3,5) is inside the top-left
            // zone of 8 and gives NorthWest.
            int topleft = Math.Max(m_MinCornerResizeSize, (int)cr.TopLeft);
            int topright = Math.Max(m_MinCornerResizeSize, (int)cr.TopRight);
            int bottomleft = Math.Max(m_MinCornerResizeSize, (int)cr.BottomLeft);
            int bottomright = Math.Max(m_MinCornerResizeSize, (int)cr.BottomRight);
            if (p.X < topleft && p.Y < topleft)
                return ResizeAction.NorthWest;
            if (p.X > ActualWidth - topright && p.Y < topright)
                return ResizeAction.NorthEast;
            if (p.X < bottomleft && p.Y > ActualHeight - bottomleft)
                return ResizeAction.SouthWest;
            if (p.X > ActualWidth - bottomright && p.Y > ActualHeight - bottomright)
                return ResizeAction.SouthEast;

            // Edges are tested only after all four corners. The point (200,2) misses every corner
            // zone and gives North, because 2 is below the pen thickness of 8.
            if (p.X < m_ResizePen.Thickness)
                return ResizeAction.West;
            if (p.X > ActualWidth - m_ResizePen.Thickness)
                return ResizeAction.East;
            if (p.Y < m_ResizePen.Thickness)
                return ResizeAction.North;
            if (p.Y > ActualHeight - m_ResizePen.Thickness)
                return ResizeAction.South;

            return ResizeAction.None;
        }

        private IntPtr WinProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The hook never sets handled and always returns zero, so WPF still processes every
            // message after it.
            IntPtr ret = IntPtr.Zero;

            switch (msg)
            {
                case WM_SIZING:
                    if (m_HwndSource != null)
                    {
                        // For WM_SIZING, lParam points to the drag rectangle in screen device
                        // pixels, and wParam is the WMSZ code of the edge being dragged.
                        RECT rect = (RECT)Marshal.PtrToStructure(lParam, typeof(RECT));
                        var logicalSize = m_HwndSource.CompositionTarget.TransformFromDevice.Transform(new System.Windows.Point(rect.Right - rect.Left, rect.Bottom - rect.Top));
                        bool bAdjustHeight;
                        switch ((int)wParam)
                        {
                            case WMSZ_LEFT:
                            case WMSZ_RIGHT:
                                // Dragging a side edge makes the override derive height from
                                // width.
                                bAdjustHeight = true;
                                break;
                            case WMSZ_TOP:
                            case WMSZ_BOTTOM:
                                bAdjustHeight = false;
                                break;
                            default:
                                // Corner drags also ask for height to be derived.
                                bAdjustHeight = true;
                                break;
                        }
                        Size adjustedSize = OnResizing(new System.Windows.Size(logicalSize.X, logicalSize.Y), bAdjustHeight);
                        if (!adjustedSize.IsEmpty)
                        {
                            var physicalSize = m_HwndSource.CompositionTarget.TransformToDevice.Transform(new Point(adjustedSize.Width, adjustedSize.Height));
                            // The deltas are in device pixels. A rectangle 600 wide with an
                            // adjusted size of 580 device pixels gives a widthDelta of 20.
                            int widthDelta = (rect.Right - rect.Left) - (int)(physicalSize.X);
                            int heightDelta = (rect.Bottom - rect.Top) - (int)(physicalSize.Y);
                            // adjust rect to meet the adjustedSize
                            switch ((int)wParam)
                            {
                                case WMSZ_LEFT:
                                    rect.Bottom -= heightDelta;
                                    break;
                                case WMSZ_RIGHT:
                                    rect.Bottom -= heightDelta;
                                    break;
                                case WMSZ_TOP:
                                    rect.Right -= widthDelta;
                                    break;
                                case WMSZ_BOTTOM:
                                    rect.Right -= widthDelta;
                                    break;
                                case WMSZ_BOTTOMLEFT:
                                    rect.Bottom -= heightDelta;
                                    break;
                                case WMSZ_BOTTOMRIGHT:
                                    rect.Bottom -= heightDelta;
                                    break;
                                case WMSZ_TOPLEFT:
                                    rect.Top += heightDelta;
                                    break;
                                case WMSZ_TOPRIGHT:
                                    rect.Top += heightDelta;
                                    break;
                            }

                            // The corrected rectangle is written back through lParam, which is how
                            // WM_SIZING lets the window procedure change the size Windows applies.
                            Marshal.StructureToPtr(rect, lParam, true);
                        }
                    }
                    break;
                case WM_EXITSIZEMOVE:
                    // Sent once the modal move or size loop ends.
                    OnResized();
                    break;
            }
            return ret;
        }

        // Structures
        struct RECT
        {
            /// <summary>
            /// The fields follow the Win32 RECT order, and a C# struct is laid out sequentially by
            /// default, so PtrToStructure and StructureToPtr map it field by field.
            /// </summary>
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        // Access Win32
        [DllImport("User32.dll", EntryPoint = "SetWindowLong")]
        public static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);

        [DllImport("User32.DLL", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("USER32.dll", EntryPoint = "GetWindowDC")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        public static extern int ReleaseDC(IntPtr hwnd, IntPtr hDC);

        [DllImport("User32.dll", EntryPoint = "SetWindowRgn")]
        public static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool redraw);

        [DllImport("GDI32.dll", EntryPoint = "CreateRectRgn")]
        public static extern IntPtr CreateRectRgn(int left, int top, int right, int bottom);

        [DllImport("GDI32.dll", EntryPoint = "CreateRoundRectRgn")]
        public static extern IntPtr CreateRoundRectRgn(int left, int top, int right, int bottom, [In] int widthEllipse, [In] int heightEllipse);

        [DllImport("GDI32.dll", EntryPoint = "BeginPath")]
        public static extern bool BeginPath(IntPtr hDC);

        [DllImport("GDI32.dll", EntryPoint = "EndPath")]
        public static extern bool EndPath(IntPtr hDC);

        [DllImport("GDI32.dll", EntryPoint = "AngleArc")]
        static extern bool AngleArc(IntPtr hdc, int X, int Y, [In] int dwRadius, float eStartAngle, float eSweepAngle);

        [DllImport("GDI32.dll", EntryPoint = "LineTo")]
        static extern bool LineTo(IntPtr hdc, int nXEnd, int nYEnd);

        [DllImport("GDI32.dll", EntryPoint = "PathToRegion")]
        static extern IntPtr PathToRegion(IntPtr hdc);

        // Edit types
        protected enum ResizeAction
        {
            /// <summary>
            /// Each value equals its WMSZ code, so it can be added to SC_SIZE and lines up with the
            /// wParam of WM_SIZING.
            /// </summary>
            None = 0,
            North = WMSZ_TOP,
            South = WMSZ_BOTTOM,
            East = WMSZ_RIGHT,
            West = WMSZ_LEFT,
            NorthEast = WMSZ_TOPRIGHT,
            NorthWest = WMSZ_TOPLEFT,
            SouthEast = WMSZ_BOTTOMRIGHT,
            SouthWest = WMSZ_BOTTOMLEFT
        }

        const int WM_EXITSIZEMOVE = 0x0232;
        static bool s_ForceSystemWindow = false;
        WindowCaption m_WindowCaption = null;
        WindowRestoreMode m_WindowRestoreMode;
        /// <summary>
        /// Starts true because the default CornerRadius of 0 is uniform.
        /// </summary>
        bool m_UniformCornerRadius = true;
        /// <summary>
        /// Stays null until the first region update, and GetResizeAction reports no resize action
        /// while it is null.
        /// </summary>
        System.Windows.Media.Geometry m_ResizeGeometry = null;
        /// <summary>
        /// Only the thickness matters, because the pen is used just for StrokeContains. 8 units
        /// gives a band 4 units inside the window edge.
        /// </summary>
        System.Windows.Media.Pen m_ResizePen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, 8);
        IntPtr m_Handle;
        HwndSource m_HwndSource;
        bool m_NoClipOnMaximized = false;
        /// <summary>
        /// The smallest corner zone, used even when a corner's radius is 0.
        /// </summary>
        int m_MinCornerResizeSize = 8;

        #region Constants
        const int WM_SIZING = 0x0214;
        const int WM_SYSCOMMAND = 0x0112;
        const int WM_LBUTTONUP = 0x0202;
        /// <summary>
        /// The low four bits of the SC_SIZE command carry the WMSZ edge code.
        /// </summary>
        const int SC_SIZE = 0xF000;
        const int GWL_STYLE = -16;
        const uint WS_CLIPSIBLINGS = 0x04000000;
        const uint WS_CLIPCHILDREN = 0x02000000;
        const uint WS_SYSMENU = 0x00080000;
        const uint WS_MINIMIZEBOX = 0x00020000;
        const uint WS_MAXIMIZEBOX = 0x00010000;
        const int WMSZ_LEFT = 1;
        const int WMSZ_RIGHT = 2;
        const int WMSZ_TOP = 3;
        const int WMSZ_TOPLEFT = 4;
        const int WMSZ_TOPRIGHT = 5;
        const int WMSZ_BOTTOM = 6;
        const int WMSZ_BOTTOMLEFT = 7;
        const int WMSZ_BOTTOMRIGHT = 8;
        #endregion
        // Dependency Properties
        public static readonly DependencyProperty CustomWindowStyleProperty;
        /// <summary>
        /// Kept private so only ForceWindowStyleSystem's setter can change the value.
        /// </summary>
        private static readonly DependencyPropertyKey ForceWindowStyleSystemPropertyKey;
        public static readonly DependencyProperty ForceWindowStyleSystemProperty;

        public static readonly DependencyProperty CornerRadiusProperty;
    }
}
