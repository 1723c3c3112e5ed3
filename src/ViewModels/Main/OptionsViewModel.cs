/*
 * Backs an options page: Loaded copies the saved settings from V.UserOptions into observable
 * properties, and the Set… methods toggle a property, write the matching fields back onto
 * V.UserOptions and save that whole object with VSQLite.Insert. Loaded must run before the
 * shortcut methods, because it fills ShortcutKeyList and SelectedItem, which they read. Window
 * size, window position and list mode are each groups of flags where turning one on stores the
 * others as false. The hotkey is registered as Ctrl plus the chosen letter through VWindowsApi,
 * and GetUpgradeVersion checks for a newer release on load and on request.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalveLix.Foundation;
using ZalveLix.Foundation.Extensions;
using ZalveLix.Models;
using ZalveLix.Pages.User;
using ZalveLix.Views.Main;
using Windows.Win32.UI.Input.KeyboardAndMouse;

namespace ZalveLix.ViewModels.Main
{
    /// <summary>
    /// 附加选项界面的 ViewModel。
    /// </summary>
    public partial class OptionsViewModel : ViewModelBase
    {
        /// <summary>
        /// 开关热键。
        /// </summary>
        [ObservableProperty]
        private string shortcutKey = "A";

        /// <summary>
        /// 是否热键开关启动。
        /// </summary>
        [ObservableProperty]
        private bool isShortcutKeyOpen;

        /// <summary>
        /// 是否热键开关禁用。
        /// </summary>
        [ObservableProperty]
        private bool isShortcutKeyClose;

        /// <summary>
        /// 是否流畅窗口。
        /// </summary>
        [ObservableProperty]
        private bool is480Window;

        /// <summary>
        /// 是否超清窗口。
        /// </summary>
        [ObservableProperty]
        private bool is320Window;

        /// <summary>
        /// 是否自定义窗口。
        /// </summary>
        [ObservableProperty]
        private bool isCustomWindow;

        /// <summary>
        /// 投屏窗口大小。
        /// </summary>
        [ObservableProperty]
        private string windowSize = "";

        /// <summary>
        /// 是否在屏幕中心显示投屏窗口。
        /// </summary>
        [ObservableProperty]
        private bool isCenterWindow;

        /// <summary>
        /// 是否覆盖投屏窗口到窗口。
        /// </summary>
        [ObservableProperty]
        private bool isOverlayWindow;

        /// <summary>
        /// 是否记录上次窗口位置。
        /// </summary>
        [ObservableProperty]
        private bool isPosWindow;

        /// <summary>
        /// 投屏窗口大小超出范围时的文字样式。
        /// </summary>
        [ObservableProperty]
        private TextDecorationCollection customWindowTextDecoration;

        /// <summary>
        /// 快捷键选项。
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<VItemViewModel<string>> shortcutKeyList = new ObservableCollection<VItemViewModel<string>>();

        /// <summary>
        /// 选择的选项。
        /// </summary>
        [ObservableProperty]
        private VItemViewModel<string> selectedItem;

        /// <summary>
        /// 是否快捷键选项弹窗打开。
        /// </summary>
        [ObservableProperty]
        private bool isShortcutKeyPopup;

        /// <summary>
        /// 是否投屏窗口大小选项弹窗打开。
        /// </summary>
        [ObservableProperty]
        private bool isWindowSizePopup;

        /// <summary>
        /// 是否窗口位置选项弹窗打开。
        /// </summary>
        [ObservableProperty]
        private bool isWindowPosPopup;

        /// <summary>
        /// 是否直接退出模拟器。
        /// </summary>
        [ObservableProperty]
        private bool isExitDirectlyOpen;

        /// <summary>
        /// 是否不直接退出模拟器。
        /// </summary>
        [ObservableProperty]
        private bool isExitDirectlyClose;

        /// <summary>
        /// 是否全部模式列表。
        /// </summary>
        [ObservableProperty]
        private bool isListMoreAll;

        /// <summary>
        /// 是否分组模式列表。
        /// </summary>
        [ObservableProperty]
        private bool isListMoreGroup;

        /// <summary>
        /// 版本号文字。
        /// </summary>
        [ObservableProperty]
        private string versionString;

        /// <summary>
        /// 是否显示更新图标
        /// </summary>
        [ObservableProperty]
        private Visibility appNewVersion = Visibility.Collapsed;

        /// <summary>
        /// 初始化一个新的 <see cref="OptionsViewModel"/> 类型的实例。
        /// </summary>
        public OptionsViewModel()
        {
            // A blank channel code, or "gemini" in any letter case, gets the official-site label;
            // any other code is shown in the brackets, e.g. Version "1.2" and code "abc" give
            // "当前版本号v1.2（abc）". The field is set directly during construction, so no change
            // notification is raised.
            if (string.IsNullOrWhiteSpace(V.ChannelCode) || V.ChannelCode?.ToLower() == "gemini")
            {
                versionString = $"当前版本号v{V.Version}（官网）";
            }
            else
            {
                versionString = $"当前版本号v{V.Version}（{V.ChannelCode}）";
            }
        }

        /// <summary>
        /// 投屏窗口大小选择绑定。
        /// </summary>
        public void OnWindowSizeChanged()
        {
            // Only text that parses as an integer is judged; empty or non-numeric text leaves the
            // decoration as it was.
            if (int.TryParse(this.WindowSize, out int size))
            {
                // The allowed range is 120 to 999 inclusive: "100" or "1000" get a strikethrough,
                // and "500" clears it.
                if (size < 120 || size > 999)
                {
                    this.CustomWindowTextDecoration = TextDecorations.Strikethrough;
                }
                else
                {
                    this.CustomWindowTextDecoration = null;
                }
            }
        }

        /// <summary>
        /// 投屏窗口大小选择绑定。
        /// </summary>
        public void ClampWindowSize()
        {
            // Clamps without saving, e.g. "50" becomes "120" and "1500" becomes "999"; text that
            // does not parse is left alone.
            if (int.TryParse(this.WindowSize, out int size))
            {
                if (size < 120)
                {
                    this.WindowSize = "120";
                }
                else if (size > 999)
                {
                    this.WindowSize = "999";
                }
            }
        }

        /// <summary>
        /// 加载。
        /// </summary>
        public void Loaded()
        {
            //添加快捷键
            for (char item = 'A'; item <= 'Z'; item++)
            {
                //赋值
                this.ShortcutKeyList.Add(new VItemViewModel<string>
                {
                    Name = item.ToString(),
                    Value = item.ToString()
                });
            }

            //初始化快捷键开关状态
            if (V.UserOptions.IsShortcutKey)
            {
                // Only one of the open/close pair is set to true here; the other keeps its default
                // of false.
                this.IsShortcutKeyOpen = true;
            }
            else
            {
                this.IsShortcutKeyClose = true;
            }

            //初始化快捷键
            this.SelectedItem = this.ShortcutKeyList.First(x => x.Value == V.UserOptions.ShortcutKey);

            //初始化窗口设置开关状态
            this.Is480Window = V.UserOptions.Is480Window;
            // Each setting is assigned through its property, so bound controls receive change
            // notifications.
            this.Is320Window = V.UserOptions.Is320Window;
            this.IsCustomWindow = V.UserOptions.IsCustomWindow;
            // A null stored size is shown as an empty box.
            this.WindowSize = V.UserOptions.WindowSize ?? "";
            this.IsCenterWindow = V.UserOptions.IsCenterWindow;
            this.IsOverlayWindow = V.UserOptions.IsOverlayWindow;
            this.IsPosWindow = V.UserOptions.IsPosWindow;
            this.IsListMoreAll = V.UserOptions.IsListMoreAll;
            this.IsListMoreGroup = V.UserOptions.IsListMoreGroup;

            //初始化退出模拟器开关状态
            if (V.UserOptions.WhetherToExitDirectly)
            {
                // As with the shortcut pair, only one of the two exit flags is set to true.
                this.IsExitDirectlyOpen = true;
            }
            else
            {
                this.IsExitDirectlyClose = true;
            }

            //获取app升级信息
            GetUpgradeVersion();
        }

        /// <summary>
        /// 快捷键选项弹窗选择绑定。
        /// </summary>
        public void OpenShortcutKeyPopup()
        {
            // This class only ever sets the popup flags to true; it never resets them to false.
            this.IsShortcutKeyPopup = true;
        }

        /// <summary>
        /// 投屏窗口大小选项弹窗绑定。
        /// </summary>
        public void OpenWindowSizePopup()
        {
            this.IsWindowSizePopup = true;
        }

        /// <summary>
        /// 窗口位置选项弹窗绑定。
        /// </summary>
        public void OpenWindowPosPopup()
        {
            this.IsWindowPosPopup = true;
        }

        /// <summary>
        /// 投屏窗口大小输入方法。
        /// </summary>
        /// <param name="e"></param>
        public void PreviewTextInput(TextCompositionEventArgs e)
        {
            // Setting Handled to true discards the typed text, so any input for which IsNumber
            // returns false never reaches the box.
            e.Handled = !e.Text.IsNumber();
        }

        /// <summary>
        /// 快捷键切换。
        /// </summary>
        /// <param name="box"></param>
        public void ShortcutKeyChanged(ComboBox box)
        {
            // The selection is saved and registered only while the hotkey is switched on; while it
            // is off, a new letter is not stored until SetShortcutKeyOpen runs.
            if (this.IsShortcutKeyOpen)
            {
                // The chained assignment updates both the property and the stored option, falling
                // back to "A" when the item has no value.
                this.ShortcutKey = V.UserOptions.ShortcutKey = this.SelectedItem.Value ?? "A";
                V.UserOptions.IsShortcutKey = true;
                VSQLite.Insert(V.UserOptions);
                // The single letter is parsed by name into a WPF Key, e.g. "Q" becomes Key.Q,
                // which is valid for every entry from A to Z that Loaded adds.
                Key key = (Key)Enum.Parse(typeof(Key), V.UserOptions.ShortcutKey);
                // Registers Ctrl plus the chosen letter as the global hotkey.
                VWindowsApi.RegisterHotKey(HOT_KEY_MODIFIERS.MOD_CONTROL, key);
            }
        }

        /// <summary>
        /// 选择开启直接退出模拟器。
        /// </summary>
        public void SetExitDirectlyOpen()
        {
            this.IsExitDirectlyOpen = true;
            V.UserOptions.WhetherToExitDirectly = true;
            // VSQLite.Insert is passed the whole options object, so every field on it is written,
            // not just the one that changed.
            VSQLite.Insert(V.UserOptions);
        }

        /// <summary>
        /// 选择不开启直接退出模拟器。
        /// </summary>
        public void SetExitDirectlyClose()
        {
            this.IsExitDirectlyClose = true;
            V.UserOptions.WhetherToExitDirectly = false;
            VSQLite.Insert(V.UserOptions);
        }

        /// <summary>
        /// 选择开启快捷键。
        /// </summary>
        public void SetShortcutKeyOpen()
        {
            // Same save-and-register steps as ShortcutKeyChanged, but this also turns the switch
            // on, so it runs whatever the previous state was.
            this.IsShortcutKeyOpen = true;
            this.ShortcutKey = V.UserOptions.ShortcutKey = this.SelectedItem.Value ?? "A";
            V.UserOptions.IsShortcutKey = true;
            VSQLite.Insert(V.UserOptions);
            Key key = (Key)Enum.Parse(typeof(Key), V.UserOptions.ShortcutKey);
            VWindowsApi.RegisterHotKey(HOT_KEY_MODIFIERS.MOD_CONTROL, key);
        }

        /// <summary>
        /// 选择不开启快捷键。
        /// </summary>
        public void SetShortcutKeyClose()
        {
            // Stores the hotkey as off and unregisters it; the chosen letter stays saved for when
            // it is switched on again.
            this.IsShortcutKeyClose = true;
            V.UserOptions.IsShortcutKey = false;
            VSQLite.Insert(V.UserOptions);
            VWindowsApi.UnregisterHotKey();
        }

        /// <summary>
        /// 设置320超清窗口。
        /// </summary>
        public void Set320Window()
        {
            // This is a toggle: switching it off changes only the property and saves nothing, so
            // the stored option keeps its old value.
            this.Is320Window = !this.Is320Window;

            if (this.Is320Window)
            {
                this.WindowSize = "";
                // Choosing 320 stores 480 and custom as off and clears the saved custom size to an
                // empty string.
                V.UserOptions.Is480Window = !this.Is320Window;
                V.UserOptions.Is320Window = this.Is320Window;
                V.UserOptions.IsCustomWindow = false;
                V.UserOptions.WindowSize = this.WindowSize;
                VSQLite.Insert(V.UserOptions);
            }
        }

        /// <summary>
        /// 设置480窗口。
        /// </summary>
        public void Set480Window()
        {
            // Mirrors Set320Window: turning it on stores 320 and custom as off and empties the
            // size; turning it off saves nothing.
            this.Is480Window = !this.Is480Window;

            if (this.Is480Window)
            {
                this.WindowSize = "";
                V.UserOptions.Is480Window = this.Is480Window;
                V.UserOptions.Is320Window = !this.Is480Window;
                V.UserOptions.IsCustomWindow = false;
                V.UserOptions.WindowSize = this.WindowSize;
                VSQLite.Insert(V.UserOptions);
            }
        }

        /// <summary>
        /// 设置自定义窗口。
        /// </summary>
        public void SetCustomWindowSize()
        {
            // A size that is empty or not a number exits before anything is saved.
            if (!int.TryParse(this.WindowSize, out int size))
            {
                return;
            }

            // Applies the same 120–999 clamp as ClampWindowSize, then saves the clamped text, e.g.
            // "80" is stored as "120".
            if (size < 120)
            {
                this.WindowSize = "120";
            }
            else if (size > 999)
            {
                this.WindowSize = "999";
            }

            V.UserOptions.Is480Window = false;
            V.UserOptions.Is320Window = false;
            // The custom flag is copied from the property as it is, while both preset sizes are
            // always stored as off.
            V.UserOptions.IsCustomWindow = this.IsCustomWindow;
            V.UserOptions.WindowSize = this.WindowSize;
            VSQLite.Insert(V.UserOptions);
        }

        /// <summary>
        /// 设置窗口居中显示。
        /// </summary>
        public void SetCenterWindow()
        {
            // Centre, overlay and last-position are exclusive once saved: turning one on stores
            // the other two as false, and turning it off saves nothing.
            this.IsCenterWindow = !this.IsCenterWindow;

            if (this.IsCenterWindow)
            {
                V.UserOptions.IsCenterWindow = this.IsCenterWindow;
                V.UserOptions.IsOverlayWindow = !this.IsCenterWindow;
                V.UserOptions.IsPosWindow = !this.IsCenterWindow;
                VSQLite.Insert(V.UserOptions);
            }
        }

        /// <summary>
        /// 设置窗口覆盖显示。
        /// </summary>
        public void SetOverlayWindow()
        {
            // Same pattern as SetCenterWindow, with overlay as the option being switched on.
            this.IsOverlayWindow = !this.IsOverlayWindow;

            if (this.IsOverlayWindow)
            {
                V.UserOptions.IsCenterWindow = !this.IsOverlayWindow;
                V.UserOptions.IsOverlayWindow = this.IsOverlayWindow;
                V.UserOptions.IsPosWindow = !this.IsOverlayWindow;
                VSQLite.Insert(V.UserOptions);
            }
        }

        /// <summary>
        /// 设置窗口上次位置显示。
        /// </summary>
        public void SetPosWindow()
        {
            // Same pattern again, with last-position as the option being switched on.
            this.IsPosWindow = !this.IsPosWindow;

            if (this.IsPosWindow)
            {
                V.UserOptions.IsCenterWindow = !this.IsPosWindow;
                V.UserOptions.IsOverlayWindow = !this.IsPosWindow;
                V.UserOptions.IsPosWindow = this.IsPosWindow;
                VSQLite.Insert(V.UserOptions);
            }
        }

        /// <summary>
        /// 设置模拟器列表全部模式显示。
        /// </summary>
        public void SetListMoreAll()
        {
            // All-list and grouped-list modes are stored as opposites; turning a mode off saves
            // nothing.
            this.IsListMoreAll = !this.IsListMoreAll;

            if (this.IsListMoreAll)
            {
                V.UserOptions.IsListMoreAll = this.IsListMoreAll;
                V.UserOptions.IsListMoreGroup = !this.IsListMoreAll;
                VSQLite.Insert(V.UserOptions);
            }
        }

        /// <summary>
        /// 设置模拟器列表分组模式显示。
        /// </summary>
        public void SetListMoreGroup()
        {
            // Mirrors SetListMoreAll for the grouped mode.
            this.IsListMoreGroup = !this.IsListMoreGroup;

            if (this.IsListMoreGroup)
            {
                V.UserOptions.IsListMoreAll = !this.IsListMoreGroup;
                V.UserOptions.IsListMoreGroup = this.IsListMoreGroup;
                VSQLite.Insert(V.UserOptions);
            }
        }

        /// <summary>
        /// 打开协议。
        /// </summary>
        /// <param name="index"></param>
        public void OpenAgreement(string index)
        {
            // Opens the agreement window modally with the given index, blocking until it is
            // closed.
            new Agreement(index).ShowDialog();
        }

        /// <summary>
        /// 打开新版本显示。
        /// </summary>
        public void NewVersion()
        {
            // Runs the same check as Loaded, but with isShow set to true, so the user sees either
            // the upgrade dialog or a toast.
            this.GetUpgradeVersion(true);
        }

        /// <summary>
        /// 获取升级版本信息。
        /// </summary>
        /// <param name="isShow">是否显示升级窗口</param>
        private async void GetUpgradeVersion(bool isShow = false)
        {
            // The method is async void, so callers cannot await it; every exception is caught and
            // logged below so none escapes.
            try
            {
                // Requests upgrade info with the authorization header; a null or unsuccessful
                // result ends the check without any message.
                var resultModel = await Http.GetAsync<ApiResult<UpgradeVersionInfoModel>>(ApiUri.GetUpgradeVerison, V.AuthorizationHeader);
                if (resultModel == null || !resultModel.IsSuccess)
                {
                    return;
                }
                var info = resultModel.As();
                if (info == null)
                {
                    return;
                }

                // Trim strips 'v' and 'V' from both ends, e.g. "v2.1.0" becomes "2.1.0".
                string? newVersion = resultModel.As<string>("newVersion")?.Trim('v').Trim('V');
                // A missing or unparseable version string ends the check without any message.
                if (!Version.TryParse(newVersion, out Version? appNewVersion))
                {
                    return;
                }

                // Compared against the running assembly's version, not against V.Version.
                Version? appVersion = Application.ResourceAssembly.GetName().Version;

                if (appNewVersion.CompareTo(appVersion) > 0)
                {
                    if (isShow)
                    {
                        // The description arrives with "&&" as line breaks and with tab or
                        // "&emsp;" spacing. These are turned into newlines and three spaces before
                        // the upgrade window shows the text.
                        info.newVersionInfo = info.newVersionInfo?.Replace("&&", "\n").Replace("\t", "   ").Replace("&emsp;", "   ");
                        // The upgrade dialog is owned by the main window and shown modally, so the
                        // update icon below appears only after it closes.
                        var upgrade = new AppUpgradeView(new AppUpgradeViewModel(info)) { Owner = V.MainWindow };
                        upgrade.ShowDialog();
                    }
                    // The update icon is shown whenever a newer version exists, including during
                    // the silent check from Loaded.
                    this.AppNewVersion = Visibility.Visible;
                }
                else
                {
                    if (isShow)
                    {
                        // The "already latest" toast appears only on an explicit check, never
                        // during the silent check from Loaded.
                        VToastViewModel.Show("当前已是最新版本");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under the method name and are not shown to the user.
                Serilog.Log.Error(ex, nameof(GetUpgradeVersion));
            }
        }
    }
}
