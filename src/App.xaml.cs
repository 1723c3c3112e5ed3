/*
 * Starts the application: sets up a daily rolling log file under the user data folder and sends
 * unhandled UI-thread and task exceptions to it. It then loads settings, opens the local database
 * and reads the stored options before showing the main window. A Ctrl hotkey is registered when
 * the options enable one. The notification socket's events are wired to the monitor view model
 * through the dispatcher, and the socket is started. On exit the socket stops before the log is
 * flushed.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using Windows.Win32.UI.Input.KeyboardAndMouse;
using Serilog;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        Log.Logger = new LoggerConfiguration()
            .WriteTo.File(Path.Combine(V.UserDataDir, "logs", "zalvelix-.log"), rollingInterval: RollingInterval.Day)
            .CreateLogger();
        DispatcherUnhandledException += (_, args) =>
        {
            Log.Error(args.Exception, "Unhandled");
            // Marking the exception handled keeps the process running after a UI-thread exception.
            args.Handled = true;
        };
        TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            Log.Error(args.Exception, "Unobserved task");
            args.SetObserved();
        };
        try
        {
            VSettings.Get();
            VSQLite.Open(Path.Combine(V.UserDataDir, "zalvelix.db"));
            // Options live in row 1. When no row is stored, a new record with Id 1 is used.
            V.UserOptions = VSQLite.Select<UserOptions, int>(1) ?? new UserOptions { Id = 1 };
        }
        catch (Exception ex)
        {
            Log.Error(ex, "App start");
        }
        V.MainWindow = new MainWindow();
        MainWindow = V.MainWindow;
        V.MainWindow.Show();
        if (V.UserOptions.IsShortcutKey)
            VWindowsApi.RegisterHotKey(HOT_KEY_MODIFIERS.MOD_CONTROL, (Key)Enum.Parse(typeof(Key), V.UserOptions.ShortcutKey));

        // NotifyClient raises its events on a background thread, so each one is queued onto the UI
        // thread before it touches the view model.
        NotifyClient.BusinessStatusChanged += (id, operateStatus, businessStatus) =>
            Dispatcher.InvokeAsync(() => MultiWinMonitorViewModel.Self?.PhoneBusinessStatus(id, operateStatus, businessStatus));
        NotifyClient.AllDataReceived += list => Dispatcher.InvokeAsync(() => MultiWinMonitorViewModel.Self?.UpdateAllData(list));
        NotifyClient.NoticeReceived += NotifyHandler.SendPhoneRunNotify;
        NotifyClient.Start();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        NotifyClient.Stop();
        Log.CloseAndFlush();
        base.OnExit(e);
    }
}
