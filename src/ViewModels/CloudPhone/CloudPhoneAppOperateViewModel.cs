/*
 * Load fetches the apps of all chosen phones in one request and fills Apps. Operate maps Suffix to
 * an operation code, then hands the phones and the chosen app to the monitor's group control
 * before closing the dialog.
 */
using System.Collections.ObjectModel;

namespace ZalveLix.ViewModels.CloudPhone;

/// <summary>
/// Lists the apps on CloudPhones; Suffix names the operation done on the chosen app: 卸载, 启动 or 停止.
/// </summary>
public partial class CloudPhoneAppOperateViewModel : ViewModelBase
{
    public string Suffix { get; set; }
    public List<MachineMonitorItemViewModel> CloudPhones { get; set; } = new();
    public ObservableCollection<AppPackageViewModel> Apps { get; } = new();

    public string Title => $"{Suffix}应用（{CloudPhones.Count}台）";

    public async void Load()
    {
        var result = await VLogic.GetPhoneApps(CloudPhones.Select(x => x.PhoneVM.Phone.id).ToList());
        if (result?.IsSuccess != true)
        {
            VToastBox.ShowError(result?.msg ?? "获取应用列表失败");
            return;
        }

        // Cleared only after a successful answer, so a failed reload keeps the old list.
        Apps.Clear();
        foreach (var app in result.As() ?? new())
        {
            Apps.Add(new AppPackageViewModel { AppPackage = app });
        }
    }

    public void Close() => VDialogPageView.Get(View)?.Close();

    public async void Operate(AppPackageViewModel app)
    {
        // 卸载 gives 0, 启动 gives 1 and 停止 gives 2. Any other Suffix, or no open monitor, makes
        // Operate do nothing.
        var type = Suffix switch { "卸载" => 0, "启动" => 1, "停止" => 2, _ => -1 };
        if (type < 0 || MultiWinMonitorViewModel.Self == null) return;

        await MultiWinMonitorViewModel.Self.OneGroupControl(CloudPhones, type, app);
        VDialogPageView.Get(View).DialogResult = true;
        VToastBox.ShowSuccess($"已发送{Suffix}指令");
    }
}
