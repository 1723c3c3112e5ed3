using System.Collections.Concurrent;
using System.IO;
using Serilog;
using WatsonWebsocket;

namespace ZalveLix.ViewModels.CloudPhone;

public partial class MultiWinMonitorViewModel : ViewModelBase {
    /// <summary>
    /// Static, so this queue is shared by every instance of this view model and outlives any one of
    /// them.
    /// </summary>
    private static readonly ConcurrentQueue<string> Commands = new ConcurrentQueue<string>();
    /// <summary>
    /// Static and shared like Commands; each entry is one PaaS input: the op, its key code or text,
    /// and for touches the action, position, screen size and pointer id.
    /// </summary>
    private static readonly ConcurrentQueue<(int op, int keyCode, string text, int action, int x, int y, int w, int h, int id)> PaasCommands =
        new ConcurrentQueue<(int op, int keyCode, string text, int action, int x, int y, int w, int h, int id)>();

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
    private async void SaveGroupOrder() {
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
