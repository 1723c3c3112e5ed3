/*
 * Links the view model to this control and binds it, both before InitializeComponent.
 */
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class BatchStopView : UserControl
    {
        public BatchStopView(BatchStopViewModel vm)
        {
            vm.View = this;
            DataContext = vm;
            InitializeComponent();
        }
    }
}
