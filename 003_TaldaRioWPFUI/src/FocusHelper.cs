/*
 * Sets logical and keyboard focus on an element later: a thread-pool work item invokes the change
 * back on the element's dispatcher at Normal priority, and Focus returns at once.
 */
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace TaldaRio.WPF.UI
{
    public static class FocusHelper
    {
        private delegate void MethodInvoker();

        public static void Focus(UIElement element)
        {
            // The element is passed as the work-item state and cast back; Invoke blocks the pool
            // thread until focus is set.
            ThreadPool.QueueUserWorkItem(foo =>
            {
                var elem = (UIElement)foo;

                elem.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)(() =>
                {
                    elem.Focus();
                    Keyboard.Focus(elem);
                }));
            }, element);
        }
    }
}
