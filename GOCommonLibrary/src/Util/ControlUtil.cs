/*
 * WPF and shell helpers: opening a URL through the shell, testing whether a ListBox is scrolled to
 * its end by finding the scroll bars in its visual tree, and reading the assembly version.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace GroupOffice.Util
{
    class ControlUtil
    {
        public static void OpenWebBrowser(string url)
        {
            // Process.Start hands the string to the shell, so the program registered for the URL
            // opens it.
            System.Diagnostics.Process.Start(url);
        }

        //listBox아래까지 scroll 되었는지 여부
        public static bool IsListBoxBottomPosition(ListBox lb)
        {
            bool bRet = false;
            // The ListBox's template must be applied; before that its visual tree holds no
            // ScrollBar and the result is false.
            List<ScrollBar> list = GetVisualChildCollection<ScrollBar>(lb);
            foreach (ScrollBar scrollBar in list)
            {
                if (scrollBar.Orientation == Orientation.Horizontal) continue;
                // True when any vertical scroll bar sits at its maximum; horizontal ones are
                // skipped so horizontal scrolling never counts.
                if (scrollBar.Value == scrollBar.Maximum)
                {
                    bRet = true;
                    break;
                }
            }
            return bRet;
        }

        private static List<T> GetVisualChildCollection<T>(object parent) where T : Visual
        {
            List<T> visualCollection = new List<T>();
            GetVisualChildCollection<T>(parent as DependencyObject, visualCollection);
            return visualCollection;
        }

        /// <summary>
        /// Depth-first walk: a child of type T is collected and not searched further; any other
        /// child is searched recursively.
        /// </summary>
        private static void GetVisualChildCollection<T>(DependencyObject parent, List<T> visualCollection) where T : Visual
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                {
                    visualCollection.Add(child as T);
                }
                else if (child != null)
                {
                    GetVisualChildCollection(child, visualCollection);
                }
            }
        }

        public static string GetAppVersionString()
        {
            // Version of the assembly holding this class, in four parts such as 1.0.0.0.
            Assembly asm = Assembly.GetExecutingAssembly();
            Version ver = asm.GetName().Version;
            return ver.ToString();
        }
    }
}
