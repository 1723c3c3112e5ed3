/*
 * Keeps at most one overlay window per name in a dictionary. Show closes any overlay of the same
 * name before opening the new one, and each overlay removes its own entry when it closes. The
 * overlay copies the owner's position and size; when there is no owner or the owner is maximized,
 * it covers the whole screen instead.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalveLix.Foundation;

/// <summary>
/// Named overlays: a dimmed borderless window over the owner (default: the active window) with the content in its middle.
/// </summary>
public static class VMaskLayer
{
    private static readonly Dictionary<string, Window> layers = new();

    public static Window Show(string name, FrameworkElement content, Window owner = null)
    {
        Close(name);
        owner ??= VDialogPageView.Owner();
        var window = new Window
        {
            Owner = owner,
            WindowStyle = WindowStyle.None,
            AllowsTransparency = true,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)),
            Content = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                // a Page may only be hosted by a Window or a Frame
                Child = content is Page ? new Frame { Content = content, NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden } : content
            }
        };
        if (owner != null && owner.WindowState != WindowState.Maximized)
        {
            window.Left = owner.Left;
            window.Top = owner.Top;
            window.Width = owner.ActualWidth;
            window.Height = owner.ActualHeight;
        }
        else window.WindowState = WindowState.Maximized;
        // The entry is removed only if it still points to this window, so closing a replaced
        // overlay cannot drop the newer one under the same name.
        window.Closed += (_, _) =>
        {
            if (layers.TryGetValue(name, out var w) && w == window) layers.Remove(name);
        };
        layers[name] = window;
        window.Show();
        return window;
    }

    public static void Close(string name)
    {
        // The entry is removed before the window closes, so the Closed handler finds no entry; an
        // unknown name does nothing.
        if (layers.Remove(name, out var window)) window.Close();
    }
}
