/*
 * Holds the home page's phone list. Loaded fetches all phones and replaces the list, so an empty
 * or failed fetch leaves the list empty.
 */
using System.Collections.ObjectModel;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.ViewModels;

/// <summary>
/// The home page: the user's phones.
/// </summary>
public class HomeViewModel : ViewModelBase
{
    public ObservableCollection<PhoneItemViewModel> PhoneList { get; } = new();

    public async void Loaded()
    {
        var phones = (await VLogic.GetCloudPhoneListAll())?.As()?.diskInfo ?? new List<CloudPhoneModel>();
        PhoneList.Clear();
        foreach (var phone in phones) PhoneList.Add(new PhoneItemViewModel(phone));
    }
}
