using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.ViewModels.CloudPhone;
using ZalveLix.Views;

namespace ZalveLix.ViewModels;

/// <summary>
/// Sends one line of text to each synchronised phone, in the monitor's order.
/// </summary>
public partial class ClipboardViewModel : ViewModelBase
{
    /// <summary>
    /// Task ids keep rising across sends, so an answer never matches an older list.
    /// </summary>
    private static int nextTaskId = 1;

    [ObservableProperty] private int syncOpDeviceCount = 1;
    [ObservableProperty] private string text;

    /// <summary>
    /// True types the text through the keyboard; false puts it on the clipboard.
    /// </summary>
    [ObservableProperty] private bool agentInput;

    public async void Send()
    {
        var lines = (Text ?? "").Split('\n').Select(x => x.TrimEnd('\r')).Where(x => x.Length > 0).ToList();
        if (lines.Count == 0)
        {
            VToastBox.ShowWarning("请输入要发送的文本，每行发送到一台设备");
            return;
        }

        var start = nextTaskId;
        nextTaskId += lines.Count;
        // Shown before sending, so that answers arriving during the sends find the list.
        var vm = new ClipboardStatusListViewModel();
        var view = new ClipboardStatusListView(vm);
        VDialogPageView.Show(view);
        var items = await MultiWinMonitorViewModel.GroupControlSendListOrderText(lines, AgentInput, start);
        items.ForEach(vm.Add);
        // PaaS phones take the text directly and report nothing.
        if (items.Count == 0)
            VDialogPageView.Get(view)?.Close();
    }
}
