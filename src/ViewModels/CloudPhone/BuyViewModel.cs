using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Controls;

namespace ZalveLix.ViewModels.CloudPhone;

/// <summary>
/// 购买: purchasing is the billing service's and is not rebuilt; the page lists the account's
/// added-value service orders.
/// </summary>
public partial class BuyViewModel : ViewModelBase
{
    /// <summary>
    /// Page to open on the next visit: 1 is renewal, 0 is purchase. It is used once.
    /// </summary>
    public static int ToPage;

    [ObservableProperty]
    private string title = "购买云手机";

    [ObservableProperty]
    private ObservableCollection<AddedValueServiceOrderItem> orders = new();

    public async void Loaded()
    {
        Title = ToPage == 1 ? "续费云手机" : "购买云手机";
        ToPage = 0;

        var result = await VLogic.GetAddedValueServiceOrders();
        Orders = (result?.As() ?? new List<OrderModel>()).Select(x => new AddedValueServiceOrderItem(x)).ToObservableCollection();
    }
}
