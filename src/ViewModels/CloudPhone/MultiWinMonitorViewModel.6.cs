using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;
using ZalveLix.Components.CloudPhone;
using ZalveLix.Helper;
using ZalveLix.Model.CloudPhone;
using ZalveLix.Service;
using WatsonWebsocket;

namespace ZalveLix.ViewModels.CloudPhone;

public partial class MultiWinMonitorViewModel : ViewModelBase {
    /// <summary>
    ///     是否维护
    /// </summary>
    [ObservableProperty]
    private bool isFault;

    [ObservableProperty]
    private string btnSyncOpText;

    [ObservableProperty]
    private string searchText;

    [ObservableProperty]
    private bool isMultipleSearch;

    [ObservableProperty]
    private bool isNoTips;

    [ObservableProperty]
    private bool isNoTipsPopup;

    [ObservableProperty]
    private bool isMultiPopup;

    [ObservableProperty]
    private bool isOrderPopup;

    [ObservableProperty]
    private bool isMoveGroupPopup;

    [ObservableProperty]
    private bool isSingleDevicePopup;

    [ObservableProperty]
    private FrameworkElement orderTargetPopup;

    [ObservableProperty]
    private FrameworkElement singleDeviceTargetPopup;

    [ObservableProperty]
    private FrameworkElement moveGroupTargetPopup;

    [ObservableProperty]
    private GridLength groupPanelWidth;

    [ObservableProperty]
    private double groupPanelAngle;

    [ObservableProperty]
    private PhoneItemViewModel popupViewModel;

    /// <summary>
    /// Static, so this queue is shared by every instance of this view model and outlives any one of
    /// them.
    /// </summary>
    private static readonly ConcurrentQueue<string> Commands = new ConcurrentQueue<string>();
    /// <summary>
    /// Static and shared like Commands; each entry carries one full request, with the resolution as
    /// a width and height pair.
    /// </summary>
    private static readonly ConcurrentQueue<(int groupId, int PageNum, string key, int userId, int platform, int page, int peakBand, (int width, int height) resolution)> PaasCommands =
        new ConcurrentQueue<(int groupId, int PageNum, string key, int userId, int platform, int page, int peakBand, (int width, int height) resolution)>();

    [ObservableProperty]
    private int selectedItemCount;

    [ObservableProperty]
    private double groupVerticalOffset;

    [ObservableProperty]
    private double groupHorizontalOffset;

    [ObservableProperty]
    private double virItemWidth;

    [ObservableProperty]
    private double virItemHeight;

    [ObservableProperty]
    private ObservableCollection<PhoneItemViewModel> phoneList;

    [ObservableProperty]
    private ObservableCollection<MultiWinMonitorGroupViewModel> phoneGroupList;

    [ObservableProperty]
    private ObservableCollection<MachineMonitorItemViewModel> phoneItemList;

    [ObservableProperty]
    private ObservableCollection<PhoneItemViewModel> searchPhoneList;

    [ObservableProperty]
    private ListCollectionView phoneAllView;

    [ObservableProperty]
    private ListCollectionView phoneMonitorItemView;

    /// <summary>
    /// The search reruns on every change to the text, including when it is cleared.
    /// </summary>
    partial void OnSearchTextChanged(string value) {
        Search(value);
    }

    /// <summary>
    /// Saves the user's group order. Any exception is caught and logged here, so a failed save
    /// never leaves this method.
    /// </summary>
    private async void ban() {
        try {
            // Each group is stored with its current position in PhoneGroupList, so the third group
            // gets index 2. An empty list yields an empty array.
            var ob = PhoneGroupList.Select((group, index) => new GroupOrderData(group.GroupId, index)).ToList();
            // The whole file is rewritten on every save, so only the latest order is kept.
            await File.WriteAllTextAsync(Path.Combine(V.UserDataDir, "group_order.json"), ob.Json());
        } catch (Exception ex) {
            Log.Error(ex, "OnDropChanged");
        }
    }

    /// <summary>
    /// Holds the state of one websocket connection. Link starts empty, and IsConnecting and
    /// RetryCount start false and zero.
    /// </summary>
    private class ConnectionState {
        public WatsonWsClient Client {
            get;
            set;
        }

        public string Link {
            get;
            set;
        } = "";

        public bool IsConnected {
            get;
            set;
        }

        public int RetryCount {
            get;
            set;
        }

        public bool IsConnecting {
            get;
            set;
        }
    }
}
