// ReSharper disable InconsistentNaming

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using ZalveLix.Business;
using ZalveLix.Foundation;
using ZalveLix.Foundation.Constants;
using ZalveLix.Foundation.Enums;
using ZalveLix.Foundation.Extensions;
using ZalveLix.Models;
using ZalveLix.ViewModels;
using ZalveLix.ViewModels.CloudPhone;
using ZalveLix.Views.CloudPhone;



namespace ZalveLix.ViewModels.CloudPhone
{
	public partial class MultiWinMonitorViewModel : ViewModelBase
	{
		#region order

		/// <summary>
		/// phone list order
		/// </summary>
		/// <param name="mode"></param>
		public async void PhoneListOrder(int mode)
		{
			// The order popup is closed first. The 10 ms delays between stages let the UI thread
			// process pending work, so the popup closes and each view refresh renders before the
			// next heavy step.
			IsOrderPopup = false;

			await Task.Delay(10);

			// The mode is saved into V.UserOptions and cast to PhoneItemOrder. It must be a value
			// that both phoneItemSortTypeMap and phoneSortTypeMap contain, because both maps are
			// indexed with it below.
			V.UserOptions.PhoneListOrder = mode;
			phoneItemOrder = (PhoneItemOrder)mode;
			// Every case uses OrderBy on a per-mode key from the phone model, so a descending mode
			// gets its direction from the key itself. A mode with no case leaves RawVMList in its
			// current order.
			switch (phoneItemOrder)
			{
				case PhoneItemOrder.NameAsc:
					RawVMList = RawVMList.OrderBy(x => x.Phone.DiskNameOrderAsc).ToList();
					break;
				case PhoneItemOrder.NameDesc:
					RawVMList = RawVMList.OrderBy(x => x.Phone.DiskNameOrderDesc).ToList();
					break;
				case PhoneItemOrder.TimeAsc:
					RawVMList = RawVMList.OrderBy(x => x.Phone.ValidTimeOrderAsc).ToList();
					break;
				case PhoneItemOrder.TimeDesc:
					RawVMList = RawVMList.OrderBy(x => x.Phone.ValidTimeOrderDesc).ToList();
					break;
				case PhoneItemOrder.CreateTimeAsc:
					RawVMList = RawVMList.OrderBy(x => x.Phone.CreateTimeOrderAsc).ToList();
					break;
				case PhoneItemOrder.CreateTimeDesc:
					RawVMList = RawVMList.OrderBy(x => x.Phone.CreateTimeOrderDesc).ToList();
					break;
			}

			await Task.Delay(10);


			{
				// Every monitor item is hidden while the sort description is swapped and the view
				// refreshed, then shown again and refreshed a second time.
				foreach (var x in PhoneItemList)
				{
					MonitorItemVisibility(x, false);
				}

				PhoneMonitorItemView.Refresh();
				PhoneMonitorItemView.SortDescriptions.Clear();
				PhoneMonitorItemView.SortDescriptions.Add(phoneItemSortTypeMap[phoneItemOrder]);

				foreach (var x in PhoneItemList)
				{
					MonitorItemVisibility(x, true);
				}

				PhoneMonitorItemView.Refresh();
			}
			await Task.Delay(10);


			{
				PhoneAllView.SortDescriptions.Clear();//no id sort
				// The full list and the group views are sorted with phoneSortTypeMap, while the
				// monitor view above uses phoneItemSortTypeMap.
				PhoneAllView.SortDescriptions.Add(phoneSortTypeMap[phoneItemOrder]);

				PhoneAllView.Refresh();
			}
			await Task.Delay(10);


			PhoneGroupList.ForEach(x =>
			{
				x.GroupView.SortDescriptions.Clear();
				x.GroupView.SortDescriptions.Add(phoneSortTypeMap[phoneItemOrder]);

				x.GroupView.Refresh();
			});



			// The whole UserOptions object is written back, so the newly chosen PhoneListOrder is
			// stored along with every other option.
			await VSQLite.InsertAsync(V.UserOptions);
		}

