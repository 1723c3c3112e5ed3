/*
 * Holds the command handlers of the multi-window monitor view model. It covers loading and
 * unloading the page, key handling, the fault, maintenance and expiry filters, search, bulk
 * selection and rubber-band selection on a canvas. Loaded restores the saved sort order, ends any
 * stored group-control session, loads the phone list and then the groups, and starts a five-minute
 * refresh loop. Item visibility is funnelled through ShowItems, which picks monitor items through
 * phoneItemMap (phone id to monitor item) and refreshes PhoneMonitorItemView. Selection state is
 * shared through Selected, AllItemSelected and the selectionBox/selectionBoxStartPoint fields.
 */
using System.Collections.Immutable;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Serilog;
using ZalveLix.Business;
using ZalveLix.Foundation;
using ZalveLix.Foundation.Enums;
using ZalveLix.Views.CloudPhone;

namespace ZalveLix.ViewModels.CloudPhone
{
    public partial class MultiWinMonitorViewModel : ViewModelBase
    {
		#region 初始化

		/// <summary>
		/// 重新获取云机磁盘名称
		/// </summary>
		private async void ReGetPhoneName()
		{
			// Fetches fresh phone data; an empty result leaves every existing name untouched.
			var phones = await GetRawPhoneData();
			if (phones.Count == 0) return;

			// ToImmutableDictionary throws if RawVMList holds two entries with the same phone id.
			var allDic = RawVMList.ToImmutableDictionary(x => x.Phone.id);
			var groupDic = new Dictionary<long, PhoneItemViewModel>();
			foreach (var group in PhoneGroupList)
			{
				var cards = group.UserCards?.ToDictionary(x => x.Phone.id) ?? new Dictionary<long, PhoneItemViewModel>();
				// Union compares whole key/value pairs, so a card held by several groups as the
				// same view-model instance ends up once in the merged map.
				groupDic = groupDic.Union(cards).ToDictionary(k => k.Key, v => v.Value);
			}

			// Each fresh disk name is written to up to three places: the monitor item, the
			// full-list item and the group card. Both the view model's DiskName and the underlying
			// Phone.diskName are set so that later reads of either agree.
			phones.ForEach(x =>
			{
				if (phoneItemMap != null && phoneItemMap.TryGetValue(x.id, out var monitorItem))
				{
					monitorItem.PhoneVM.DiskName = monitorItem.PhoneVM.Phone.diskName = x.diskName;
				}
				if (allDic.TryGetValue(x.id, out var allItem))
				{
					allItem.DiskName = allItem.Phone.diskName = x.diskName;
				}
				if (groupDic.TryGetValue(x.id, out var groupItem))
				{
					groupItem.DiskName = groupItem.Phone.diskName = x.diskName;
				}
			});

			// Sorting is rerun after the names change, then RefreshOrder is awaited.
			OrderPhone(RawVMList.Select(x => x.Phone).ToList());
			await RefreshOrder();
		}

		/// <summary>
		/// 内容加载执行
		/// </summary>
		public async void Loaded()
        {
			// Paired with Unloaded, which sets Self back to null.
			Self = this;
			if (V.UserOptions.IsListMoreGroup) IsPhoneGroup = true;
			// Stored order values above 5 fall back to 0, so a stored 7 becomes (PhoneItemOrder)0.
			// A negative value passes through and matches none of the cases below.
			phoneItemOrder = (PhoneItemOrder)(V.UserOptions.PhoneListOrder > 5 ? 0 : V.UserOptions.PhoneListOrder);
			switch (phoneItemOrder)
            {
                case PhoneItemOrder.NameAsc:
					IsNameAsc = true;
					break;
				case PhoneItemOrder.NameDesc:
					IsNameDesc = true;
					break;
				case PhoneItemOrder.TimeAsc:
					IsTimeAsc = true;
					break;
				case PhoneItemOrder.TimeDesc:
					IsTimeDesc = true;
					break;
				case PhoneItemOrder.CreateTimeAsc:
					IsCreateTimeAsc = true;
					break;
				case PhoneItemOrder.CreateTimeDesc:
					IsCreateTimeDesc = true;
					break;
			}
			// Only width and height of the size tuple are used here.
			var (width, height, _, _, _, _) = GetItemViewSize(ItemViewSizeMode);
			VirItemWidth = width;
			VirItemHeight = height;
			// MultiControlStop is async void and is not awaited. It runs up to its first await,
			// then loading continues; the raw list is loaded before the groups.
			MultiControlStop();
            await LoadRawPhoneList();
            await LoadPhoneGroupList();
            // Not awaited; the loop keeps running after Loaded returns, for as long as the view
            // stays loaded.
            LoopPhoneTime();
        }

