using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TaldaRio.WPF.UI
{
    public static class Extensions
    {
        /// <summary>
        /// ScrollIntoView: Custom extension method that will scroll the 
        /// specified item into display inside the items control.
        /// The dependency is that the items control contains a scroll 
        /// viewer in its visual tree.
        /// </summary>
        public static void ScrollIntoView(this ItemsControl control, object item)
        {
            if (item == null)
                return;

            var viewer = GetDescendantByType(control, typeof (ScrollViewer)) as ScrollViewer;
            // Uses the item index as the offset, which matches only when the viewer scrolls by
            // item; throws if no ScrollViewer is found.
            viewer.ScrollToVerticalOffset(control.Items.IndexOf(item));
        }

        /// <summary>
        /// ScrollIntoEnd: Custom extension method that will scroll the 
        /// last item in the items control.
        /// </summary>
        public static void ScrollIntoView(this ItemsControl control)
        {
            // Scrolls to the last item; an empty control is left alone.
            int ind = control.Items.Count;
            if (ind == 0)
                return;
            ScrollIntoView(control, control.Items[ind-1]);
        }

        /// <summary>
        /// GetDescendantByType: Custom extension method that will find 
        /// the first descendant element that matches the specified type.
        /// Returns null if a matching element is not found.
        /// </summary>
        public static Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null)
                return null;
            // Matches the exact type only; subclasses are not found.
            if (element.GetType() == type)
                return element;
            Visual foundElement = null;
            // Applies the template first so templated children exist in the visual tree.
            if (element is FrameworkElement)
            {
                (element as FrameworkElement).ApplyTemplate();
            }
            // Depth-first: the first match in child order is returned.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                foundElement = GetDescendantByType(VisualTreeHelper.GetChild(element, i)  as Visual, type);
                if (foundElement != null)
                    break;
            }
            return foundElement;
        }
    }
}
