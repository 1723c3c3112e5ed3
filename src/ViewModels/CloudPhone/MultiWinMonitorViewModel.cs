/*
 * Holds the state behind a multi-window monitor of cloud phones: it fetches the phone list, stamps
 * each phone model with rank numbers for name, valid time and creation time in both directions,
 * and uses those ranks to order the phone list and the selected monitor items. The rank fields
 * must be written by OrderPhone before OrderPhoneList, OrderPhoneSelectedList or the two
 * SortDescription maps can order anything meaningfully. The shared field phoneItemOrder picks
 * which rank all of these read. Dragging one group onto another reorders the left-hand group list,
 * and many generated observable flags drive popups, filters and batch modes in the view.
 */
#nullable disable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Shapes;
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;
using System.Windows.Data;
using ZalveLix.Business;
using ZalveLix.Foundation;
using ZalveLix.Foundation.Enums;
using ZalveLix.Models;

namespace ZalveLix.ViewModels.CloudPhone;

/// <summary>
///  多窗口 监控视图模型
/// </summary>
public partial class MultiWinMonitorViewModel : ViewModelBase
{
    /// <summary>
    /// Current screen direction setting for the monitor view.
    /// </summary>
    private VScreenDirection screenDirection;
    /// <summary>
    /// Monitor items keyed by a long id; an immutable dictionary is replaced as a whole rather than
    /// changed in place.
    /// </summary>
    private ImmutableDictionary<long, MachineMonitorItemViewModel> phoneItemMap;
    /// <summary>
    /// Group view models keyed by an int id.
    /// </summary>
    private Dictionary<int, MultiWinMonitorGroupViewModel> groupItemMap;
    /// <summary>
    /// Public fields, not properties, so assigning them raises no change notification for bindings.
    /// </summary>
    public MachineMonitorItemViewModel MainMonitorSyncVM = null;
    public VMediaChannelViewModel MainMediaSyncVM = null;

    /// <summary>
    ///  批量设置 监控组件的 通用选择列表
    /// </summary>
    [ObservableProperty]
    private ConcurrentDictionary<long, MachineMonitorItemViewModel> phoneSelectedList;

    /// <summary>
    ///  监控设备数量
    /// </summary>
    [ObservableProperty] private int phoneCount;

    /// <summary>
    /// Each ObservableProperty field gets a generated PascalCase property (ExpiringCount and so on)
    /// that raises PropertyChanged when set.
    /// </summary>
    [ObservableProperty] private int expiringCount;
    [ObservableProperty] private int maintainCount;
    [ObservableProperty] private int faultCount;

    [ObservableProperty] private string itemViewSizeMode;

    [ObservableProperty] private bool batchModeChecked;

    /// <summary>
    /// Nullable, so besides true and false it can hold null as a third state.
    /// </summary>
    [ObservableProperty] private bool? allItemSelected;
    [ObservableProperty] private bool allItemSelectedChange;
    [ObservableProperty] private bool syncOperateAllEnabled;

    /// <summary>
    ///  视图尺寸 菜单项 气泡框
    /// </summary>
    [ObservableProperty] private bool viewSizePopup;

    /// <summary>
    ///  传输文件 菜单项 气泡框
    /// </summary>
    [ObservableProperty] private bool fileTransferPopup;

    [ObservableProperty] private bool batchOpPopup;

    /// <summary>
    ///  设备管理 菜单项 气泡框
    /// </summary>
    [ObservableProperty] private bool batchDeviceMgrPopup;

    /// <summary>
    ///  所有设备或分组 菜单项 气泡框
    /// </summary>
    [ObservableProperty] private bool viewModePopup;

    /// <summary>
    /// Backs the generated ViewModePopupAngle property.
    /// </summary>
    [ObservableProperty]
    private int viewModePopupAngle;

