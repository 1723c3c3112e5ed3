using System.Windows;
using System.Windows.Documents;

namespace ZalveLix.Foundation;

public static class VDialogBox
{
    /// <summary>Confirmation built from runs; true after 确定.</summary>
    public static bool Show(IEnumerable<Run> content) =>
        VMessageDialogViewModel.ShowDialog("提示", content.Cast<Inline>().ToList()) == true;

    /// <summary>True when the answer is OK or Yes.</summary>
    public static bool Show(string msg, string title, MessageBoxButton buttons)
    {
        var owner = VDialogPageView.Owner();
        var result = owner == null ? MessageBox.Show(msg, title, buttons) : MessageBox.Show(owner, msg, title, buttons);
        return result is MessageBoxResult.OK or MessageBoxResult.Yes;
    }
}