        /// <summary>
        /// 组合控制退出
        /// </summary>
        private async void MultiControlStop()
        {
            try
            {
                // Reads the single stored group-control session id, if any.
                var session_id = VSQLite.ExecuteScalar<string>("select sessionid from paas_grop_control limit 1");
                if (string.IsNullOrWhiteSpace(session_id))
                {
                    Log.Information("Main - MultiControlStop  no sessionid");
                }
                else
                {
                    var result = await VLogic.MultiControlStop(session_id);
                    Log.Information("Main - MultiControlStop {sessionid} {msg}", session_id, result?.msg ?? "");
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the delete below still runs.
                Log.Error(ex, "Main - MultiControlStop");
            }
            // Runs after success, after a missing session id and after an exception alike, so the
            // stored session is always discarded.
            VSQLite.ExecuteNonQuery("delete from paas_grop_control");
        }

		/// <summary>
		/// 页面卸载执行
		/// </summary>
		public void Unloaded()
		{
			SyncOperateSelected = false;
			Self = null;
			// Each collection is cleared before being replaced, so anything still holding the old
			// instances sees them empty.
			MovePhoneList.Clear();
			PhoneList.Clear();
			RawVMList.Clear();
			PhoneGroupList.Clear();
			groupItemMap.Clear();
			MovePhoneList = new();
			PhoneList = new();
			RawVMList = new();
			PhoneGroupList = new();
			groupItemMap = new();
			// With phoneItemMap null, the null checks in ShowItems and ReGetPhoneName skip monitor
			// items until it is rebuilt.
			phoneItemMap = null;
			HttpImage.RemoveHttps();
		}

		/// <summary>
		/// 循环执行云机时间
		/// </summary>
		public async void LoopPhoneTime()
		{
			var interval = TimeSpan.FromMinutes(5);
			// The loaded check runs only at the top of each pass. After the view unloads, a
			// pending delay still finishes and one more pass of the server-time update runs.
			while (View?.IsLoaded ?? false)
			{
				#region 状态统计

				UpdateRenewalTips();

				#endregion

				await Task.Delay(interval);

				// Server time, not local time, decides overdue status below.
				V.ServerTime = await VLogic.GetServerSystemTime2();
				foreach (var item in PhoneItemList)
				{
					// Phones whose exceptTime does not parse are skipped. Overdue is only ever set
					// here, never cleared.
					if(DateTime.TryParse(item.PhoneVM.Phone.exceptTime, out DateTime dateTime))
					{
						item.PhoneVM.OnExceptTimeStrChanged();

						if (V.ServerTime > dateTime)
						{
							item.PhoneVM.Phone.overdue = true;
							item.IsOverdue();
						}
					}
				}
            }
		}

        #endregion

        public void KeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                // F5 triggers a refresh.
                Refresh();
                e.Handled = true;
			}
            else if (e.Key == Key.LeftCtrl)
            {
                // Left Ctrl is only consumed; no other action is taken.
                e.Handled = true;
            }
            else if(e.Key == Key.LeftShift)
            {
                // Only the left Shift key is tracked; KeyUp clears the flag.
                isShift = true;
                e.Handled = true;
			}
		}

