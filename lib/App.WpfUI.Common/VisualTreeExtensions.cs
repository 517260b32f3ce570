/*
 * Walks the WPF visual tree below an element and lazily yields every descendant of the requested
 * type in depth-first pre-order, so each child comes before its own descendants and siblings come
 * in the order VisualTreeHelper reports them.
 */
namespace Brimerel.MIP.UI.App.WpfUI.Common
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Helpers on the visual tree.
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>Gets every descendant of the given type, depth first.</summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            // A null start ends the sequence empty instead of throwing.
            if (parent == null)
            {
                yield break;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var match = child as T;
                if (match != null)
                {
                    yield return match;
                }

                // The recursion runs for every child, matched or not, so matches nested under
                // elements of other types are found too.
                foreach (var descendant in child.FindVisualChildren<T>())
                {
                    yield return descendant;
                }
            }
        }
    }
}
