/*
 * Backs a dialog where the user enters a whole-number count. Keystrokes that fail the number check
 * are rejected, and leading zeros are stripped as the text changes. On confirmation the dialog
 * closes, and a positive parsed count is passed to MultiSelect on the multi-window monitor view's
 * view model.
 */
using System;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Foundation.Extensions;
using ZalveLix.Views.CloudPhone;

namespace ZalveLix.ViewModels.CloudPhone
{
    public partial class MultiSelectCountViewModel : ViewModelBase
    {

        /// <summary>
        /// 输入数量
        /// </summary>
        [ObservableProperty]
        string count = "0";

        /// <summary>
        /// 输入过滤
        /// </summary>
        /// <param name="e"></param>
        public void PreviewTextInput(TextCompositionEventArgs e)
        {
            if (!e.Text.IsNumber())
            {
                // Marking the event handled keeps the typed text out of the box.
                e.Handled = true;
                return;
            }
        }
        /// <summary>
        /// 关闭
        /// </summary>
        public void Close()
        {
            VDialogPageView.Get(View)?.Close();
        }
        /// <summary>
        /// 确定
        /// </summary>
        public void Ok()
        {
            // The dialog closes first, so it closes even when the count is invalid.
            Close();
            if (MainWindow.VM.ContentView is MultiWinMonitorView view && view.ViewModel != null)
            {
                // Text that is not a number, is zero, or overflows int is ignored.
                if (int.TryParse(Count, out int result) && result > 0)
                {
                    view.ViewModel.MultiSelect(result);
                }
            }
        }

        partial void OnCountChanged(string value)
        {
            // Each stripped assignment raises this handler again, so "007" becomes "07" and then
            // "7", while a lone "0" is kept.
            if (value.Length > 1 && value.StartsWith('0'))
            {
                Count = value.Substring(1);
            }
        }


    }
}
