using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalveLix.ViewModels;

/// <summary>
/// The texts sent to the synchronised phones; the monitor's WebSocket handler sets their status
/// by task id as the phones answer.
/// </summary>
public class ClipboardStatusListViewModel : ViewModelBase
{
    public ObservableCollection<ClipboardStatusListItemViewModel> Items { get; } = new();

    /// <summary>
    /// Answers that came before their item was added (the list is shown before the sends end).
    /// </summary>
    private readonly Dictionary<string, int> early = new();

    public void SetStatus(string taskId, int status)
    {
        var matched = Items.Where(x => x.TaskId == taskId).ToList();
        matched.ForEach(x => x.Status = status);
        if (matched.Count == 0)
            early[taskId] = status;
    }

    public void Add(ClipboardStatusListItemViewModel item)
    {
        if (early.Remove(item.TaskId, out var status))
            item.Status = status;
        Items.Add(item);
    }
}

public partial class ClipboardStatusListItemViewModel : ObservableObject
{
    [ObservableProperty] private string diskName;
    [ObservableProperty] private string copyText;

    /// <summary>
    /// 2 sending, 0 done, 1 failed.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    private int status;

    [ObservableProperty] private string taskId;

    public string StatusText => Status switch { 0 => "成功", 1 => "失败", _ => "发送中" };
}
