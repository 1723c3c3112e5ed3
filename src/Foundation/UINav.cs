namespace ZalveLix.Foundation;

public static class UINav
{
    /// <summary>Shows the page that the main window showed before the current one.</summary>
    public static void GoBack() => V.MainWindow?.VM?.GoBack();
}
