/*
 * Renames one phone. The name must not be blank and is trimmed before it is sent.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalveLix.ViewModels.CloudPhone;

public partial class UpdateDiskNameViewModel : ViewModelBase
{
    [ObservableProperty] string diskName = "";

    public PhoneItemViewModel Item { get; set; }

    public void Close() => VDialogPageView.Get(View)?.Close();

    public async void Ok()
    {
        if (DiskName.IsNullOrWhiteSpace())
        {
            VToastBox.ShowWarning("请输入云机名称");
            return;
        }

        var name = DiskName.Trim();
        var result = await VLogic.UpdateDiskName(Item.Phone.id, name);
        if (result?.IsSuccess != true)
        {
            VToastBox.ShowError(result?.msg ?? "修改失败");
            return;
        }

        // Both the bound DiskName and the model's diskName change only after the service accepts
        // the name, so the lists show the new name without reloading.
        Item.DiskName = Item.Phone.diskName = name;
        VDialogPageView.Get(View).DialogResult = true;
    }
}
