/*
 * Loads the cloud-phone list and its groups for the multi-window monitor, and keeps the view-model
 * collections in step with fresh server data. LoadRawPhoneList sorts raw phone records into
 * RawVMList and wraps each one in a monitor item. It then appends the shared NewAddedItemVM tile
 * and builds filtered collection views over the results. LoadPhoneGroupList fills groups from
 * RawVMList, so it needs that list loaded first; group order comes from group_order.json in the
 * user data directory. ReGetPhoneData and ReGetPhoneGroupList reconcile existing items by id
 * instead of rebuilding them, and the selection handlers keep PhoneSelectedList, SelectedItemCount
 * and AllItemSelected consistent.
 */
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Serilog;
using ZalveLix.Business;
using ZalveLix.Foundation.Enums;
using ZalveLix.Foundation.Extensions;
using ZalveLix.Models;
using ZalveLix.Views.CloudPhone;
using ZalveLix.Views.Home;

namespace ZalveLix.ViewModels.CloudPhone;

public partial class MultiWinMonitorViewModel : ViewModelBase
{
    private async Task LoadRawPhoneList()
    {
        // Both lists are emptied before the fetch, so an empty result leaves them empty.
        PhoneList.Clear();
        RawVMList.Clear();
        var phoneData = await GetRawPhoneData();
        if (phoneData.Count == 0)
        {
            // With no phones, the monitor shows only the add tile; the early return skips
            // phoneItemMap, PhoneAllView and OrderPhone.
            PhoneItemList = new ObservableCollection<MachineMonitorItemViewModel>()
            {
                NewAddedItemVM,
            };
            PhoneMonitorItemView = (ListCollectionView)CollectionViewSource.GetDefaultView(PhoneItemList);

            PhoneMonitorItemView.Culture = System.Globalization.CultureInfo.CurrentCulture;
            // GetDefaultView returns a view tied to this particular collection, so each new
            // PhoneItemList gets a fresh view and the culture and filter must be set again.
            PhoneMonitorItemView.Filter = x => ((MachineMonitorItemViewModel)x).ItemVisibility == Visibility.Visible;

            return;
        }

        List<MachineMonitorItemViewModel> itemVMList;
        ObservableCollection<MachineMonitorItemViewModel> monitorItemList;
        // Name and create-time orders use V.NaturalSortComparer, and valid-time orders use the
        // default comparison; an unknown order value yields an empty RawVMList.
        switch (phoneItemOrder)
        {
            case PhoneItemOrder.NameAsc:
                RawVMList = phoneData.OrderBy(x => x.diskName, V.NaturalSortComparer).Select(x => new PhoneItemViewModel(x)).ToList();
                break;
            case PhoneItemOrder.NameDesc:
                RawVMList = phoneData.OrderByDescending(x => x.diskName, V.NaturalSortComparer).Select(x => new PhoneItemViewModel(x)).ToList();
                break;
            case PhoneItemOrder.TimeAsc:
                RawVMList = phoneData.OrderBy(x => x.validTime).Select(x => new PhoneItemViewModel(x)).ToList();
                break;
            case PhoneItemOrder.TimeDesc:
                RawVMList = phoneData.OrderByDescending(x => x.validTime).Select(x => new PhoneItemViewModel(x)).ToList();
                break;
            case PhoneItemOrder.CreateTimeAsc:
                RawVMList = phoneData.OrderBy(x => x.ctime, V.NaturalSortComparer).Select(x => new PhoneItemViewModel(x)).ToList();
                break;
            case PhoneItemOrder.CreateTimeDesc:
                RawVMList = phoneData.OrderByDescending(x => x.ctime, V.NaturalSortComparer).Select(x => new PhoneItemViewModel(x)).ToList();
                break;
            default:
                RawVMList = [];
                break;
        }

        // Each phone view model gets exactly one monitor item, which receives the shared selection
        // handler and the IsPhoneAll visibility setting.
        itemVMList = RawVMList.AsParallel().WithDegreeOfParallelism(Environment.ProcessorCount).Select(phoneVM =>
        {
            var monitorItem = new MachineMonitorItemViewModel(phoneVM);
            monitorItem.PhoneSelectedChanged = PhoneSelectedChanged;
            MonitorItemVisibility(monitorItem, IsPhoneAll);
            return monitorItem;
        }).ToList();

        PhoneList = new ObservableCollection<PhoneItemViewModel>(RawVMList);
        monitorItemList = new ObservableCollection<MachineMonitorItemViewModel>();
        itemVMList.ForEach(monitorItemList.Add);
        // The add tile is appended after every phone item, so it is never one of the phones in
        // itemVMList.
        monitorItemList.Add(NewAddedItemVM);
        PhoneItemList = new ObservableCollection<MachineMonitorItemViewModel>(monitorItemList);

        PhoneMonitorItemView = (ListCollectionView)CollectionViewSource.GetDefaultView(PhoneItemList);

        PhoneMonitorItemView.Culture = System.Globalization.CultureInfo.CurrentCulture;

        PhoneMonitorItemView.Filter = x => ((MachineMonitorItemViewModel)x).ItemVisibility == Visibility.Visible;

        // The map is built from itemVMList, so it excludes the add tile; ToImmutableDictionary
        // throws if two phones share an id.
        phoneItemMap = itemVMList.ToImmutableDictionary(x => x.PhoneVM.Phone.id);

        // The add tile's six order fields all get one past the phone count, e.g. 6 when there are
        // 5 phones, for ascending and descending alike.
        NewAddedItemVM.PhoneVM.Phone.DiskNameOrderAsc = NewAddedItemVM.PhoneVM.Phone.ValidTimeOrderAsc =
            NewAddedItemVM.PhoneVM.Phone.CreateTimeOrderAsc = phoneData.Count + 1;
        NewAddedItemVM.PhoneVM.Phone.DiskNameOrderDesc = NewAddedItemVM.PhoneVM.Phone.ValidTimeOrderDesc =
            NewAddedItemVM.PhoneVM.Phone.CreateTimeOrderDesc = phoneData.Count + 1;

        PhoneAllView = (ListCollectionView)CollectionViewSource.GetDefaultView(PhoneList);

        PhoneAllView.Culture = System.Globalization.CultureInfo.CurrentCulture;

        // PhoneAllView filters on the phone view model's own Visible flag, separate from the
        // monitor item's ItemVisibility.
        PhoneAllView.Filter = x => ((PhoneItemViewModel)x).Visible == Visibility.Visible;
        OrderPhone(phoneData);
    }

