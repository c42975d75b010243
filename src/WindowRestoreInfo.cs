/*
 * Holds a window's bounds rectangle and WindowState together as one value; the Serializable
 * attribute lets serializers store and restore it as a whole.
 */
using System;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    [Serializable]
    public struct WindowRestoreInfo
    {
        private Rect m_Bounds;
        public Rect Bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        private WindowState m_WindowState;
        public WindowState WindowState
        {
            get { return m_WindowState; }
            set { m_WindowState = value; }
        }
    }
}
