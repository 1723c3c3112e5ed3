/*
 * Wraps one phone model for binding, with selection, visibility and waiting state. Replacing
 * Phone, through the constructor or UpdateInfo, copies diskName into DiskName and raises a change
 * for ExceptTimeStr.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalveLix.ViewModels.CloudPhone;

/// <summary>
/// One phone in the lists (all phones, groups, search) and inside its monitor tile.
/// </summary>
public partial class PhoneItemViewModel : ViewModelBase
{
    [ObservableProperty] private CloudPhoneModel phone;
    [ObservableProperty] private string diskName;
    [ObservableProperty] private bool isSelected;
    [ObservableProperty] private Visibility visible = Visibility.Visible;
    [ObservableProperty] private bool isWaiting;
    [ObservableProperty] private string waitText;

    public string ExceptTimeStr => Phone?.exceptTime;

    public PhoneItemViewModel() { }

    public PhoneItemViewModel(CloudPhoneModel phone) => Phone = phone;

    public void UpdateInfo(CloudPhoneModel phone) => Phone = phone;

    partial void OnPhoneChanged(CloudPhoneModel value)
    {
        DiskName = value?.diskName;
        // ExceptTimeStr is computed from Phone and has no setter, so its change has to be raised
        // here.
        OnExceptTimeStrChanged();
    }

    public void OnExceptTimeStrChanged() => OnPropertyChanged(nameof(ExceptTimeStr));
}
