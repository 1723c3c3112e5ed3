using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;
using ZalveLix.Foundation.AndroidTouch;
using ZalveLix.SDK.MessageChannels;
using ZalveLix.ViewModels.CloudPhone;
using ZalveLix.Views;
using ZalveLix.Views.CloudPhone;

namespace ZalveLix.ViewModels;

/// <summary>
/// The window of one phone. Video is not rebuilt: it shows the phone's name and a preview image, and
/// sends the window's touches, keys and text to the phone (PaaS phones over their message channel,
/// others through the service); while synchronised, each input also goes to the group.
/// </summary>
public partial class VMediaChannelViewModel : ViewModelBase
{
    private readonly KeyMapping keyMapping;
    private MediaStreamClient stream;
    private Task inputChain = Task.CompletedTask;

    /// <summary>
    /// Set while this phone is the sync master: the group links reach it, so direct sends would
    /// double every input.
    /// </summary>
    private bool pauseSendControl;

    /// <summary>
    /// The last phone window opened, whose place the overlay option takes.
    /// </summary>
    private static Window lastWindow;

    public CloudPhoneModel Phone { get; }
    public List<CloudPhoneModel> PhoneList { get; set; } = new();
    public Action Closed { get; set; }
    public ClipboardViewModel ClipboardViewModel { get; } = new();

    [ObservableProperty] private bool isSynchronize;
    [ObservableProperty] private ImageSource previewImage;

    public VMediaChannelViewModel(CloudPhoneModel phone)
    {
        Phone = phone;
        keyMapping = new KeyMapping((action, x, y, w, h, id) =>
        {
            SendTouch(action, x, y, w, h, id);
            return true;
        });
    }

    /// <summary>
    /// Applies the saved position and size of the phone's window (sync windows, which the sync
    /// arrangement places) or the options' width and place (others), and its sync state.
    /// </summary>
    public static void Set(Window window, long id, bool isSync)
    {
        var data = VSQLite.Select<PhoneWindowDataModel, long>(id);
        if (isSync && data != null && data.Width > 0 && data.Height > 0)
        {
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = data.X;
            window.Top = data.Y;
            window.Width = data.Width;
            window.Height = data.Height;
        }
        else if (!isSync)
        {
            // Width 480, 320 or the custom size; the height keeps the window's proportions.
            var width = V.UserOptions.IsCustomWindow && int.TryParse(V.UserOptions.WindowSize, out var size) ? size : V.UserOptions.Is320Window ? 320 : 480;
            window.Height = window.Height * width / window.Width;
            window.Width = width;
            if (V.UserOptions.IsCenterWindow) window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            else if (V.UserOptions.IsOverlayWindow && lastWindow != null) (window.Left, window.Top) = (lastWindow.Left, lastWindow.Top);
            else if (V.UserOptions.IsPosWindow && data != null) (window.Left, window.Top) = (data.X, data.Y);
        }
        lastWindow = window;

        if (window is VMediaChannelView view)
        {
            view.ViewModel.IsSynchronize = isSync;
            view.ViewModel.SetPauseSendControl(isSync);
            if (isSync) view.ViewModel.UpdateSyncDeviceCount();
        }
    }

    public async void Loaded()
    {
        LoadKeyMapping();
        stream = await MediaStreamClient.CreateAsync(Phone);
        var file = await VLogic.ScreenCapCross(Phone.id, ScreenTypes.JPG, 0.8);
        if (file != null) PreviewImage = await HttpImage.Load(file);
    }

    public void Unloaded(Window window)
    {
        keyMapping.Clear();
        stream?.Dispose();
        stream = null;
        if (window.WindowState == WindowState.Normal)
            VSQLite.Insert(new PhoneWindowDataModel { Id = Phone.id, X = window.Left, Y = window.Top, Width = window.Width, Height = window.Height });
    }

    private void LoadKeyMapping()
    {
        var file = Path.Combine(V.UserDataDir, "keymapping.json");
        try
        {
            if (File.Exists(file))
                keyMapping.LoadFromModelsWithKeyInfo(File.ReadAllText(file).Json<List<KeyMappingModel>>() ?? new());
        }
        catch (Exception ex)
        {
            Log.Error(ex, "LoadKeyMapping {File}", file);
        }
    }

