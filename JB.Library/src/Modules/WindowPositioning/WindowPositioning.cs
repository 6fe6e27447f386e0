/*
 * Puts a window back at the bounds stored under its type's full name and writes them back when it
 * closes. The static set lets only the first instance for a window register handlers. Closed
 * removes the window from the set so the set does not keep closed windows.
 */
using System.Collections.Generic;
using System.Windows;

namespace JB.Modules.WindowPositioning
{
    /// <summary>
    /// Attaches to a window: puts it where it was when it was last closed (if that place is on a screen)
    /// and stores its place when it closes. A window is attached once.
    /// </summary>
    public class WindowPositioning
    {
        private static readonly HashSet<Window> attached = new HashSet<Window>();
        private readonly Window window;
        private readonly WindowPosition position;

        public WindowPositioning(Window window)
        {
            // A later instance for the same window returns here with null fields and does nothing.
            if (!attached.Add(window))
                return;
            this.window = window;
            // All windows of one type share a single entry, so the one that closes last decides
            // the stored place.
            position = WindowPositionStorage.Current.Get(window.GetType().FullName);
            Restore();
            window.Closing += (s, e) => Store();
            window.Closed += (s, e) => attached.Remove(window);
        }

        private void Restore()
        {
            // NaN stands for a missing or unreadable value.
            double left = position.GetWindowProperty("Left", double.NaN), top = position.GetWindowProperty("Top", double.NaN);
            double width = position.GetWindowProperty("Width", double.NaN), height = position.GetWindowProperty("Height", double.NaN);
            Rect screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
                SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            // Restores only when all four values exist and the rectangle overlaps the virtual
            // screen of all monitors. For example, Left 3000 with Width 800 on one screen 1920
            // wide spans 3000 to 3800, misses 0 to 1920, and the window opens at its default
            // place.
            if (double.IsNaN(left) || double.IsNaN(top) || double.IsNaN(width) || double.IsNaN(height)
                || !screen.IntersectsWith(new Rect(left, top, width, height)))
                return;

            // Without Manual, the startup location would override Left and Top.
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = left;
            window.Top = top;
            // Fixed-size and content-sized windows keep their own size.
            if (window.ResizeMode != ResizeMode.NoResize && window.SizeToContent == SizeToContent.Manual)
            {
                window.Width = width;
                window.Height = height;
            }
            if (position.GetWindowProperty("WindowState", WindowState.Normal) == WindowState.Maximized)
                window.WindowState = WindowState.Maximized;
        }

        private void Store()
        {
            // When the window is not Normal, RestoreBounds holds the place it returns to, so that
            // place is stored.
            Rect bounds = window.WindowState == WindowState.Normal
                ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)
                : window.RestoreBounds;
            // RestoreBounds is Rect.Empty for a window that was never shown, so nothing is stored
            // then.
            if (bounds.IsEmpty || double.IsNaN(bounds.Left))
                return;
            // Each SetWindowProperty call saves the whole file, so these lines write it five
            // times.
            position.SetWindowProperty("Left", bounds.Left);
            position.SetWindowProperty("Top", bounds.Top);
            position.SetWindowProperty("Width", bounds.Width);
            position.SetWindowProperty("Height", bounds.Height);
            // Minimized is stored as Normal, so the window never reopens minimized.
            position.SetWindowProperty("WindowState", window.WindowState == WindowState.Maximized ? WindowState.Maximized : WindowState.Normal);
        }
    }
}