		/// <summary>
		/// Re-applies the current phoneItemOrder to the monitor view, the full list view and every
		/// group view after phone data has changed. Unlike PhoneListOrder, it leaves RawVMList and
		/// V.UserOptions untouched. All sorts are first cleared and refreshed, then re-added one
		/// view at a time, with 30 ms pauses so each refresh can render before the next.
		/// PhoneChangeDevice and DeviceChange call it right after OrderPhone.
		/// </summary>
		private async Task RefreshOrder()
		{
			PhoneMonitorItemView.SortDescriptions.Clear();
			PhoneMonitorItemView.Refresh();

			await Task.Delay(30);

			PhoneAllView.SortDescriptions.Clear();//no id sort
			PhoneAllView.Refresh();

			await Task.Delay(30);

			PhoneGroupList.ForEach(x =>
			{
				x.GroupView.SortDescriptions.Clear();
				x.GroupView.Refresh();
			});


			await Task.Delay(30);

			PhoneMonitorItemView.SortDescriptions.Add(phoneItemSortTypeMap[phoneItemOrder]);
			PhoneMonitorItemView.Refresh();


			await Task.Delay(30);

			PhoneAllView.SortDescriptions.Add(phoneSortTypeMap[phoneItemOrder]);//no id sort
			PhoneAllView.Refresh();


			await Task.Delay(30);

			PhoneGroupList.ForEach(x =>
			{
				// Clearing again right before Add keeps each group view at exactly one sort
				// description.
				x.GroupView.SortDescriptions.Clear();
				x.GroupView.SortDescriptions.Add(phoneSortTypeMap[phoneItemOrder]);

				x.GroupView.Refresh();
			});
		}


		#endregion

		#region single

		/// <summary>
		/// Anchors the popup to the clicked element. When phoneItemMap has the phone's id, that
		/// monitor item's PhoneVM is shown; otherwise PopupViewModel keeps its previous value.
		/// Setting Handled stops the click from reaching parent elements.
		/// </summary>
		public void OpenSingleDevicePopup(CloudPhoneModel phone, MouseButtonEventArgs e)
		{
			SingleDeviceTargetPopup = (FrameworkElement)e.Source;
			if (phoneItemMap?.TryGetValue(phone.id, out var mVM) == true)
			{
				PopupViewModel = mVM.PhoneVM;
			}

			IsSingleDevicePopup = true;

			e.Handled = true;
		}
		/// <summary>
		/// Ignored while BatchModeChecked is set. The item is marked selected, and the popup opens
		/// 200 ms later. This overload never sets e.Handled.
		/// </summary>
		public async void OpenSingleDevicePopup(PhoneItemViewModel vm, MouseButtonEventArgs e)
		{
			if (BatchModeChecked) return;

			SingleDeviceTargetPopup = (FrameworkElement)e.Source;

			PopupViewModel = vm;
			vm.IsSelected = true;

			await Task.Delay(200);

			IsSingleDevicePopup = true;

		}

		/// <summary>
		/// Copies the resourceId, not the numeric id, after closing the popup.
		/// </summary>
		public void PhoneCopyID(PhoneItemViewModel vm)
		{
			IsSingleDevicePopup = false;

			Clipboard.SetDataObject($"{vm.Phone.resourceId}");
			VToastBox.ShowSuccess("复制成功");
		}

