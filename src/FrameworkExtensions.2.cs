using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Browser;

public static partial class FrameworkExtensions {
    /// <summary>
    /// Walks the visual tree depth first; a matching element comes before its own descendants, and
    /// matches nested inside matches are also returned.
    /// </summary>
    public static IEnumerable<T> Descendants<T>(this DependencyObject parent)
    where T : DependencyObject {
        int childCount = VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < childCount; i++) {
            DependencyObject child = VisualTreeHelper.GetChild(parent, i);
            if (child is T) {
                yield return CastOrThrow<T>(child);
            }
            foreach (T descendant in child.Descendants<T>())
                if (descendant != null) {
                    yield return descendant;
                }
        }
    }
}
