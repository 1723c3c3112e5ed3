/*
 * Binds the given app operation view model and sets this control as its View before
 * InitializeComponent.
 */
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class CloudPhoneAppOperateView : UserControl
    {
        public CloudPhoneAppOperateView(CloudPhoneAppOperateViewModel vm)
        {
            vm.View = this;
            DataContext = vm;
            InitializeComponent();
        }
    }
}
