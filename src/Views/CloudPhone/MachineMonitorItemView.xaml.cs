/*
 * Connects a monitor tile's load, unload, resize and mouse-down events to its view model. When the
 * control loads, it takes the view model from DataContext, gives it a back-reference to this view
 * and calls its Loaded. After that, Unloaded, SizeChanged and MouseDown are forwarded to the view
 * model, but only while ViewModel has been set.
 */
using System.Windows;
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    /// <summary>
    /// MachineMonitorItemView.xaml 的交互逻辑
    /// </summary>
    public partial class MachineMonitorItemView : UserControl
    {
        public MachineMonitorItemViewModel ViewModel { get; set; }

        public MachineMonitorItemView()
        {
            InitializeComponent();
            Loaded += MachineMonitorItemView_Loaded;
            Unloaded += MachineMonitorItemView_Unloaded;
            SizeChanged += MachineMonitorItemView_SizeChanged;
            MouseDown += MachineMonitorItemView_MouseDown;
        }

        private void MachineMonitorItemView_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext is read only here, so ViewModel stays null for any unload, resize or
            // mouse-down that arrives before the first Loaded. Those handlers then return without
            // doing anything.
            ViewModel = DataContext as MachineMonitorItemViewModel;

            ViewModel.View = this;
            ViewModel.Loaded();
        }

        private void MachineMonitorItemView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;
            ViewModel?.Unloaded();
        }

        private void MachineMonitorItemView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ViewModel == null)
                return;
            ViewModel?.SizeChanged();
        }
        private void MachineMonitorItemView_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;
            ViewModel?.ClickOpenStreamWindow(e);
        }
    }
}
