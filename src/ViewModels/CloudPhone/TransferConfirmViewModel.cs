/*
 * Asks for the final confirmation of a transfer and carries it out. Ok sends the chosen phones'
 * ids, the receiving account and the encrypted password to the service.
 */
namespace ZalveLix.ViewModels.CloudPhone;

public partial class TransferConfirmViewModel : ViewModelBase
{
    public List<CloudPhoneModel> Phones { get; set; } = new();
    public string Account { get; set; }
    /// <summary>The secondary password, already RSA-encrypted.</summary>
    public string Password { get; set; }
    /// <summary>The transfer's record, set when the service has done it.</summary>
    public TransferRecordModel Record { get; private set; }

    public string Message => $"确定将以下{Phones.Count}台云机转移到账号 {Account} 吗？转移后将无法撤回。";

    public void Close() => VDialogPageView.Get(View)?.Close();

    public async void Ok()
    {
        var result = await VLogic.TransferPhone(Phones.Select(x => x.id).ToList(), Account, Password);
        if (result?.IsSuccess != true)
        {
            VToastBox.ShowError(result?.msg ?? "转移失败");
            return;
        }

        // Record is stored before DialogResult is set, because the caller reads it after the
        // dialog returns true and uses it to show the result.
        Record = result.As();
        VDialogPageView.Get(View).DialogResult = true;
    }
}
