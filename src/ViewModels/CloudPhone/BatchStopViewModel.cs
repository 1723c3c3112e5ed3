/*
 * Powers off the phones of the chosen monitor tiles in one request. The dialog closes with a true
 * result only when the service reports success.
 */
namespace ZalveLix.ViewModels.CloudPhone;

public partial class BatchStopViewModel : ViewModelBase
{
    public List<MachineMonitorItemViewModel> CloudPhones { get; set; } = new();

    public string Message => $"即将关闭你选择的{CloudPhones.Count}台云手机，是否继续？";

    public void Close() => VDialogPageView.Get(View)?.Close();

    public async void Ok()
    {
        // On failure the dialog stays open with an error toast.
        var result = await VLogic.PowerOff(CloudPhones.Select(x => x.PhoneVM.Phone.id).ToArray());
        if (result?.IsSuccess != true)
        {
            VToastBox.ShowError(result?.msg ?? "关机失败");
            return;
        }

        VDialogPageView.Get(View).DialogResult = true;
        VToastBox.ShowSuccess("关机成功");
    }
}
