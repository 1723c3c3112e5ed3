/*
 * Holds one group of phone cards for the multi-window monitor: its name, order, id-based menu
 * visibility, a filtered view over its cards, and a tri-state check box that sums up selection.
 * The constructor stores the newest instance in Self. It builds the default collection view over
 * UserCards, showing only cards whose Visible is Visible, and keeps Count equal to the number of
 * cards. GroupOrderData pairs a group id with an order.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalveLix.ViewModels.CloudPhone
{
    public partial class MultiWinMonitorGroupViewModel : ViewModelBase
    {
        /// <summary>
        /// 最近创建的实例
        /// </summary>
        public static MultiWinMonitorGroupViewModel Self { get; private set; }

        /// <summary>
        /// 分组名称
        /// </summary>
        [ObservableProperty] string groupName;
        /// <summary>
        /// 36 is the folded height; HeightChanged switches between it and NaN.
        /// </summary>
        [ObservableProperty] double stackPanelHeight = 36;
        [ObservableProperty] ObservableCollection<PhoneItemViewModel> userCards = new();
        [ObservableProperty] bool? isChecked = false;
        [ObservableProperty] bool isExpand;
        [ObservableProperty] int count;
        [ObservableProperty] ListCollectionView groupView;

        /// <summary>
        /// 排序
        /// </summary>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// 分组id 系统分组就是id是0的分组
        /// </summary>
        public int GroupId { get; set; }

        /// <summary>
        /// 分组操作可见性 系统分组不可修改
        /// </summary>
        public Visibility MenuVisibility => GroupId != 0 && GroupId != -10 ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// 授权管理在分组id为-10时隐藏
        /// </summary>
        public Visibility AuthVisibility => GroupId != -10 ? Visibility.Visible : Visibility.Collapsed;

        public void HeightChanged()
        {
            if (StackPanelHeight == 36)
            {
                // NaN lets WPF layout size the panel to its content; any height other than 36,
                // including NaN, switches back to 36.
                StackPanelHeight = double.NaN;
            }
            else
            {
                StackPanelHeight = 36;
            }

        }

        public MultiWinMonitorGroupViewModel()
        {

            Self = this;

            // Filtering and culture are set on the shared default view of this collection.
            GroupView = (ListCollectionView)CollectionViewSource.GetDefaultView(UserCards);
            GroupView.Culture = System.Globalization.CultureInfo.CurrentCulture;
            GroupView.Filter = x => (x as PhoneItemViewModel).Visible == Visibility.Visible;
            // The header shows the number of cards the group holds now.
            UserCards.CollectionChanged += (_, _) => Count = UserCards.Count;
        }

        /// <summary>
        /// 更改选中状态
        /// </summary>
        public void CheckedState()
        {
            // An empty or missing card list always shows unchecked.
            if (UserCards == null || UserCards.Count == 0)
            {
                IsChecked = false;
                return;
            }
            // For example, with three cards all selected the box is checked, with one selected it
            // is null (indeterminate), and with none selected it is unchecked.
            if (UserCards.All(x => x.IsSelected))
            {
                IsChecked = true;
            }
            else if (UserCards.Any(x => x.IsSelected))
            {
                IsChecked = null;
            }
            else
            {
                IsChecked = false;
            }
        }
    }
    public record GroupOrderData(int GroupId, int Order);
}