		public async void PhoneRestart(PhoneItemViewModel vm)
		{
			IsSingleDevicePopup = false;

			if (VMessageDialogViewModel.ShowDialog("重启设备", "重启设备预计需要1-3分钟，是否开始重启？") != true) return;

			// Reboot takes an id array, so a single phone is sent as a one-element array.
			var result = await VLogic.Reboot(new long[] { vm.Phone.id });
			if (result?.success == true)
			{
				VToastBox.ShowSuccess("重启成功");

				if (phoneItemMap?.TryGetValue(vm.Phone.id, out var mVM) == true)
				{
					// The monitor item shows a waiting overlay and a temporary non-normal status
					// while the device reboots.
					mVM.PhoneVM.IsWaiting = true;
					mVM.PhoneVM.WaitText = "设备重启中\n预计需要1-3分钟";
					mVM.PhoneVM.Phone.businessStatus = 8;

					mVM.PhoneVM.Phone.sn = "";//not refresh until after reboot intranet

					// After one minute (60 * 1000 ms), if other code has already set the status
					// back to PHONE_STATUS_NORMAL and cleared IsWaiting, nothing more happens.
					// Otherwise the item is forced back to normal and refreshed.
					await Task.Delay(60 * 1000);
					if (mVM.PhoneVM.Phone.businessStatus == VConstants.PHONE_STATUS_NORMAL && mVM.PhoneVM.IsWaiting == false) return;

					mVM.PhoneVM.Phone.businessStatus = VConstants.PHONE_STATUS_NORMAL;
					mVM.PhoneVM.IsWaiting = false;
					await mVM.Refresh();
				}
			}
			else
			{
				// The generic failure text is used when either the result or its msg is null.
				VToastBox.ShowError(result?.msg ?? "重启失败");
			}
		}

		public void PhoneOpen(PhoneItemViewModel vm, MouseButtonEventArgs e)
		{
			IsSingleDevicePopup = false;

			// If a window for this phone is already open, it is restored when minimized or shown
			// otherwise, then activated. Dispatcher.Invoke runs this on the window's own thread
			// and blocks until done, and no second window is opened.
			if (V.OpenedWindows.TryGetValue(vm.Phone.id, out var win))
			{
				win.Dispatcher.Invoke(() =>
				{
					if (win.WindowState == WindowState.Minimized)
					{
						win.WindowState = WindowState.Normal;
					}
					else
					{
						win.Show();
					}

					win.Activate();
				});
				return;
			}

			if (phoneItemMap?.TryGetValue(vm.Phone.id, out var mVM) == true)
			{
				// A synchronized item is made master through SetMaster instead of opening its own
				// stream window. Ids missing from phoneItemMap do nothing.
				if (mVM.IsSynchronize)
				{
					SetMaster(mVM, true);
				}
				else
				{
					mVM.OpenStreamWindow();
				}
			}
		}
		public void PhoneDoubleClickOpen(PhoneItemViewModel vm, MouseButtonEventArgs e)
		{
			// Only the second and later clicks of a multi-click open the phone; a single click
			// returns at once.
			if (e.ClickCount < 2) return;
			PhoneOpen(vm, e);
		}

		public void PhoneUpdateName(PhoneItemViewModel vm)
		{
			IsSingleDevicePopup = false;

			// Only phones whose authPhone is "0" can be renamed; any other value shows a toast and
			// stops.
			if (vm.Phone.authPhone != "0")
			{
				VToastViewModel.Show("获取的云机不能修改名称");
				return;
			}

			if (VDialogPageView.ShowDialog(new UpdateDiskNameView(new UpdateDiskNameViewModel
			{
				Item = vm,
				DiskName = vm.Phone.diskName
			})) == true)
			{
				// After a true dialog result, the new name is read from vm.Phone.diskName and
				// copied into the monitor item's model and its DiskName. ReGetPhoneName then
				// reloads the names.
				if (phoneItemMap?.TryGetValue(vm.Phone.id, out var mVM) == true)
				{
					mVM.PhoneVM.DiskName = mVM.PhoneVM.Phone.diskName = vm.Phone.diskName;
				}

				ReGetPhoneName();
			}
		}

