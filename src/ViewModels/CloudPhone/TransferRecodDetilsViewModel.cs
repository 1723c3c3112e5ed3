/*
 * Fetches the transfer record with RecordId and binds it as Record. On failure it shows the
 * service's message or a default error and keeps the previous Record.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalveLix.ViewModels.CloudPhone;

public partial class TransferRecodDetilsViewModel : ViewModelBase
{
    [ObservableProperty] TransferRecordModel record;

    public long RecordId { get; set; }

    public async void Load()
    {
        var result = await VLogic.GetTransferRecord(RecordId);
        if (result?.IsSuccess != true)
        {
            VToastBox.ShowError(result?.msg ?? "获取转移记录失败");
            return;
        }

        Record = result.As();
    }

    public void Close() => VDialogPageView.Get(View)?.Close();
}
