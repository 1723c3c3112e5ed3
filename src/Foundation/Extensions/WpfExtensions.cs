/*
 * WPF helpers that turn colour strings into colours and brushes and find a descendant of a given
 * type in the visual tree.
 */
using System.Windows;
using System.Windows.Media;

namespace ZalveLix.Foundation.Extensions
{
    /// <summary>
    /// 用到 WPF 类型的扩展方法，与 Extensions 分开，测试只加载后者。
    /// </summary>
    public static class WpfExtensions
    {
        /// <summary>
        /// "#333333" 形式的颜色。
        /// </summary>
        public static Color Color(this string hex) => (Color)ColorConverter.ConvertFromString(hex);

        /// <summary>
        /// Each call builds a new brush.
        /// </summary>
        public static SolidColorBrush Brush(this string hex) => new(hex.Color());

        /// <summary>
        /// 在可视树中找第一个 T 类型的后代（深度优先）。
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject parent) where T : class
        {
            if (parent == null) return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // Each child is tested before its own subtree is searched, so a match near the top
                // of an earlier branch wins.
                if (child is T found) return found;
                if (child.FindVisualChild<T>() is { } deeper) return deeper;
            }
            return null;
        }
    }
}
