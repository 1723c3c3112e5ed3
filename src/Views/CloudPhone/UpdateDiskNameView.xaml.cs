/*
 * Its view model closes this dialog through View, so View has to be set before the dialog is
 * shown.
 */
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class UpdateDiskNameView : UserControl
    {
        public UpdateDiskNameView(UpdateDiskNameViewModel vm)
        {
            vm.View = this;
            DataContext = vm;
            InitializeComponent();
        }
    }
}
