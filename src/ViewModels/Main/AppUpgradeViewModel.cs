namespace ZalveLix.ViewModels.Main;

/// <summary>
/// The upgrade window's data: the newer version the service announced.
/// </summary>
public class AppUpgradeViewModel : ViewModelBase
{
    public UpgradeVersionInfoModel Info { get; }

    public AppUpgradeViewModel(UpgradeVersionInfoModel info)
    {
        Info = info;
    }
}
