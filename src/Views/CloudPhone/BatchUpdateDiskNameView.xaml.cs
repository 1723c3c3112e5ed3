/*
 * Gives the batch rename view model this control as its View and binds it before the markup loads.
 */
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class BatchUpdateDiskNameView : UserControl
    {
        public BatchUpdateDiskNameView(BatchUpdateDiskNameViewModel vm)
        {
            vm.View = this;
            DataContext = vm;
            InitializeComponent();
        }
    }
}
