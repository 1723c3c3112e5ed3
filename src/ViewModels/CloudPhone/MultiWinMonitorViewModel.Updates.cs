/*
 * Holds three update routines of the monitor view model. The first takes a screenshot of every
 * selected phone, then opens a temp folder. The second copies renewal, maintenance and fault
 * counts from the server into this view model and the main window. The third brings the raw,
 * phone, group-card and monitor collections in line with a server model list under a lock on
 * RawVMList, then reorders the phones. The last step rebuilds phoneItemMap, which the next sync
 * depends on.
 */
using System.Collections.Immutable;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using ZalveLix.Business;
using ZalveLix.Foundation;
using ZalveLix.Models;

namespace ZalveLix.ViewModels.CloudPhone
{
    public partial class MultiWinMonitorViewModel : ViewModelBase
    {
        public async void BatchShotFlow()
        {
            this.BatchOpPopup = false;
            // A false result from the selection prompt ends the flow before any phone is touched.
            bool isContinue = SelectTipsAndBatch();
            if (!isContinue)
            {
                return;
            }
            var phones = PhoneSelectedList.Values.ToList();
            // Each mount is awaited in turn, so every phone finishes mounting before any
            // screenshot starts.
            foreach (var item in phones)
            {
                await item.GetCloudPhoneMount();
            }
            // Phones without a stream client save screenshots concurrently; the cancellation token
            // is not used.
            await Parallel.ForEachAsync(phones.Where(x => x.MediaStreamClient == null), async (x, token) =>
            {
                await x.SaveScreenShot();
            });
            foreach (var item in phones.Where(x => x.MediaStreamClient != null))
            {
                var stream = item.MediaStreamClient;
                if (stream == null)
                {
                    continue;
                }
                // Assigning with = replaces any handler already set on this client. Only code 0
                // with non-blank image data starts a download; any other result is dropped.
                stream.ScreenShotStatus = (code, imageData) =>
                {
                    if (code == 0 && !string.IsNullOrWhiteSpace(imageData))
                    {
                        item.MediaStreamClient?.DownloadFile(imageData);
                    }
                };
                stream.ScreenShot();
            }
            VToastBox.ShowSuccess("截图成功");
            // After a one-second pause, the temp "cutscreen" folder is created if absent so the
            // open call has a folder to show.
            await Task.Delay(1000);
            string tmp = Path.Combine(Path.GetTempPath(), "cutscreen");
            if (!Directory.Exists(tmp))
            {
                Directory.CreateDirectory(tmp);
            }
            VWindowsApi.OpenFolderAndSelectItem(tmp, "");
        }

        public async void UpdateRenewalTips(bool isForce = false)
        {
            ApiResult? res = await VLogic.GetUserCardStatusList();
            // A null response makes all three counts 0.
            this.ExpiringCount = res?.As<int>("dueNumber") ?? 0;
            this.MaintainCount = res?.As<int>("maintenanceNumber") ?? 0;
            this.FaultCount = res?.As<int>("faultNumber") ?? 0;
            // The badge shows only when ExpiringCount is above 0, for example dueNumber 3 gives
            // Visible and a count of 3.
            V.MainWindow.VM?.IsRenewalTip = this.ExpiringCount > 0 ? Visibility.Visible : Visibility.Collapsed;
            V.MainWindow.VM?.RenewalCount = this.ExpiringCount;
        }

        #region private
        /// <summary>
        /// Syncs RawVMList, PhoneList, group cards and monitor items with the server list, then ranks
        /// the phones again and applies the chosen order. Entries whose ids are gone leave all of them.
        /// </summary>
        public async void UpdateAllData(List<CloudPhoneModel> models)
        {
            var ids = models.Select(x => x.id).ToHashSet();
            lock (RawVMList)
            {
                // The snapshot is taken before removals and additions, so lookups below see the
                // list as it was; duplicate ids here would make ToImmutableDictionary throw.
                var allDic = RawVMList.ToImmutableDictionary(x => x.Phone.id);
                // 删除 models 中不存在的项
                var itemsToRemove = RawVMList.Where(item => !ids.Contains(item.Phone.id)).ToList();
                foreach (var item in itemsToRemove)
                {
                    RawVMList.Remove(item);
                    PhoneList.Remove(item);
                    PhoneGroupList.ForEach(x => x.UserCards?.Remove(item));
                    if (phoneItemMap?.TryGetValue(item.Phone.id, out var monitorVM) == true) PhoneItemList.Remove(monitorVM);
                }
                // Maps each phone id to its card across all groups; a later group overwrites an
                // earlier one for the same id.
                var groupDic = new Dictionary<long, PhoneItemViewModel>();
                if (PhoneGroupList != null)
                {
                    foreach (var gv in PhoneGroupList)
                    {
                        if (gv.UserCards == null)
                        {
                            continue;
                        }
                        foreach (var uv in gv.UserCards)
                        {
                            groupDic[uv.Phone.id] = uv;
                        }
                    }
                }
                models.ForEach(async x =>
                {
                    var newPhone = new PhoneItemViewModel(x);
                    bool isAdd = false;
                    if (allDic.TryGetValue(x.id, out var item))
                    {
                        item.Phone = x;
                    }
                    else
                    {
                        RawVMList.Add(newPhone);
                        PhoneList.Add(newPhone);
                        isAdd = true;
                    }
                    // A phone with no card gets the new instance added to its group; every groupId
                    // must already be a key of groupItemMap or the indexer throws.
                    if (groupDic.TryGetValue(x.id, out var v))
                    {
                        v.Phone = x;
                    }
                    else
                    {
                        var groupVM = this.groupItemMap[x.groupId];
                        groupVM.UserCards ??= [];
                        groupVM.UserCards.Add(newPhone);
                    }
                    if (this.phoneItemMap?.TryGetValue(x.id, out var monitorVM) == true)
                    {
                        monitorVM.PhoneVM.Phone = x;
                        await monitorVM.Refresh(false);
                    }
                    else if (isAdd)
                    {
                        this.PhoneItemList!.Insert(0, CreateMonitorItemVM(newPhone));
                    }
                });
                // Rebuilt after inserts so the next sync finds the new monitor items.
                phoneItemMap = PhoneItemList.ToImmutableDictionary(x => x.PhoneVM.Phone.id);
            }
            OrderPhone(models);
            await RefreshOrder();
        }
        #endregion
    }
}
