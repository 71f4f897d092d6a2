/*
 * Extension methods that walk up the visual tree; GetVisualAncestors lazily yields each
 * FrameworkElement parent from GetVisualParent, nearest first, excluding the start node.
 */
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;

namespace BingImages
{
    static class TreeHelpers
    {
        public static IEnumerable<FrameworkElement> GetVisualAncestors(this FrameworkElement node)
        {
            FrameworkElement parent = node.GetVisualParent();
            while (parent != null)
            {
                yield return parent;
                parent = parent.GetVisualParent();
            }
        }
        public static FrameworkElement GetVisualParent(this FrameworkElement node)
        {
            // A parent that is not a FrameworkElement becomes null here, which also stops the
            // ancestor walk.
            return VisualTreeHelper.GetParent(node) as FrameworkElement;
        }
    }
}
