/*
 * Binds a TransferPhoneViewModel supplied by the caller and hands it both this view and its PwdBox
 * control.
 */
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    /// <summary>
    /// TransferPhoneView.xaml 的交互逻辑
    /// </summary>
    public partial class TransferPhoneView : UserControl
    {
        public TransferPhoneView(TransferPhoneViewModel vm)
        {
            // This runs first because PwdBox is created by InitializeComponent.
            InitializeComponent();
            vm.View = this;
            vm.PasswordBox = this.PwdBox;
            this.DataContext = vm;
        }
    }
}
