using System.Windows;

namespace ZalveLix.Foundation;

/// <summary>
/// Tray balloon notices (WinForms NotifyIcon, created on first use, removed when the program exits).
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
        if (icon == null)
        {
            icon = new System.Windows.Forms.NotifyIcon { Icon = System.Drawing.SystemIcons.Application, Text = "ZalveLix", Visible = true };
            Application.Current.Exit += (_, _) => icon.Dispose();
        }
        icon.ShowBalloonTip(3000, "ZalveLix", msg, System.Windows.Forms.ToolTipIcon.Info);
    }
}
