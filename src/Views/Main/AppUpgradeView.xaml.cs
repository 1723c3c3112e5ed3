/*
 * A window version of the same pattern: the view model gets this window as its View before the
 * markup loads.
 */
using System.Windows;
using ZalveLix.ViewModels.Main;

namespace ZalveLix.Views.Main;

public partial class AppUpgradeView : Window
{
    public AppUpgradeView(AppUpgradeViewModel vm)
    {
        vm.View = this;
        DataContext = vm;
        InitializeComponent();
    }
}