    [ObservableProperty] private bool isPhoneAll;
    [ObservableProperty] private bool isPhoneGroup;
    [ObservableProperty] private bool isSearchArea;
    [ObservableProperty] private bool isTimeAsc;
    [ObservableProperty] private bool isTimeDesc;
    [ObservableProperty] private bool isNameAsc;
    [ObservableProperty] private bool isNameDesc;
    [ObservableProperty] private bool isCreateTimeAsc;
    [ObservableProperty] private bool isCreateTimeDesc;
    [ObservableProperty] private bool isExpiring;
    [ObservableProperty] private bool isMaintain;
    [ObservableProperty] private bool isFault;
    [ObservableProperty] private string btnSyncOpText;

    /// <summary>
    ///  搜索关键字
    /// </summary>
    [ObservableProperty] private string searchText;

    [ObservableProperty] private bool isMultipleSearch;

    /// <summary>
    ///  暂无设备 提示界面
    /// </summary>
    [ObservableProperty] private bool isNoTips;

    /// <summary>
    ///  暂无设备 提示界面 弹窗
    /// </summary>
    [ObservableProperty] private bool isNoTipsPopup;

    /// <summary>
    ///  设备分组 气泡框
    /// </summary>
    [ObservableProperty] private bool isMultiPopup;

    [ObservableProperty] private bool isOrderPopup;
    [ObservableProperty] private bool isMoveGroupPopup;
    [ObservableProperty] private bool isSingleDevicePopup;

    /// <summary>
    /// The elements held here are the UI elements that the order, single-device and move-group
    /// popups attach to.
    /// </summary>
    [ObservableProperty] private FrameworkElement orderTargetPopup;
    [ObservableProperty] private FrameworkElement singleDeviceTargetPopup;
    [ObservableProperty] private FrameworkElement moveGroupTargetPopup;

    [ObservableProperty] private GridLength groupPanelWidth;
    [ObservableProperty] private double groupPanelAngle;
    [ObservableProperty] private PhoneItemViewModel popupViewModel;

    /// <summary>
    ///  组件列表排序方式
    /// </summary>
    private string currentMode;

    [ObservableProperty] private int selectedItemCount;
    [ObservableProperty] private double groupVerticalOffset;
    [ObservableProperty] private double groupHorizontalOffset;

    /// <summary>
    ///  分组 占位 虚拟组件 尺寸
    /// </summary>
    [ObservableProperty] private double virItemWidth;
    [ObservableProperty] private double virItemHeight;

    // 右侧组件列表
    [ObservableProperty] private ObservableCollection<PhoneItemViewModel> phoneList;

    /// <summary>
    ///  分组列表 左侧
    /// </summary>
    [ObservableProperty] private ObservableCollection<MultiWinMonitorGroupViewModel> phoneGroupList;

    /// <summary>
    ///  手机组件 监控列表
    /// </summary>
    [ObservableProperty] private ObservableCollection<MachineMonitorItemViewModel> phoneItemList;

    [ObservableProperty] private ObservableCollection<PhoneItemViewModel> searchPhoneList;

    /// <summary>
    /// Refresh flag kept across calls.
    /// </summary>
    private bool isRefresh;

    /// <summary>
    /// Single static handle to an instance; only this class can assign it.
    /// </summary>
    public static MultiWinMonitorViewModel Self
    {
        get;
        private set;
    }

    [ObservableProperty] private ListCollectionView phoneAllView;
    [ObservableProperty] private ListCollectionView phoneMonitorItemView;

    /// <summary>
    /// Readable from outside but set only within this class.
    /// </summary>
    public bool SyncOperateSelected
    {
        get;
        private set;
    }

    public DropHandler PhoneListItemDropHandler
    {
        get;
    }

    /// <summary>
    /// Unsorted phone view models that OrderPhoneList reads; it is never changed in place by that
    /// method.
    /// </summary>
    public List<PhoneItemViewModel> RawVMList
    {
        get; private set;
    }

    private List<CloudPhoneModel> MovePhoneList
    {
        get; set;
    }

    private List<PhoneItemViewModel> SearchPhoneItemList
    {
        get; set;
    }

