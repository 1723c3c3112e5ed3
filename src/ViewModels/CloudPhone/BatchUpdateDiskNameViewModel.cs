/*
 * Renames several phones at once. The constructor builds one row per eligible phone, starting with
 * its current name, and Ok sends all the trimmed names in a single request.
 */
namespace ZalveLix.ViewModels.CloudPhone;

/// <summary>
/// A name per listed phone: each row's Name is the new name of its Value.
/// </summary>
public partial class BatchUpdateDiskNameViewModel : ViewModelBase
{
    public List<VItemViewModel<PhoneItemViewModel>> Items { get; }

    public BatchUpdateDiskNameViewModel(List<PhoneItemViewModel> phones)
    {
        // Only phones whose authPhone is "0" get a row; the others are neither shown nor renamed.
        Items = phones.Where(x => x.Phone.authPhone == "0").Select(x => new VItemViewModel<PhoneItemViewModel> { Name = x.Phone.diskName, Value = x }).ToList();
    }

    public void Close() => VDialogPageView.Get(View)?.Close();

    public async void Ok()
    {
        // A single blank row blocks the whole batch, and nothing is sent.
        if (Items.Any(x => x.Name.IsNullOrWhiteSpace()))
        {
            VToastBox.ShowWarning("请输入云机名称");
            return;
        }

        var result = await VLogic.UpdateDiskNames(Items.Select(x => (x.Value.Phone.id, x.Name.Trim())).ToList());
        if (result?.IsSuccess != true)
        {
            VToastBox.ShowError(result?.msg ?? "修改失败");
            return;
        }

        VDialogPageView.Get(View).DialogResult = true;
    }
}
