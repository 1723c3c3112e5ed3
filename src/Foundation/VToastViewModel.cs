using System.Windows.Documents;

namespace ZalveLix.Foundation;

/// <summary>
/// Toast over the active window.
/// </summary>
public static class VToastViewModel
{
    public static void Show(string msg) => VToastBox.Show(null, msg);

    public static void Show(IEnumerable<Run> content) => VToastBox.Toast(null, content, VToastState.Info);
}
