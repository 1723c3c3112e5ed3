/*
 * Backs a search dialog that splits its text on commas and passes the pieces to MultipleSearch on
 * the monitor view's view model. IsSearch is recomputed on every text change, so a search runs
 * only when the text has non-blank content.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Views.CloudPhone;

namespace ZalveLix.ViewModels.CloudPhone
{
    public partial class MultipleSearchViewModel : ViewModelBase
    {
        /// <summary>
        /// 输入文本
        /// </summary>

        [ObservableProperty]
        string searchText = "";

        /// <summary>
        /// 关闭
        /// </summary>
        public void Close()
        {
            VDialogPageView.Get(View)?.Close();
        }

        /// <summary>
        /// 搜索
        /// </summary>
        public void Search()
        {
            if (MainWindow.VM.ContentView is MultiWinMonitorView view && view.ViewModel != null)
            {
                if (IsSearch)
                {
                    // Only the whole string is trimmed: each piece keeps its own spaces, and
                    // "a,,b" gives an empty middle entry.
                    var list = SearchText.Trim().Split(',');
                    view.ViewModel.MultipleSearch(list);
                }
            }
        }


        /// <summary>
        /// 是否可以搜索，有输入内容时才可以搜索
        /// </summary>
        [ObservableProperty]
        bool isSearch;
        partial void OnSearchTextChanged(string value)
        {
            // Whitespace-only text counts as empty and blocks the search.
            IsSearch = !string.IsNullOrWhiteSpace(value.Trim());
        }


    }
}
