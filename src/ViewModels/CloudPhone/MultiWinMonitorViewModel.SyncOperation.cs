/*
 * Turns synchronized operation across the selected phones on or off, using SyncOperateSelected as
 * the switch. In mode 0 it first requires batch mode and at least two selected phones. Turning on
 * disables every item except the selected ones and closes every opened window except the first
 * selected phone's, which SetMaster makes the master. It then starts a server multi-control
 * session, starts the command loop and records the session id. Turning off restores the items and
 * previews, closes the master window and clears MainMediaSyncVM and MainMonitorSyncVM.
 */
using ZalveLix.Business;
using ZalveLix.Foundation;
using ZalveLix.Views;
namespace ZalveLix.ViewModels.CloudPhone
{
    public partial class MultiWinMonitorViewModel
    {
        /// <summary>
        /// 批量操作 操作选中的设备还是全部的设备
        /// </summary>
        public async void SyncOperate(int mode)
        {
            // 如果没有选中列表的模式
            // 1. 询问是否需要切换列表模式
            // 2. 如果否，直接返回
            // 3. 如果是，切换列表模式，由用户选择设备
            if (!BatchModeChecked && mode == 0)
            {
                // Only an explicit yes switches on batch mode; closing the dialog counts as no.
                bool? result = VMessageDialogViewModel.ShowDialog("提示", "未选择设备是否切换到选择模式选择设备");
                if (result != true) return;

                BatchModeChecked = true;
                PhoneItemBatchMode();
                return;
            }

            // For example, in mode 0 with one phone selected the count is 1, so the message is
            // shown and nothing starts; any other mode skips this check.
            var operateList = OrderPhoneSelectedList();
            if (operateList.Count <= 1 && mode == 0)
            {
                VMessageDialogViewModel.ShowDialog("提示", "选中两台以上的设备才能进行同步操作");
                return;
            }

            // 同步操作的关闭只是关闭视频的同步操作
            if (SyncOperateSelected == false)
            {
                SyncOperateSelected = true;
                SyncOperateAllEnabled = false;
                BtnSyncOpText = "关闭同步";
                // The tips view is shown unless row '1' of the tips table has sync_op set to 1.
                if (VSQLite.ExecuteScalar<int>("select sync_op from tips where id = '1'") != 1) VDialogPageView.ShowDialog(new Views.CloudPhone.SyncOperaTipsView());

                // Every item is disabled first, then only the selected ones are re-enabled and
                // marked synchronized.
                foreach (var vm in PhoneItemList) vm.Enabled = false;
                foreach (var vm in operateList)
                {
                    if (vm.Selected)
                    {
                        vm.IsSynchronize = true;
                        vm.Enabled = true;
                    }
                }

                // The first item in the ordered selection is the master. The other windows are
                // copied to a list before their view models close them on their own dispatchers.
                var masterVm = operateList.First();
                foreach (var win in V.OpenedWindows.Where(O => O.Key != masterVm.PhoneVM.Phone.id).Select(O => O.Value).ToList())
                {
                    win.Dispatcher.Invoke(((VMediaChannelView)win).ViewModel.Close);
                }
                // isCheckPaas is false because the session started next already names this phone's
                // card id as master.
                SetMaster(masterVm, false);

                try
                {
                    var r = await VLogic.MultiControlStart(operateList.Select(o => o.PhoneVM.Phone.id).ToList(), masterVm.PhoneVM.Phone.userCardId);
                    // On a null or failed reply the error is logged and the method returns,
                    // leaving the buttons and items in their synchronized state.
                    if (r?.IsSuccess != true)
                    {
                        Serilog.Log.Error("MultiControlStart Fail：{0}", r?.msg ?? "");
                        return;
                    }

                    var model = r.As();
                    if (model == null)
                    {
                        Serilog.Log.Error("MultiControlStart Fail：{0}", "model is null");
                        return;
                    }

                    LoopSendWsCommandAsync(model);

                    // Single quotes in the session id are doubled so the SQL literal stays intact,
                    // and the remark is stored empty.
                    VSQLite.ExecuteNonQuery("replace into paas_grop_control(sessionid,remark) values('" + model!.sessionId?.Replace("'", "''") + "','')");
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "LoopSendWsCommandAsync");
                }
            }
            else
            {
                // Returns early when the button text already shows the off state.
                if (BtnSyncOpText == "同步操作") return;

                SyncOperateAllEnabled = true;
                SyncOperateSelected = false;
                BtnSyncOpText = "同步操作";

                // Each selected item loses its sync and master flags and gets its preview image
                // back.
                foreach (var vm in operateList)
                {
                    vm.IsSynchronize = false;
                    vm.SetMaster(null);
                    vm.StartPreviewImage();
                }
                foreach (var vm in PhoneItemList) vm.Enabled = true;

                if (MainMonitorSyncVM != null)
                {
                    MainMonitorSyncVM.StartPreviewImage();

                    if (V.OpenedWindows.TryGetValue(MainMonitorSyncVM.PhoneVM.Phone.id, out var win))
                    {
                        // The master window is closed through CloseInternal on its dispatcher, not
                        // through Close as in the turn-on branch.
                        win.Dispatcher.Invoke(() =>
                        {
                            ((VMediaChannelView)win).ViewModel.CloseInternal();
                        });
                    }
                    var clipboardViewModel = MainMediaSyncVM?.ClipboardViewModel;
                    // The clipboard's device count goes back to 1, a single device.
                    if (clipboardViewModel != null) clipboardViewModel.SyncOpDeviceCount = 1;
                    MainMediaSyncVM = null;
                    // Clearing both fields means the next SetMaster sees no previous master to
                    // restore or close.
                    MainMonitorSyncVM = null;
                }
            }
        }
    }
}
