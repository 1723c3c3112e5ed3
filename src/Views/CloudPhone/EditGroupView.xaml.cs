/*
 * Sets this control as the view model's View and binds it before InitializeComponent.
 */
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class EditGroupView : UserControl
    {
        public EditGroupView(EditGroupViewModel vm)
        {
            vm.View = this;
            DataContext = vm;
            InitializeComponent();
        }
    }
}
