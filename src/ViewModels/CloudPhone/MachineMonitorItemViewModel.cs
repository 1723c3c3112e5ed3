using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;
using ZalveLix.SDK.MessageChannels;
using ZalveLix.Views;

namespace ZalveLix.ViewModels.CloudPhone;

/// <summary>
/// One tile of the monitor: a phone's preview image, state and quick actions; the add-device tile when IsNewAdded.
/// </summary>
public partial class MachineMonitorItemViewModel : ViewModelBase
{
    [ObservableProperty] private PhoneItemViewModel phoneVM;
    [ObservableProperty] private double width;
    [ObservableProperty] private double height;
    [ObservableProperty] private double fontSize = 12;
    [ObservableProperty] private double bHeight;
    [ObservableProperty] private double bSize;
    [ObservableProperty] private double diskNameWidth;
    [ObservableProperty] private string viewSizeMode;
    [ObservableProperty] private bool isSelectedMode;
    [ObservableProperty] private bool selected;
    [ObservableProperty] private bool enabled = true;
    [ObservableProperty] private bool isSynchronize;
    [ObservableProperty] private Visibility itemVisibility = Visibility.Visible;
    [ObservableProperty] private Visibility isNewAdded = Visibility.Collapsed;
    [ObservableProperty] private Visibility masterVisibility = Visibility.Collapsed;
    [ObservableProperty] private Visibility businessStatus12Button = Visibility.Collapsed;
    [ObservableProperty] private int mountState;
    [ObservableProperty] private bool isPhoneLineStatusOperating;
    /// <summary>Path of the latest preview capture; PreviewImage holds its pixels, so the file is not kept open.</summary>
    [ObservableProperty] private string imageUrl;
    [ObservableProperty] private ImageSource previewImage;

    public Action<bool, MachineMonitorItemViewModel> PhoneSelectedChanged { get; set; }
    public MediaStreamClient MediaStreamClient { get; set; }
    public PhoneLineCommand BootPhoneCommand { get; }
    public PhoneLineCommand ShutdownPhoneCommand { get; }

    private CancellationTokenSource previewCts;

    public MachineMonitorItemViewModel(PhoneItemViewModel phoneVM)
    {
        PhoneVM = phoneVM;
        BootPhoneCommand = new PhoneLineCommand(this, VLogic.PowerOn, "开机");
        ShutdownPhoneCommand = new PhoneLineCommand(this, VLogic.PowerOff, "关机");
    }

    partial void OnSelectedChanged(bool value) => PhoneSelectedChanged?.Invoke(value, this);

    public void Loaded() => StartPreviewImage();

    public void Unloaded() => StopPreviewImage();

    public void SizeChanged() { }

    /// <summary>
    /// A click on the tile: the add-device tile opens the buy page; a synchronised tile becomes the master; in batch
    /// mode (or with Shift held) it toggles the selection; otherwise the phone's stream window opens or comes to the front.
    /// </summary>
    public void ClickOpenStreamWindow(MouseButtonEventArgs e)
    {
        if (e.ChangedButton != MouseButton.Left) return;
        if (IsNewAdded == Visibility.Visible)
        {
            V.MainWindow.VM.ToBuy();
            return;
        }
        if (IsSynchronize)
        {
            MultiWinMonitorViewModel.Self?.SetMaster(this, true);
            return;
        }
        if (MultiWinMonitorViewModel.Self?.IsShiftState() == true || IsSelectedMode)
        {
            Selected = !Selected;
            return;
        }
        OpenStreamWindow();
    }

    /// <summary>
    /// Opens the phone's stream window, or brings it to the front when it is already open.
    /// </summary>
    public void OpenStreamWindow()
    {
        var id = PhoneVM.Phone.id;
        if (V.OpenedWindows.TryGetValue(id, out var win))
        {
            if (win.WindowState == WindowState.Minimized) win.WindowState = WindowState.Normal;
            win.Activate();
            return;
        }
        var window = new VMediaChannelView(new VMediaChannelViewModel(PhoneVM.Phone)
        {
            PhoneList = MultiWinMonitorViewModel.Self?.OrderPhoneList().Select(x => x.Phone).ToList() ?? new()
        });
        V.OpenedWindows.TryAdd(id, window);
        window.Show();
    }

