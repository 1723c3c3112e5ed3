/*
 * Wraps one AppPackage so that the app list can bind one view model per app.
 */
namespace ZalveLix.ViewModels.CloudPhone;

public class AppPackageViewModel : ViewModelBase
{
    public AppPackage AppPackage { get; set; }
}