    /// <summary>
    /// Shift 切换列表内容
    /// </summary>
    private bool isShift;

    /// <summary>
    ///  监控设备 排序方式
    /// </summary>
    private PhoneItemOrder phoneItemOrder = PhoneItemOrder.NameAsc;

    private Rectangle selectionBox;
    private Point selectionBoxStartPoint;
    private List<int> groupIds;
    /// <summary>
    /// Readonly, so it can only be assigned in a constructor or initializer.
    /// </summary>
    private readonly MachineMonitorItemViewModel NewAddedItemVM;

    /// <summary>
    /// True once at least one monitor item is in the batch selection map.
    /// </summary>
    public bool ItemListSelected =>
        PhoneSelectedList.Count > 0;

    /// <summary>
    /// Applies the size set for the current ItemViewSizeMode to one monitor item and resets its
    /// batch state; items taking part in synchronized operation keep their selection, mode and
    /// enabled state untouched.
    /// </summary>
    private void MonitorItemVisibility(MachineMonitorItemViewModel vm, bool isCollapsedOrVisible = false)
    {
        // The six values come back as one tuple and are copied field by field onto the item.
        var (viewWidth, viewHeight, fontSize, bHeight, bSize, diskNameWidth) = GetItemViewSize(ItemViewSizeMode);
        vm.Width = viewWidth;
        vm.Height = viewHeight;
        vm.FontSize = fontSize;
        vm.BHeight = bHeight;
        vm.BSize = bSize;
        vm.DiskNameWidth = diskNameWidth;
        vm.ViewSizeMode = ItemViewSizeMode;

        if (!vm.IsSynchronize)
        {
            vm.IsSelectedMode = BatchModeChecked;
            vm.Enabled = SyncOperateAllEnabled;
            vm.Selected = false;
        }

        // With the default false the item becomes Hidden, which in WPF keeps its layout slot,
        // unlike Collapsed.
        vm.ItemVisibility = isCollapsedOrVisible ? Visibility.Visible : Visibility.Hidden;
    }

    /// <summary>
    /// Every entry is Ascending on purpose: the descending ranks already count from the far end, so
    /// sorting them upward yields descending order.
    /// </summary>
    private readonly Dictionary<PhoneItemOrder, SortDescription> phoneSortTypeMap = new()
    {
        {PhoneItemOrder.NameAsc, new SortDescription("Phone.DiskNameOrderAsc", ListSortDirection.Ascending)},
        {PhoneItemOrder.NameDesc, new SortDescription("Phone.DiskNameOrderDesc", ListSortDirection.Ascending)},
        {PhoneItemOrder.TimeAsc, new SortDescription("Phone.ValidTimeOrderAsc", ListSortDirection.Ascending)},
        {PhoneItemOrder.TimeDesc, new SortDescription("Phone.ValidTimeOrderDesc", ListSortDirection.Ascending)},
        {PhoneItemOrder.CreateTimeAsc, new SortDescription("Phone.CreateTimeOrderAsc", ListSortDirection.Ascending)},
        {PhoneItemOrder.CreateTimeDesc, new SortDescription("Phone.CreateTimeOrderDesc", ListSortDirection.Ascending)}
    };

    /// <summary>
    /// Same ranks as the map above, reached through the monitor item's PhoneVM property path.
    /// </summary>
    private readonly Dictionary<PhoneItemOrder, SortDescription> phoneItemSortTypeMap = new()
    {
        {PhoneItemOrder.NameAsc, new SortDescription("PhoneVM.Phone.DiskNameOrderAsc", ListSortDirection.Ascending)},
        {PhoneItemOrder.NameDesc, new SortDescription("PhoneVM.Phone.DiskNameOrderDesc", ListSortDirection.Ascending)},
        {PhoneItemOrder.TimeAsc, new SortDescription("PhoneVM.Phone.ValidTimeOrderAsc", ListSortDirection.Ascending)},
        {PhoneItemOrder.TimeDesc, new SortDescription("PhoneVM.Phone.ValidTimeOrderDesc", ListSortDirection.Ascending)},
        {PhoneItemOrder.CreateTimeAsc, new SortDescription("PhoneVM.Phone.CreateTimeOrderAsc", ListSortDirection.Ascending)},
        {PhoneItemOrder.CreateTimeDesc, new SortDescription("PhoneVM.Phone.CreateTimeOrderDesc", ListSortDirection.Ascending)}
    };

