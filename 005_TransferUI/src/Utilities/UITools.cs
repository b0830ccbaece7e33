/*
 * Static helpers for walking WPF element trees. They search upward through the visual or logical
 * parent chain for the nearest element of a given type, or downward through visual children for
 * the first match. The upward searches test the starting element first, so an element that already
 * has the requested type is returned as it is. Each search returns null when nothing matches.
 */
using System.Windows;
using System.Windows.Media;

using ToolsHelper;
using TransferUI.Utilities;
using ToolsHelper.RegisterInfo;
using GarviVo;
using GarviVo.CPod;
namespace TransferUI.Utilities
{
    public static class UITools
    {
        /// <summary>
        /// 查询Visual对象树里的某个控件。注意：如果没有在visual tree上的对象，则无法准确查询。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T FindAncestor<T>(DependencyObject obj)
            where T : DependencyObject
        {
            // Moves one parent at a time until the root, where GetParent yields null and ends the
            // loop.
            for (; obj != null; obj = VisualTreeHelper.GetParent(obj))
            {
                var foundObj = obj as T;
                if (foundObj != null)
                {
                    return foundObj;
                }
            }
            return null;
        }


        /// <summary>
        /// 查询LogicalTree的某个控件。注意：如果没有在logical tree上的对象，则无法准确查询。非常适用于查询弹出窗口中的对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T FindLogicalAncestor<T>(DependencyObject obj)
            where T : DependencyObject
        {
            // Same walk as FindAncestor, but it follows LogicalTreeHelper parents instead of
            // visual ones.
            for (; obj != null; obj = LogicalTreeHelper.GetParent(obj))
            {
                var foundObj = obj as T;
                if (foundObj != null)
                {
                    return foundObj;
                }
            }
            return null;
        }


        /// <summary>
        /// 给指定的对象在visual树上查找指定类型的祖先对象
        /// </summary>
        public static T FindAncestor<T>(this UIElement obj)
            where T : UIElement
        {
            // The cast to DependencyObject binds this call to the DependencyObject overload above,
            // so it does not call this extension method again.
            return FindAncestor<T>(obj as DependencyObject);
        }

        /// <summary>
        /// 在visual树上，查询指定类型的子对象
        /// </summary>
        /// <param name="obj"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            // Searches depth-first in child order: each child is tested, and a child that does not
            // match has its whole subtree searched before the next sibling. The first match in
            // that order is returned, even when a shallower match exists in a later sibling.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                {
                    return (T)child;
                }
                else
                {
                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }
    }
}
