/*
 * Binds a TransferRecodDetilsViewModel supplied by the caller, giving it a back-reference to this
 * view and making it the DataContext before the XAML loads.
 */
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    /// <summary>
    /// TransferRecodDetilsView.xaml 的交互逻辑
    /// </summary>
    public partial class TransferRecodDetilsView : UserControl
    {
        public TransferRecodDetilsView(TransferRecodDetilsViewModel vm)
        {
            vm.View = this;
            DataContext = vm;
            InitializeComponent();
        }
    }
}