        public void KeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl)
            {
                e.Handled = true;
            }
			else if (e.Key == Key.LeftShift)
			{
				isShift = false;
				e.Handled = true;
			}
		}

        /// <summary>
        /// Holding Shift while batch mode is off switches batch mode on and returns true. In every
        /// other case nothing changes and false is returned, including when batch mode is already
        /// on.
        /// </summary>
        public bool IsShiftState()
        {
            if(isShift && !BatchModeChecked)
            {
                BatchModeChecked = true;
                PhoneItemBatchMode();
                return true;
            }
            return false;
        }

		/// <summary>
		/// 根据状态显示云机列表
		/// </summary>
		/// <param name="condition"></param>
		private void ShowPhoneStateList(Func<PhoneItemViewModel, bool>? condition = null)
        {
            // A null condition makes every card visible again; otherwise only matching cards stay
            // visible and are passed to ShowItems.
            if (IsPhoneAll)
            {
                if (condition != null)
                {
                    var result = new List<PhoneItemViewModel>();
                    foreach (var item in RawVMList)
                    {
                        if (condition.Invoke(item))
                        {
                            item.Visible = Visibility.Visible;
                            result.Add(item);
                        }
                        else
                        {
                            item.Visible = Visibility.Collapsed;
                        }
                    }
                    ShowItems(result);
                }
                else
                {
                    foreach (var item in RawVMList) item.Visible = Visibility.Visible;
                    ShowItems();
                }
                PhoneAllView.Refresh();
            }
            else
            {
				if (condition != null)
				{
					var result = new List<PhoneItemViewModel>();
					// A card present in several groups is tested once per group and may be added
					// to the result more than once.
					foreach (var group in PhoneGroupList)
					{
						foreach (var item in group.UserCards ?? [])
						{
							if (condition.Invoke(item))
							{
								item.Visible = Visibility.Visible;
								result.Add(item);
							}
							else
							{
								item.Visible = Visibility.Collapsed;
							}
						}
					}
					ShowItems(result);
				}
				else
				{
					foreach (var group in PhoneGroupList)
					{
						foreach (var item in group.UserCards ?? []) item.Visible = Visibility.Visible;
					}
					ShowItems();
				}
				foreach (var group in PhoneGroupList)
				{
					group.GroupView.Refresh();
				}
			}
		}

		/// <summary>
		/// 显示故障云机
		/// </summary>
		public void AllFaultSelectedState()
		{
			// The three state filters exclude each other: turning one on clears the other two
			// flags first.
			IsMaintain = false;
			IsExpiring = false;
			if (IsFault)
			{
				// Unchecking the filter, which reaches the else branch, restores the unfiltered
				// list.
				ShowPhoneStateList(x => x.Phone.resourceStatus == 2);
			}
			else
			{
				ShowPhoneStateList();
			}
		}

		/// <summary>
		/// 显示维护云机
		/// </summary>
		public void AllMaintainState()
		{
			IsFault = false;
			IsExpiring = false;
			if (IsMaintain)
			{
				ShowPhoneStateList(x => x.Phone.resourceStatus == 1);
			}
			else
			{
				ShowPhoneStateList();
			}
		}

		/// <summary>
		/// 显示即将到期云机
		/// </summary>
		public void AllExpireSelectedState()
        {
            IsFault = false;
			IsMaintain = false;
			if (IsExpiring)
			{
				ShowPhoneStateList(x =>
				{
					// Remaining time comes from residueTime in seconds when positive, else from
					// exceptTime minus local now when validTime is positive. Otherwise it stays
					// zero, which passes the three-day test.
					TimeSpan difference = TimeSpan.Zero;
					if (x.Phone.residueTime > 0)
					{
						difference = TimeSpan.FromSeconds(x.Phone.residueTime);
					}
                    else if(x.Phone.validTime > 0)
                    {
                        DateTime.TryParse(x.Phone.exceptTime, out DateTime enddate);
                        if (enddate != DateTime.MinValue)
                        {
							difference = enddate - DateTime.Now;
						}
                    }

					// Example: residueTime 172800 gives 2 days and the phone shows, provided
					// authPhone is "0" and it is not a time phone. 345600 gives 4 days and hides
					// it. An already-passed exceptTime gives a negative span and also shows.
					if (difference.TotalDays <= 3 && x.Phone.authPhone == "0" && !x.Phone.IsTimePhone)
						return true;
					else
						return false;
				});
			}
			else
			{
				ShowPhoneStateList();
			}
		}

        /// <summary>
        /// 将Item显示在窗口最大范围内
        /// </summary>
        public void ShowItems(string mode)
        {
            // Re-layout happens only when the mode actually changes.
            if (mode == currentMode) return;
            currentMode = mode;
            ShowItems();
        }

        /// <summary>
        /// 云机布局改变
        /// </summary>
        public void ShowItems(IEnumerable<PhoneItemViewModel>? phones = null)
        {
            IEnumerable<MachineMonitorItemViewModel> items;

            // Every item is first passed to MonitorItemVisibility without the flag; the chosen
            // items are then passed again with true.
            foreach (var item in PhoneItemList)
            {
                MonitorItemVisibility(item);
            }
            // Precedence is: an explicit list, then search results while searching, then the full
            // list, then items whose groupId is among the checked groups, else none. Phones
            // missing from phoneItemMap are dropped in each case.
            if (phones != null)
            {
                items = phones.Where(x => phoneItemMap != null && phoneItemMap.ContainsKey(x.Phone.id)).Select(x => phoneItemMap![x.Phone.id]);
            }
            else if (IsSearchArea && SearchPhoneItemList != null)
            {
                items = SearchPhoneItemList.Where(x => phoneItemMap != null && phoneItemMap.ContainsKey(x.Phone.id)).Select(x => phoneItemMap![x.Phone.id]);
            }
            else if(IsPhoneAll && RawVMList != null)
            {
                items = RawVMList.Where(x => phoneItemMap != null && phoneItemMap.ContainsKey(x.Phone.id)).Select(x => phoneItemMap![x.Phone.id]);
            }
            else
            {
                items = IsPhoneGroup && groupIds?.Count > 0 ? PhoneItemList.Where(x => groupIds.Contains(x.PhoneVM.Phone.groupId)) : [];
            }


            foreach (var item in items)
            {
                if(item != null) MonitorItemVisibility(item, true);
            }
            // The new-added placeholder item is shown regardless of the filter.
            MonitorItemVisibility(NewAddedItemVM, true);
            PhoneMonitorItemView.Refresh();
		}

        /// <summary>
        /// 切换分组操作状态
        /// </summary>
        /// <param name="model"></param>
        public void GroupStateChanged(MultiWinMonitorGroupViewModel model)
        {
            // Groups without cards ignore the toggle.
            if (model.UserCards == null || model.UserCards.Count == 0) return;

            // A null IsChecked counts as unchecked. An unchecked group collapses to a 36-pixel
            // header; NaN lets WPF size the expanded panel automatically.
            if (!model.IsChecked.GetValueOrDefault())
            {
                groupIds.Remove(model.GroupId);
                model.IsExpand = false;
                model.StackPanelHeight = 36;
            }
            else
            {
                groupIds.Add(model.GroupId);
                model.IsExpand = true;
                model.StackPanelHeight = double.NaN;
            }
            ShowItems();
        }

		/// <summary>
		/// 搜索云机
		/// </summary>
		/// <param name="search"></param>
		public void Search(string search)
        {
            // SearchPhoneList is cleared before each search. An empty or whitespace term leaves
            // search mode and restores the normal listing.
            SearchPhoneList.Clear();
            if (string.IsNullOrWhiteSpace(search))
            {
                IsSearchArea = false;
                ShowItems();
            }
            else
            {
				IsSearchArea = true;
				// The term is lower-cased before matching.
				SearchPhoneItemList = SearchPhone([search.ToLower()]);
                SearchPhoneList = new(SearchPhoneItemList);
				ShowItems();
			}
        }

		/// <summary>
		/// 多条件搜索
		/// </summary>
		/// <param name="search"></param>
		public void MultipleSearch(string[] search)
		{
			SearchPhoneList.Clear();
            // An empty term array only clears SearchPhoneList. IsSearchArea and the shown items
            // keep their previous state.
            if (search.Length == 0)
            {
                return;
            }
			IsSearchArea = true;
			SearchPhoneItemList = SearchPhone([.. search.Select(x => x.ToLower())]);
			SearchPhoneList = new(SearchPhoneItemList);
			ShowItems();
		}

		/// <summary>
		/// 新窗口搜索云机
		/// </summary>
		public void OpenMultipleSearchWindow()
        {
            // When multiple search is switched off, any active search is cleared instead of
            // opening the window.
            if (!IsMultipleSearch)
            {
                Search("");
                return;
            }
			VDialogPageView.ShowDialog(new MultipleSearchView());
		}

		/// <summary>
		/// 收取分组面板
		/// </summary>
		public void ExpandGroupPanel()
        {
            // The angle toggles between 0 and 180; 0 means the panel is open at 280 pixels and 180
            // means it is hidden. Any other stored angle counts as not 0 and becomes 0, which
            // opens the panel.
            GroupPanelAngle = GroupPanelAngle == 0 ? 180 : 0;
            if (GroupPanelAngle == 0)
            {
				GroupPanelWidth = new GridLength(280);
            }
            else
            {
				GroupPanelWidth = new GridLength(0);
			}
        }

		/// <summary>
		/// 切换批量模式
		/// </summary>
		public void PhoneItemBatchMode()
		{
            // Entering batch mode shows the tip popup unless the user chose not to see it again.
            if (BatchModeChecked)
            {
                IsNoTipsPopup = !V.UserOptions.MultiWinSelectModeNoTips;
            }
			foreach (MachineMonitorItemViewModel model in PhoneMonitorItemView)
				model.IsSelectedMode = BatchModeChecked;
		}

		/// <summary>
		/// 反选操作
		/// </summary>
		public void NChecked()
		{
			// The flag is held true for the duration of the bulk change and reset afterwards.
			AllItemSelectedChange = true;
			foreach (MachineMonitorItemViewModel model in PhoneMonitorItemView)
			{
                // The new-added placeholder and hidden items keep their current selection.
                if(model.IsNewAdded.Equals(Visibility.Visible))
                {
                    continue;
                }
				if (model.ItemVisibility == Visibility.Visible)
				{
					model.Selected = !model.Selected;
				}
			}
			// Tri-state result: false when none is selected, true when the selected count equals
			// the view count minus one, otherwise null. Example: with 11 view entries, 10 selected
			// gives true, 4 gives null and 0 gives false.
			AllItemSelected = PhoneSelectedList.Count >0 ? 
                PhoneSelectedList.Count == PhoneMonitorItemView.Count - 1? true : null : false;
			AllItemSelectedChange = false;
		}

        /// <summary>
        /// 切换操作
        /// </summary>
		public void AllItemSelectedState()
        {
			AllItemSelectedChange = true;
			// If the list is marked selected but not everything is selected yet, select all.
			// Otherwise keep the current value, with null becoming false. Outside batch mode the
			// value is always forced to false.
			AllItemSelected = (ItemListSelected && PhoneSelectedList.Count < (PhoneMonitorItemView.Count - 1)) ?
				true : (AllItemSelected ?? false);
			if(!BatchModeChecked) AllItemSelected = false;

            foreach (MachineMonitorItemViewModel item in PhoneMonitorItemView)
            {
				// AllItemSelected is non-null here because both assignments above yield a value.
				item.Selected = AllItemSelected.Value;
			}

			AllItemSelectedChange = false;
		}

        /// <summary>
        /// 打开多选操作
        /// </summary>
        public void OpenMulti()
        {
            IsMultiPopup = true;
        }


        /// <summary>
        /// 多选设置
        /// </summary>
        /// <param name="count">要选中的数量 默认-1</param>
        public void MultiSelect(int count)
        {
            IsMultiPopup = false;
            // -1 opens a dialog to ask for the count instead.
            if (count == -1)
            {
                VDialogPageView.ShowDialog(new MultiSelectCountView());
                return;
            }
            // Example: count 3 over 10 items selects items 0–2 and clears 3–9; count 0 clears all.
            // Any other negative count also clears all, because Skip returns everything and Take
            // returns nothing.
            PhoneItemList
                .Skip(count)
                .ToList()
				.ForEach(mod => mod.Selected = false);

            foreach (var item in PhoneItemList.Take(count))
            {
                item.Selected = true;
            }
        }

        /// <summary>
        /// 不再提示操作
        /// </summary>
        public void NoTips()
        {
			IsNoTipsPopup = false;
			V.UserOptions.MultiWinSelectModeNoTips = true;
			// Persists the opt-out so later batch-mode switches skip the popup.
			VSQLite.Insert(V.UserOptions);
		}

		public void SelectionBoxMouseDown(MouseButtonEventArgs e,Canvas selectionCanvas)
		{
			// Rubber-band selection works only in batch mode with SyncOperateAllEnabled.
			if (!BatchModeChecked || !SyncOperateAllEnabled) return;
			// 如果已经存在一个选择框，则移除
			if (selectionBox != null)
			{
				selectionCanvas.Children.Remove(selectionBox);
				selectionBox = null;
			}

			// 创建新的选择框
			selectionBox = new Rectangle
			{
				Stroke = Brushes.Red,
				StrokeDashArray = [2, 2],
				StrokeThickness = 1,
				Fill = new SolidColorBrush(Colors.Blue) { Opacity = 0.2 }
			};

			// 记录选择框的起始位置
			selectionBoxStartPoint = e.GetPosition(selectionCanvas);

			// 设置选择框的起始位置
			Canvas.SetLeft(selectionBox, selectionBoxStartPoint.X);
			// The new rectangle starts at the press point with no size; mouse moves give it its
			// extent.
			Canvas.SetTop(selectionBox, selectionBoxStartPoint.Y);

			// 将选择框添加到 Canvas 中
			selectionCanvas.Children.Add(selectionBox);
		}

		public void SelectionBoxMouseMove(MouseEventArgs e, Grid mainGrid, ScrollViewer sv)
		{
			if (!BatchModeChecked || selectionBox == null || e.LeftButton != MouseButtonState.Pressed
                || !SyncOperateAllEnabled) return;
			// 获取当前鼠标位置
			Canvas? selectionCanvas = selectionBox.Parent as Canvas;
			Point endPoint = e.GetPosition(selectionCanvas);

			// 计算选择框的位置和大小
			double x = Math.Min(endPoint.X, selectionBoxStartPoint.X);
			double y = Math.Min(endPoint.Y, selectionBoxStartPoint.Y);
			double width = Math.Abs(endPoint.X - selectionBoxStartPoint.X);
			double height = Math.Abs(endPoint.Y - selectionBoxStartPoint.Y);

			// 更新选择框的位置和大小
			selectionBox.Width = width;
			selectionBox.Height = height;
			Canvas.SetLeft(selectionBox, x);
			Canvas.SetTop(selectionBox, y);

			// 当鼠标超出右侧时松开
			if (sv != null)
			{
				// Releases automatically near the right edge: 25 pixels from it when the vertical
				// scrollbar is showing, otherwise 5.
				if (sv.ComputedVerticalScrollBarVisibility == Visibility.Visible)
				{
					if (endPoint.X > selectionCanvas!.ActualWidth - 25)
						MouseRelease(e, selectionCanvas);
				}
				else
				{
					if (endPoint.X > selectionCanvas.ActualWidth - 5)
						MouseRelease(e, selectionCanvas);

				}
            }
		}

		/// <summary>
		/// Mouse-up and mouse-leave both finish the selection the same way.
		/// </summary>
		public void SelectionBoxMouseUp(MouseButtonEventArgs e, Canvas selectionCanvas)
		{
			MouseRelease(e, selectionCanvas);
		}

		public void SelectionBoxMouseLeave(MouseEventArgs e, Canvas selectionCanvas)
		{
			MouseRelease(e, selectionCanvas);
		}

        private void MouseRelease(MouseEventArgs e,Canvas selectionCanvas)
        {
			// 获取鼠标释放位置
			if (!BatchModeChecked || selectionBox == null) return;
			Point endPoint = e.GetPosition(selectionCanvas);
			// Rect built from two corner points is normalised by WPF, so drag direction does not
			// matter.
			Rect selectionRect = new Rect(selectionBoxStartPoint, endPoint);

			// 移除选择框
			selectionCanvas.Children.Remove(selectionBox);
			// Clearing the field makes later moves and releases return early until the next
			// mouse-down.
			selectionBox = null;

			// 找出在选择框范围内的元素
			GetElementsWithinSelection(selectionCanvas.Parent as Grid, selectionRect);
        }

        private void GetElementsWithinSelection(Grid mainGrid, Rect selectionRect)
		{
			if(mainGrid == null) return;

			ItemsControl? itemsControl = mainGrid.Children.OfType<ItemsControl>().FirstOrDefault();

			if (itemsControl == null) return;

			// Forces layout so item containers and their sizes are current before hit-testing.
			itemsControl.UpdateLayout();

			for (int i = 0; i < itemsControl.Items.Count; i++)
			{
				FrameworkElement? container = itemsControl.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
				// Containers that are not generated, for example virtualised items off screen,
				// return null and are skipped.
				if (container == null) continue;

				MachineMonitorItemView? card = V.FindVisualChild<MachineMonitorItemView>(container);
				if (card == null) continue;

				// Each card's bounds are taken in the coordinates of the grid that holds the
				// canvas.
				Point relativePoint = card.TranslatePoint(new Point(0, 0), mainGrid);
				Rect cardBounds = new Rect(relativePoint.X, relativePoint.Y, card.ActualWidth, card.ActualHeight);
				if (selectionRect.IntersectsWith(cardBounds))
				{
					MachineMonitorItemViewModel? item = card.DataContext as MachineMonitorItemViewModel;
					// Intersecting cards toggle rather than select, so dragging over an
					// already-selected card deselects it.
					if(item != null)
						item.Selected = !item.Selected;
				}
			}
		}

        #region 一键列表排序

		public void OpenListOrderPopup(Image e)
		{
			// The image is stored as the popup's placement target before the popup is opened.
			OrderTargetPopup = e;
			IsOrderPopup = true;
		}

        #endregion
    }
}
