/*
 * Lists the account's transferable phones, preselecting those whose ids are in
 * DefaultSelectIdList, and checks the choice before a transfer. Next requires at least one
 * selected phone, an account that passes IsPhone and a typed password. It then encrypts the
 * password and opens the confirmation dialog. Only when that dialog returns true does this dialog
 * close and the result dialog open with the confirmation's Record.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Views.CloudPhone;

namespace ZalveLix.ViewModels.CloudPhone;

/// <summary>
/// Chooses the phones and the receiving account; the confirmation does the transfer.
/// </summary>
public partial class TransferPhoneViewModel : ViewModelBase
{
    [ObservableProperty] string account = "";

    public List<long> DefaultSelectIdList { get; set; } = new();
    public PasswordBox PasswordBox { get; set; }
    public ObservableCollection<PhoneItemViewModel> Phones { get; } = new();

    public async void Load()
    {
        var result = await VLogic.GetCloudPhoneListAll();
        // A null DefaultSelectIdList selects nothing.
        var selected = DefaultSelectIdList ?? new();
        // Clearing first stops a repeated Load from doubling the list.
        Phones.Clear();
        // Only the account's own phones can be transferred, not ones granted to it.
        foreach (var phone in result?.As()?.diskInfo?.Where(x => x.authPhone == "0") ?? [])
        {
            Phones.Add(new PhoneItemViewModel(phone) { IsSelected = selected.Contains(phone.id) });
        }
    }

    public void Close() => VDialogPageView.Get(View)?.Close();

    public async void Next()
    {
        var phones = Phones.Where(x => x.IsSelected).Select(x => x.Phone).ToList();
        if (phones.Count == 0)
        {
            VToastBox.ShowWarning("请选择要转移的云机");
            return;
        }
        if (!Account.Trim().IsPhone())
        {
            VToastBox.ShowWarning("请输入正确的接收账号");
            return;
        }
        if (PasswordBox.Password.IsNullOrWhiteSpace())
        {
            VToastBox.ShowWarning("请输入二级密码");
            return;
        }

        // The account is trimmed here as in the check above, so the confirmation shows and sends
        // the value that was validated.
        var confirm = new TransferConfirmViewModel
        {
            Phones = phones,
            Account = Account.Trim(),
            Password = await V.GetRsaPassword(PasswordBox.Password),
        };
        if (VDialogPageView.ShowDialog(new TransferConfirmView(confirm)) != true) return;

        // This dialog is marked successful before the result dialog opens.
        VDialogPageView.Get(View).DialogResult = true;
        VDialogPageView.ShowDialog(new TransferResultView { DataContext = new TransferResultViewModel { Record = confirm.Record } });
    }
}