    /// <summary>
    /// The e argument is the item's new selected state; while SyncOperateSelected is set, the
    /// dictionary and counts are left untouched.
    /// </summary>
    private void PhoneSelectedChanged(bool e, MachineMonitorItemViewModel monitorItem)
    {
        if (SyncOperateSelected) return;
        if (e)
        {
            var isAdd = PhoneSelectedList.TryAdd(monitorItem.PhoneVM.Phone.id, monitorItem);

            // Holding Ctrl while a new item is added deselects every other selected item; the
            // values are copied first, so the loop still works if clearing Selected changes the
            // dictionary.
            if (isAdd && Keyboard.Modifiers == ModifierKeys.Control)
            {
                PhoneSelectedList.Values.ToList().ForEach(item =>
                {
                    if (item != monitorItem)
                        item.Selected = false;
                });
            }
        }
        else
        {
            // TryRemove tolerates an id that was never added, so repeated deselection is harmless.
            PhoneSelectedList.TryRemove(monitorItem.PhoneVM.Phone.id, out _);
        }

        SelectedItemCount = PhoneSelectedList.Count;

        // While AllItemSelectedChange is set, only the count is updated and the tri-state flag is
        // left as is.
        if (AllItemSelectedChange) return;

        // False when nothing is selected, true when the selection equals the visible count minus
        // one (the add tile), and null otherwise; e.g. 5 visible items with 4 selected gives true,
        // and with 2 selected gives null.
        AllItemSelected = PhoneSelectedList.Count > 0 ?
                              PhoneSelectedList.Count == (PhoneMonitorItemView.Count - 1) ? true : null :
                              false;
    }