		public async void PhoneChangeDevice(PhoneItemViewModel vm)
		{
			IsSingleDevicePopup = false;

			if (VMessageDialogViewModel.ShowDialog("更换设备", "更换设备将会清理该云手机的所有数据，并更换IP\n地址") != true) return;

			// Any open stream window for this phone is closed on its own thread before the change
			// request is posted.
			if (V.OpenedWindows.TryGetValue(vm.Phone.id, out var win))
			{
				win.Dispatcher.Invoke(win.Close);
			}

			// The ChangePhone body carries the phone id plus three empty strings.
			var result = (await Http.PostAsync(ApiUri.ChangePhone, new IdRequest<long, string, string, string>(vm.Phone.id, "", "", "").Json(), V.AuthorizationHeader)).Json<ApiResult>();
			if (result?.IsSuccess == true)
			{
				VToastBox.ShowSuccess("更换成功");

				// One second after a successful change, a fresh phone model is fetched. It
				// replaces the model on both vm and the monitor item, and OrderPhone and
				// RefreshOrder then re-sort using the new values. mVM.Refresh runs even if the
				// fetch failed.
				await Task.Delay(1000);

				if (phoneItemMap?.TryGetValue(vm.Phone.id, out var mVM) == true)
				{
					var phoneObj = await VLogic.GetPhoneObj(vm.Phone.id);
					if (phoneObj?.IsSuccess == true)
					{
						var phoneMode = phoneObj.As();
						if (phoneMode != null)
						{
							vm.Phone = mVM.PhoneVM.Phone = phoneMode;
							OrderPhone(RawVMList.Select(x => x.Phone).ToList());
							await RefreshOrder();
						}
					}

					await mVM.Refresh();
				}
			}
			else
			{
				VToastBox.ShowError(result?.msg ?? "更换失败");
			}
		}

		public void PhoneAuthDevice(PhoneItemViewModel vm)
		{
			IsSingleDevicePopup = false;

			// The phone id is stored in Auth.DefaultId before navigating with ToDeviceAuth.
			Pages.CloudPhone.Auth.DefaultId = vm.Phone.id;
			V.MainWindow.VM.ToDeviceAuth();
		}

		public void PhoneInstallApk(PhoneItemViewModel vm)
		{
			IsSingleDevicePopup = false;

			// Reuses the batch push dialog with FileType 1 and a one-item CardIds list.
			VDialogPageView.ShowDialog(new BatchFilePushView(new BatchFilePushViewModel
			{
				FileType = 1,
				CardIds = new() { vm.Phone.id },
			}));
		}

		public async void PhoneReset(PhoneItemViewModel vm)
		{
			IsSingleDevicePopup = false;

			if (VMessageDialogViewModel.ShowDialog("恢复出厂", "即将对你选择的1台云手机进行恢复出厂设置，将会\n清空云手机的所有数据，是否开始恢复") != true) return;

			var result = await VLogic.RestoreFactory(new long[] { vm.Phone.id });
			if (result?.success == true)
			{
				VToastBox.ShowSuccess("恢复出厂成功");

				if (phoneItemMap?.TryGetValue(vm.Phone.id, out var mVM) == true)
				{
					// Uses the same waiting flow as PhoneRestart, but with a different temporary
					// status value.
					mVM.PhoneVM.IsWaiting = true;
					mVM.PhoneVM.WaitText = "设备重置中\n预计需要1-3分钟";
					mVM.PhoneVM.Phone.businessStatus = 9;

					mVM.PhoneVM.Phone.sn = "";//not refresh until after reboot intranet

					await Task.Delay(60 * 1000);
					if (mVM.PhoneVM.Phone.businessStatus == VConstants.PHONE_STATUS_NORMAL && mVM.PhoneVM.IsWaiting == false) return;

					// For IsPaaS phones, the waiting overlay and status stay as set after the
					// minute, and only Refresh runs.
					if (!mVM.PhoneVM.Phone.IsPaaS)
					{
						mVM.PhoneVM.Phone.businessStatus = VConstants.PHONE_STATUS_NORMAL;
						mVM.PhoneVM.IsWaiting = false;
					}
					await mVM.Refresh();
				}
			}
			else
			{
				VToastBox.ShowError(result?.msg ?? "恢复出厂失败");
			}
		}

		public void PhoneOpenGroupList(PhoneItemViewModel vm, Border menu)
		{
			// The single-phone move replaces MovePhoneList's contents with this one phone and
			// places the popup at offset 155, 34 from the menu.
			MoveGroupTargetPopup = menu;

			MovePhoneList.Clear();
			MovePhoneList.Add(vm.Phone);

			GroupHorizontalOffset = 155;
			GroupVerticalOffset = 34;
			IsMoveGroupPopup = true;
		}