    /// <summary>
    /// After new phone data: ends a boot/shutdown that has reached its state, and takes a new preview capture
    /// while the preview runs, or always when isForce.
    /// </summary>
    public async Task Refresh(bool isForce = false)
    {
        if (PhoneVM.Phone.status == PhoneStatusEnum.开机中) BootPhoneCommand.EndInvoke();
        else if (PhoneVM.Phone.status == PhoneStatusEnum.关机中) ShutdownPhoneCommand.EndInvoke();
        if (isForce || previewCts != null) await UpdatePreview();
    }

    public async Task GetCloudPhoneMount()
    {
        MediaStreamClient ??= await MediaStreamClient.CreateAsync(PhoneVM.Phone);
    }

    /// <summary>
    /// Saves a screenshot of the phone into the cutscreen folder of the temp directory.
    /// </summary>
    public async Task SaveScreenShot()
    {
        var file = await VLogic.ScreenCapCross(PhoneVM.Phone.id, ScreenTypes.JPG, 1);
        if (file.IsNullOrWhiteSpace()) return;
        var dir = Path.Combine(Path.GetTempPath(), "cutscreen");
        Directory.CreateDirectory(dir);
        File.Move(file, Path.Combine(dir, $"{PhoneVM.Phone.resourceId}_{DateTime.Now:yyyyMMddHHmmssfff}{Path.GetExtension(file)}"), true);
    }

    /// <summary>
    /// Refreshes the preview every 10 seconds until StopPreviewImage (the add-device tile has none).
    /// </summary>
    public async void StartPreviewImage()
    {
        if (previewCts != null || IsNewAdded == Visibility.Visible) return;
        var cts = previewCts = new CancellationTokenSource();
        while (!cts.IsCancellationRequested)
        {
            await UpdatePreview();
            await Task.Delay(10000, cts.Token).ContinueWith(_ => { });
        }
    }

    public void StopPreviewImage()
    {
        previewCts?.Cancel();
        previewCts = null;
    }

    public void SetMaster(bool? master) => MasterVisibility = master == true ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// An expired phone shows the expiry notice instead of its preview.
    /// </summary>
    public void IsOverdue()
    {
        if (!PhoneVM.Phone.overdue) return;
        StopPreviewImage();
        PhoneVM.WaitText = "云机已到期";
        PhoneVM.IsWaiting = true;
    }

    private async Task UpdatePreview()
    {
        if (IsNewAdded == Visibility.Visible || PhoneVM.IsWaiting) return;
        try
        {
            var file = await VLogic.ScreenCapCross(PhoneVM.Phone.id, ScreenTypes.JPG, 0.5);
            if (file.IsNullOrWhiteSpace()) return;
            var image = await HttpImage.Load(file);
            var old = ImageUrl;
            ImageUrl = file;
            PreviewImage = image;
            if (old != null && old != file) File.Delete(old);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "UpdatePreview {Id}", PhoneVM.Phone.id);
        }
    }
}

/// <summary>
/// Boot or shutdown of one tile's phone: sends the request and shows IsPhoneLineStatusOperating until EndInvoke
/// (called when the service reports the new state) or a failed request.
/// </summary>
public class PhoneLineCommand(MachineMonitorItemViewModel vm, Func<long[], Task<ApiResult>> send, string name) : ICommand
{
    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter) => true;

    public async void Execute(object parameter)
    {
        if (vm.IsPhoneLineStatusOperating) return;
        vm.IsPhoneLineStatusOperating = true;
        var result = await send([vm.PhoneVM.Phone.id]);
        if (result?.IsSuccess == true) return;
        EndInvoke();
        VToastBox.ShowError(result?.msg ?? $"{name}失败");
    }

    public void EndInvoke() => vm.IsPhoneLineStatusOperating = false;
}
