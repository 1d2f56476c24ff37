/*
 * Searches and walks the WPF visual tree through VisualTreeHelper. FindChild takes the first
 * result of the lazy depth-first search in FindVisualChildren, so the walk stops as soon as one
 * match is found. DumpVisualTree walks the same tree recursively and adds one tab of indentation
 * at each level.
 */
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Forms;

namespace RhinoWindows.Forms
{
    internal static class WpfExtensions
    {
        public static T FindChild<T>(this DependencyObject parent, string childName = null) where T : DependencyObject
        {
            return parent.FindVisualChildren<T>(childName).FirstOrDefault();
        }
        /// <summary>
        /// Results come in depth-first order, following child index. A null parent gives an empty
        /// sequence, so FindChild then returns null.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent, string childName = null) where T : DependencyObject
        {
            if (parent == null)
            {
                yield break;
            }
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T result = child as T;
                if (result == null)
                {
                    // If the child is not of the request child type child
                    // try to get child types recursivly from child object
                    foreach (var childChild in FindVisualChildren<T>(child, childName))
                    {
                        yield return childChild;
                    }
                }
                else
                {
                    // A child of the right type but with a different name is not returned. Its
                    // subtree is still searched, because a match may be nested inside it.
                    if (childName != null)
                    {
                        FrameworkElement frameworkElement = child as FrameworkElement;
                        if (frameworkElement != null && frameworkElement.Name == childName)
                        {
                            yield return result;
                        }
                        else
                        {
                            foreach (var childChild in FindVisualChildren<T>(child, childName))
                            {
                                yield return childChild;
                            }
                        }
                    }
                    else
                    {
                        // With no name given, a matching element is returned without searching its
                        // own descendants. For example, a StackPanel nested inside a matched
                        // StackPanel is never yielded.
                        yield return result;
                    }
                }
            }
        }
        public static void DumpVisualTree(this DependencyObject obj, string tabs)
        {
            int total = VisualTreeHelper.GetChildrenCount(obj);
            string type = tabs + obj.GetType().FullName;
            FrameworkElement z = obj as FrameworkElement;
            if (z != null && !string.IsNullOrWhiteSpace(z.Name))
                type += $" Name({z.Name})";
            // Each child is visited with one more tab in its prefix, so a grandchild gets the
            // original tabs plus two.
            for (int x = 0; x < total; x++)
                (VisualTreeHelper.GetChild(obj, x)).DumpVisualTree(tabs + "\t");
        }
    }
}
