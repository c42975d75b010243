/*
 * Reads the cursor position directly from Win32 GetCursorPos, so it works outside WPF mouse
 * events, and converts it into a visual's coordinate space when one is given.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Runtime.InteropServices;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// The  MouseUtil class exposes a unified, stable and platform agnostic interface for  handling mouse input in WPF. 
    /// </summary>
    public static class MouseUtil
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool GetCursorPos(ref Win32Point pt);

       [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool ScreenToClient(IntPtr hwnd, ref Win32Point pt);

        public static Point GetPosition(Visual relativeTo)
        {
            // The return value of GetCursorPos is not checked; if the call fails, the struct keeps
            // its zero coordinates.
            Win32Point w32Mouse = new Win32Point();


            GetCursorPos(ref w32Mouse);          

            // PointFromScreen converts screen pixels into this visual's device-independent
            // coordinates and needs the visual connected to a presentation source. With null, raw
            // screen pixels are returned unconverted.
            if (relativeTo != null)
            {
                return relativeTo.PointFromScreen(new Point(w32Mouse.X, w32Mouse.Y));
            }
            else
            {
                return new Point(w32Mouse.X, w32Mouse.Y);
            }
        }

        /// <summary>
        /// Sequential layout of two 32-bit integers matches the Win32 POINT structure that
        /// GetCursorPos fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            public Int32 X;
            public Int32 Y;
        };
    }
}
