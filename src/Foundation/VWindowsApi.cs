/*
 * Wraps two Windows features: a global hotkey tied to the main window's handle, and opening
 * Explorer. RegisterHotKey hooks the main window's message loop once, and each later registration
 * replaces the previous one under the same id. WndProc answers the hotkey message by bringing the
 * main window back.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Windows.Win32;
using Windows.Win32.UI.Input.KeyboardAndMouse;

namespace ZalveLix.Foundation
{
    /// <summary>
    /// Windows 系统调用：全局热键、在资源管理器中打开文件夹。
    /// </summary>
    public static class VWindowsApi
    {
        private const int HotKeyId = 0x5A4C;
        private const int WM_HOTKEY = 0x0312;
        private static HwndSource source;

        /// <summary>
        /// 注册全局热键（替换已注册的），按下时把主窗口调到前台。
        /// </summary>
        public static void RegisterHotKey(HOT_KEY_MODIFIERS modifiers, Key key)
        {
            // EnsureHandle creates the window handle even if the main window has never been shown.
            var hwnd = new WindowInteropHelper(V.MainWindow).EnsureHandle();
            if (source == null)
            {
                source = HwndSource.FromHwnd(hwnd);
                source.AddHook(WndProc);
            }
            // Unregistering first lets a new key combination replace the old one under the same
            // id.
            PInvoke.UnregisterHotKey(hwnd, HotKeyId);
            // Registration can fail, for example when another program already holds the
            // combination; the failure is only logged.
            if (!PInvoke.RegisterHotKey(hwnd, HotKeyId, modifiers, (uint)KeyInterop.VirtualKeyFromKey(key)))
                Serilog.Log.Warning("RegisterHotKey failed: {0}+{1}", modifiers, key);
        }

        public static void UnregisterHotKey()
        {
            if (V.MainWindow == null) return;
            PInvoke.UnregisterHotKey(new WindowInteropHelper(V.MainWindow).Handle, HotKeyId);
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_HOTKEY && wParam.ToInt32() == HotKeyId)
            {
                var win = V.MainWindow;
                win.Show();
                // A minimized window is restored before Activate so it comes back on screen, not
                // just into focus.
                if (win.WindowState == WindowState.Minimized) win.WindowState = WindowState.Normal;
                win.Activate();
                handled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// 在资源管理器中打开文件夹；file 不为空时选中该文件。
        /// </summary>
        public static void OpenFolderAndSelectItem(string folder, string file)
        {
            // Quotes keep paths with spaces whole; /select, makes Explorer open the folder with
            // the file highlighted.
            var args = string.IsNullOrEmpty(file) ? $"\"{folder}\"" : $"/select,\"{Path.Combine(folder, file)}\"";
            Process.Start("explorer.exe", args);
        }
    }
}
