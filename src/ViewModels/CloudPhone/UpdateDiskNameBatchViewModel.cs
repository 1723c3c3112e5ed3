using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalveLix.ViewModels.CloudPhone;

/// <summary>
/// One name for all phones of IdList; the service numbers them in the list's order.
/// </summary>
public partial class UpdateDiskNameBatchViewModel : ViewModelBase
{
    [ObservableProperty] string diskName = "";

    public List<long> IdList { get; set; } = new();

    public void Close() => VDialogPageView.Get(View)?.Close();

    public async void Ok()
    {
        if (DiskName.IsNullOrWhiteSpace())
        {
            VToastBox.ShowWarning("请输入云机名称");
            return;
        }

        var result = await VLogic.UpdateDiskNameBatch(IdList, DiskName.Trim());
        if (result?.IsSuccess != true)
        {
            VToastBox.ShowError(result?.msg ?? "修改失败");
            return;
        }

        VDialogPageView.Get(View).DialogResult = true;
    }
}
