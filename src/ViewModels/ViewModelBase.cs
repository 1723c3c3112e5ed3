/*
 * Gives view models change notification and the bound View, through which dialogs find and close
 * themselves.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows;

namespace ZalveLix.ViewModels
{
    public class ViewModelBase : ObservableObject
    {
        /// <summary>
        /// 绑定此 ViewModel 的视图。
        /// </summary>
        public FrameworkElement View { get; set; }

        protected static MainWindow MainWindow => V.MainWindow;
    }
}
