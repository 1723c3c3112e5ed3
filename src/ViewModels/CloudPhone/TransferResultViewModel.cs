/*
 * Summarises a finished transfer's success and failure counts and opens the record's details by
 * its id.
 */
using ZalveLix.Views.CloudPhone;

namespace ZalveLix.ViewModels.CloudPhone;

public partial class TransferResultViewModel : ViewModelBase
{
    public TransferRecordModel Record { get; set; }

    public string Message => $"转移到账号 {Record?.account}：成功{Record?.successCount}台，失败{Record?.failCount}台";

    public void Close() => VDialogPageView.Get(View)?.Close();

    public void ShowDetail()
    {
        // Without a record there is no id to look up.
        if (Record == null) return;
        VDialogPageView.ShowDialog(new TransferRecodDetilsView(new TransferRecodDetilsViewModel { RecordId = Record.id }));
    }
}
