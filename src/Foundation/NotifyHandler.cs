using System.Windows;

namespace ZalveLix.Foundation;

/// <summary>
/// Tray balloon notices (WinForms NotifyIcon, created on first use, removed when the program exits).
/// The icon brings the main window back on a double click and offers 退出 to exit.
/// </summary>
public static class NotifyHandler
{
    private static System.Windows.Forms.NotifyIcon icon;

    public static void SendPhoneRunNotify(string msg)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null) return;
        if (!dispatcher.CheckAccess())
        {
            dispatcher.InvokeAsync(() => SendPhoneRunNotify(msg));
            return;
        }
        ShowIcon();
        icon.ShowBalloonTip(3000, "ZalveLix", msg, System.Windows.Forms.ToolTipIcon.Info);
    }

    public static void ShowIcon()
    {
        if (icon == null)
        {
            icon = new System.Windows.Forms.NotifyIcon { Icon = System.Drawing.SystemIcons.Application, Text = "ZalveLix", Visible = true };
            icon.DoubleClick += (_, _) => { V.MainWindow.Show(); V.MainWindow.Activate(); };
            icon.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            icon.ContextMenuStrip.Items.Add("退出", null, (_, _) => Application.Current.Shutdown());
            Application.Current.Exit += (_, _) => icon.Dispose();
        }
    }
}
