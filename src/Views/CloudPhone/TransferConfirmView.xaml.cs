/*
 * Hosts a TransferConfirmViewModel supplied by the caller, giving it a back-reference to this view
 * and making it the DataContext before the XAML loads.
 */
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    /// <summary>
    /// TransferConfirmView.xaml 的交互逻辑
    /// </summary>
    public partial class TransferConfirmView : UserControl
    {
        public TransferConfirmView(TransferConfirmViewModel vm)
        {
            vm.View = this;
            DataContext = vm;
            InitializeComponent();
        }
    }
}
