/*
 * Reads the mouse pointer position through the Win32 GetCursorPos call, either as raw screen
 * coordinates or, through ScreenToClient, relative to the client area of the window that hosts a
 * given WPF visual.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Runtime.InteropServices;

namespace DocumentCapture.Utility
{
    public static class CursorInfo
    {
        [StructLayout(LayoutKind.Sequential)]
        struct POINT
        {
            public int X, Y;
        };

        [DllImport("User32.Dll")]
        static extern void GetCursorPos(out POINT pt);

        [DllImport("User32.Dll")]
        static extern int ScreenToClient(IntPtr hwnd, ref POINT pt);

        public static Point GetNowPosition(Visual v)
        {
            POINT pt;
            GetCursorPos(out pt);
            var ioSource = PresentationSource.FromVisual(v) as HwndSource;
            // If v is not shown in an HwndSource-backed window, ioSource is null and reading
            // Handle throws.
            ScreenToClient(ioSource.Handle, ref pt);
            return new Point(pt.X, pt.Y);
        }

        /// <summary>
        /// The visual argument is unused, and the result is in Win32 screen coordinates, not
        /// converted to WPF device-independent units.
        /// </summary>
        public static Point GetScreenPosition(Visual v)
        {
            POINT pt;
            GetCursorPos(out pt);
            return new Point(pt.X, pt.Y);
        }
    }
}
