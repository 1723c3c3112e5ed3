/*
 * Drives an activation-code redemption screen whose mode flags (device add, device renewal, star
 * coins, coupon) have change handlers that toggle description and panel visibility and reset the
 * selection. Loaded fetches phone groups and cloud phones, then builds an all-devices group
 * followed by one group for each group that has phones. Choosing a group and then a plan type
 * filters Cards, while item and select-all clicks keep the models dictionary, keyed by phone id,
 * as the selection that survives group and filter switches. UseCode reads one code per paragraph
 * from a view-supplied FlowDocument, recolours duplicate and rejected codes, and submits the
 * batch, passing the selected phone ids except in device-add mode.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using ZalveLix.Business;
using ZalveLix.Foundation.Extensions;
using ZalveLix.Models;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.ViewModels.Main
{
    internal partial class ActivationCodeViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by the constructor, so static access reaches whichever instance was created most
        /// recently.
        /// </summary>
        public static ActivationCodeViewModel? Self { get; private set; }

        /// <summary>
        /// Supplied by the view; while it is null UseCode returns without sending anything.
        /// </summary>
        public Func<FlowDocument>? GetFlowDocument { get; set; }

        [ObservableProperty]
        private bool deviceAddChecked;
        [ObservableProperty]
        private bool deviceRenewalChecked = true;
        [ObservableProperty]
        private bool deviceRenewalNextStep;
        [ObservableProperty]
        private bool starCoinsChecked;
        [ObservableProperty]
        private bool couponChecked;
        [ObservableProperty]
        private Visibility desc1Showed = Visibility.Collapsed;
        [ObservableProperty]
        private bool desc2Showed = default;
        [ObservableProperty]
        private bool deviceRenewalPanelShowed = true;
        [ObservableProperty]
        private bool groupPopupOpened = default;
        [ObservableProperty]
        private bool mealTypePopupOpened = default;
        [ObservableProperty]
        private bool expiring = default;
        /// <summary>
        /// Tri-state for the select-all checkbox: true when every card in Cards is selected, null
        /// when only some are, false when none are.
        /// </summary>
        [ObservableProperty]
        private bool? allSelected = false;
        [ObservableProperty]
        private int selectCount = default;
        [ObservableProperty]
        private string groupName = "请选择";
        [ObservableProperty]
        private string mealTypeName = "请选择";
        [ObservableProperty]
        private MealIconInfoModel? mealType;
        [ObservableProperty]
        private SolidColorBrush groupComboBoxTextColor = "#999999".Brush();
        [ObservableProperty]
        private SolidColorBrush mealTypeComboBoxTextColor = "#999999".Brush();
        [ObservableProperty]
        private GridLength topHeight = new GridLength(24);
        [ObservableProperty]
        private ObservableCollection<MultiWinMonitorGroupViewModel> groupListViewModel = new ObservableCollection<MultiWinMonitorGroupViewModel>();
        [ObservableProperty]
        private ObservableCollection<PhoneItemViewModel> cards = new ObservableCollection<PhoneItemViewModel>();
        [ObservableProperty]
        private List<MealIconInfoModel> mealTypes = new List<MealIconInfoModel>();
        [ObservableProperty]
        private MultiWinMonitorGroupViewModel? currentGroup;

        [ObservableProperty]
        private bool isNextOk = true;

        /// <summary>
        /// The real selection across all groups and plan filters, keyed by Phone.id. Cards is only
        /// the current filtered view, so counts and renewal ids come from here. A phone listed in
        /// both the all-devices group and its own group has two PhoneItemViewModel instances, and
        /// GroupItemClick restores their check marks from these keys.
        /// </summary>
        Dictionary<long, PhoneItemViewModel> models = new Dictionary<long, PhoneItemViewModel>();

        public ActivationCodeViewModel()
        {
            Self = this;
        }

        /// <summary>
        /// Turning device add on shows the first description and clears the selection through
        /// Index; turning it off changes nothing.
        /// </summary>
        partial void OnDeviceAddCheckedChanged(bool value)
        {
            if (value)
            {
                Desc1Showed = Visibility.Visible;
                Index();
            }
        }

        /// <summary>
        /// The renewal panel follows this flag both ways, and unlike the other modes the selection
        /// is not reset.
        /// </summary>
        partial void OnDeviceRenewalCheckedChanged(bool value)
        {
            if (value)
            {
                Desc1Showed = Visibility.Collapsed;
            }
            DeviceRenewalPanelShowed = value;
        }

        partial void OnStarCoinsCheckedChanged(bool value)
        {
            if (value)
            {
                Desc1Showed = Visibility.Collapsed;
                Index();
            }
        }

        partial void OnCouponCheckedChanged(bool value)
        {
            if (value)
            {
                Desc1Showed = Visibility.Collapsed;
                Index();
            }
        }

        /// <summary>
        /// Re-runs the current plan filter so Cards reflects the toggled expiring filter; a null
        /// MealType is ignored by MealTypeItemClick.
        /// </summary>
        public void SetExpiring()
        {
            Expiring = !Expiring;

            if (CurrentGroup != null) MealTypeItemClick(MealType!);
        }

        /// <summary>
        /// Null responses are treated as empty lists. The -999 entry is inserted first as the
        /// all-devices group, and phones with IsTimePhone set or authPhone equal to "1" are dropped
        /// before grouping.
        /// </summary>
        public async void Loaded()
        {
            var r = await VLogic.GetMultiWindowMonitorGroupList();
            var groups = r?.As<List<PhoneGroupModel>>("data") ?? new List<PhoneGroupModel>() { };
            groups.Insert(0, new PhoneGroupModel() { groupName = "全部设备", id = -999 });

            var r1 = await VLogic.GetCloudPhoneListAll();
            var phones = r1?.As()?.diskInfo ?? new List<CloudPhoneModel>() { };
            phones= phones.Where(x => !x.IsTimePhone && x.authPhone != "1").ToList();

            groups.ForEach(x =>
            {
                // The -999 group takes every remaining phone regardless of groupId; other groups
                // take only matching phones and are skipped when empty. Example: phone A in group
                // 5 and phone B in group 7, with groups 5, 7 and 9, gives all-devices(A, B), 5(A),
                // 7(B), and no entry for 9.
                if (x.id == -999)
                {
                    GroupListViewModel.Add(new MultiWinMonitorGroupViewModel
                    {
                        GroupId = x.id,
                        GroupName = x.groupName,
                        UserCards = phones.Select(a => new PhoneItemViewModel(a)).ToObservableCollection()
                    });
                    return;
                }

                var cards = phones.Where(y => y.groupId == x.id).Select(c => new PhoneItemViewModel(c)).ToObservableCollection();
                if (cards.Count > 0)
                {
                    GroupListViewModel.Add(new MultiWinMonitorGroupViewModel
                    {
                        GroupId = x.id,
                        GroupName = x.groupName,
                        UserCards = cards,
                    });
                }
            });
        }

        /// <summary>
        /// Returns the renewal flow to its first step and clears the selection, both the IsSelected
        /// flags in every group and the models dictionary; a null UserCards is replaced with an
        /// empty collection.
        /// </summary>
        void Index()
        {
            TopHeight = new GridLength(24);
            Desc2Showed = false;
            SelectCount = 0;
            AllSelected = false;
            DeviceRenewalNextStep = false;
            GroupListViewModel.ForEach(x =>
            {
                (x.UserCards ??= new ObservableCollection<PhoneItemViewModel>()).ForEach(x =>
                {
                    x.IsSelected = false;
                });
            });
            models.Clear();
        }

        public void OpenGroupPopup()
        {
            GroupPopupOpened = true;
        }

        public void CloseGroupPopup()
        {
            GroupPopupOpened = false;
        }

        public void OpenMealTypePopup()
        {
            MealTypePopupOpened = true;
        }

        public void CloseMealTypePopup()
        {
            MealTypePopupOpened = false;
        }

        public void ToRenewal()
        {
            // Renewal needs all selected phones to share one buyVipType and androidVersion pair;
            // two or more distinct pairs show a toast and keep the current step. With nothing
            // selected the count is 0 and the step proceeds.
            if (models.Values.GroupBy(x => new { x.Phone.buyVipType, x.Phone.androidVersion }).Count() >= 2)
            {
                VToastViewModel.Show("当前选中云机有多个套餐类型，不支持续费");
                return;
            }

            // Moves to the second step; BackRenewal only shows the panel again and leaves
            // TopHeight and Desc2Showed as set here.
            TopHeight = new GridLength(86);
            Desc1Showed = Visibility.Collapsed;
            Desc2Showed = true;
            DeviceRenewalPanelShowed = false;
        }

        public void BackRenewal()
        {
            DeviceRenewalPanelShowed = true;
        }

        public void GroupItemClick(RoutedEventArgs? e)
        {
            // The group comes from the DataContext of the clicked element; any other source gives
            // null and the click is ignored.
            var m = ((e?.OriginalSource as FrameworkElement)?.DataContext as MultiWinMonitorGroupViewModel)!;
            if (m == null) return;
            // Clicking the current group again only closes the popup and keeps the current filter.
            if (CurrentGroup == m)
            {
                GroupPopupOpened = false;
                return;
            }

            // Check marks are rebuilt from models because the same phone may have been selected
            // through another group.
            CurrentGroup = m;
            (m.UserCards ??= new ObservableCollection<PhoneItemViewModel>()).ForEach(x =>
            {
                x.IsSelected = false;
                if (models.ContainsKey(x.Phone.id))
                {
                    x.IsSelected = true;
                }
            });

            // Plan types are the distinct buyVipTypeString and androidVersion pairs in the group,
            // and the first one is applied at once; ToRenewal compares buyVipType instead.
            var types = m.UserCards.GroupBy(x => new { x.Phone.buyVipTypeString, x.Phone.androidVersion })
                .Select(xx => new MealIconInfoModel
                {
                    phoneType = xx.Key.buyVipTypeString,
                    androidVersion = xx.Key.androidVersion
                }).ToList() ?? new List<MealIconInfoModel>();
            MealTypes = types;
            GroupName = m.GroupName;
            GroupPopupOpened = false;
            MealTypeItemClick(types.FirstOrDefault());

            MealTypeComboBoxTextColor = GroupComboBoxTextColor = "#0A132B".Brush();
        }

        public void MealTypeItemClick(MealIconInfoModel? m)
        {
            if (CurrentGroup == null || m == null) return;
            MealType = m;

            //防止点击太快筛选到历史数据
            var sourceCards = CurrentGroup.UserCards ?? new ObservableCollection<PhoneItemViewModel>();
            // Cards is rebuilt from the current group rather than filtered in place, so it matches
            // the latest group and plan type; Expiring further limits it to phones with
            // ExpiredLessThan7Day.
            Cards = Expiring ? 
                sourceCards.Where(x => x.Phone.buyVipTypeString == m.phoneType && x.Phone.androidVersion == m.androidVersion && x.Phone.ExpiredLessThan7Day).AddRange() :
                sourceCards.Where(x => x.Phone.buyVipTypeString == m.phoneType && x.Phone.androidVersion == m.androidVersion).AddRange();
            MealTypeName = m.phoneType + m.androidVersion;
            MealTypePopupOpened = false;
            // An empty Cards makes All true, so AllSelected becomes true. Example: three cards
            // with one selected gives null.
            if (Cards.All(x => x.IsSelected)) AllSelected = true;
            else if (Cards.Any(x => x.IsSelected)) AllSelected = default;
            else AllSelected = false;
        }

        public void ItemSelected(PhoneItemViewModel model)
        {
            // The checked state is toggled first, then models is synced: a newly selected phone is
            // added, a deselected one removed.
            model.IsSelected = !model.IsSelected;
            if (model.IsSelected && !models.ContainsKey(model.Phone.id)) { models.Add(model.Phone.id, model); }
            else if (models.ContainsKey(model.Phone.id)) { models.Remove(model.Phone.id); }

            // SelectCount counts the selection across every group, not only the visible Cards.
            SelectCount = models.Count;
            DeviceRenewalNextStep = models.Count > 0;
            if (Cards.All(x => x.IsSelected)) AllSelected = true;
            else if (Cards.Any(x => x.IsSelected)) AllSelected = default;
            else AllSelected = false;
        }

        //由于 checkbox 是双向绑定，点击后值已经改变，因此不需要反转取值
        public void ChbAllSelected()
        {
            // The checkbox has already written its new value; an indeterminate null is treated as
            // clear. Only the cards in Cards change, and selections made in other groups stay.
            if (AllSelected == null) AllSelected = false;
            foreach (var item in Cards)
            {
                item.IsSelected = AllSelected!.Value;
                if (item.IsSelected && !models.ContainsKey(item.Phone.id)) { models.Add(item.Phone.id, item); }
                else if (models.ContainsKey(item.Phone.id)) { models.Remove(item.Phone.id); }
            }
            SelectCount = models.Count;
            DeviceRenewalNextStep = models.Count > 0;
        }

        /// <summary>
        /// IsNextOk blocks a second run while one is in progress, and the finally block resets it
        /// after every early return or exception.
        /// </summary>
        public async void UseCode()
        {
            if (!IsNextOk) return;
            IsNextOk = false;

            try
            {
                if (GetFlowDocument == null) return;

                var doc = GetFlowDocument();

                var ps = doc.Blocks.OfType<Paragraph>();
                var textDic = new Dictionary<string, Paragraph>();
                int repeatCount = 0;
                // Each repeated text recolours both its first paragraph and the repeat with the
                // duplicate brush and adds one to repeatCount; first occurrences get the normal
                // brush. Example: codes A, B, A gives repeatCount 1 and the request is not sent.
                foreach (Paragraph item in ps)
                {
                    var text = new TextRange(item.ContentStart, item.ContentEnd).Text.Trim();
                    if (string.IsNullOrWhiteSpace(text)) continue;
                    if (textDic.ContainsKey(text))
                    {
                        textDic[text].Foreground = item.Foreground = "#3048FF".Brush();
                        repeatCount++;
                    }
                    else
                    {
                        item.Foreground = "#0A132B".Brush();
                        textDic.Add(text, item);
                    }
                }

                if (repeatCount > 0)
                {
                    VToastViewModel.Show("兑换失败，激活码重复");
                    return;
                }

                var keys = models.Keys.ToList();
                // Codes are read again from the whole document text, split on Environment.NewLine
                // with blank lines removed.
                var contents = new TextRange(doc.ContentStart, doc.ContentEnd).Text.Trim();
                if (string.IsNullOrWhiteSpace(contents)) return;
                var list = contents.Split(Environment.NewLine).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();

                // In renewal mode, several phones need exactly one code each, and one phone with
                // several codes needs confirmation; with no phone selected neither check applies.
                // Example: three phones and two codes show a toast.
                if (DeviceRenewalChecked && keys.Count > 1 && list.Count != keys.Count)
                {
                    VToastViewModel.Show("兑换失败，兑换码数量需匹配已选台数");
                    return;
                }

                if (DeviceRenewalChecked && keys.Count == 1 && list.Count > 1 &&
                    !VDialogBox.Show($"确认多个激活码续费在{models.Values.First().Phone.diskName}云手机吗？", "系统消息", MessageBoxButton.OKCancel))
                {
                    return;
                }

                if (list == null || list.Count == 0) return;
                list = list.Select(x => x = x.Trim()).ToList();

                // Device add sends type 1 with no ids; the other modes send type 2 with the
                // selected phone ids.
                var result = await VLogic.BatchExchangeActivationCode(DeviceAddChecked ? 1 : 2, list, DeviceAddChecked ? null : keys);

                // For status 2100 the data is read as the rejected codes, whose paragraphs are
                // found by their trimmed text and recoloured, and the toast shows how many were
                // rejected.
                if (result?.status == 2100)
                {
                    var failCodes = result.As<List<string>>("data") ?? new List<string>();
                    foreach (var failCode in failCodes)
                    {
                        textDic[failCode].Foreground = "#F04646".Brush();
                    }

                    VToastViewModel.Show(new Run[]
                    {
                        new Run("兑换失败，") { Foreground = Brushes.White, FontSize = 14 },
                        new Run($"{failCodes.Count}个") { Foreground = "#DD4E4E".Brush(), FontSize = 14 },
                        new Run("激活码无效") { Foreground = Brushes.White, FontSize = 14 },
                    });

                    return;
                }

                // Any other status shows the returned message, or an empty string when there is
                // none.
                VToastViewModel.Show(result?.msg ?? "");
            }
            catch (Exception ex) { Log.Error(ex, "ActivationCodeViewModel.UseCode"); VToastViewModel.Show("兑换失败"); }
            finally { IsNextOk = true; }
        }
    }
}