    /// <summary>
    /// The sync master's clipboard sends to every selected phone.
    /// </summary>
    public void UpdateSyncDeviceCount()
    {
        ClipboardViewModel.SyncOpDeviceCount = Math.Max(1, MultiWinMonitorViewModel.Self?.PhoneSelectedList?.Count ?? 1);
    }

    public void SetPauseSendControl(bool pause)
    {
        pauseSendControl = pause;
    }

    public void Close()
    {
        (View as Window)?.Close();
    }

    /// <summary>
    /// Closes the window when the sync operation ends.
    /// </summary>
    public void CloseInternal()
    {
        IsSynchronize = false;
        SetPauseSendControl(false);
        Close();
    }

    public void OpenParameter()
    {
        VDialogPageView.ShowDialog(new PhoneParameterView(new PhoneParameterViewModel { userCardId = Phone.userCardId }));
    }

    /// <summary>
    /// Returns true when the key belongs to the key mapping, so it is not also typed as text.
    /// </summary>
    public bool KeyDown(Key key)
    {
        keyMapping.HandleKeyDown(key);
        if (keyMapping.JoystickService?.IsJoystickKey(key) == true || keyMapping.KeyServices.Any(x => x.MappedKey == key))
            return true;

        var keyCode = key switch { Key.Back => 67, Key.Enter => 66, Key.Escape => 4, _ => 0 };
        if (keyCode == 0)
            return false;
        SendKey(keyCode);
        return true;
    }

    public void KeyUp(Key key)
    {
        keyMapping.HandleKeyUp(key);
    }

    /// <summary>
    /// x and y are relative to the w × h screen area they were taken on.
    /// </summary>
    public void SendTouch(int action, int x, int y, int w, int h, int id)
    {
        if (!pauseSendControl)
        {
            if (stream != null) stream.SendMultiTouchGroupControl(action, x, y, w, h, id);
            else SendDirect(VVideoCommand.Touch(action, x, y, w, h, id));
        }

        if (IsSynchronize)
        {
            MultiWinMonitorViewModel.AddWsCommand(VVideoCommand.Fd(VVideoCommand.Touch(action, x, y, w, h, id)));
            MultiWinMonitorViewModel.AddPaasCommand(7, action: action, x: x, y: y, w: w, h: h, id: id);
        }
    }

    /// <summary>
    /// Android key codes: 3 home, 4 back, 187 recent apps, 24/25 volume, 67 delete, 66 enter.
    /// </summary>
    public void SendKey(int keyCode)
    {
        if (!pauseSendControl)
        {
            if (stream != null) stream.SendKeyGroupControl(keyCode);
            else SendDirect(VVideoCommand.Key(keyCode));
        }

        if (IsSynchronize)
        {
            MultiWinMonitorViewModel.AddWsCommand(VVideoCommand.Fd(VVideoCommand.Key(keyCode)));
            MultiWinMonitorViewModel.AddPaasCommand(6, keyCode);
        }
    }

    public void SendText(string text)
    {
        if (string.IsNullOrEmpty(text))
            return;

        if (!pauseSendControl)
        {
            if (stream != null) stream.SendTextForControl(text);
            else SendDirect(VVideoCommand.Text(text));
        }

        if (IsSynchronize)
        {
            MultiWinMonitorViewModel.AddWsCommand(VVideoCommand.Fd(VVideoCommand.Text(text)));
            MultiWinMonitorViewModel.AddPaasCommand(10, text: text);
        }
    }

    /// <summary>
    /// Direct sends are chained so that a touch's down, moves and up reach the phone in order.
    /// </summary>
    private void SendDirect(string command)
    {
        inputChain = inputChain.ContinueWith(async _ =>
        {
            try
            {
                var resp = await VLogic.SendInput(Phone.id, command);
                if (resp?.IsSuccess != true)
                    Log.Warning("SendInput {Id} {Msg}", Phone.id, resp?.msg);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SendInput {Id}", Phone.id);
            }
        }).Unwrap();
    }
}
