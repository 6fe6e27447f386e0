using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace JB.Modules.WindowPositioning
{
    /// <summary>
    /// Window facts read from the operating system.
    /// </summary>
    public static class OSInterop
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        /// <summary>
        /// Top left corner of the window on the screen in device pixels, also while it is maximized (where
        /// Left and Top give the restore place).
        /// </summary>
        public static Point GetAbsolutePosition(Window window)
        {
            RECT rect;
            if (!GetWindowRect(new WindowInteropHelper(window).Handle, out rect))
                return new Point(window.Left, window.Top);
            return new Point(rect.Left, rect.Top);
        }
    }
}