		#endregion

		#region group

		public void PhoneOpenGroupList(Border menu)
		{
			// The batch move requires a selection that passes SelectTipsAndBatch. It assigns a new
			// MovePhoneList built from PhoneSelectedList and uses offsets 132, 30.
			if (!SelectTipsAndBatch()) return;

			MoveGroupTargetPopup = menu;

			GroupHorizontalOffset = 132;
			GroupVerticalOffset = 30;
			MovePhoneList = PhoneSelectedList.Values.Select(x => x.PhoneVM.Phone).ToList();
			IsMoveGroupPopup = true;

		}

		public async void MoveDeviceGroup(MultiWinMonitorGroupViewModel vm)
		{
			IsSingleDevicePopup = false;
			IsMoveGroupPopup = false;
			BatchOpPopup = false;

			// All popups are closed first; an empty MovePhoneList then ends the method.
			if (MovePhoneList.Count == 0) return;

			var result = await VLogic.MoveMultiWindowMonitorGroupData(vm.GroupId, MovePhoneList.Select(x => x.id).ToList());
			// On failure, the toast includes the server message, and MovePhoneList is kept as it
			// was.
			if (result == null || !result.IsSuccess)
			{
				VToastViewModel.Show($"移动到分组【{vm.GroupName}】失败！{Environment.NewLine}{result?.msg}");
				return;
			}

			VToastViewModel.Show($"移动到分组【{vm.GroupName}】成功！");

			MovePhoneList.ForEach(x =>
			{
				// Each phone's card is looked up in the group named by its current groupId and
				// removed there.
				if (groupItemMap.TryGetValue(x.groupId, out var gVM))
				{
					var oldItem = gVM.UserCards.FirstOrDefault(y => y.Phone.id == x.id);
					if (oldItem != null)
					{
						gVM.UserCards.Remove(oldItem);
					}

					var oldSimuItem = gVM.UserCards.FirstOrDefault(y => y.Phone.id == x.id);
					if (oldSimuItem != null)
					{
						gVM.UserCards.Remove(oldSimuItem);
					}
				}

				// This must come after the removal above, because the groupItemMap lookup relies
				// on the old groupId.
				x.groupId = vm.GroupId;
				x.groupName = vm.GroupName;
			});

			MovePhoneList.Clear();

			// The list is cleared, and ReGetPhoneData reloads the phone data.
			await ReGetPhoneData();
		}

		public async void RemoveGroup(MultiWinMonitorGroupViewModel model)
		{
			// The confirmation text is built from three Runs, with the middle one drawn in red.
			var isOk = VMessageDialogViewModel.ShowDialog("移除分组", new List<Inline>(3)
			{
				new Run("是否要"),
				new Run("删除") { Foreground = "#FE5C5B".Brush() },
				new Run("这个分组"),
			});
			if (isOk != true) return;

			var result = await VLogic.DelMultiWindowMonitorGroupOp(model.GroupId);
			if (result?.IsSuccess == true)
			{
				// A successful delete reloads everything through ReLoadData.
				ReLoadData();
				VToastBox.ShowSuccess($"移除成功");
			}
			else
			{
				VToastBox.ShowError(result?.msg ?? "移除失败");
			}
		}
		public async void AddGroup()
		{
			if (VDialogPageView.ShowDialog(new EditGroupView(new EditGroupViewModel
			{
				Title = "添加分组",
			})) == true)
			{
				// The group list is reloaded only when the dialog returns true.
				await ReGetPhoneGroupList();
			}
		}

		public void UpdateGroupName(MultiWinMonitorGroupViewModel model)
		{
			// The group model itself is passed to the dialog, and the dialog result is not used
			// here.
			VDialogPageView.ShowDialog(new EditGroupView(new EditGroupViewModel
			{
				Group = model,
				Title = "修改分组名称",
				Name = model.GroupName ?? ""
			}));
		}