    /// <summary>
    /// Same selection logic as PhoneSelectedChanged, but the item is always made visible and the
    /// closure uses the captured monitorItem instead of the second argument.
    /// </summary>
    private MachineMonitorItemViewModel CreateMonitorItemVM(PhoneItemViewModel phoneVM)
    {
        var monitorItem = new MachineMonitorItemViewModel(phoneVM);
        MonitorItemVisibility(monitorItem, true);
        monitorItem.PhoneSelectedChanged = (e, _) =>
        {
            if (SyncOperateSelected) return;
            if (e)
            {
                var isAdd = PhoneSelectedList.TryAdd(monitorItem.PhoneVM.Phone.id, monitorItem);

                if (isAdd && Keyboard.Modifiers == ModifierKeys.Control)
                {
                    PhoneSelectedList.Values.ToList().ForEach(item =>
                    {
                        if (item != monitorItem)
                            item.Selected = false;
                    });
                }
            }
            else
            {
                PhoneSelectedList.TryRemove(monitorItem.PhoneVM.Phone.id, out _);
            }

            SelectedItemCount = PhoneSelectedList.Count;

            if (AllItemSelectedChange) return;
            AllItemSelected = PhoneSelectedList.Count > 0 ?
                                  PhoneSelectedList.Count == (PhoneMonitorItemView.Count - 1) ? true : null :
                                  false;
        };
        return monitorItem;
    }

    private async Task LoadPhoneGroupList()
    {
        PhoneGroupList.Clear();
        groupItemMap.Clear();

        var result = await VLogic.GetMultiWindowMonitorGroupList();
        // A null server result or missing data falls back to an empty group list.
        var groupList = result?.As<List<PhoneGroupModel>>("data") ?? [];
        var groupOrderFilePath = Path.Combine(V.UserDataDir, "group_order.json");
        List<GroupOrderData> savedOrder = [];
        if (File.Exists(groupOrderFilePath))
        {
            // A null parse result falls back to an empty list, which ApplySavedOrder treats as
            // "keep server order".
            savedOrder = (await File.ReadAllTextAsync(groupOrderFilePath)).Json<List<GroupOrderData>>() ?? [];
        }
        groupList = ApplySavedOrder(groupList, savedOrder);
        foreach (var item in groupList)
        {
            var vm = new MultiWinMonitorGroupViewModel()
            {
                GroupId = item.id,
                GroupName = item.groupName,
            };
            PhoneGroupList.Add(vm);
            vm.UserCards.Clear();

            // Cards are matched by groupId against RawVMList, so a phone whose group is not in the
            // server list appears in no group.
            vm.UserCards.AddRange(RawVMList.Where(x => x.Phone.groupId == item.id).ToList());
            vm.Count = vm.UserCards.Count;
        }

        // ToDictionary throws if the server returns two groups with the same id.
        groupItemMap = PhoneGroupList.ToDictionary(x => x.GroupId);
    }

    /// <summary>
    /// Example: saved [{GroupId 3, Order 0}, {GroupId 7, Order 1}] with server groups 3 and 5:
    /// group 3 gets DisplayOrder 0, 7 is recorded as deleted, and 5 is appended with DisplayOrder
    /// 1.
    /// </summary>
    private List<PhoneGroupModel> ApplySavedOrder(List<PhoneGroupModel> allGroups, List<GroupOrderData> savedOrder)
    {
        if (savedOrder.Count == 0)
            return allGroups;
        List<PhoneGroupModel> orderedList = [];
        var processedIds = new HashSet<int>();
        var deletedGroupIds = new List<int>();
        // 1. 先按保存的顺序加入存在的分组
        foreach (var orderData in savedOrder.OrderBy(o => o.Order))
        {
            var group = allGroups.FirstOrDefault(g => g.id == orderData.GroupId);
            if (group != null)
            {
                group.DisplayOrder = orderData.Order; // 恢复显示顺序
                orderedList.Add(group);
                processedIds.Add(group.id);
            }
            else
            {
                // ❌ 分组已删除,记录需要清理
                deletedGroupIds.Add(orderData.GroupId);
            }
        }

        // 2. 加入新增的分组(不在保存顺序中)
        foreach (var newGroup in allGroups.Where(g => !processedIds.Contains(g.id)).ToList())
        {
            // A new group's DisplayOrder is its index at the point it is appended, so new groups
            // keep their server order at the end.
            newGroup.DisplayOrder = orderedList.Count; // 新分组排在最后
            orderedList.Add(newGroup);
        }

        // 3. 清理已删除分组的排序数据
        if (deletedGroupIds.Count > 0)
        {
            // CleanupDeletedGroups is async void and is not awaited, so the file rewrite may
            // finish after the ordered list is returned; its own catch logs any failure.
            CleanupDeletedGroups(deletedGroupIds, savedOrder);
        }

        return orderedList;
    }

