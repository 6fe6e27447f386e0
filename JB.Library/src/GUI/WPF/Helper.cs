using System;
using System.Windows;
using System.Windows.Threading;

namespace JB.GUI.WPF
{
    /// <summary>
    /// Makes the UI thread draw now, while it is busy with work of its own.
    /// </summary>
    public static class Helper
    {
        /// <summary>Lays the element out again and lets the dispatcher draw it.</summary>
        public static void Render(UIElement element)
        {
            element.InvalidateVisual();
            element.UpdateLayout();
            element.Refresh();
        }

        /// <summary>
        /// Runs everything queued on the element's dispatcher above background priority (layout, drawing,
        /// queued updates), then returns.
        /// </summary>
        public static void Refresh(this UIElement element)
        {
            element.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }
    }
}
