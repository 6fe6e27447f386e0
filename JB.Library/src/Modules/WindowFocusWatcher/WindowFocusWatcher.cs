using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace JB.Modules.WindowFocusWatcher
{
    /// <summary>
    /// Tells when a window is no longer used: while it does not have the focus, <see cref="MeWasNotUsed"/>
    /// is raised on every look (four times a second), until the window is closed. All watchers share one
    /// timer on the UI thread; <see cref="Dispose"/> ends them all.
    /// </summary>
    public class WindowFocusWatcher
    {
        private static readonly List<WindowFocusWatcher> watchers = new List<WindowFocusWatcher>();
        private static DispatcherTimer timer;

        /// <summary>
        /// Raised while the window does not have the focus.
        /// </summary>
        public event EventHandler MeWasNotUsed;

        /// <summary>
        /// The watched window.
        /// </summary>
        public Window Window { get; private set; }

        /// <summary>
        /// Starts watching the window (call on its UI thread).
        /// </summary>
        public WindowFocusWatcher(Window window)
        {
            Window = window;
            window.Closed += (sender, e) => watchers.Remove(this);
            watchers.Add(this);
            if (timer == null)
            {
                timer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(250) };
                timer.Tick += Timer_Tick;
            }
            timer.Start();
        }

        private static void Timer_Tick(object sender, EventArgs e)
        {
            foreach (WindowFocusWatcher watcher in watchers.ToArray())
            {
                if (!watcher.Window.IsActive && watcher.MeWasNotUsed != null)
                    watcher.MeWasNotUsed(watcher, EventArgs.Empty);
            }
            if (watchers.Count == 0)
                timer.Stop();
        }

        /// <summary>
        /// Stops watching all windows.
        /// </summary>
        public static void Dispose()
        {
            watchers.Clear();
            if (timer != null)
                timer.Stop();
            timer = null;
        }
    }
}
