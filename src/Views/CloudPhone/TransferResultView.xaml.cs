/*
 * Shows a transfer result whose view model arrives through a DataContext set elsewhere. When the
 * control loads, that view model gets a back-reference to this view.
 */
using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    /// <summary>
    /// TransferResultView.xaml 的交互逻辑
    /// </summary>
    public partial class TransferResultView : UserControl
    {
        public TransferResultView()
        {
            InitializeComponent();
            Loaded += TransferResultView_Loaded;
        }

        private void TransferResultView_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as TransferResultViewModel;
            // If the DataContext is missing or of another type, it is skipped and View stays
            // unset.
            if (vm != null)
            {
                vm.View = this;
            }
        }
    }
}