    /// <summary>
    ///  获取云机数据
    /// </summary>
    /// <returns></returns>
    private async ValueTask<List<CloudPhoneModel>> GetRawPhoneData()
    {
        // Any failure is logged and turned into an empty list, in which case PhoneCount keeps its
        // previous value.
        try
        {
            var rawData = await VLogic.GetCloudPhoneListAll();

            // A null response or a null diskInfo both fall back to an empty list, so callers never
            // receive null.
            var list = rawData?.As()?.diskInfo ?? new List<CloudPhoneModel>();

            PhoneCount = list.Count;
            return list;
        }
        catch (Exception e)
        {
            Log.Error(e, nameof(GetRawPhoneData));
            return new List<CloudPhoneModel>();
        }
    }

    /// <summary>
    ///  云机数据 升序降序排序编号
    /// </summary>
    /// <param name="list"></param>
    private void OrderPhone(List<CloudPhoneModel> list)
    {
        // Writes six rank fields onto every model in place; nothing is returned and an empty or
        // null list is left alone.
        if (list == null || list.Count == 0) return;

        // The counts choose a strategy: 10 items take the simple path, 120 take the single-sort
        // path, and 800 take the parallel path.
        int count = list.Count;

        // 针对不同数据量使用相应算法
        if (count < 50)
        {
            // 小数据集 - 直接使用简化方法
            ProcessSortingsSimple(list);
        }
        else if (count < 500)
        {
            // 中小型数据集 - 使用优化的LINQ方法
            ProcessSortingsOptimized(list);
        }
        else
        {
            // 大数据集 - 使用并行处理
            ProcessSortingsParallel(list);
        }
    }

    /// <summary>
    /// Sorts six times, once per key and direction; because LINQ ordering is stable, tied items
    /// keep their original relative order in both the ascending and the descending rank.
    /// </summary>
    private static void ProcessSortingsSimple(List<CloudPhoneModel> items)
    {
        // 按名称排序
        var nameSortedAsc = items.OrderBy(x => x.diskName, VNaturalSortComparer.Instance).ToArray();
        var nameSortedDesc = items.OrderByDescending(x => x.diskName, VNaturalSortComparer.Instance).ToArray();
        SetSimpleOrder(nameSortedAsc, (p, o) => p.DiskNameOrderAsc = o);
        SetSimpleOrder(nameSortedDesc, (p, o) => p.DiskNameOrderDesc = o);

        // 按有效时间排序
        var timeSortedAsc = items.OrderBy(x => x.validTime).ToArray();
        var timeSortedDesc = items.OrderByDescending(x => x.validTime).ToArray();
        SetSimpleOrder(timeSortedAsc, (p, o) => p.ValidTimeOrderAsc = o);
        SetSimpleOrder(timeSortedDesc, (p, o) => p.ValidTimeOrderDesc = o);

        // 按创建时间排序
        var createSortedAsc = items.OrderBy(x => x.ctime).ToArray();
        var createSortedDesc = items.OrderByDescending(x => x.ctime).ToArray();
        SetSimpleOrder(createSortedAsc, (p, o) => p.CreateTimeOrderAsc = o);
        SetSimpleOrder(createSortedDesc, (p, o) => p.CreateTimeOrderDesc = o);
    }