    /// <summary>
    /// 清理已删除分组的排序数据
    /// </summary>
    private async void CleanupDeletedGroups(
        List<int> deletedGroupIds,
        List<GroupOrderData> savedOrder)
    {
        try
        {
            var cleanedOrder = savedOrder
                .Where(x => !deletedGroupIds.Contains(x.GroupId))
                .ToList();

            
            // The file is rewritten only when at least one entry was dropped.
            if (cleanedOrder.Count != savedOrder.Count)
            {
                var groupOrderFilePath = Path.Combine(V.UserDataDir, "group_order.json");
                string jsonStr = cleanedOrder.Json();
                await File.WriteAllTextAsync(groupOrderFilePath, jsonStr);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "❌ 清理排序数据失败");
        }
    }

    private List<PhoneItemViewModel> SearchPhone(string[] search)
    {
        // A phone matches if any term occurs in its lowercased diskName or in its resourceId text;
        // the terms themselves are not lowercased here, and an empty array matches nothing.
        var ret = RawVMList.Where(x => search.Any(y => x.Phone.diskName.ToLower().Contains(y) || x.Phone.resourceId.ToString().Contains(y)));
        // NameAsc has no arm of its own and keeps RawVMList's existing order.
        return phoneItemOrder switch
        {
            PhoneItemOrder.NameDesc => ret.OrderByDescending(x => x.Phone.diskName, V.NaturalSortComparer).ToList(),
            PhoneItemOrder.TimeAsc => ret.OrderBy(x => x.Phone.validTime).ToList(),
            PhoneItemOrder.TimeDesc => ret.OrderByDescending(x => x.Phone.validTime).ToList(),
            PhoneItemOrder.CreateTimeAsc => ret.OrderBy(x => x.Phone.ctime).ToList(),
            PhoneItemOrder.CreateTimeDesc => ret.OrderByDescending(x => x.Phone.ctime).ToList(),
            _ => ret.ToList(),
        };
    }

    private async Task ReGetPhoneGroupList()
    {
        var result = await VLogic.GetMultiWindowMonitorGroupList();
        var list = result?.As<List<PhoneGroupModel>>("data") ?? [];
        var ids = new HashSet<int>(list.Select(x => x.id));

        // Groups the server no longer returns are removed from both the map and PhoneGroupList.
        foreach (var item in PhoneGroupList.Where(x => !ids.Contains(x.GroupId)).ToList())
        {
            if (groupItemMap.TryGetValue(item.GroupId, out var vm))
            {
                groupItemMap.Remove(item.GroupId);
                PhoneGroupList.Remove(vm);
            }
        }

        // Known groups are updated in place; new ones are appended to the end of PhoneGroupList
        // without applying the saved order.
        foreach (var item in list)
        {
            if (groupItemMap.TryGetValue(item.id, out var vm))
            {
                vm.GroupId = item.id;
                vm.GroupName = item.groupName;
            }
            else
            {
                vm = new MultiWinMonitorGroupViewModel()
                {
                    GroupId = item.id,
                    GroupName = item.groupName,
                };
                groupItemMap.Add(item.id, vm);
                PhoneGroupList.Add(vm);
            }
        }
    }

