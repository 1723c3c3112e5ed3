/*
 * Provides the group-control and batch commands of the multi-window phone monitor: transfer and
 * file-push dialogs for selected phones, status and tile refreshes, handling of pushed
 * business-status changes, tile resizing and rotation, and bulk reboot or factory reset. Group
 * control uses two channels. Phones without a MediaStreamClient get JSON commands over WebSocket
 * links returned by VLogic.MultiControlStart, and phones with one get direct calls on that client.
 * In sync-operate mode, AddWsCommand and AddPaasCommand fill two static queues.
 * LoopSendWsCommandAsync drains the first queue and starts LoopSendPaasCommandAsync for the
 * second, and both loops run while SyncOperateSelected stays true. Per-link connection status
 * lives in a ConcurrentDictionary of ConnectionState that is shared by the connecting tasks, the
 * send tasks and the main loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Security;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ZalveLix.Business;
using ZalveLix.Foundation;
using ZalveLix.Foundation.Constants;
using ZalveLix.Foundation.Controls;
using ZalveLix.Foundation.Enums;
using ZalveLix.Models;
using ZalveLix.ViewModels.CloudPhone;
using ZalveLix.Views.CloudPhone;
using WatsonWebsocket;

namespace ZalveLix.ViewModels.CloudPhone;

public partial class MultiWinMonitorViewModel : ViewModelBase
{
    /// <summary>
    /// Preselects the ids of every phone in PhoneSelectedList. Unlike PushApk and PushFile, it
    /// checks for no batch mode or empty selection first.
    /// </summary>
    public void DeviceTransfer()
    {
        VDialogPageView.ShowDialog(new TransferPhoneView(new TransferPhoneViewModel()
        {   
            DefaultSelectIdList = PhoneSelectedList.Values.Select(x => x.PhoneVM.Phone.id).ToList() 
        }));
    }
    
    /// <summary>
    /// Group-scoped variant that preselects the phones in the group's UserCards. When UserCards is
    /// null, the preselection list passed is null.
    /// </summary>
    public void ToDeviceTransfer(MultiWinMonitorGroupViewModel vm)
    {
        VDialogPageView.ShowDialog(new TransferPhoneView(new TransferPhoneViewModel()
        {
            DefaultSelectIdList = vm.UserCards?.Select(x => x.Phone.id).ToList(),
        }));
    }

    /// <summary>
    /// Closes the file-transfer popup first, then opens the push dialog only when
    /// SelectTipsAndBatch reports that batch mode is on and at least one phone is selected.
    /// </summary>
    public void PushApk()
    {
        FileTransferPopup = false;
        
        if (!SelectTipsAndBatch())
        {
            return;
        }
        
        // FileType 1 here and 2 in PushFile is the only difference between the two push commands;
        // both pass the same selected card ids.
        VDialogPageView.ShowDialog(new BatchFilePushView(new BatchFilePushViewModel()
        {
            FileType = 1,
            CardIds = PhoneSelectedList.Values.Select(x => x.PhoneVM.Phone.id).ToList(),
        }));
    }

    public void PushFile()
    {
        FileTransferPopup = false;
        
        if (!SelectTipsAndBatch())
        {
            return;
        }
        
        VDialogPageView.ShowDialog(new BatchFilePushView(new BatchFilePushViewModel()
        {
            FileType = 2,
            CardIds = PhoneSelectedList.Values.Select(x => x.PhoneVM.Phone.id).ToList(),
        }));
    }

    /// <summary>
    /// isRefresh makes a second call return at once while a refresh is running. The steps run in
    /// order: status counts, a 1 s pause, all tiles refreshed with Refresh(true), another 1 s
    /// pause, then the success toast. A null response or a missing field sets that count to 0.
    /// </summary>
    public async void Refresh()
    {
        if (isRefresh)
        {
            return;
        }

        isRefresh = true;
        try
        {
            var resp = await VLogic.GetUserCardStatusList();
            ExpiringCount = resp?.As<int>("dueNumber") ?? 0;
            MaintainCount = resp?.As<int>("maintenanceNumber") ?? 0;
            FaultCount = resp?.As<int>("faultNumber") ?? 0;
            await Task.Delay(1000);
            // Tile refreshes run concurrently, and the toast waits until all of them finish. If
            // any refresh throws, control jumps to the catch and the toast is skipped.
            await Parallel.ForEachAsync(PhoneItemList, async (x, _) => { await x.Refresh(true); });
            await Task.Delay(1000);
            VToastBox.ShowSuccess("刷新成功");
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, nameof(MultiWinMonitorViewModel) + " " + nameof(Refresh));
        }

        // Sits after the try/catch, so the guard is cleared whether the refresh succeeded or
        // threw.
        isRefresh = false;
    }
    
    /// <summary>
    /// Has no reentrancy guard and no try/catch. ReLoadData is async void and is not awaited, so
    /// the count request runs alongside the group and phone reload.
    /// </summary>
    public async void RefreshData()
    {
        ReLoadData();
        var resp = await VLogic.GetUserCardStatusList();
        ExpiringCount = resp?.As<int>("dueNumber") ?? 0;
        MaintainCount = resp?.As<int>("maintenanceNumber") ?? 0;
        FaultCount = resp?.As<int>("faultNumber") ?? 0;
    }

    /// <summary>
    /// Applies a pushed status change to the tile with this id; a null map or an unknown id is
    /// ignored. operateStatus -1 with business status 11 or 12 shows the replacement or fault wait.
    /// operateStatus 2 shows the reboot wait for 8 and the reset wait for anything else. Any other
    /// operateStatus returns the tile to normal and refreshes it.
    /// </summary>
    public async void PhoneBusinessStatus(long id, int operateStatus, int businessStatus)
    {
        if (phoneItemMap?.TryGetValue(id, out var item) == true)
        {
            if (operateStatus == -1 && businessStatus is 11 or 12)
            {
                item.MountState = 1;
                item.PhoneVM.IsWaiting = true;
                item.PhoneVM.WaitText = businessStatus == 12
                    ? "设备故障\r\n点击\"快速更换\"按钮，一键更换至正常设备。"
                    : "设备更换中\r\n数据备份迁移更换中\r\n预计10-30分钟完成更换";
                item.PhoneVM.Phone.businessStatus = businessStatus;
                // The quick-replace button is shown only for status 12 and is collapsed for 11.
                item.BusinessStatus12Button = businessStatus == 12 ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (operateStatus == 2)
            {
                // A repeat of a wait that is already shown, such as a second status-8 push, leaves
                // the tile untouched.
                if (item.PhoneVM.IsWaiting && item.PhoneVM.Phone.businessStatus == businessStatus) return;
                item.MountState = 1;
                item.PhoneVM.IsWaiting = true;
                item.PhoneVM.WaitText = businessStatus == 8 ? "设备重启中\n预计需要1-3分钟" : "设备重置中\n预计需要1-3分钟";
                item.PhoneVM.Phone.businessStatus = businessStatus;
            }else
            {
                // A tile that is already normal and not waiting has nothing to undo, so repeated
                // completion pushes cause no extra refresh.
                if(item.PhoneVM.Phone.businessStatus == VConstants.PHONE_STATUS_NORMAL && !item.PhoneVM.IsWaiting) return;
                item.PhoneVM.Phone.businessStatus = VConstants.PHONE_STATUS_NORMAL;
                item.PhoneVM.IsWaiting = false;
                Serilog.Log.Information("PhoneBusinessStatus {0} {1} {2} {3} {4}", item.PhoneVM.Phone.diskName , item.PhoneVM.Phone.userCardId, item.PhoneVM.Phone.businessStatus, item.MountState, item.ImageUrl);

                // Refresh(true) is used only when status 9 finishes on a PaaS phone; every other
                // completion uses Refresh(false).
                if (businessStatus == 9 && item.PhoneVM.Phone.IsPaaS)
                {
                    await item.Refresh(true);
                }
                else
                {
                    await item.Refresh(false);
                }
            }
        }
    }

    /// <summary>
    /// Groups are reloaded before phone data, and phone data starts only after the group call
    /// completes. Callers cannot await this because it is async void.
    /// </summary>
    public async void ReLoadData()
    {
        await ReGetPhoneGroupList();
        await ReGetPhoneData();
    }

    /// <summary>
    /// Returns true only when batch mode is on and ItemListSelected is set. With batch mode off, it
    /// asks whether to switch; a null dialog result counts as no. On yes, it enables batch mode but
    /// still returns false, so the user must select phones and invoke the command again.
    /// </summary>
    private bool SelectTipsAndBatch()
    {
        if (!BatchModeChecked)
        {
            if (!(VMessageDialogViewModel.ShowDialog("提示", "未选择设备是否切换到选择模式选择设备") ?? false))
            {
                return false;
            }

            BatchModeChecked = true;
            PhoneItemBatchMode();
            return false;
        }

        if (!ItemListSelected)
        {
            VMessageDialogViewModel.ShowDialog("提示", "请至少选择一个设备！");
            return false;
        }

        return true;
    }

    public void OpenFileTransferPopup()
    {
        FileTransferPopup = true;
    }

    public void OpenBatchOpPopup()
    {
        BatchOpPopup = true;
    }

    public void OpenBatchDeviceMgrPopup()
    {
        BatchDeviceMgrPopup = true;
    }

    /// <summary>
    /// These Open*Popup methods only raise a flag; ViewModePopup and ViewSizePopup are lowered
    /// again by the orientation and size commands below.
    /// </summary>
    public void OpenViewModePopup()
    {
        ViewModePopup = true;
    }

    public void OpenViewSizePopup()
    {
        ViewSizePopup = true;
    }
    
    /// <summary>
    /// Toggles the orientation and swaps width and height of the virtual item size and of each
    /// tile, so a 200x300 tile becomes 300x200. Calling it twice restores the original sizes.
    /// </summary>
    public void PhoneItemScreenDirectionChanged()
    {
        ViewModePopup = false;
        if (screenDirection == VScreenDirection.Horizontal)
        {
            screenDirection = VScreenDirection.Vertical;
        }
        else
        {
            screenDirection = VScreenDirection.Horizontal;
        }

        // DiskNameWidth comes from the current size preset and is read after screenDirection has
        // already been toggled.
        var width = GetItemViewSize(ItemViewSizeMode).DiskNameWidth;
        
        double tmp = VirItemWidth;
        VirItemWidth = VirItemHeight;
        VirItemHeight = tmp;

        foreach (var item in PhoneItemList)
        {
            var itemWidth = item.Width;
            item.Width = item.Height;
            item.Height = itemWidth;
            item.DiskNameWidth = width;
        }
        
    }

    /// <summary>
    /// Closes any open window of each listed phone, then requests a factory reset only for phones
    /// whose validTime is above 0. On success, each tile waits with status 9. After 60 s, unless a
    /// pushed status has already made it normal, non-PaaS tiles are forced back to normal and every
    /// tile is refreshed. PaaS tiles stay in the waiting state until that refresh or a later push
    /// changes them.
    /// </summary>
    private async void Recovery(List<MachineMonitorItemViewModel> list)
    {
        foreach (var item in list)
        {
            // Dispatcher.Invoke runs Close on the window's own UI thread and blocks until it
            // returns.
            if (V.OpenedWindows.TryGetValue(item.PhoneVM.Phone.id, out var window))
            {
                window.Dispatcher.Invoke(window.Close);
            }
        }

        var ls = list.Where(item => item.PhoneVM.Phone.validTime > 0).ToList();

        var resp = await VLogic.RestoreFactory(ls.Select(x => x.PhoneVM.Phone.id).ToArray());
        if (resp?.success ?? false)
        {
            // Each async lambda returns to ForEach at its first await, so the 60 s waits of all
            // tiles run concurrently and this method does not wait for them.
            ls.ForEach(async x =>
            {
                x.MountState = 1;
                x.PhoneVM.IsWaiting = true;
                x.PhoneVM.Phone.businessStatus = 9;
                x.PhoneVM.WaitText = "设备重置中\n预计需要1-3分钟";

                await Task.Delay(60000);
                // PhoneBusinessStatus may already have restored the tile during the delay; in that
                // case the forced reset and refresh are skipped.
                if (x.PhoneVM.Phone.businessStatus == VConstants.PHONE_STATUS_NORMAL && !x.PhoneVM.IsWaiting)
                    return;

                if (!x.PhoneVM.Phone.IsPaaS)
                {
                    x.PhoneVM.Phone.businessStatus = VConstants.PHONE_STATUS_NORMAL;
                    x.PhoneVM.IsWaiting = false;
                }

                await x.Refresh(false);
            });
        }
        else
        {
            // Shows the server message when the response carries one, otherwise a generic failure
            // text.
            VToastBox.ShowError(resp?.msg ?? "操作失败");
        }
    }   
    
    /// <summary>
    /// Same flow as Recovery but with status 8. After the 60 s wait, every still-waiting tile, PaaS
    /// or not, is set back to normal before its refresh.
    /// </summary>
    private async void Reboot(List<MachineMonitorItemViewModel> list)
    {
        foreach (var item in list)
        {
            if (V.OpenedWindows.TryGetValue(item.PhoneVM.Phone.id, out var window))
            {
                window.Dispatcher.Invoke(window.Close);
            }
        }

        var ls = list.Where(item => item.PhoneVM.Phone.validTime > 0).ToList();
        
        var resp = await VLogic.Reboot(ls.Select(x => x.PhoneVM.Phone.id).ToArray());
        if (resp?.success ?? false)
        {
            ls.ForEach(async x =>
            {
                x.MountState = 1;
                x.PhoneVM.IsWaiting = true;
                x.PhoneVM.Phone.businessStatus = 8;
                x.PhoneVM.WaitText = "设备重启中\n预计需要1-3分钟";
                await Task.Delay(60000);
                if (x.PhoneVM.Phone.businessStatus == VConstants.PHONE_STATUS_NORMAL && !x.PhoneVM.IsWaiting)
                    return;
            
                x.PhoneVM.Phone.businessStatus = VConstants.PHONE_STATUS_NORMAL;
                x.PhoneVM.IsWaiting = false;
                await x.Refresh(false);
            });
        }
        else
        {
            VToastBox.ShowError(resp?.msg ?? "操作失败");
        }
    }

    /// <summary>
    /// Applies a named size preset. It closes both popups, takes the six sizes from
    /// GetItemViewSize, saves the mode in settings, updates every tile and restarts its preview
    /// image, then scrolls back to the top.
    /// </summary>
    public void ItemViewSizeChange(string mode)
    {
        ViewModePopup = false;
        ViewSizePopup = false;
        var (width, height, fontSize, bHeight, bSize, diskNameWidth) = GetItemViewSize(mode);
        ItemViewSizeMode = mode;
        var settings = VSettings.Get();
        settings.ItemViewSizeMode = ItemViewSizeMode;
        settings.Save();
        VirItemWidth = width;
        VirItemHeight = height;
        foreach (var item in PhoneItemList)
        {
            item.Width = width;
            item.Height = height;
            item.FontSize = fontSize;
            item.BHeight = bHeight;
            item.BSize = bSize; 
            item.ViewSizeMode = mode;
            item.DiskNameWidth = diskNameWidth;
            item.StartPreviewImage();
        }
        
        // Looks for the first VVirtualizingWrapPanel under View; if none is found, no scroll reset
        // happens.
        if (V.FindVisualChild<VVirtualizingWrapPanel>(View) is { } panel)
        {
            panel.SetVerticalOffset(0);
        }
    }

    /// <summary>
    /// One-shot group command. It opens a session for the card ids with masterId as master,
    /// connects one WebSocket per returned link, and sends the command wrapped as
    /// {"type":"fd","data":command} to each connected link. It then waits 1 s, stops the session
    /// and returns true. A failed start, a blank sessionId or any exception returns false.
    /// </summary>
    public async ValueTask<bool> OneGroupControl(IList<long> userCardIds, long masterId, string command)
    {
        List<WatsonWsClient> clients = null;
        try
        {
            var resp = await VLogic.MultiControlStart(userCardIds, masterId);
            // A null response also fails here, because IsSuccess != true covers null.
            if (resp?.IsSuccess != true)
            {
                Serilog.Log.Error("OneGroupControl Fail：{0}", resp?.msg ?? "");
                return false;
            }

            var model = resp.As();
            if (string.IsNullOrWhiteSpace(model?.sessionId))
            {
                return false;
            }

            clients = new List<WatsonWsClient>();
            foreach(var link in model.links)
            {
                var client = new WatsonWsClient(new Uri(link));
                client.EnableStatistics = false;
                client.ConfigureOptions(options=>
                {
                    options.Proxy = null;
                    // The server certificate is accepted only when there are no SSL policy errors.
                    options.RemoteCertificateValidationCallback = (_, _, _, errors) => errors == SslPolicyErrors.None;
                    options.DangerousDeflateOptions = null;
                    options.UseDefaultCredentials = false;
                    // Proxy off, compression off, default credentials off, and a keep-alive ping
                    // every 2 s.
                    options.KeepAliveInterval = TimeSpan.FromSeconds(2);
                });
                await client.StartAsync();
                // The 500 ms wait lets Connected settle before it is checked; links that still
                // aren't connected are logged and skipped, and stopped with the others.
                await Task.Delay(500);
                clients.Add(client);
                if (client.Connected)
                {
                    Serilog.Log.Information("OneGroupControl WebSocket发送：{0}", command);
                    // command is inserted unquoted into the envelope, so it must already be JSON
                    // text, such as the Json() output built by the overload below.
                    await client.SendAsync($"{{\r\n    \"type\":\"fd\",\r\n    \"data\":{command}\r\n}}");
                }
                else
                {
                    Serilog.Log.Error("OneGroupControl WebSocket连接失败：{0}", link);
                }
            }
            
            // Pauses 1 s after the last send, before the session is stopped and the clients are
            // closed in finally.
            await Task.Delay(1000);
            await VLogic.MultiControlStop(model.sessionId);
            return true;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, nameof(OneGroupControl));
        }
        finally
        {
            // Runs on every exit. On the early false returns clients is still null, hence the
            // null-conditional calls; clients that never connected are stopped too.
            clients?.ForEach(client => client.Stop());
            clients?.Clear();
            clients = null;
        }

        return false;
    }
    
    /// <summary>
    /// Sends an app command, where type 0 uninstalls, 1 starts and 2 closes. Each tile first loads
    /// its mount in sequence. Tiles still without a MediaStreamClient go as one WebSocket batch
    /// with the first tile's userCardId as master. Tiles with a client get direct calls. Any other
    /// type sends nothing, and the method returns true even when the WebSocket call reports false.
    /// </summary>
    public async ValueTask<bool> OneGroupControl(IList<MachineMonitorItemViewModel> vms, int type, AppPackageViewModel appPackage)
    {
        foreach (var machineMonitorItemViewModel in vms)
        {
            await machineMonitorItemViewModel.GetCloudPhoneMount();
        }

        var androidPhones = vms.Where(x => x.MediaStreamClient == null).ToList();
        var paasPhones = vms.Where(x => x.MediaStreamClient != null).ToList();
        if (androidPhones.Count > 0)
        {
            var random = new Random();
            // Random.Next excludes the upper bound, so the code is always six digits, from 100000
            // to 999999.
            var clipCode = $"{random.Next(100000, 1000000)}";
            if (type == 0)
            {
                // Uninstall and close put the package in an array, while start sends a single
                // object. Uninstall also repeats the code inside value.
                var cmd = new { type = "unInstallAppWithPackage", code = clipCode ?? "" , value = new{ code = clipCode ,value = new []{new{ packageName = appPackage.AppPackage.PackageName ,  appName = appPackage.AppPackage.AppName}}} };
                await OneGroupControl(androidPhones.Select(x => x.PhoneVM.Phone.userCardId).ToList(), androidPhones[0].PhoneVM.Phone.userCardId, cmd.Json());
            }
            else if (type == 1)
            {
                var cmd = new { type = "startAppWithPackage", code = clipCode ?? "" , value = new{ packageName = appPackage.AppPackage.PackageName ,  appName = appPackage.AppPackage.AppName} };
                await OneGroupControl(androidPhones.Select(x => x.PhoneVM.Phone.userCardId).ToList(), androidPhones[0].PhoneVM.Phone.userCardId, cmd.Json());
            }
            else if (type == 2)
            {
                var cmd = new { type = "closeAppWithPackage", code = clipCode ?? "" , value = new[]{ new{ packageName = appPackage.AppPackage.PackageName ,  appName = appPackage.AppPackage.AppName}} };
                await OneGroupControl(androidPhones.Select(x => x.PhoneVM.Phone.userCardId).ToList(), androidPhones[0].PhoneVM.Phone.userCardId, cmd.Json());
            }
        }
        
        if(paasPhones.Count > 0)
        {
            foreach (var paasPhone in paasPhones)
            {
                switch (type)
                {
                    case 0:
                        paasPhone.MediaStreamClient?.AppUninstall(appPackage.AppPackage.PackageName);
                        break;
                    case 1:
                        paasPhone.MediaStreamClient?.AppStart(appPackage.AppPackage.PackageName);
                        break;
                    case 2:
                        paasPhone.MediaStreamClient?.AppStop(appPackage.AppPackage.PackageName);
                        break;
                }
            }
        }

        return true;
    }

    #region Sync Operate

    /// <summary>
    /// Queues a command only when Self exists and sync operate is on; otherwise the command is
    /// dropped. Commands is static and is drained by LoopSendWsCommandAsync.
    /// </summary>
    public static void AddWsCommand(string command)
    {
        if(Self is not { } viewModel)
            return;
        
        if (viewModel.SyncOperateSelected)
        {
            Commands.Enqueue(command);
        }
    }

    /// <summary>
    /// Packs the arguments into one tuple for LoopSendPaasCommandAsync. Fields an op does not use
    /// keep their defaults, for example text stays null for a home key.
    /// </summary>
    public static void AddPaasCommand(int op, int keyCode = 0, string text = null, int action = 0, int x = 0, int y = 0, int w = 0 , int h = 0, int id = 0)
    {
        if(Self is not { } viewModel)
            return;
        
        if (viewModel.SyncOperateSelected)
        {
            PaasCommands.Enqueue((op, keyCode, text, action, x, y, w, h, id));
        }
    }
    
    /// <summary>
    /// Runs a sync-operate session. It stores the model and a new state dictionary in fields,
    /// starts connecting to all links without waiting, and launches the PaaS loop. It then polls
    /// Commands, sending each command to the connected links, or, when the queue is empty, trying
    /// to recover dropped links and sleeping 50 ms. When SyncOperateSelected turns false or an
    /// exception occurs, finally cleans up with the session id.
    /// </summary>
    public async void LoopSendWsCommandAsync(MultiControlModel model)
    {
        multiControlModel = model;
        newConnectionStates = new ConcurrentDictionary<string, ConnectionState>();
        bool shuttingDown = false;

        try
        {
            var sw = Stopwatch.StartNew();
            
            // 启动所有连接的异步任务
            StartAllConnectionsAsync(model.links, newConnectionStates);
            
            // Connections are not awaited, so this elapsed time covers only scheduling the
            // connection attempts.
            Serilog.Log.Warning("开始连接过程，耗时: {0}s", sw.Elapsed.TotalSeconds);
            
            // Not awaited. It runs alongside this loop and stops on the same SyncOperateSelected
            // flag.
            LoopSendPaasCommandAsync();
            
            // 主循环：处理命令和维护连接
            while (SyncOperateSelected && !shuttingDown)
            {
                // 处理待发送的命令
                if (Commands.TryDequeue(out var command))
                {
                    // Each command is awaited before the next one is dequeued, so commands reach
                    // every link in queue order even though the per-link sends run in parallel.
                    await SendCommandToActiveClientsAsync(command, newConnectionStates);
                }
                else
                {
                    TryRecoverDisconnectedClients(model.links, newConnectionStates);
                    await Task.Delay(50);
                }
            }
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "LoopSendWsCommand出错");
        }
        finally
        {
            // 清理所有资源
            await CleanupResourcesAsync(newConnectionStates, model.sessionId);
        }
    }
    
    /// <summary>
    /// Loads the mount of each selected phone in sequence, then maps each dequeued tuple to a call
    /// on every selected phone that has a MediaStreamClient. The selection is re-read for each
    /// command, so phones added or removed later are followed. Unknown op values are skipped, and
    /// an empty queue sleeps 50 ms.
    /// </summary>
    public async void LoopSendPaasCommandAsync()
    {
        try
        {
            foreach (var vm in OrderPhoneSelectedList())
            {
                await vm.GetCloudPhoneMount();
            }

            // 发送命令的主循环
            while (SyncOperateSelected)
            {
                if (PaasCommands.TryDequeue(out var command))
                {
                    foreach (var vm in OrderPhoneSelectedList())
                    {
                        if (vm.MediaStreamClient is not {} client)
                            continue;

                        switch (command.op)
                        {
                            // home
                            case 0:
                                client.SendKeyGroupControl(3);
                                break;
                            // back
                            case 1:
                                client.SendKeyGroupControl(4);
                                break;
                            // recent
                            case 2:
                                client.SendKeyGroupControl(187);
                                break;
                            // volume up
                            case 3:
                                client.SendKeyGroupControl(24);
                                break;
                            // volume down
                            case 4:
                                client.SendKeyGroupControl(25);
                                break;
                            // delete
                            case 5:
                                client.SendKeyGroupControl(67);
                                break;
                            // keyevent
                            case 6:
                                // Passes the caller's keyCode through unchanged, unlike the fixed
                                // codes of ops 0 to 5.
                                client.SendKeyGroupControl(command.keyCode);
                                break;
                            // touch
                            case 7:
                                // Uses the action, position, size and pointer id fields of the
                                // tuple; the remaining fields are ignored.
                                client.SendMultiTouchGroupControl(command.action, command.x, command.y, command.w, command.h, command.id);
                                break;
                            // ime open
                            case 8:
                                client.OpenNativeInputMethodGroupControl();
                                break;
                            // ime close
                            case 9:
                                client.CloseNativeInputMethodGroupControl();
                                break;
                            // input text
                            case 10:
                                // Text is delivered through the clipboard and a paste rather than
                                // as key events.
                                client.SendToClipboardAndExecutePaste(command.text);
                                break;
                        }
                    }
                }
                else
                {
                    await Task.Delay(50);
                }
            }
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "LoopSendWsCommand出错");
        }
    }

    /// <summary>
    /// 启动所有连接的异步任务
    /// </summary>
    /// <param name="links">WebSocket链接列表</param>
    /// <param name="connectionStates">连接状态字典</param>
    private void StartAllConnectionsAsync(List<string> links,
        ConcurrentDictionary<string, ConnectionState> connectionStates)
    {
        // Each link gets a new state marked as connecting, replacing any entry with the same link.
        // The connection task is discarded because EstablishConnectionAsync catches its own
        // exceptions.
        foreach (var link in links)
        {
            // 初始化连接状态
            connectionStates[link] = new ConnectionState
            {
                Link = link,
                IsConnected = false,
                RetryCount = 0,
                IsConnecting = true
            };

            // 异步建立连接（不等待结果）
            _ = EstablishConnectionAsync(link, connectionStates);
        }
    }

    /// <summary>
    /// 向所有活动的连接发送命令
    /// </summary>
    /// <param name="command">要发送的命令</param>
    /// <param name="connectionStates">连接状态字典</param>
    private async Task SendCommandToActiveClientsAsync(string command,
        ConcurrentDictionary<string, ConnectionState> connectionStates)
    {
        // 创建并发任务来发送命令到所有活跃的连接
        var sendTasks = new List<Task>();

        // Only links marked connected and holding a client are sent to. Each send runs on its own
        // task so that a slow link does not hold up the others. A link found closed or failing is
        // marked disconnected for later loop passes.
        foreach (var state in connectionStates.Values)
        {
            if (state.IsConnected && state.Client != null)
            {
                sendTasks.Add(Task.Run(async () =>
                {
                    try
                    {
                        if (state.Client.Connected)
                        {
                            await state.Client.SendAsync(command, WebSocketMessageType.Text);
                        }
                        else
                        {
                            state.IsConnected = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Error(ex, "发送命令失败: {0}", state.Link);
                        state.IsConnected = false;
                    }
                }));
            }
        }

        if (sendTasks.Count > 0)
        {
            // Send errors are caught inside each task, so this wait does not throw for a failed
            // link.
            await Task.WhenAll(sendTasks);
        }
    }
    
    /// <summary>
    /// Gives StartAsync and the 50 ms settle delay one 5 s budget. On a live connection, it stores
    /// the client and marks the link connected. On a dead connection, a timeout or an error, the
    /// state ends up neither connected nor connecting.
    /// </summary>
    private async Task EstablishConnectionAsync(string link, ConcurrentDictionary<string, ConnectionState> connectionStates)
    {
        try
        {
            // 配置超时
            using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            
            var client = new WatsonWsClient(new Uri(link));
            client.EnableStatistics = false;
            // 配置客户端选项
            ConfigureWebSocketOptions(client);
            // 设置事件处理
            SetupEventHandlers(client, link);
            try
            {
                // WaitAsync stops waiting when the token fires, but it does not cancel StartAsync
                // itself; the client is then disposed in the catch below.
                await client.StartAsync().WaitAsync(timeoutCts.Token);
                
                // 连接成功后等待一小段时间确保连接稳定
                await Task.Delay(50, timeoutCts.Token);
                
                // 再次验证连接状态
                if (client.Connected)
                {
                    Serilog.Log.Information("多控制连接已建立: {0}", link);
        
                    // 连接成功
                    if (connectionStates.TryGetValue(link, out var successState))
                    {
                        successState.Client = client;
                        successState.IsConnected = true;
                        successState.IsConnecting = false;
                    }
                }
                else
                {
                    // 连接虽然调用成功但实际没有建立连接
                    client.Dispose();
                    
                    if (connectionStates.TryGetValue(link, out var failedState))
                    {
                        failedState.IsConnected = false;
                        failedState.IsConnecting = false;
                    }
                    
                    Serilog.Log.Warning("多控制连接建立失败: {0}", link);
                }

            }
            catch (OperationCanceledException)
            {
                client.Dispose();
                // The cancellation is turned into a TimeoutException, which the first outer catch
                // handles instead of the general one.
                throw new TimeoutException($"连接{link}超时");
            }
        }
        catch (TimeoutException)
        {
            // 连接超时
            if (connectionStates.TryGetValue(link, out var state))
            {
                state.IsConnected = false;
                state.IsConnecting = false;
            }

            Serilog.Log.Warning("连接到 {0} 超时", link);
        }
        catch (Exception ex)
        {
            // 连接失败
            if (connectionStates.TryGetValue(link, out var state))
            {
                state.IsConnected = false;
                state.IsConnecting = false;
            }

            // Any other failure, including a malformed link rejected by the Uri constructor, lands
            // here with the same state reset.
            Serilog.Log.Error(ex, "无法连接到终端 {0}", link);
        }
    }
    
    #endregion

}