    /// <summary>
    /// Sorts once per key and derives the descending rank from the ascending one, halving the
    /// number of sorts compared with the simple path.
    /// </summary>
    private static void ProcessSortingsOptimized(List<CloudPhoneModel> items)
    {
        // 按名称排序 - 同时设置升序和降序
        var nameSorted = items.OrderBy(x => x.diskName, VNaturalSortComparer.Instance).ToArray();
        SetDualOrder(nameSorted, (phone, asc, desc) =>
        {
            phone.DiskNameOrderAsc = asc;
            phone.DiskNameOrderDesc = desc;
        });

        // 按有效时间排序
        var timeSorted = items.OrderBy(x => x.validTime).ToArray();
        SetDualOrder(timeSorted, (phone, asc, desc) =>
        {
            phone.ValidTimeOrderAsc = asc;
            phone.ValidTimeOrderDesc = desc;
        });

        // 按创建时间排序
        var createSorted = items.OrderBy(x => x.ctime).ToArray();
        SetDualOrder(createSorted, (phone, asc, desc) =>
        {
            phone.CreateTimeOrderAsc = asc;
            phone.CreateTimeOrderDesc = desc;
        });
    }

    /// <summary>
    /// Runs the three per-key sorts at once; each delegate writes only its own pair of rank
    /// properties, and Parallel.Invoke returns only after all three finish.
    /// </summary>
    private static void ProcessSortingsParallel(List<CloudPhoneModel> items)
    {
        // 定义并行任务
        Parallel.Invoke(
            // 按名称排序
            () =>
            {
                var nameSorted = items.OrderBy(x => x.diskName, VNaturalSortComparer.Instance).ToArray();
                SetDualOrder(nameSorted, (phone, asc, desc) =>
                {
                    phone.DiskNameOrderAsc = asc;
                    phone.DiskNameOrderDesc = desc;
                });
            },
            // 按有效时间排序
            () =>
            {
                var timeSorted = items.OrderBy(x => x.validTime).ToArray();
                SetDualOrder(timeSorted, (phone, asc, desc) =>
                {
                    phone.ValidTimeOrderAsc = asc;
                    phone.ValidTimeOrderDesc = desc;
                });
            },
            // 按创建时间排序
            () =>
            {
                var createSorted = items.OrderBy(x => x.ctime).ToArray();
                SetDualOrder(createSorted, (phone, asc, desc) =>
                {
                    phone.CreateTimeOrderAsc = asc;
                    phone.CreateTimeOrderDesc = desc;
                });
            }
        );
    }

    /// <summary>
    /// Gives each item its position in the sorted array, from 0 upward.
    /// </summary>
    private static void SetSimpleOrder(CloudPhoneModel[] sortedItems, Action<CloudPhoneModel, int> setOrder)
    {
        for (int i = 0; i < sortedItems.Length; i++)
        {
            setOrder(sortedItems[i], i);
        }
    }

    /// <summary>
    /// For items sorted A, B, C the ascending ranks are 0, 1, 2 and the descending ranks are 2, 1,
    /// 0; tied keys therefore appear in reversed relative order in the descending rank.
    /// </summary>
    private static void SetDualOrder(CloudPhoneModel[] sortedItems, Action<CloudPhoneModel, int, int> setOrders)
    {
        int count = sortedItems.Length;

        for (int i = 0; i < count; i++)
        {
            var phone = sortedItems[i];
            // 升序索引
            int ascIndex = i;
            // 降序索引 = 总数-1-当前索引
            int descIndex = count - 1 - i;
            setOrders(phone, ascIndex, descIndex);
        }
    }

