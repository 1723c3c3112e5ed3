/*
 * Loads the parameters of the phone with UserCardId into Detail. On a failed or missing result it
 * shows the service's message or a default error and leaves Detail unchanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalveLix.ViewModels.CloudPhone;

public partial class PhoneParameterDetailViewModel : ViewModelBase
{
    [ObservableProperty] PhoneParameterModel detail;

    public long UserCardId { get; set; }

    public async void Load()
    {
        var result = await VLogic.GetPhoneParameter(UserCardId);
        if (result?.IsSuccess != true)
        {
            VToastBox.ShowError(result?.msg ?? "获取参数失败");
            return;
        }

        Detail = result.As();
    }

    public void Close() => VDialogPageView.Get(View)?.Close();
}
