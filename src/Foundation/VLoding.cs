using System.Windows.Controls;
using System.Windows.Media;

namespace ZalveLix.Foundation;

/// <summary>
/// Busy overlay; nested Loading(true) calls need as many Loading(false).
/// </summary>
public static class VLoding
{
    private static int count;

    public static void Loading(bool show)
    {
        count = Math.Max(0, count + (show ? 1 : -1));
        if (show && count == 1)
            VMaskLayer.Show(nameof(VLoding), new TextBlock { Text = "加载中...", Foreground = Brushes.White, FontSize = 16 });
        else if (count == 0)
            VMaskLayer.Close(nameof(VLoding));
    }
}