    /// <summary>
    ///  手机监控 根据 左侧列表排序 排序 右侧 组件列表
    /// </summary>
    /// <returns></returns>
    public List<MachineMonitorItemViewModel> OrderPhoneSelectedList()
    {
        // Every case sorts upward on a precomputed rank, so the stored rank alone sets the
        // direction; NameAsc and any unlisted value fall through to default.
        switch (phoneItemOrder)
        {
            case PhoneItemOrder.NameDesc:
                // Values is read from the concurrent map and copied into a new list, so later
                // changes to the map do not touch the result.
                return PhoneSelectedList.Values.OrderBy(x => x.PhoneVM.Phone.DiskNameOrderDesc).ToList();
            case PhoneItemOrder.TimeAsc:
                return PhoneSelectedList.Values.OrderBy(x => x.PhoneVM.Phone.ValidTimeOrderAsc).ToList();
            case PhoneItemOrder.TimeDesc:
                return PhoneSelectedList.Values.OrderBy(x => x.PhoneVM.Phone.ValidTimeOrderDesc).ToList();
            case PhoneItemOrder.CreateTimeAsc:
                return PhoneSelectedList.Values.OrderBy(x => x.PhoneVM.Phone.CreateTimeOrderAsc).ToList();
            case PhoneItemOrder.CreateTimeDesc:
                return PhoneSelectedList.Values.OrderBy(x => x.PhoneVM.Phone.CreateTimeOrderDesc).ToList();
            default:
                return PhoneSelectedList.Values.OrderBy(x => x.PhoneVM.Phone.DiskNameOrderAsc).ToList();
        }
    }

    /// <summary>
    ///  手机列表按照左侧菜单规则 排序右侧列表
    /// </summary>
    /// <returns></returns>
    public List<PhoneItemViewModel> OrderPhoneList()
    {
        // Mirrors OrderPhoneSelectedList but reads the raw phone list and the Phone property
        // directly.
        switch (phoneItemOrder)
        {
            case PhoneItemOrder.NameDesc:
                return RawVMList.OrderBy(x => x.Phone.DiskNameOrderDesc).ToList();
            case PhoneItemOrder.TimeAsc:
                return RawVMList.OrderBy(x => x.Phone.ValidTimeOrderAsc).ToList();
            case PhoneItemOrder.TimeDesc:
                return RawVMList.OrderBy(x => x.Phone.ValidTimeOrderDesc).ToList();
            case PhoneItemOrder.CreateTimeAsc:
                return RawVMList.OrderBy(x => x.Phone.CreateTimeOrderAsc).ToList();
            case PhoneItemOrder.CreateTimeDesc:
                return RawVMList.OrderBy(x => x.Phone.CreateTimeOrderDesc).ToList();
            default:
                return RawVMList.OrderBy(x => x.Phone.DiskNameOrderAsc).ToList();
        }
    }

    /// <summary>
    /// Moves sourceItem next to targetItem in PhoneGroupList; null items, identical items or items
    /// not in the list leave it unchanged.
    /// </summary>
    public void ReorderGroups(MultiWinMonitorGroupViewModel sourceItem, MultiWinMonitorGroupViewModel targetItem)
    {
        if (sourceItem == null || targetItem == null || sourceItem == targetItem)
            return;

        // 找到源项和目标项的索引
        int sourceIndex = PhoneGroupList.IndexOf(sourceItem);
        // Both indexes are taken before removal; the target index is looked up again afterwards
        // because removing an earlier item shifts it down by one.
        int targetIndex = PhoneGroupList.IndexOf(targetItem);
        if (sourceIndex == -1 || targetIndex == -1)
            return;

        // 从集合中移除源项
        PhoneGroupList.RemoveAt(sourceIndex);

        // 重新查找目标项的索引
        targetIndex = PhoneGroupList.IndexOf(targetItem);

        // 插入源项到目标位置
        if (sourceIndex < targetIndex + 1)
        {
            // Dragging down lands after the target: in A, B, C, D, E moving B onto D removes B,
            // finds D at 2, and inserts at 3, giving A, C, D, B, E.
            PhoneGroupList.Insert(targetIndex + 1, sourceItem);
        }
        else
        {
            // Dragging up lands before the target: moving D onto B removes D, finds B at 1, and
            // inserts at 1, giving A, D, B, C, E.
            PhoneGroupList.Insert(targetIndex, sourceItem);
        }
    }

    private MultiControlModel multiControlModel;
    /// <summary>
    /// A ConcurrentDictionary keyed by string, so entries can be added or updated from more than
    /// one thread without an outside lock.
    /// </summary>
    private ConcurrentDictionary<string, ConnectionState> newConnectionStates;
}
