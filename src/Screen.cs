/*
 * Describes a display monitor as WPF rectangles, both in device pixels and in 96-per-inch units.
 * Each static factory turns its input into device pixels or a window handle, asks user32 for the
 * nearest monitor handle and passes it to the constructor. The constructor fills the pixel bounds
 * and working area, then derives the unit versions from them. The multi-monitor flag and both DPI
 * values are static and set once in the static constructor, so every instance and conversion
 * shares them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// A class acting as wrapper for the screens of a running system. Similar to the Winforms Screen class
    /// but using the WPF rect mechanism.
    /// </summary>
    public class Screen
    {
        #region public Members

        /// <summary>
        /// Test if the screen is the primary one.
        /// </summary>
        public bool IsPrimary { get { return (m_IsPrimary); } }

        /// <summary>
        /// The bounds of the screen.
        /// </summary>
        public Rect Bounds { get { return(m_Bounds); } }

        /// <summary>
        /// The bounds of the screen in pixels.
        /// </summary>
        public Rect PixelBounds { get { return (m_PixelBounds); } }

        /// <summary>
        /// Gets the readable device name.
        /// </summary>
        public string DeviceName { get { return (m_DeviceName); } }

        /// <summary>
        /// The working area which excluded the taskbar.
        /// </summary>
        public Rect WorkingArea { get { return (m_WorkingArea); } }

        /// <summary>
        /// The working area in pixels.
        /// </summary>
        public Rect PixelWorkingArea { get { return (m_PixelWorkingArea); } }

        /// <summary>
        /// The horizontal resolution.
        /// </summary>
        public int DpiX { get { return s_DpiX; } }

        /// <summary>
        /// The vertical resolution.
        /// </summary>
        public int DpiY{ get { return s_DpiY; } }
        #endregion

        #region Static methods

        /// <summary>
        /// Get a screen from a point.
        /// </summary>
        public static Screen FromPoint(Point point)
        {
            // Scales the point into device pixels with the shared DPI before the lookup; at 144
            // DPI a point (100, 40) becomes (150, 60).
            return FromPixelPoint(ConvertToDevicePixels(point));
        }

        /// <summary>
        /// Get a screen from a pixel point. 
        /// </summary>
        public static Screen FromPixelPoint(Point point)
        {
            // Without multi-monitor support no native lookup is made, and the fixed primary handle
            // is used whatever the point.
            if (s_MultiMonitorSupport)
            {
                
                // The casts truncate toward zero, so a pixel point of (10.7, -0.5) is looked up as
                // (10, 0).
                POINT point2 = new POINT((int)point.X, (int)point.Y);
                // Nearest mode means a point outside every monitor still yields a screen instead
                // of a null handle.
                return new Screen(MonitorFromPoint(point2, MONITOR_DEFAULTTONEAREST));
            }
            return new Screen((IntPtr)PRIMARY_MONITOR);
        }

        /// <summary>
        /// Get a screen from a rect.
        /// </summary>
        public static Screen FromRect(Rect rect)
        {
            // Both corners are scaled separately; at 120 DPI a rect from (0,0) to (96,48) becomes
            // (0,0) to (120,60).
            return FromPixelRect(ConvertToDevicePixels(rect));
        }

        /// <summary>
        /// Get a screen from a pixel rect.
        /// </summary>
        public static Screen FromPixelRect(Rect rect)
        {
            if (s_MultiMonitorSupport)
            {
                // The native RECT stores edges, so Right and Bottom come from the WPF rect's
                // computed edges, each truncated to int.
                RECT rect2 = new RECT();
                rect2.Left = (int)rect.Left;
                rect2.Top = (int)rect.Top;
                rect2.Right = (int)rect.Right;
                rect2.Bottom = (int)rect.Bottom;

                // Passed by reference as the native signature requires; nearest mode returns the
                // monitor overlapping the rect most, or the closest one.
                return new Screen(MonitorFromRect(ref rect2, MONITOR_DEFAULTTONEAREST));
            }
            return new Screen((IntPtr)PRIMARY_MONITOR);
        }

        /// <summary>
        /// Get a screen from a visual.
        /// </summary>
        public static Screen FromVisual(Visual visual)
        {
            // The explicit cast expects the visual's presentation source to be an HwndSource; a
            // visual with no source gives null here.
            System.Windows.Interop.HwndSource source = (System.Windows.Interop.HwndSource)PresentationSource.FromVisual(visual);

            if (source != null)
            {
                System.Diagnostics.Debug.Assert(source.Handle != IntPtr.Zero);
                return FromHandleInternal(source.Handle);
            }
            // Callers get null rather than a fallback screen when the visual has no presentation
            // source.
            return null;
        }

        /// <summary>
        /// Get a screen from a window handle.
        /// </summary>
        public static Screen FromHandle(IntPtr hwnd)
        {
            return FromHandleInternal(hwnd);
        }
        #endregion

        #region Private Interface

        /// <summary>
        /// Shared by FromVisual and FromHandle; a window that overlaps no monitor maps to the
        /// nearest one.
        /// </summary>
        internal static Screen FromHandleInternal(IntPtr hwnd)
        {
            if (s_MultiMonitorSupport)
            {
                return new Screen(MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST));
            }
            return new Screen((IntPtr)PRIMARY_MONITOR);
        }

        [System.Runtime.InteropServices.DllImport("user32.dll", ExactSpelling = true)]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, int dwFlags);
        [System.Runtime.InteropServices.DllImport("user32.dll", ExactSpelling = true)]
        private static extern IntPtr MonitorFromPoint(POINT pt, int dwFlags);
        [System.Runtime.InteropServices.DllImport("user32.dll", ExactSpelling = true)]
        private static extern IntPtr MonitorFromRect(ref RECT rect, int dwFlags);
        /// <summary>
        /// GetMonitorInfo fills the caller-allocated MONITORINFOEX in place, which is why the class
        /// is marshalled In and Out.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern bool GetMonitorInfo(System.Runtime.InteropServices.HandleRef hmonitor, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] MONITORINFOEX monitorInfo);
        [System.Runtime.InteropServices.DllImport("user32.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern int GetSystemMetrics(int nIndex);
        [System.Runtime.InteropServices.DllImport("User32.dll", ExactSpelling = true)]
        private static extern IntPtr GetDC(System.Runtime.InteropServices.HandleRef hWnd);
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern int ReleaseDC(System.Runtime.InteropServices.HandleRef hWnd, System.Runtime.InteropServices.HandleRef hDC);
        [System.Runtime.InteropServices.DllImport("GDI32.dll")]
        private static extern int GetDeviceCaps(System.Runtime.InteropServices.HandleRef hDC, int nIndex);

        /// <summary>
        /// Decides for every factory and for the constructor whether real monitor handles are used
        /// at all.
        /// </summary>
        private static readonly bool s_MultiMonitorSupport;
        /// <summary>
        /// Equals and GetHashCode compare screens by this handle alone.
        /// </summary>
        private IntPtr m_hMonitor;
        private string m_DeviceName;
        private bool m_IsPrimary;
        private Rect m_WorkingArea = Rect.Empty;
        private Rect m_PixelWorkingArea = Rect.Empty;
        private Rect m_Bounds = Rect.Empty;
        private Rect m_PixelBounds = Rect.Empty;
        /// <summary>
        /// Read once when the type is first used and never refreshed, so every Screen reports and
        /// converts with the same DPI.
        /// </summary>
        private static int s_DpiX;
        private static int s_DpiY;

        /// <summary>
        /// Fixed handle used for the primary screen when no monitor is looked up; the constructor
        /// compares against it to choose the system-metrics path.
        /// </summary>
        private const int PRIMARY_MONITOR = -1163005939;
        private const int MONITOR_DEFAULTTOPRIMARY = 0x00000001;
        private const int MONITOR_DEFAULTTONEAREST = 0x00000002;

        /// <summary>
        /// Pixel rectangles are filled first and the unit rectangles derived from them at the end,
        /// so both pairs describe the same area.
        /// </summary>
        internal Screen(IntPtr monitor)
        {
            this.m_hMonitor = monitor;
            if (!s_MultiMonitorSupport || (this.m_hMonitor == (IntPtr)PRIMARY_MONITOR))
            {
                this.m_DeviceName = "DISPLAY";
                this.m_IsPrimary = true;
                // Origin is fixed at (0,0); width and height come from system metrics 0 and 1.
                this.m_PixelBounds = new Rect(0, 0, GetSystemMetrics(0), GetSystemMetrics(1));
                // In this branch the working area is the full screen, with nothing subtracted.
                this.m_PixelWorkingArea = this.m_PixelBounds;
            }
            else
            {
                MONITORINFOEX info = new MONITORINFOEX();
                // cbSize must hold the marshalled size before the call so the native side knows
                // the structure layout it received.
                info.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(info);
                GetMonitorInfo(new System.Runtime.InteropServices.HandleRef(this, this.m_hMonitor), info);
                this.m_DeviceName = new string(info.szDevice);
                // new char[1] holds one '\0', so TrimEnd strips the null padding left in the fixed
                // 32-character buffer.
                this.m_DeviceName = this.m_DeviceName.TrimEnd(new char[1]);
                this.m_IsPrimary = (info.dwFlags & 1) != 0;
                RECT rcMonitor = info.rcMonitor;
                // Native edges become origin plus size: Left 1920 and Right 3840 give X 1920 and
                // width 1920.
                this.m_PixelBounds = new Rect(rcMonitor.Left, rcMonitor.Top, rcMonitor.Right - rcMonitor.Left, rcMonitor.Bottom - rcMonitor.Top);
                rcMonitor = info.rcWork;
                this.m_PixelWorkingArea = new Rect(rcMonitor.Left, rcMonitor.Top, rcMonitor.Right - rcMonitor.Left, rcMonitor.Bottom - rcMonitor.Top);
            }

            // Runs after either branch; at 144 DPI pixel bounds (0,0,1920,1080) become
            // (0,0,1280,720).
            this.m_Bounds = ConvertFromDevicePixels(this.m_PixelBounds);
            this.m_WorkingArea = ConvertFromDevicePixels(this.m_PixelWorkingArea);
        }

        public struct POINT
        {
            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
            public int x;
            public int y;
        }
        /// <summary>allow this struct to be used to return a MONITORINFO struct as an out parameter to a DllImport function</summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public class MONITORINFOEX
        {
            /// <summary>
            /// Field order must match the native structure exactly because the layout is
            /// sequential.
            /// </summary>
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;

            /// <summary>
            /// Fixed 32-character inline buffer; unused slots hold null characters, which the
            /// constructor trims.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] szDevice;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "Doesn't need to be overriden for internal struct")]
        public struct RECT
        {
            /// <summary>
            /// Edges rather than sizes; the constructor subtracts Left from Right and Top from
            /// Bottom.
            /// </summary>
            public int Left, Top, Right, Bottom;
        }

        /// <summary>
        /// Runs before the first factory call or instance, so the flag and DPI are set before any
        /// conversion divides by them.
        /// </summary>
        static Screen()
        {
            // A nonzero value for system metric 80 enables the monitor-handle path.
            s_MultiMonitorSupport = GetSystemMetrics(80) != 0;
            InitDpi();
        }
        #endregion

        /// <summary>
        /// Returns a value indicating whether another object is equivalent to this instance.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // All fallback screens share the fixed primary handle and therefore compare equal.
            if(obj is Screen)
            {
                Screen screen = (Screen)obj;

                if(m_hMonitor == screen.m_hMonitor)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns hash code of this instance.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return m_hMonitor.GetHashCode();
        }

        private static void InitDpi()
        {
            // A HandleRef around a zero handle makes GetDC return the device context of the whole
            // screen.
            System.Runtime.InteropServices.HandleRef dc = new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero);
            System.Runtime.InteropServices.HandleRef hDC = new System.Runtime.InteropServices.HandleRef(null, GetDC(dc));
            // Indexes 88 and 90 are stored as the horizontal and vertical DPI respectively.
            s_DpiX = GetDeviceCaps(hDC, 88);
            s_DpiY = GetDeviceCaps(hDC, 90);
            // The DC is released against the same zero window handle it was obtained for.
            ReleaseDC(dc, hDC);
        }

        private static Rect ConvertFromDevicePixels(Rect rect)
        {
            Point topLeft = ConvertFromDevicePixels(rect.TopLeft);
            Point bottomRight = ConvertFromDevicePixels(rect.BottomRight);
            return new Rect(topLeft, bottomRight);
        }

        private static Rect ConvertToDevicePixels(Rect rect)
        {
            Point topLeft = ConvertToDevicePixels(rect.TopLeft);
            Point bottomRight = ConvertToDevicePixels(rect.BottomRight);
            return new Rect(topLeft, bottomRight);
        }

        private static Point ConvertFromDevicePixels(Point point)
        {
            // Device pixels to units: multiply by 96, divide by DPI, so 150 px at 144 DPI gives
            // 100.
            point.X = (point.X * 96) / s_DpiX;
            point.Y = (point.Y * 96) / s_DpiY;
            return point;
        }

        private static Point ConvertToDevicePixels(Point point)
        {
            // Values stay double here; truncation happens only where the native structs are
            // filled.
            point.X = (point.X * s_DpiX) / 96;
            point.Y = (point.Y * s_DpiY) / 96;
            return point;
        }
    }

}