    private async ValueTask ReGetPhoneData()
    {
        var list = await GetRawPhoneData();
        // An empty fetch returns early, so it never clears the existing phones.
        if (list.Count == 0) return;
        var ids = new HashSet<long>();
        foreach (var item in list.Select(x => x.id)) ids.Add(item);
        // Phones missing from the new data are removed from RawVMList, from every group's cards
        // and from the monitor list; phoneItemMap still holds them until it is rebuilt below.
        foreach (var item in RawVMList.Where(x => !ids.Contains(x.Phone.id)).ToList())
        {
            RawVMList.Remove(item);
            foreach (var group in PhoneGroupList)
            {
                group.UserCards?.Remove(item);
            }

            if (phoneItemMap != null && phoneItemMap.TryGetValue(item.Phone.id, out var monitorVM))
            {
                PhoneItemList.Remove(monitorVM);
            }
        }

        // The lookup is taken after removals, so it holds only phones that are still present.
        var allDic = RawVMList.ToImmutableDictionary(x => x.Phone.id);
        var groupDic = new Dictionary<long, PhoneItemViewModel>();
        foreach (var group in PhoneGroupList)
        {
            // Merges every group's cards into a single map from phone id to card.
            groupDic = groupDic.Union(group.UserCards?.ToDictionary(x => x.Phone.id) ?? []).ToDictionary(x => x.Key, x => x.Value);
        }

        // The async lambda contains no await, so each item is fully processed in turn before
        // phoneItemMap is rebuilt.
        list.ForEach(async item =>
        {
            // Only phones already known are updated; phones that are new on the server are not
            // added here.
            if (allDic.TryGetValue(item.id, out var value))
            {
                MultiWinMonitorGroupViewModel? oldGroupVM = null;

                // The card is taken out of its old group before UpdateInfo, because the update may
                // change groupId, and then goes into the group the server names.
                if (groupDic.TryGetValue(item.id, out var oldValue))
                {
                    oldGroupVM = PhoneGroupList.FirstOrDefault(x => x.GroupId == oldValue.Phone.groupId);
                    oldGroupVM?.UserCards?.Remove(oldValue);
                }

                value.UpdateInfo(item);
                // If no group matches the updated groupId, the card ends up in no group.
                PhoneGroupList.FirstOrDefault(x => x.GroupId == item.groupId)?.UserCards?.Add(value);

                if (phoneItemMap.TryGetValue(item.id, out var monitorVM))
                {
                    // Any pending status operation flag is cleared once fresh data arrives.
                    monitorVM.IsPhoneLineStatusOperating = false;

                    // The 开机中 status ends the boot command and sends a notice; 关机中 ends the
                    // shutdown command and also removes the phone from the home view's list.
                    if (value.Phone.status == PhoneStatusEnum.开机中)
                    {
                        monitorVM.BootPhoneCommand?.EndInvoke();
                        NotifyHandler.SendPhoneRunNotify($"云机:{value.Phone.diskName} 开机成功！");
                    }
                    else if (value.Phone.status == PhoneStatusEnum.关机中)
                    {
                        monitorVM.ShutdownPhoneCommand?.EndInvoke();

                        NotifyHandler.SendPhoneRunNotify($"云机:{value.Phone.diskName} 关机成功！");
                        if ((Home.Instance.DataContext as HomeViewModel).PhoneList.FirstOrDefault(x => x.Phone.id == value.Phone.id) is { } o)
                        {
                            (Home.Instance.DataContext as HomeViewModel).PhoneList.Remove(o);
                        }
                    }
                    else
                    {
                        // For any other status, the monitor item is pointed at the updated phone
                        // view model.
                        monitorVM.PhoneVM = value;
                    }
                }
            }
        });

        // The map is rebuilt from the current monitor list, so it reflects this refresh's
        // removals.
        phoneItemMap = PhoneItemList.ToImmutableDictionary(x => x.PhoneVM.Phone.id);
        OrderPhone(list);

        foreach (var group in PhoneGroupList)
        {
            // Each group view is refreshed so its filter and sorting see the changed cards.
            group.GroupView.Refresh();
        }

        PhoneAllView.Refresh();
        ShowItems();
    }
}
