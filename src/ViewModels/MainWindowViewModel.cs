using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Pages.CloudPhone;
using ZalveLix.ViewModels.CloudPhone;
using ZalveLix.Views.CloudPhone;
using ZalveLix.Views.Main;

namespace ZalveLix.ViewModels;

/// <summary>
/// The main window: the page shown (ContentView), the page switches and the renewal tip.
/// </summary>
public partial class MainWindowViewModel : ViewModelBase
{
    [ObservableProperty]
    private object contentView;

    [ObservableProperty]
    private Visibility isRenewalTip = Visibility.Collapsed;

    [ObservableProperty]
    private int renewalCount;

    private readonly List<object> backStack = new();

    private void Navigate(object view, object back = null)
    {
        if (ContentView != null)
        {
            if (backStack.Count >= 10) backStack.RemoveAt(0);
            backStack.Add(back ?? ContentView);
        }
        ContentView = view;
    }

    public void GoBack()
    {
        if (backStack.Count == 0) return;
        ContentView = backStack[^1];
        backStack.RemoveAt(backStack.Count - 1);
    }

    public void ToHome()
    {
        if (ContentView is Views.Home.Home) return;
        Navigate(Views.Home.Home.Instance ?? new Views.Home.Home());
    }

    public void ToMonitor()
    {
        // a second monitor view would have its Unloaded clear the new one's MultiWinMonitorViewModel.Self
        if (ContentView is MultiWinMonitorView) return;
        Navigate(new MultiWinMonitorView { DataContext = new MultiWinMonitorViewModel() });
    }

    public void ToDeviceAuth() => Navigate(new Auth());

    public void ToAuthDetails(long id, int authType)
    {
        // The Auth page grants to accounts only and lists records by 授权账号, so the details show the account (CodeOrAccount 1);
        // going back from the details shows a fresh record list (Auth's indexPage 3).
        Navigate(new AuthDetails { AuthDetailID = id, AuthType = authType, CodeOrAccount = 1 },
            ContentView is Auth ? new Auth { indexPage = 3 } : null);
    }

    public void ToActivationCode() => Navigate(new ActivationCodeView());

    public void ToOptions() => Navigate(new OptionsView());

    public void ToBuy() => Navigate(new BuyView());
}
