using System.Windows;

namespace ZalveLix.Foundation;

/// <summary>
/// Hosts a view (UserControl) in its own window; the view closes it through Get(view).
/// </summary>
public static class VDialogPageView
{
    /// <summary>Modal; returns the window's DialogResult.</summary>
    public static bool? ShowDialog(FrameworkElement view) => ShowDialog(view, null);

    internal static bool? ShowDialog(FrameworkElement view, string title) => Create(view, title).ShowDialog();

    public static Window Show(FrameworkElement view)
    {
        var window = Create(view, null);
        window.Show();
        return window;
    }

    public static Window Get(FrameworkElement view) => view == null ? null : Window.GetWindow(view);

    public static List<T> GetList<T>() =>
        Application.Current.Windows.OfType<Window>().Select(w => w.Content).OfType<T>().ToList();

    /// <summary>The active window of the program, else the main window once it is shown.</summary>
    internal static Window Owner() =>
        Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w.IsVisible)
        ?? (V.MainWindow?.IsVisible == true ? V.MainWindow : null);

    private static Window Create(FrameworkElement view, string title)
    {
        var owner = Owner();
        return new Window
        {
            Title = title ?? "ZalveLix",
            Content = view,
            Owner = owner,
            SizeToContent = SizeToContent.WidthAndHeight,
            MaxWidth = SystemParameters.WorkArea.Width,
            MaxHeight = SystemParameters.WorkArea.Height,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = owner == null,
            WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner
        };
    }
}
