/*
 * Binds the given view model and gives it this control as its View before the markup loads.
 */
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class BatchFilePushView : UserControl
    {
        public BatchFilePushView(BatchFilePushViewModel vm)
        {
            vm.View = this;
            DataContext = vm;
            InitializeComponent();
        }
    }
}
