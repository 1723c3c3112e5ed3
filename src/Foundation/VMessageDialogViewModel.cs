/*
 * Builds the dialog's view in code: a wrapping text block with the message, then a right-aligned
 * row with the two buttons, shown modally through VDialogPageView under the given title.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ZalveLix.Foundation;

/// <summary>
/// Confirmation dialog: the message with 确定 / 取消; returns true only after 确定.
/// </summary>
public static class VMessageDialogViewModel
{
    public static bool? ShowDialog(string title, string msg) => ShowDialog(title, new List<Inline> { new Run(msg) });

    public static bool? ShowDialog(string title, List<Inline> content)
    {
        var text = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 420, Margin = new Thickness(0, 0, 0, 16) };
        text.Inlines.AddRange(content);
        var ok = new Button { Content = "确定", IsDefault = true, MinWidth = 80, Margin = new Thickness(0, 0, 8, 0) };
        var cancel = new Button { Content = "取消", IsCancel = true, MinWidth = 80 };
        var view = new StackPanel
        {
            Margin = new Thickness(20),
            Children =
            {
                text,
                new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { ok, cancel } }
            }
        };
        // Setting DialogResult closes the modal window. 取消 is the cancel button, so it and Esc
        // close the dialog without true, and the caller gets false.
        ok.Click += (_, _) => VDialogPageView.Get(view).DialogResult = true;
        return VDialogPageView.ShowDialog(view, title);
    }
}
