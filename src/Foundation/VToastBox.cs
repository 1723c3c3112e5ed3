/*
 * Shows short messages in small windows that do not take focus. Show moves the call to the UI
 * thread when needed. Toast builds the coloured text, picks an owner and starts a two-second timer
 * that closes the window. The shortcut methods pass no owner, so their toast goes over the active
 * or main window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace ZalveLix.Foundation;

/// <summary>
/// A short message in a small window over the owner's window that closes itself after two seconds.
/// </summary>
public static class VToastBox
{
    public static void ShowSuccess(string msg) => Show(null, msg, VToastState.Success);
    public static void ShowError(string msg) => Show(null, msg, VToastState.Error);
    public static void ShowWarning(string msg) => Show(null, msg, VToastState.Warning);

    public static void Show(FrameworkElement owner, string msg, VToastState state = VToastState.Info)
    {
        var dispatcher = Application.Current?.Dispatcher;
        // Without a running application there is no dispatcher, and the message is dropped.
        if (dispatcher == null) return;
        if (!dispatcher.CheckAccess())
        {
            // InvokeAsync queues the call, so a background caller does not wait for the toast.
            dispatcher.InvokeAsync(() => Show(owner, msg, state));
            return;
        }
        Toast(owner, new[] { new Run(msg) }, state);
    }

    internal static void Toast(FrameworkElement owner, IEnumerable<Inline> content, VToastState state)
    {
        var text = new TextBlock
        {
            Margin = new Thickness(16, 8, 16, 8),
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 400,
            Foreground = state switch
            {
                VToastState.Success => Brushes.LightGreen,
                VToastState.Warning => Brushes.Orange,
                VToastState.Error => Brushes.Tomato,
                _ => Brushes.White
            }
        };
        text.Inlines.AddRange(content);
        // The given element's own window wins. Otherwise the active window is used, then the
        // visible main window; with none, the toast centres on the screen.
        var ownerWindow = (owner == null ? null : Window.GetWindow(owner)) ?? VDialogPageView.Owner();
        var window = new Window
        {
            Content = text,
            Background = Brushes.Black,
            Owner = ownerWindow,
            WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            SizeToContent = SizeToContent.WidthAndHeight,
            ShowInTaskbar = false,
            ShowActivated = false,
            WindowStartupLocation = ownerWindow == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner
        };
        window.Show();
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            window.Close();
        };
        // If the window closes early, for example together with its owner, this stops the timer so
        // Close is not called a second time.
        window.Closed += (_, _) => timer.Stop();
        timer.Start();
    }
}
