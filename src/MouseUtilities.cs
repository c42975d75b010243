/*
 * Reads the cursor position from user32 in screen pixels, converts it to the client area of the
 * element's window and into device-independent units, then subtracts the element's offset from the
 * window's root visual. The result is a point relative to the element's top-left corner. The
 * element must be shown in an HwndSource window, because the cast and the transform to the root
 * visual both depend on it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    public class MouseUtilities
    {
        /// <summary>
        /// Gets the position of the mouse relative to a supplied UI element.
        /// </summary>
        /// <param name="relativeTo">UI element used as point of reference.</param>
        /// <returns></returns>
        public static Point GetMousePosition(UIElement relativeTo)
        {
            Win32Point mouse = new Win32Point();
            GetCursorPos(ref mouse);

            // The element's presentation source supplies the window handle for ScreenToClient and
            // the root visual used as the reference for the offset.
            HwndSource presentationSource =
                ((HwndSource)PresentationSource.FromVisual(relativeTo));
            ScreenToClient(presentationSource.Handle, ref mouse);
            // The client point is in device pixels, the offset below in device-independent units.
            Point client = presentationSource.CompositionTarget.TransformFromDevice.Transform(new Point(mouse.X, mouse.Y));
            GeneralTransform transform = relativeTo.TransformToAncestor(presentationSource.RootVisual);
            Point offset = transform.Transform(new Point(0, 0));
            // Example: a cursor at client (50, 25) over an element whose origin sits at (40, 10)
            // in the root gives (10, 15).
            return new Point(client.X - offset.X, client.Y - offset.Y);
        }

        // from windows.h
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            /// <summary>
            /// Sequential layout keeps X before Y so the struct can be passed by reference to the
            /// user32 calls.
            /// </summary>
            public Int32 X;
            public Int32 Y;
        };
        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(ref Win32Point pt);

        [DllImport("user32.dll")]
        private static extern bool ScreenToClient(IntPtr hwnd, ref Win32Point pt);
    }
}