		public void BatchCopyId(MultiWinMonitorGroupViewModel vm)
		{
			// A null or empty UserCards list only shows a warning.
			if (vm.UserCards == null || vm.UserCards.Count == 0)
			{
				VToastBox.ShowWarning("当前分组没有云机");
				return;
			}

			// The resourceIds are joined with commas and no spaces; for example, 101 and 102
			// become "101,102".
			Clipboard.SetDataObject(string.Join(',', vm.UserCards.Select(x => x.Phone.resourceId).ToList()));
			VToastBox.ShowSuccess("复制成功");
		}
		#endregion

		#region batch



		public void BatchCopyId()
		{
			if (!SelectTipsAndBatch()) return;

			Clipboard.SetDataObject(string.Join(',', PhoneSelectedList.Values.Select(x => x.PhoneVM.Phone.resourceId).ToList()));
			VToastBox.ShowSuccess("复制成功");
		}

		public void BatchUpdateDiskName(MultiWinMonitorGroupViewModel item, string mode)
		{
			// Only phones with authPhone "0" are counted. A group that holds only other phones
			// shows the same warning as an empty one.
			var idList = item.UserCards?.Where(x => x.Phone.authPhone == "0").Select(x => x.Phone.id).ToList() ?? new List<long>();
			if (idList.Count == 0)
			{
				VToastBox.ShowWarning("当前分组没有云机");
				return;
			}

			// Mode "1" opens the batch dialog with the id list. Mode "2" passes the whole
			// UserCards list to the per-item dialog. Any other mode does nothing.
			if (mode == "1")
			{
				if (VDialogPageView.ShowDialog(new UpdateDiskNameBatchView(new UpdateDiskNameBatchViewModel
				{
					IdList = idList
				})) == true)
				{
					ReGetPhoneName();
				}
			}
			else if (mode == "2")
			{
				if (VDialogPageView.ShowDialog(new BatchUpdateDiskNameView(new BatchUpdateDiskNameViewModel(item.UserCards.ToList()))) == true)
				{
					ReGetPhoneName();
				}
			}

		}
		public void BatchUpdateDiskName(string mode)
		{
			if (!SelectTipsAndBatch()) return;

			if (mode == "1")
			{
				// Mode "1" here does not check for an empty id list.
				var idList = PhoneSelectedList.Values.Where(x => x.PhoneVM.Phone.authPhone == "0").Select(x => x.PhoneVM.Phone.id).ToList();
				if (VDialogPageView.ShowDialog(new UpdateDiskNameBatchView(new UpdateDiskNameBatchViewModel
				{
					IdList = idList
				})) == true)
				{
					ReGetPhoneName();
				}
			}
			else if (mode == "2")
			{
				// Mode "2" takes the selection in OrderPhoneSelectedList order and keeps only
				// phones with authPhone "0".
				if (VDialogPageView.ShowDialog(new BatchUpdateDiskNameView(new BatchUpdateDiskNameViewModel(OrderPhoneSelectedList().Where(x => x.PhoneVM.Phone.authPhone == "0").Select(x => x.PhoneVM).ToList()))) == true)
				{
					ReGetPhoneName();
				}
			}
		}

