/*
 * Makes one monitor item the master of the multi-window mode, the phone whose media window carries
 * the main audio and video link. If V.OpenedWindows already holds a window for that phone id, the
 * window is brought back and its view model becomes MainMediaSyncVM. Otherwise the previous
 * master's saved window geometry is copied to this phone's record and a new synchronized
 * media-channel window is opened and registered. On both paths MainMonitorSyncVM is then swapped,
 * the new master's preview stops, the old master's preview restarts and its window closes.
 */
using System.Windows;
using ZalveLix.Business;
using ZalveLix.Foundation;
using ZalveLix.Models;
using ZalveLix.Views;
using static Windows.Win32.PInvoke;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// 这个是云机监控最新版本的窗口多开模式的视图模型
    /// </summary>
    public partial class MultiWinMonitorViewModel : ViewModelBase
    {
        /// <summary>
        /// 目前窗口多开模式的主监控;主音视频连接所在的PhoneVM
        /// </summary>
        public async void SetMaster(MachineMonitorItemViewModel vm, bool isCheckPaas = false)
        {
            // The method is async void, so nothing can reach the caller; this outer catch logs any
            // failure.
            try
            {
                // Choosing the current master again does nothing; without this the tail below
                // would treat the same item as the old master and close its window.
                if (MainMonitorSyncVM == vm) return;

                FindWindow(null, vm.PhoneVM.Phone.diskName);
                // Windows are keyed by phone id, so a hit means this phone's window is still open
                // and is reused instead of created.
                if (V.OpenedWindows.TryGetValue(vm.PhoneVM.Phone.id, out var win))
                {
                    // A minimized window is restored through WindowState, and any other state is
                    // shown again, before it is activated.
                    if (win.WindowState == WindowState.Minimized) win.WindowState = WindowState.Normal;
                    else win.Show();
                    win.Activate();
                    if (win is VMediaChannelView vmedia)
                    {
                        // The reused window gets the same sync setup a new one gets at 63 and 77.
                        vmedia.ViewModel.IsSynchronize = true;

                        vmedia.ViewModel.UpdateSyncDeviceCount();

                        MainMediaSyncVM = vmedia.ViewModel;
                        MainMediaSyncVM.SetPauseSendControl(true);
                    }
                }
                else
                {
                    // Geometry is copied only when a previous master exists and has a saved row.
                    // This phone's row is created when missing, so its stored X, Y, Width and
                    // Height end up equal to the old master's.
                    if (MainMonitorSyncVM != null)
                    {
                        var mainPhone = VSQLite.Select<PhoneWindowDataModel, long>(MainMonitorSyncVM.PhoneVM.Phone.id);
                        var phone = VSQLite.Select<PhoneWindowDataModel, long>(vm.PhoneVM.Phone.id);

                        if (mainPhone != null)
                        {
                            phone ??= new PhoneWindowDataModel();
                            phone.Id = vm.PhoneVM.Phone.id;
                            phone.X = mainPhone.X;
                            phone.Y = mainPhone.Y;
                            phone.Width = mainPhone.Width;
                            phone.Height = mainPhone.Height;

                            VSQLite.Insert(phone);
                        }
                    }

                    try
                    {
                        // The phone list comes from the ordered monitor items, or is empty when
                        // Self is null.
                        var mediaChannelViewModel = new VMediaChannelViewModel(vm.PhoneVM.Phone) { IsSynchronize = true };
                        // 先获取分组设备列表然后传递过去
                        mediaChannelViewModel.PhoneList = Self?.OrderPhoneList().Select(x => x.Phone).ToList() ?? new List<CloudPhoneModel>();

                        var winPushFlow = new VMediaChannelView(mediaChannelViewModel);
                        // When the view model reports it closed, the window's content is disposed
                        // if it supports IDisposable.
                        mediaChannelViewModel.Closed = () =>
                        {
                            if (winPushFlow.Content is IDisposable idis) idis.Dispose();
                        };

                        // The window is registered before it is shown, so the lookup at 26 and the
                        // close at 110 can find it.
                        V.OpenedWindows.TryAdd(vm.PhoneVM.Phone.id, winPushFlow);

                        VMediaChannelViewModel.Set(winPushFlow, vm.PhoneVM.Phone.id, true);

                        MainMediaSyncVM = winPushFlow.ViewModel;

                        winPushFlow.Show();

                        // The server master is changed only when asked to check, a session is set and
                        // the session's recorded master differs from this phone's card id; a null reply keeps
                        // the previous id.
                        if (isCheckPaas && multiControlModel != null && multiControlModel.paasMasterId != vm.PhoneVM.Phone.userCardId)
                        {
                            var changeModel = await VLogic.MultiControlChangeMaster(multiControlModel.sessionId, vm.PhoneVM.Phone.userCardId);
                            multiControlModel.paasMasterId = changeModel?.paasMasterId ?? multiControlModel.paasMasterId;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure here is only logged, and the master swap below still runs.
                        Serilog.Log.Error(ex, "VMediaChannelView Thread");
                    }
                }


                // 设置监控的主设备
                var oldPhone = MainMonitorSyncVM;
                // The swap happens on both paths, even when creating the window failed.
                MainMonitorSyncVM = vm;

                vm.SetMaster(true);
                vm.StopPreviewImage();

                if (oldPhone != null)
                {
                    // 不是主控就可以把预览图还原（不然图像连接会重复）
                    oldPhone.StartPreviewImage();
                    oldPhone.SetMaster(null);

                    if (V.OpenedWindows.TryGetValue(oldPhone.PhoneVM.Phone.id, out var oldWin))
                    {
                        // Close runs on the window's own dispatcher, and Invoke waits for it to
                        // finish.
                        oldWin.Dispatcher.Invoke(oldWin.Close);
                    }
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "SetMainMonitorVM");
            }
        }
    }
}
