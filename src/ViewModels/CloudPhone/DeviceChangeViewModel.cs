/*
 * Load lists the account's own phones. Ok takes the checked ones, asks for confirmation and closes
 * their open stream windows. It then requests the change for all of them and, on success, sets the
 * dialog result and awaits SuccessCallback with the ids.
 */
using System.Collections.ObjectModel;

namespace ZalveLix.ViewModels.CloudPhone;

/// <summary>
/// Moves the checked phones to new devices; SuccessCallback then reloads them.
/// </summary>
public partial class DeviceChangeViewModel : ViewModelBase
{
    public Func<List<long>, Task> SuccessCallback { get; set; }
    public ObservableCollection<PhoneItemViewModel> Phones { get; } = new();

    public async void Load()
    {
        var result = await VLogic.GetCloudPhoneListAll();
        Phones.Clear();
        // Phones granted by other accounts cannot change device.
        foreach (var phone in result?.As()?.diskInfo?.Where(x => x.authPhone == "0") ?? [])
        {
            Phones.Add(new PhoneItemViewModel(phone));
        }
    }

    public void Close() => VDialogPageView.Get(View)?.Close();

    public async void Ok()
    {
        var ids = Phones.Where(x => x.IsSelected).Select(x => x.Phone.id).ToList();
        // With nothing checked, it warns and stops before the confirmation.
        if (ids.Count == 0)
        {
            VToastBox.ShowWarning("请选择云机");
            return;
        }
        if (VMessageDialogViewModel.ShowDialog("更换设备", "更换设备将会清理云手机的所有数据，并更换IP\n地址") != true) return;

        foreach (var id in ids)
        {
            // The windows close before the request is sent, so they stay closed even if the
            // request fails.
            if (V.OpenedWindows.TryGetValue(id, out var win)) win.Close();
        }

        var result = await VLogic.ChangeDevices(ids);
        if (result?.IsSuccess != true)
        {
            VToastBox.ShowError(result?.msg ?? "更换失败");
            return;
        }

        VDialogPageView.Get(View).DialogResult = true;
        VToastBox.ShowSuccess("更换成功");
        // Runs only after a successful change, once the dialog result is set.
        if (SuccessCallback != null) await SuccessCallback(ids);
    }
}