		public void BatchOperate(string suffix)
		{
			if (!SelectTipsAndBatch()) return;

			VDialogPageView.ShowDialog(new CloudPhoneAppOperateView(new CloudPhoneAppOperateViewModel
			{
				Suffix = suffix,
				CloudPhones = OrderPhoneSelectedList(),
			}));
		}
		public void BatchReboot()
		{
			if (!SelectTipsAndBatch()) return;

			if (VMessageDialogViewModel.ShowDialog("重启设备", "重启设备预计需要1-3分钟，是否开始重启？") != true) return;

			// ToList takes a snapshot of the selection before it is handed to Reboot.
			var machines = PhoneSelectedList.Values.ToList();

			Reboot(machines);
		}
		public void BatchRecovery()
		{
			if (!SelectTipsAndBatch()) return;

			if (VMessageDialogViewModel.ShowDialog("恢复出厂", "恢复出厂将清除云手机上的所有数据，建议谨慎使用。") != true) return;

			// ToList takes a snapshot of the selection before it is handed to Recovery.
			var machines = PhoneSelectedList.Values.ToList();

			Recovery(machines);
		}
		public async void BatchCutScreen()
		{
			if (!SelectTipsAndBatch()) return;

			// Only phones whose status is PHONE_STATUS_NORMAL are captured, ordered by index.
			var machines = PhoneSelectedList.Values
				.Where(x => x.PhoneVM.Phone.businessStatus == VConstants.PHONE_STATUS_NORMAL)
				.OrderBy(x => x.PhoneVM.Phone.index)
				.ToList();

			var pathList = new ConcurrentBag<string>();
			using SemaphoreSlim throttler = new(30);
			// The semaphore allows at most 30 captures at a time. For example, with 45 phones, 30
			// start and the other 15 wait for releases. Each capture asks for a JPG at 0.8
			// quality.
			await Task.WhenAll(machines.Select(machine => throttler.WaitAsync()
				.ContinueWith(_ => VLogic.ScreenCapCross(machine.PhoneVM.Phone.id, ScreenTypes.JPG, 80 / 100d))
				.Unwrap()
				.ContinueWith((t) =>
				{
					// Faulted or canceled captures and blank paths are skipped without any
					// message.
					if (!t.IsFaulted && t.IsCompletedSuccessfully)
					{
						var img = t.Result;
						if (!img.IsNullOrWhiteSpace())
						{
							pathList.Add(img!);
						}
					}
				})
				.ContinueWith(_ => throttler.Release())
			));

			// A relative path, resolved against the process's current directory.
			var path = $"resources/截图";

			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			var ids = PhoneSelectedList.Values.Select(x => x.PhoneVM.Phone.resourceId.ToString()).ToList();
			var timeNow = DateTime.Now.ToCommonStr();

			// The folder name holds the selected IDs, including devices skipped above, plus the
			// current time. A long ID list is cut and ends with the count, so the name stays
			// within the file system's limit.
			var idText = string.Join(",", ids);
			var newPath = $"{path}/截图 {(idText.Length > 100 ? $"{idText[..100]}等{ids.Count}台" : idText)} {timeNow}";

			// An existing folder with the same name is deleted along with its contents.
			if (Directory.Exists(newPath))
			{
				Directory.Delete(newPath, true);
			}

			Directory.CreateDirectory(newPath);

			foreach (var x in pathList)
			{
				var filename = Path.GetFileName(x);

				var outFile = $"{newPath}/{filename}";

				// Each file keeps its own name in the new folder. With overwrite set, a later file
				// replaces an earlier one that has the same name.
				File.Move(x, outFile, true);
			}
		}

		public void BatchStop()
		{
			if (!SelectTipsAndBatch()) return;

			// The stop dialog receives the selection in OrderPhoneSelectedList order.
			VDialogPageView.ShowDialog(new BatchStopView(new BatchStopViewModel
			{
				CloudPhones = OrderPhoneSelectedList(),
			}));
		}


		#endregion


		public void ToDeviceAuth()
		{
			V.MainWindow.VM.ToDeviceAuth();
		}

		public void DeviceChange()
		{
			// The callback runs after the dialog reports success with the changed ids.
			VDialogPageView.ShowDialog(new DeviceChangeView(new DeviceChangeViewModel
			{
				SuccessCallback = async ids =>
				{
					MachineMonitorItemViewModel mVM = null;

					foreach (var id in ids)
					{
						// Each id found in phoneItemMap gets a fresh model, when the fetch
						// succeeds, and a Refresh. Unknown ids are skipped.
						if (phoneItemMap?.TryGetValue(id, out mVM) == true)
						{
							var phoneObj = await VLogic.GetPhoneObj(id);
							if (phoneObj?.IsSuccess == true)
							{
								var phoneMode = phoneObj.As();
								if (phoneMode != null)
								{
									mVM.PhoneVM.Phone = phoneMode;
								}
							}

							await mVM.Refresh();
						}

						mVM = null;
					}
					// The list is re-sorted once, after every id has been handled.
					OrderPhone(RawVMList.Select(x => x.Phone).ToList());
					await RefreshOrder();
				}
			}));
		}
	}
}
