/*
 * Builds the monitor view model's starting state: empty selection, phone, group and search
 * collections, a placeholder tile flagged as newly added, view options read from saved settings,
 * and the handler that reorders groups by drag and drop. The handler accepts a move only when both
 * the dragged item and the target are groups, then reorders them and saves the new order.
 */
using System.Collections.Concurrent;
using System.Windows;
using GongSolutions.Wpf.DragDrop;

namespace ZalveLix.ViewModels.CloudPhone;

public partial class MultiWinMonitorViewModel
{
    public MultiWinMonitorViewModel()
    {
        PhoneSelectedList = new ConcurrentDictionary<long, MachineMonitorItemViewModel>();
        PhoneList = new();
        RawVMList = new();
        PhoneGroupList = new();
        PhoneItemList = new();
        SearchPhoneList = new();
        MovePhoneList = new();
        groupItemMap = new();
        groupIds = new();
        NewAddedItemVM = new MachineMonitorItemViewModel(new PhoneItemViewModel(new CloudPhoneModel())) { IsNewAdded = Visibility.Visible };
        PhoneListItemDropHandler = new DropHandler(this);
        // Self is how other view models reach this instance; the phone windows, for example, count
        // its PhoneSelectedList.
        Self = this;
        ItemViewSizeMode = VSettings.Get().ItemViewSizeMode;
        // The all-phones mode is on only when the user has not chosen the multi-group list option.
        IsPhoneAll = !V.UserOptions.IsListMoreGroup;
        GroupPanelWidth = new GridLength(280);
        BtnSyncOpText = "同步操作";
        SyncOperateAllEnabled = true;
        MonitorItemVisibility(NewAddedItemVM, true);
    }

    /// <summary>
    /// Drag and drop of the groups on the left: a group dropped on another takes its place, and the order is saved.
    /// </summary>
    public class DropHandler(MultiWinMonitorViewModel owner) : IDropTarget
    {
        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data is MultiWinMonitorGroupViewModel && dropInfo.TargetItem is MultiWinMonitorGroupViewModel)
                dropInfo.Effects = DragDropEffects.Move;
        }

        public void Drop(IDropInfo dropInfo)
        {
            if (dropInfo.Data is not MultiWinMonitorGroupViewModel source || dropInfo.TargetItem is not MultiWinMonitorGroupViewModel target) return;
            // The order is saved right after reordering, so the stored order matches what is
            // shown.
            owner.ReorderGroups(source, target);
            owner.SaveGroupOrder();
        }
    }
}
