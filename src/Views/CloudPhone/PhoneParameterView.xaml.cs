/*
 * Shows phone parameter choices for a view model supplied by the caller, set as DataContext with a
 * back-reference to this view. One panel opens a detail dialog for the view model's user card.
 * Clicking a brand entry applies that brand through Ok.
 */
using System.Windows.Controls;
using System.Windows.Input;
using ZalveLix.Foundation;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    /// <summary>
    /// PhoneParameterView.xaml 的交互逻辑
    /// </summary>
    public partial class PhoneParameterView : UserControl
    {
        public PhoneParameterViewModel ViewModel { get; set; }

        public PhoneParameterView(PhoneParameterViewModel vm)
        {
            ViewModel = vm;
            DataContext = ViewModel;
            vm.View = this;
            InitializeComponent();
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            VDialogPageView.Show(new PhoneParameterDetailView(new PhoneParameterDetailViewModel() { UserCardId= ViewModel.userCardId }));
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
           // Each brand Grid carries its brand string as its DataContext. If the DataContext is
           // null or not a string, the click does nothing.
           var data= (sender as Grid)?.DataContext as string;
            if (data == null) return;
            ViewModel.Brand = data;
            ViewModel.Parameter.brand = data;
            ViewModel.Parameter.executeType = 4;
            ViewModel.Ok();
        }
    }
}
