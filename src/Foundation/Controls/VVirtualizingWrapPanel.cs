using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalveLix.Foundation.Controls;

/// <summary>
/// The monitor's items panel: a wrap panel that can scroll the ScrollViewer around it.
/// </summary>
public class VVirtualizingWrapPanel : WrapPanel
{
    public void SetVerticalOffset(double offset)
    {
        DependencyObject parent = this;
        while (parent != null && parent is not ScrollViewer) parent = VisualTreeHelper.GetParent(parent);
        (parent as ScrollViewer)?.ScrollToVerticalOffset(offset);
    }
}
