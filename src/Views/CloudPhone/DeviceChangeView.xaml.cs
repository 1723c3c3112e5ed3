/*
 * Links the view model back to this control and sets it as DataContext before the markup loads.
 */
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class DeviceChangeView : UserControl
    {
        public DeviceChangeView(DeviceChangeViewModel vm)
        {
            vm.View = this;
            DataContext = vm;
            InitializeComponent();
        }
    }
}
