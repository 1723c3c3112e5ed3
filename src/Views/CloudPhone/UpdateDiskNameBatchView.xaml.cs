/*
 * Binds an UpdateDiskNameBatchViewModel supplied by the caller, with a back-reference to this
 * view. Once the control has loaded, keyboard focus goes to TxtName.
 */
using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    /// <summary>
    /// UpdateDiskNameBatchView.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateDiskNameBatchView : UserControl
    {
        public UpdateDiskNameBatchView(UpdateDiskNameBatchViewModel vm)
        {
            vm.View = this;
            DataContext = vm;
            InitializeComponent();
            Loaded += UpdateDiskNameBatchView_Loaded;
        }

        private void UpdateDiskNameBatchView_Loaded(object sender, RoutedEventArgs e)
        {
           // Focus is set in Loaded rather than in the constructor, because by then the text box
           // is part of the displayed tree.
           TxtName.Focus();
        }
    }
}
