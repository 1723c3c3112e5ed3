/*
 * Lists the brands the service offers and sends Parameter, stamped with userCardId, to set a
 * phone's device parameters.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalveLix.ViewModels.CloudPhone;

/// <summary>
/// Sets a phone's device parameters; a brand tile sets Parameter.brand with executeType 4 and calls Ok.
/// </summary>
public partial class PhoneParameterViewModel : ViewModelBase
{
    [ObservableProperty] string brand;
    [ObservableProperty] List<string> brands = new();

    public long userCardId { get; set; }
    public PhoneParameterModel Parameter { get; } = new();

    public async void Load()
    {
        var result = await VLogic.GetPhoneParameterBrands();
        Brands = result?.As() ?? new();
    }

    public void Close() => VDialogPageView.Get(View)?.Close();

    public async void Ok()
    {
        // userCardId is copied only when sending, so it must be set before Ok runs; the phone
        // window sets it when it opens this dialog.
        Parameter.userCardId = userCardId;
        var result = await VLogic.SetPhoneParameter(Parameter);
        if (result?.IsSuccess != true)
        {
            VToastBox.ShowError(result?.msg ?? "设置失败");
            return;
        }

        // DialogResult true tells the caller the change succeeded. On failure the dialog stays
        // open and shows the error.
        VDialogPageView.Get(View).DialogResult = true;
        VToastBox.ShowSuccess("设置成功，云机将以新参数重启");
    }
}
