using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalveLix.ViewModels.CloudPhone;

/// <summary>
/// Adds a group, or renames Group when one is given.
/// </summary>
public partial class EditGroupViewModel : ViewModelBase
{
    [ObservableProperty] string title;
    [ObservableProperty] string name = "";

    public MultiWinMonitorGroupViewModel Group { get; set; }

    public void Close() => VDialogPageView.Get(View)?.Close();

    public async void Ok()
    {
        if (Name.IsNullOrWhiteSpace())
        {
            VToastBox.ShowWarning("请输入分组名称");
            return;
        }

        var name = Name.Trim();
        var result = Group == null
            ? await VLogic.AddMultiWindowMonitorGroup(name)
            : await VLogic.UpdateMultiWindowMonitorGroupName(Group.GroupId, name);
        if (result?.IsSuccess != true)
        {
            VToastBox.ShowError(result?.msg ?? "保存失败");
            return;
        }

        // The rename caller does not reload, so the group shows its new name here.
        if (Group != null) Group.GroupName = name;
        VDialogPageView.Get(View).DialogResult = true;
    }
}
